using UnityEngine;

namespace balmy {
	// On the object "Grid" of each arena: the block layout, top row first, placed with the top-left cell at this object.
	// '#' a solid block, 'B' a breakable block, anything else an empty cell.
	public class ArenaLayout : MonoBehaviour {
		public string[] rows = new string[ 0 ];
		public string solidBlockPrefab = "prefabs/blocks/Block_Solid";
		public string breakableBlockPrefab = "prefabs/blocks/Block_Breakable";
		public float blockSize = 1f;
	}
}
