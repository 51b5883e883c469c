using UnityEngine;

namespace balmy {
	// The arena's cells, mGrid[ x, y ]: 0 a block, 1 free (as the pathfinder's grid, where 0 is blocked); y goes up.
	public class PathfindingMap {
		public int[,] mGrid;

		private Vector3 origin;
		private float tileSize;

		public PathfindingMap( int _columns, int _rows, Vector3 _origin, float _tileSize ) {
			mGrid = new int[ _columns, _rows ];
			for( int _x = 0; _x < _columns; _x++ ) {
				for( int _y = 0; _y < _rows; _y++ ) {
					mGrid[ _x, _y ] = 1;
				}
			}
			origin = _origin;
			tileSize = _tileSize;
		}

		// Centre of the cell in the world; y goes up from the origin (the bottom-left cell).
		public Vector3 GetMapTilePosition( Vector2i _tile ) {
			return origin + new Vector3( _tile.x * tileSize, _tile.y * tileSize, 0f );
		}
	}
}
