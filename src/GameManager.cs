/*
 * Runs the match flow as a networked state machine over the Bolt entity's gameState: Lobby,
 * PreMatch, PreRound, Round, Scoreboard and Winnerboard. The server changes state through
 * SetGameState, which first waits until the lobby players report, via clientGameState, that they
 * have processed the current state. The state callback then runs the old state's Exit and the new
 * state's Enter on each peer, and writes the new value back to the lobby player that peer
 * controls. Server coroutines drive loading, grid setup, spawning and round play, each tracked by
 * a Coroutine field and a flag so Decommission can stop them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy {
	public class GameManager : Bolt.EntityEventListener<IGameManagerState> {
		[System.NonSerialized]
		public static GameManager instance;
		/// <summary>
		/// This sizes the per-client ready arrays; the byte counters used over them stay far below
		/// their limit.
		/// </summary>
		public const int maxPlayers = 6;

		private GameState gameStateCache;
		/// <summary>
		/// Incremented by OnClientLoadedScene, compared with the lobby player count in the PreMatch
		/// routine, and reset by StatePreMatchDecommission.
		/// </summary>
		private int clientsLoadedScene;

		private Coroutine statePreRoundRoutine;
		private bool isInStatePreRoundRoutine;

		[System.NonSerialized]
		public static bool roundActive;
		private Coroutine roundRoutine;
		private bool isInRoundRoutine;
		private Coroutine roundPlayingRoutine;
		private bool isInRoundPlayingRoutine;
		private Coroutine roundStartScreenRoutine;
		private bool isInRoundStartScreenRoutine;
		private Coroutine scoreboardRoutine;

		/// <summary>
		/// These ready flags per client are counted by the PreRound wait routines; both arrays are
		/// replaced with fresh all-false ones when PreRound is left or decommissioned.
		/// </summary>
		[System.NonSerialized]
		public bool[] clientSetupGrid = new bool[ maxPlayers ];
		[System.NonSerialized]
		public bool[] clientSpawnedPlayer = new bool[ maxPlayers ];

		void Awake () {
			instance = this;
		}

        public override void Attached() {
            GameStateAttached();
            StateLobbyAttached();
            TeamSelectionAttached();
        }
						
		public void Decommission() {
			// Stops every state's coroutines and resets the helper managers; only the entity owner
			// sends the cleanup and grid-destroy events, so they go out once.
			StatePreMatchDecommission();
			StatePreRoundDecommission();
			StateRoundDecommission();

			GameManagerTimer.instance.Decommission();
			GameManagerPlayers.instance.SpawningDecommission();
			UI_Timer.instance.Decommission();
			GameManagerGrid.instance.SetupGridDecommission();

			if(entity.isOwner) {
				RoundCleanupEvent.Create().Send();
				DestroyGridEvent.Create().Send();
			}
		}

		/////////////////
		// GLOBAL STATES
		/////////////////

		void GameStateAttached() {
			// Only the server requests the initial Lobby state, but every peer registers the
			// callback that turns gameState changes into Exit and Enter calls.
			if(BoltNetwork.isServer) {
				SetGameState(GameState.Lobby);
			}
			state.AddCallback("gameState", OnGameStateChanged);
		}

		public void SetGameState(GameState _state) {
			StartCoroutine( SetGameStateRoutine( _state ) );
		}

		IEnumerator SetGameStateRoutine( GameState _state ) {
			bool _continue = false;

			while( !_continue ) {
				byte _clientsReady = 0;
				// This is a barrier: it counts lobby players whose clientGameState equals the
				// current gameState, polling every 0.1 s until the count reaches lobbyPlayerCount.
				// Example: with 3 lobby players of which 2 have reported, the switch keeps
				// waiting. The comparison is with the current state, not the requested one.
				for( int _i = 0; _i < LobbyPlayerRegistry.lobbyPlayers.Length; _i++ ) {
					if( LobbyPlayerRegistry.lobbyPlayers[ _i ] != null && LobbyPlayerRegistry.lobbyPlayers[ _i ].state.clientGameState == state.gameState ) {
						_clientsReady++;
					}
				}

				if( _clientsReady >= LobbyPlayerRegistry.instance.state.lobbyPlayerCount ) {
					_continue = true;
				} else {
					yield return new WaitForSeconds( 0.1f );
				}
			}

			state.gameState = (int) _state;
		}

		void OnGameStateChanged() {
			// gameStateCache holds the state last entered; on the first change it still holds the
			// enum's default value, so that value's Exit runs.
			GameStateExit( gameStateCache );
			GameStateEnter( (GameState) state.gameState );
			gameStateCache = (GameState) state.gameState;

			// Each peer reports the new state on the lobby player entity it controls or owns,
			// which is what the SetGameStateRoutine barrier counts.
			for( int _i = 0; _i < LobbyPlayerRegistry.lobbyPlayers.Length; _i++ ) {
				if( LobbyPlayerRegistry.lobbyPlayers[ _i ] != null && LobbyPlayerRegistry.lobbyPlayers[ _i ].entity.isControllerOrOwner ) {
					LobbyPlayerRegistry.lobbyPlayers[ _i ].state.clientGameState = state.gameState;
				}
			}
		}

			void GameStateExit( GameState _state ) {
				switch ( _state ) {
					case GameState.Lobby:			StateLobbyExit();			break;
					case GameState.PreMatch:		StatePreMatchExit();		break;
					case GameState.PreRound:		StatePreRoundExit();		break;
					case GameState.Round:			StateRoundExit();			break;
					case GameState.Scoreboard:		StateScoreboardExit();		break;
					case GameState.Winnerboard:		StateWinnerboardExit();		break;
				}
			}
			
			void GameStateEnter( GameState _state ) {
				switch ( _state ) {
					case GameState.Lobby:			StateLobbyEnter();			break;
					case GameState.PreMatch:		StatePreMatchEnter();		break;
					case GameState.PreRound:		StatePreRoundEnter();		break;
					case GameState.Round:			StateRoundEnter();			break;
					case GameState.Scoreboard:		StateScoreboardEnter();		break;
					case GameState.Winnerboard:		StateWinnerboardEnter();	break;
				}
			}

		/////////////////////////
		// Lobby STATE (GLOBAL)
		/////////////////////////

		void StateLobbyAttached() {
			// The owner writes each setting as an index plus the value looked up in the matching
			// BomsyData table, so the two stay consistent.
			if(entity.isOwner) {
				state.gameMode						= 0;

				state.minPlayersSetting				= 0;
				state.minPlayers					= BomsyData.minPlayersSettings[ 0 ];

				state.maxPlayersSetting				= 4;
				state.maxPlayers					= BomsyData.maxPlayersSettings[ 4 ];
				
				state.medalsForVictorySetting		= 0;
				state.medalsForVictory				= BomsyData.medalsForVictorySettings[ 0 ];

				state.timeLimitSetting				= 0;
				state.timeLimit						= BomsyData.timelimitSettings[ 0 ];

				state.itemModifierSetting			= 1;
				state.itemModifier					= BomsyData.itemModifierSettings[ 1 ];

				state.environment					= 1;

				state.comebackSystemSetting			= 0;
				state.comebackSystemEnabled			= true;

				state.friendlyFireSetting			= 1;
				state.friendlyFireEnabled			= false;
			}
		}

		void StateLobbyEnter() {
			if(NetworkManager.NetworkState == NetworkState.Server) {
				NetworkManager.Instance.UpdateLobby();
			}

			// Returning to the lobby notifies match-end listeners, picks the local or online lobby
			// menu, and ends with Decommission to stop all running state work.
			if(EventManager.MatchEndEvent != null) {
				EventManager.MatchEndEvent();
			}
			if(NetworkManager.NetworkState == NetworkState.SinglePlayer) {
				MenuManager.AbsStateSwitcher(MenuAbsState.LocalLobby);
				EventManager.CameraSetLUTEnabledEvent(true);
			} else {
				MenuManager.AbsStateSwitcher(MenuAbsState.OnlineLobby);
				EventManager.CameraSetLUTEnabledEvent(true);
			}

			Decommission();
		}

		void StateLobbyExit() {
			if(NetworkManager.NetworkState == NetworkState.Server) {
				NetworkManager.Instance.UpdateLobby();
			}

			// Scores live in replicated state, so only the server clears them when the match
			// leaves the lobby.
			if(BoltNetwork.isServer) {
				//Reset Score
				for( int _i = 0; _i < state.teamScore.Length; _i++ ) {
					state.teamScore[ _i ].scoreRound = 0;
					state.teamScore[ _i ].scoreTotal = 0;
				}
			}

			BomsyData.gameFinished = false;
		}


		///////////////////////////
		// PreMatch STATE (Global)
		///////////////////////////
	
		public void OnClientLoadedScene() {
			clientsLoadedScene ++;
		}

		void StatePreMatchEnter() {
			StartCoroutine(StatePreMatchEnterServerRoutine());
		}

		IEnumerator StatePreMatchEnterServerRoutine() {
			// This runs on every peer. Local menus and music are shut down, and the server alone
			// announces the map change, waits a second, loads the scene indexed by
			// state.environment and shows client status.
			if(EventManager.MatchStartEvent != null) {
				EventManager.MatchStartEvent();
			}
			
			MenuManager.AbsStateSwitcher(MenuAbsState.None);
			MenuManager.OverlayStateSwitcher(MenuOverlayState.None);

			AudioManager.instance.StopMusic(true);

			if(BoltNetwork.isServer) {
				PrepareForMapChange.Create().Send();
			}

			yield return new WaitForSeconds(1f);

			if(BoltNetwork.isServer) {
				BoltNetwork.LoadScene(BomsyData.environments[ state.environment ]);

				GameManagerShowClientStatus _showStatus = GameManagerShowClientStatus.Create();
				_showStatus.show = true;
				_showStatus.Send();
			}

			if(BoltNetwork.isServer) {
				// The server waits until clientsLoadedScene reaches lobbyPlayerCount, polling
				// every 0.1 s; single player skips the wait.
				while( NetworkManager.NetworkState != NetworkState.SinglePlayer && clientsLoadedScene < LobbyPlayerRegistry.instance.state.lobbyPlayerCount ) {
					yield return new WaitForSeconds(0.1f);
				}
			}

			// Teams and the scoreboard are set up on each peer after a short delay, then the
			// server moves on to PreRound.
			yield return new WaitForSeconds(0.25f);
			GameManagerPlayers.DetermineTeams();

			UI_Scoreboard.instance.InitScoreboard();

			if(BoltNetwork.isServer) {
				SetGameState(GameState.PreRound);
			}
		}

		void StatePreMatchExit() {
		}

		void StatePreMatchDecommission() {
			clientsLoadedScene = 0;
		}

		//////////////////////
		// PreRound STATE
		//////////////////////
		
		void StatePreRoundEnter() {
			if(BoltNetwork.isServer) {
				GameManagerScore.ResetScoreRound();

				//Show ClientInformation
				GameManagerShowClientStatus _showStatus = GameManagerShowClientStatus.Create();
				_showStatus.show = true;
				_showStatus.Send();

				StartStatePreRoundRoutine(true);
			}
		}
		
		void StatePreRoundExit() {
			// Fresh arrays drop all ready flags, so the next PreRound waits for new reports.
			clientSetupGrid 	= new bool[ maxPlayers ];
			clientSpawnedPlayer = new bool[ maxPlayers ];

			if(BoltNetwork.isServer) {
				//Hide ClientInformation
				GameManagerShowClientStatus _showStatus = GameManagerShowClientStatus.Create();
				_showStatus.show = false;
				_showStatus.Send();
			}
		}

		void StartStatePreRoundRoutine(bool _start) {
			// This start pattern is used by each routine below: stop the running instance if the
			// flag says one exists, then start a new one only when asked; passing false just stops
			// it.
			if(isInStatePreRoundRoutine) {
				StopCoroutine(statePreRoundRoutine);
				isInStatePreRoundRoutine = false;
			}

			if(_start) {
				statePreRoundRoutine = StartCoroutine(StatePreRoundRoutine());
			}
		}

		IEnumerator StatePreRoundRoutine() {
			isInStatePreRoundRoutine = true;

			// The order is: set up the grid, wait for every client's grid flag, place items, wait
			// a second, get spawns and spawn players, wait for every spawn flag, then request
			// Round.
			GameManagerGrid.instance.StartSetupGridProcess();

			yield return StartCoroutine(StatePreRoundWaitForClientsToSetupGridRoutine());
			GameManagerItems.instance.SetupItems();
			
			yield return new WaitForSeconds(1f);
			GameManagerPlayers.GetSpawns();

			GameManagerPlayers.SpawnGamePlayers();

			yield return StartCoroutine(StatePreRoundWaitForClientsToSpawnPlayersRoutine());

			//Switch to Round
			SetGameState(GameState.Round);
			isInStatePreRoundRoutine = false;
		}

		IEnumerator StatePreRoundWaitForClientsToSetupGridRoutine() {
			bool _continue = false;
			while(!_continue) {
				byte clientsReady = 0;
				// Example: with 4 lobby players and 3 flags set, the loop keeps polling every 0.1
				// s.
				for(int i = 0; i < clientSetupGrid.Length; i++) {
					if(clientSetupGrid[i]) {
						clientsReady++;
					}
				}
				if(clientsReady >= LobbyPlayerRegistry.instance.state.lobbyPlayerCount) {
					_continue = true;
				} else {
					yield return new WaitForSeconds(0.1f);
				}
			}
			// The wait resumes after a FixedUpdate, so the setup that follows starts after a
			// physics step.
			yield return new WaitForFixedUpdate();
		}

		IEnumerator StatePreRoundWaitForClientsToSpawnPlayersRoutine() {
			bool _continue = false;
			while(!_continue) {
				byte clientsReady = 0;
				for(int i = 0; i < clientSpawnedPlayer.Length; i++) {
					if(clientSpawnedPlayer[i]) {
						clientsReady++;
					}
				}
				if(clientsReady >= LobbyPlayerRegistry.instance.state.lobbyPlayerCount) {
					_continue = true;
				} else {
					yield return new WaitForSeconds(0.1f);
				}
			}
			yield return new WaitForFixedUpdate();
		}

		void StatePreRoundDecommission() {
			StartStatePreRoundRoutine(false);
			clientSetupGrid 	= new bool[ maxPlayers ];
			clientSpawnedPlayer = new bool[ maxPlayers ];
		}


		//////////////////////
		// Round STATE
		//////////////////////
		
		void StateRoundEnter() {
			// Only the server runs the round; clients follow it through the events it sends and
			// through state changes.
			if(BoltNetwork.isServer) {
				StartRoundRoutine(true);
			}
		}
		
		void StateRoundExit() {
			if(BoltNetwork.isServer) {
				// Whenever the server leaves Round, these two events are sent in addition to those
				// RoundRoutine sends itself.
				RoundEndEvent.Create().Send();
				RoundCleanupEvent.Create().Send(); //Make way for the next round
			}
		}

		void StartRoundRoutine(bool _start) {
			if(isInRoundRoutine) {
				StopCoroutine(roundRoutine);
				isInRoundRoutine = false;
			}

			if(_start) {
				roundRoutine = StartCoroutine(RoundRoutine());
			}
		}

		IEnumerator RoundRoutine() {
			isInRoundRoutine = true;
			
			// The sequence is: pause, start screen until BomsyData.isInRoundStartScreen is
			// cleared, round start with timer, play until an end condition, then end event,
			// scoring, timer stop, pause and a request for Scoreboard.
			yield return new WaitForSeconds(1f);
			yield return StartRoundStartScreenRoutine(true);

			RoundStartEvent.Create().Send();
			roundActive = true;
			GameManagerTimer.instance.StartTimer(true);

			yield return StartRoundPlayingRoutine(true);

			RoundEndEvent.Create().Send();
			roundActive = false;
			GameManagerScore.CalculateScore();
			GameManagerTimer.instance.Decommission();
			
			yield return new WaitForSeconds(1f);
			
			
			SetGameState(GameState.Scoreboard);
			RoundCleanupEvent.Create().Send();
		}

		Coroutine StartRoundPlayingRoutine(bool _start) {
			if(isInRoundPlayingRoutine) {
				StopCoroutine(roundPlayingRoutine);
				isInRoundPlayingRoutine = false;
			}

			if(_start) {
				// The Coroutine is returned so RoundRoutine can yield on it and resume when play
				// ends.
				return roundPlayingRoutine = StartCoroutine(RoundPlayingRoutine());
			}
			return null;
		}
		
		IEnumerator RoundPlayingRoutine() {
			isInRoundPlayingRoutine = true;
			// Play ends, checked once per frame, as soon as playersAlive is false, oneTeamleft is
			// true or the time limit is over.
			while(GameManagerPlayers.playersAlive && !GameManagerPlayers.oneTeamleft && !GameManagerTimer.timelimitOver) {
				yield return null;
			}
			
			isInRoundPlayingRoutine = false;
		}

		Coroutine StartRoundStartScreenRoutine(bool _start) {
			if(isInRoundStartScreenRoutine) {
				StopCoroutine(roundStartScreenRoutine);
				isInRoundStartScreenRoutine = false;
			}

			if(_start) {
				return roundStartScreenRoutine = StartCoroutine(RoundStartScreenRoutine());
			}
			return null;
		}

		IEnumerator RoundStartScreenRoutine() {
			isInRoundStartScreenRoutine = true;
			RoundStartScreenEvent.Create().Send();
			// The flag is set here and polled each frame, so the routine ends only when something
			// else clears it.
			BomsyData.isInRoundStartScreen = true;

			while(BomsyData.isInRoundStartScreen) {
				yield return null;
			}

			isInRoundStartScreenRoutine = false;
		}

		void StateRoundDecommission() {
			roundActive = false;

			// False only stops the three round coroutines; none is started again.
			StartRoundRoutine(false);
			StartRoundPlayingRoutine(false);
			StartRoundStartScreenRoutine(false);
		}

		/////////////////////////////
		// Scoreboard STATE (GLOBAL)
		/////////////////////////////

		void StateScoreboardEnter() {
			MenuManager.OverlayStateSwitcher(MenuOverlayState.Scoreboard);
		}

		void StateScoreboardExit() {
			MenuManager.OverlayStateSwitcher(MenuOverlayState.None);
		}

/////////////////////////////
// NEW WINNER STATE (GLOBAL)
/////////////////////////////

		void StateWinnerboardEnter() {
			// The end screens only swap the overlay menu; leaving Winnerboard also decommissions
			// its UI.
			MenuManager.OverlayStateSwitcher(MenuOverlayState.Winnerboard);
		}
		void StateWinnerboardExit() {
			MenuManager.OverlayStateSwitcher(MenuOverlayState.None);
			UI_WinnerBoard.instance.Decommission();
		}


		//////////////////
		// TeamSelection
		//////////////////
		
		void TeamSelectionAttached () {
			// These hooks come from the replicated state object; entering the trigger switches the
			// menu to team selection, and leaving it does nothing.
			state.TeamSelectionObject.OnTeamSelectionEnterTrigger += OnTeamSelectionEnterTrigger;
			state.TeamSelectionObject.OnTeamSelectionExitTrigger += OnTeamSelectionExitTrigger;
		}

		void OnTeamSelectionEnterTrigger () {
			MenuManager.AbsStateSwitcher(MenuAbsState.GameModeTeamSelection);
		}

		void OnTeamSelectionExitTrigger () {
		}
	}
}
