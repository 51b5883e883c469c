using UnityEngine;

namespace balmy {
	// The arena's occupancy by cell, mGrid[ column, row ]: 0 free, 1 block.
	public class PathfindingMap {
		public int[,] mGrid;

		private Vector3 origin;
		private float tileSize;

		public PathfindingMap( int _columns, int _rows, Vector3 _origin, float _tileSize ) {
			mGrid = new int[ _columns, _rows ];
			origin = _origin;
			tileSize = _tileSize;
		}

		// Centre of the cell in the world; rows go down from the origin (the top-left cell).
		public Vector3 GetMapTilePosition( Vector2i _tile ) {
			return origin + new Vector3( _tile.x * tileSize, -_tile.y * tileSize, 0f );
		}
	}
}
