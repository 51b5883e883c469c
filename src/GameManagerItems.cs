using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace balmy {
	// Hides the round's items in the breakable blocks of the grid; a block lets its item out when it breaks.
	public class GameManagerItems : MonoBehaviour {
		[System.NonSerialized]
		public static GameManagerItems instance;

		void Awake() {
			instance = this;
		}

		// MANUAL: itemCountBase[ i ] of each item, scaled by itemModifier. RANDOM: as many items in all, each of a random kind. NONE: no items.
		// A giftbox in another block, and in Dodgebomb the ball.
		public void SetupItems() {
			List<int> _items = new List<int>();
			int _total = 0;

			for( int _i = 0; _i < GameManager.instance.state.itemCountBase.Length; _i++ ) {
				int _count = Mathf.RoundToInt( GameManager.instance.state.itemCountBase[ _i ] * GameManager.instance.state.itemModifier );
				_total += _count;

				if(GameManager.instance.state.itemSetSetting == (int)ItemSetSetting.MANUAL) {
					for( int _n = 0; _n < _count; _n++ ) {
						_items.Add( _i );
					}
				}
			}

			if(GameManager.instance.state.itemSetSetting == (int)ItemSetSetting.RANDOM) {
				for( int _n = 0; _n < _total; _n++ ) {
					_items.Add( Random.Range( 0, BomsyData.itemPrefabIds.Count ) );
				}
			}

			List<GridBlock> _blocks = new List<GridBlock>();
			foreach( GameObject[] _row in GameManagerGrid.instance.InstantiatedGrid ) {
				foreach( GameObject _block in _row ) {
					if(_block != null && _block.GetComponent<GridBlock>().breakable) {
						_blocks.Add( _block.GetComponent<GridBlock>() );
					}
				}
			}
			_blocks.Shuffle( new System.Random( Random.Range( 0, int.MaxValue ) ) );

			for( int _i = 0; _i < Mathf.Min( _items.Count, _blocks.Count ); _i++ ) {
				_blocks[ _i ].itemId = _items[ _i ];
			}

			// And one giftbox a round (the id after the items').
			if(_blocks.Count > _items.Count) {
				_blocks[ _items.Count ].itemId = BomsyData.itemPrefabIds.Count;
			}

			// Dodgebomb: the round's ball, unfired, on the arena's line of scrimmage.
			Dodgeball_LineofScrimmage _line = FindObjectsOfType<Dodgeball_LineofScrimmage>().FirstOrDefault();
			if(GameManager.instance.state.gameMode == (int)GameMode.Dodgebomb && _line != null) {
				BoltNetwork.Instantiate( BoltPrefabs.Bomb_Dodgeball, new BombToken(), _line.transform.position, Quaternion.identity );
			}
		}
	}
}
