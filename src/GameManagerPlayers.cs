using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy {
	// Teams, spawn points (children of the arena's object "SpawnPoints"), spawning, who is alive, and the comeback spawns.
	public class GameManagerPlayers : MonoBehaviour {
		/// <summary>
		/// Each Awake overwrites this, so the most recently woken instance is the one used.
		/// </summary>
		[System.NonSerialized]
		public static GameManagerPlayers instance;

		/// <summary>
		/// These three flags are recomputed each frame on the server while a round is active. They
		/// are reset to "round goes on" at spawn and at decommission.
		/// </summary>
		[System.NonSerialized]
		public static bool playersAlive = true;
		[System.NonSerialized]
		public static bool oneTeamleft = false;
		[System.NonSerialized]
		public static bool roundEndedWithJustAI = false;

		private static List<Transform> spawnPoints = new List<Transform>();
		/// <summary>
		/// This is indexed by lobby slot, the same index as LobbyPlayerRegistry.lobbyPlayers. It
		/// keeps each player's round spawn so a comeback target can return there.
		/// </summary>
		private static Vector3[] playerSpawnPositions = new Vector3[ GameManager.maxPlayers ];

		private const int spawnHealth = 100;
		private const int comebackHealth = 50;
		private const float comebackTargetDelay = 3f;

		void Awake() {
			instance = this;
		}

		void Update() {
			if(GameManager.roundActive && BoltNetwork.isServer) {
				PlayersAliveUpdate();
			}
		}

		// The round goes on while a human player lives and more than one team does (the tutorial has no rival team).
		void PlayersAliveUpdate() {
			bool _humanAlive = false;
			bool _aiAlive = false;
			List<int> _teamsAlive = new List<int>();

			for( int _i = 0; _i < LobbyPlayerRegistry.lobbyPlayers.Length; _i++ ) {
				// Liveness is read from the registry's networked state at the same slot.
				if(LobbyPlayerRegistry.lobbyPlayers[ _i ] != null && LobbyPlayerRegistry.instance.state.lobbyPlayers[ _i ].isAlive) {
					if(!_teamsAlive.Contains( LobbyPlayerRegistry.lobbyPlayers[ _i ].state.teamId )) {
						_teamsAlive.Add( LobbyPlayerRegistry.lobbyPlayers[ _i ].state.teamId );
					}

					if(LobbyPlayerRegistry.lobbyPlayers[ _i ].token.isAI) {
						_aiAlive = true;
					} else {
						_humanAlive = true;
					}
				}
			}

			playersAlive = _humanAlive;
			// A count of zero also counts as one team left. If everyone dies in the same frame,
			// the round still ends.
			oneTeamleft = NetworkManager.NetworkState != NetworkState.Tutorial && _teamsAlive.Count <= 1;
			// This is true only while some AI lives, no human does, and at least two teams remain.
			roundEndedWithJustAI = !_humanAlive && _aiAlive && !oneTeamleft;
		}

		// FFA: every player keeps the team of the lobby (their own, or the colour picked in the local lobby). Team games (Teams setting, Dodgebomb): whoever is on neither RED nor BLUE joins the smaller one.
		public static void DetermineTeams() {
			bool _teamGame = GameManager.instance.state.teamSetting == (int)TeamSetting.TEAM || GameManager.instance.state.gameMode == (int)GameMode.Dodgebomb;
			if(BoltNetwork.isServer && _teamGame) {
				int _red = 0;
				int _blue = 0;
				List<LobbyPlayer> _unassigned = new List<LobbyPlayer>();

				foreach( LobbyPlayer _lobbyPlayer in LobbyPlayerRegistry.lobbyPlayers ) {
					if(_lobbyPlayer != null) {
						if(_lobbyPlayer.state.teamId == (int)Team.RED) {
							_red++;
						} else if(_lobbyPlayer.state.teamId == (int)Team.BLUE) {
							_blue++;
						} else {
							_unassigned.Add( _lobbyPlayer );
						}
					}
				}

				// Unassigned players are placed in shuffled order, each joining the smaller team,
				// and a tie is a coin flip. Example: with 2 red, 0 blue and three unassigned, they
				// go blue, blue, then a coin flip at 2 to 2.
				_unassigned.Shuffle( new System.Random( Random.Range( 0, int.MaxValue ) ) );
				foreach( LobbyPlayer _lobbyPlayer in _unassigned ) {
					if(_red < _blue || (_red == _blue && Random.Range( 0, 2 ) == 0)) {
						_lobbyPlayer.state.teamId = (int)Team.RED;
						_red++;
					} else {
						_lobbyPlayer.state.teamId = (int)Team.BLUE;
						_blue++;
					}
				}
			}
		}

		public static void GetSpawns() {
			spawnPoints.Clear();
			// Only the direct children of "SpawnPoints" count. If no active object has that name,
			// Find gives null and this throws.
			foreach( Transform _spawnPoint in GameObject.Find( "SpawnPoints" ).transform ) {
				spawnPoints.Add( _spawnPoint );
			}
			spawnPoints.Shuffle( new System.Random( Random.Range( 0, int.MaxValue ) ) );
		}

		public static void SpawnGamePlayers() {
			playersAlive = true;
			oneTeamleft = false;
			roundEndedWithJustAI = false;

			int _spawnIndex = 0;
			for( int _i = 0; _i < LobbyPlayerRegistry.lobbyPlayers.Length; _i++ ) {
				if(LobbyPlayerRegistry.lobbyPlayers[ _i ] != null) {
					// Empty slots do not use up a point. With more players than points, spawns
					// wrap and are shared: 5 players on 3 points use points 0,1,2,0,1. With no
					// points, the modulo throws.
					playerSpawnPositions[ _i ] = spawnPoints[ _spawnIndex % spawnPoints.Count ].position;
					_spawnIndex++;
					LobbyPlayerRegistry.lobbyPlayers[ _i ].SpawnGamePlayer( playerSpawnPositions[ _i ], spawnHealth, false );
				}
			}
		}

		public void SpawningDecommission() {
			// This cancels pending comeback target spawns so none fire after the round is torn
			// down.
			StopAllCoroutines();
			spawnPoints.Clear();
			playersAlive = true;
			oneTeamleft = false;
			roundEndedWithJustAI = false;
		}

		//////////////
		// Comeback
		//////////////

		// A fallen human comes back as a target at their spawn point; a ghost bomb's kill brings its player back where the victim fell.
		public void ComebackOnGamePlayerDeath( int _playerMatchId, int _attackerId, Vector3 _position ) {
			if(BoltNetwork.isServer && GameManager.roundActive && GameManager.instance.state.comebackSystemEnabled) {
				// An id of -1 means there is no attacker. The attacker is handled before the
				// victim.
				if(_attackerId != -1 && LobbyPlayerRegistry.instance.state.lobbyPlayers[ _attackerId ].gamePlayerState == (int)GamePlayerState.Bomb) {
					LobbyPlayerRegistry.instance.state.lobbyPlayers[ _attackerId ].gamePlayerState = (int)GamePlayerState.Device;
					LobbyPlayerRegistry.lobbyPlayers[ _attackerId ].SpawnGamePlayer( _position, comebackHealth, true );
				}

				// Only a human in the Device state becomes a target, so a player who is already a
				// target or bomb is not queued twice.
				if(!LobbyPlayerRegistry.lobbyPlayers[ _playerMatchId ].token.isAI && LobbyPlayerRegistry.instance.state.lobbyPlayers[ _playerMatchId ].gamePlayerState == (int)GamePlayerState.Device) {
					LobbyPlayerRegistry.instance.state.lobbyPlayers[ _playerMatchId ].gamePlayerState = (int)GamePlayerState.Target;
					StartCoroutine( ComebackTargetRoutine( _playerMatchId, comebackTargetDelay ) );
				}
			}
		}

		public void ComebackSpawnBomb( LobbyPlayer _lobbyPlayer, int _playerMatchId, Vector3 _position ) {
			if(BoltNetwork.isServer) {
				LobbyPlayerRegistry.instance.state.lobbyPlayers[ _playerMatchId ].gamePlayerState = (int)GamePlayerState.Bomb;
			}
			_lobbyPlayer.SpawnGamePlayerBomb( _position );
		}

		// A ghost bomb that brought no one down gives its player a new target.
		public void ComebackOnBombExploded( int _playerMatchId ) {
			// The Bomb check plus the switch to Target make a second explosion report for the same
			// bomb do nothing.
			if(BoltNetwork.isServer && GameManager.roundActive && LobbyPlayerRegistry.instance.state.lobbyPlayers[ _playerMatchId ].gamePlayerState == (int)GamePlayerState.Bomb) {
				LobbyPlayerRegistry.instance.state.lobbyPlayers[ _playerMatchId ].gamePlayerState = (int)GamePlayerState.Target;
				StartCoroutine( ComebackTargetRoutine( _playerMatchId, 0f ) );
			}
		}

		IEnumerator ComebackTargetRoutine( int _playerMatchId, float _delay ) {
			yield return new WaitForSeconds( _delay );

			// The round may have ended during the wait.
			if(GameManager.roundActive) {
				LobbyPlayerRegistry.lobbyPlayers[ _playerMatchId ].SpawnGamePlayerTarget( playerSpawnPositions[ _playerMatchId ] );
			}
		}
	}
}
