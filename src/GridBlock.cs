using System.Collections;
using UnityEngine;

namespace balmy {
	// A block of the arena grid. Breakable blocks fall to explosions and may hold an item; the time-limit wipe takes every block.
	public class GridBlock : MonoBehaviour, IBlock, IHittable {
		[System.NonSerialized]
		public bool breakable;
		[System.NonSerialized]
		public int itemId = -1;

		private int row;
		private int column;
		private bool broken;

		private const float wipeDelay = 1f;

		public void Init( int _row, int _column, bool _breakable ) {
			row = _row;
			column = _column;
			breakable = _breakable;
		}

		public void HitLocal( int _causerId ) {
			if(breakable && !broken) {
				if(_causerId != -1 && LobbyPlayerRegistry.lobbyPlayers[ _causerId ].entity.isControllerOrOwner) {
					LobbyPlayerRegistry.lobbyPlayers[ _causerId ].state.matchStats.blocksDestroyed++;
				}
				HitGlobal();
			}
		}

		public void HitGlobal() {
			if(itemId != -1 && BoltNetwork.isServer) {
				BoltNetwork.Instantiate( itemId < BomsyData.itemPrefabIds.Count ? BomsyData.itemPrefabIds[ itemId ] : BoltPrefabs.Item_Giftbox, transform.position, Quaternion.identity );
			}
			Break();
		}

		// Matches GameManagerTimer's view, which shakes the camera a second after the wipe of a row starts.
		public void StartWipe() {
			itemId = -1;
			StartCoroutine( WipeRoutine() );
		}

		IEnumerator WipeRoutine() {
			yield return new WaitForSeconds( wipeDelay );
			Break();
		}

		void Break() {
			if(!broken) {
				broken = true;
				GameManagerGrid.instance.BlockRemoved( row, column );
				Destroy( gameObject );
			}
		}
	}
}
