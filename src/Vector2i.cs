namespace balmy {
	// A cell of the arena grid: x is the column, y the row (row 0 at the top).
	public struct Vector2i {
		public int x;
		public int y;

		public Vector2i( int _x, int _y ) {
			x = _x;
			y = _y;
		}
	}
}
