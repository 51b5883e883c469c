/*
 * Builds the arena's blocks from the text rows of the scene's ArenaLayout, keeps each block in a
 * row-by-column array and marks its tile in a pathfinding map. Setup destroys any old grid, waits
 * a frame, then places solid '#' and breakable 'B' cells and flags this peer's owned lobby players
 * as having set up the grid. Broken blocks come back through BlockRemoved, which clears their slot
 * and tile. A new setup or a decommission cancels a setup still in progress.
 */
using System.Collections;
using UnityEngine;

namespace balmy {
	// Builds the round's block grid from the arena's ArenaLayout (object "Grid") and tears it down.
	public class GameManagerGrid : MonoBehaviour {
		[System.NonSerialized]
		public static GameManagerGrid instance;

		// Room for every cell that GameManagerTimer's wipe and Swamp_Manager's plant search read.
		private const int gridRows = 56;
		private const int gridColumns = 52;

		[System.NonSerialized]
		public GameObject[][] InstantiatedGrid = NewInstantiatedGrid();
		[System.NonSerialized]
		public PathfindingMap m_pathfindingMap = new PathfindingMap( gridColumns, gridRows, Vector3.zero, 1f );

		// The layout's last row that the grid holds, the map's y = 0 (the map counts up from the bottom).
		private int bottomRow;

		private Coroutine setupGridRoutine;
		private bool isInSetupGridRoutine;

		void Awake() {
			instance = this;
		}

		static GameObject[][] NewInstantiatedGrid() {
			GameObject[][] _grid = new GameObject[ gridRows ][];
			for( int _r = 0; _r < gridRows; _r++ ) {
				_grid[ _r ] = new GameObject[ gridColumns ];
			}
			return _grid;
		}

		public void StartSetupGridProcess() {
			StartSetupGridRoutine( true );
		}

		public void SetupGridDecommission() {
			StartSetupGridRoutine( false );
		}

		void StartSetupGridRoutine( bool _start ) {
			// Only one setup runs at a time; a decommission stops the current one and starts
			// nothing.
			if(isInSetupGridRoutine) {
				StopCoroutine( setupGridRoutine );
				isInSetupGridRoutine = false;
			}

			if(_start) {
				setupGridRoutine = StartCoroutine( SetupGridRoutine() );
			}
		}

		IEnumerator SetupGridRoutine() {
			isInSetupGridRoutine = true;

			DestroyGrid();
			// Unity's Destroy removes objects only at the end of the frame, so the new blocks are
			// built one frame later.
			yield return null;

			ArenaLayout _layout = GameObject.Find( "Grid" ).GetComponent<ArenaLayout>();
			// With 13 layout rows, bottomRow is 12, so layout row 0 lands on map y 12 and row 12
			// on y 0; layouts longer than 56 rows are cut to 56, and an empty layout gives -1.
			bottomRow = Mathf.Clamp( _layout.rows.Length, 0, gridRows ) - 1;
			// The map's origin is shifted down from the layout's position by bottomRow block
			// sizes.
			m_pathfindingMap = new PathfindingMap( gridColumns, gridRows, _layout.transform.position + Vector3.down * ( bottomRow * _layout.blockSize ), _layout.blockSize );

			for( int _r = 0; _r < Mathf.Min( _layout.rows.Length, gridRows ); _r++ ) {
				for( int _c = 0; _c < Mathf.Min( _layout.rows[ _r ].Length, gridColumns ); _c++ ) {
					char _cell = _layout.rows[ _r ][ _c ];
					if(_cell == '#' || _cell == 'B') {
						string _prefab = _cell == '#' ? _layout.solidBlockPrefab : _layout.breakableBlockPrefab;
						GameObject _block = (GameObject)Instantiate( Resources.Load( _prefab ), m_pathfindingMap.GetMapTilePosition( new Vector2i( _c, bottomRow - _r ) ), Quaternion.identity );
						_block.transform.SetParent( _layout.transform, true );
						_block.AddComponent<GridBlock>().Init( _r, _c, _cell == 'B' );

						InstantiatedGrid[ _r ][ _c ] = _block;
						// 0 marks the tile as taken by a block; BlockRemoved writes 1 there when
						// the block goes.
						m_pathfindingMap.mGrid[ _c, bottomRow - _r ] = 0;
					}
				}
			}

			// Acknowledge the grid for every LobbyPlayer of this peer.
			for( int _i = 0; _i < LobbyPlayerRegistry.lobbyPlayers.Length; _i++ ) {
				if(LobbyPlayerRegistry.lobbyPlayers[ _i ] != null && LobbyPlayerRegistry.lobbyPlayers[ _i ].entity.isOwner) {
					GameManager.instance.clientSetupGrid[ _i ] = true;
				}
			}

			isInSetupGridRoutine = false;
		}

		public void BlockRemoved( int _row, int _column ) {
			InstantiatedGrid[ _row ][ _column ] = null;
			m_pathfindingMap.mGrid[ _column, bottomRow - _row ] = 1;
		}

		public void DestroyGrid() {
			for( int _r = 0; _r < gridRows; _r++ ) {
				for( int _c = 0; _c < gridColumns; _c++ ) {
					if(InstantiatedGrid[ _r ][ _c ] != null) {
						Destroy( InstantiatedGrid[ _r ][ _c ] );
					}
				}
			}

			// Starts over with an empty array and a default map at origin zero with block size 1,
			// until the next setup replaces them.
			InstantiatedGrid = NewInstantiatedGrid();
			m_pathfindingMap = new PathfindingMap( gridColumns, gridRows, Vector3.zero, 1f );
		}
	}
}
