/*
 * UI-driven tests of the online menus, run with this process as the Bolt host or as a client. Each
 * test builds a fresh Game and clicks the main menu's Online button to reach OnlineOptions. Hosted
 * then starts the server session directly and waits, so OnlineLobby is up. Commands are strings
 * passed to game.Do, which runs them in order; "show" returns a text dump of the visible UI that
 * the assertions search. Match and the slot helpers read static lobby and GameManager state that
 * exists only while a session runs. Every test ends with Game.NoErrors, so any logged error fails
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace balmy.Tests
{
    // The online front end with this process as the host. The main menu's Online opens
    // OnlineGateway, which signs the player in and opens OnlineOptions. Hosting is locked there, so the tests
    // begin behind the gate: they start the server session as the Create Lobby button's handler would.
    public class OnlineTests
    {
        const string Menus = "MenuManager/AbsoluteMenus/";
        /// <summary>
        /// Content and Settings are built by concatenating Options and LobbyOptions, so each deeper
        /// path depends on the prefix declared before it.
        /// </summary>
        const string Options = Menus + "OnlineOptions/", Content = Options + "Panel_Main/Panel_Content/";
        const string Lobby = Menus + "OnlineLobby/", Nav = Lobby + "Navigation/Anchor/";
        const string Summary = Lobby + "Panel_Main/Panel_Content/ColumnContainer/RightColumn/";
        const string LobbyOptions = Menus + "OnlineLobbyOptions/", Settings = LobbyOptions + "Panel_Main/Panel_Content/Panel_Options/";

        static Game OnlineOptions()
        {
            // The half-second wait lets the menu transition finish before the assertion. Every
            // test reaches the online screen through this helper, so each one fails early if
            // Online stops opening OnlineOptions.
            var game = new Game();
            game.Do("click " + Menus + "MainMenu/Panel/ButtonContainer/B_Online", "wait 0.5");
            Assert.True(Game.Active(Menus + "OnlineOptions"));
            return game;
        }

        // Hosts a lobby behind the gate: starts the server session as the Create Lobby button's handler does.
        static Game Hosted()
        {
            var game = OnlineOptions();
            // The one-second wait gives the server session time to start and open OnlineLobby.
            // Callers then use the lobby screen and Match without waiting again.
            NetworkManager.NetworkStartup(NetworkState.Server);
            game.Do("wait 1");
            return game;
        }

        /// <summary>
        /// This property is read anew on every use, so after a second server startup it returns the
        /// new GameManager's state, not one captured earlier.
        /// </summary>
        static IGameManagerState Match { get { return GameManager.instance.state; } }

        /// <summary>
        /// The path must resolve to an object that carries a Text component, and the call returns
        /// whatever that label shows at this moment.
        /// </summary>
        static string Text(string path) { return Game.Object(path).GetComponent<Text>().text; }

        /// <summary>
        /// The enum value is cast to an index into playerSlots, so the enum's order must match the
        /// slot array.
        /// </summary>
        static bool SlotOn(UI_OnlineLobbySlots slot) { return UI_OnlineLobby.playerSlots[(int)slot].slotEnabled; }

        /// <summary>
        /// Lobby player 0 is the local player, which is the host in every test that calls this.
        /// </summary>
        static int PlayerSlot() { return LobbyPlayerRegistry.lobbyPlayers[0].state.lobbySlot; }

        // Types letters on the virtual keyboard (one step right then Select for each) and accepts with StartMenu.
        static string[] Type(int letters)
        {
            // The leading wait separates the keystrokes from the click that opened the keyboard.
            // For example, Type(2) gives 1 + 2×5 + 2 = 13 commands.
            var commands = new System.Collections.Generic.List<string> { "wait 0.1" };
            for (int i = 0; i < letters; i++)
                commands.AddRange(new[] { "axis 0 UIHorizontal 1", "wait 0.1", "axis 0 UIHorizontal 0", "press 0 Select", "wait 0.1" });
            // StartMenu accepts the text and closes the keyboard, as the lobby-options test checks
            // through UI_VirtualKeyboard.isOpen.
            commands.AddRange(new[] { "press 0 StartMenu", "wait 0.1" });
            return commands.ToArray();
        }

        [Fact]
        public void OnlineOptionsShowsTheProfileKeepsHostingLockedAndLogsOut()
        {
            var game = OnlineOptions();
            Assert.Equal(SaveManager.tagSetting, Text(Content + "Panel_Left/Panel_Tag/T_Tag"));
            Assert.Single(Object.FindObjectsOfType<UI_PlayerPreview>());
            Assert.True(Game.Active(Content + "Panel_Right/Panel_Demo/Panel_Locked"));
            Assert.False(Game.Active(Content + "Panel_Right/Panel_Demo/Panel_Waiting"));
            Assert.Equal("0 HOURS REMAINING", Text(Content + "Panel_Right/Panel_Demo/Panel_Locked/T_Message"));
            Assert.Equal(Color.grey, Game.Object(Content + "Panel_Right/B_CreateLobby").GetComponent<Image>().color);
            // The grey Create Lobby does nothing when clicked: the screen stays and no Bolt
            // session starts. That is why the hosting tests call NetworkStartup themselves.
            game.Do("click " + Content + "Panel_Right/B_CreateLobby", "wait 1");
            Assert.True(Game.Active(Menus + "OnlineOptions"));
            Assert.False(BoltNetwork.isRunning);

            game.Do("click " + Content + "Panel_Left/B_ProfileOptions", "wait 0.2");
            Assert.Equal(MenuOverlayState.ProfileOptions, MenuManager.overlayState);
            game.Do("press 0 Back", "wait 0.2");
            Assert.Equal(MenuOverlayState.None, MenuManager.overlayState);
            Assert.True(Game.Active(Menus + "OnlineOptions"));

            // Back on a later visit, a tag typed in the profile shows here.
            game.Do("press 0 Back", "wait 0.2", "click " + Menus + "MainMenu/Panel/ButtonContainer/B_Online", "wait 0.5", "click " + Content + "Panel_Left/B_ProfileOptions", "wait 0.2");
            // Three steps down in the profile, then the Selects, StartMenu and Back that follow,
            // leave the tag set to "A". The OnlineOptions label must show it as well once the
            // profile closes.
            for (int i = 0; i < 3; i++) game.Do("axis 0 UIVertical -1", "wait 0.1", "axis 0 UIVertical 0", "wait 0.1");
            game.Do("press 0 Select", "wait 0.1", "press 0 Select", "wait 0.1", "press 0 StartMenu", "wait 0.2", "press 0 Back", "wait 0.2");
            Assert.Equal("A", SaveManager.tagSetting);
            Assert.Equal("A", Text(Content + "Panel_Left/Panel_Tag/T_Tag"));

            bool loggedOut = false;
            // The handler is subscribed before the Logout click so it sees the event. It is never
            // removed, so it stays attached to the static event after the test.
            EventManager.PlayerLoggedOutEvent += () => loggedOut = true;
            game.Do("click " + Content + "Panel_Left/B_Logout", "wait 0.5");
            Assert.True(loggedOut);
            Assert.True(Game.Active(Menus + "MainMenu"));
            Assert.Empty(Object.FindObjectsOfType<UI_PlayerPreview>());
            Game.NoErrors();
        }

        [Fact]
        public void CreateLobbyHostsAndBackLeavesThroughTheModal()
        {
            var game = Hosted();
            Assert.True(BoltNetwork.isServer);
            Assert.True(Game.Active(Menus + "OnlineLobby"));
            Assert.Equal(SaveManager.tagSetting + "'S LOBBY", Text(Summary + "LobbyName/T_Setting"));
            Assert.Equal(SaveManager.tagSetting, Text(Lobby + "PlayerSlots/Slot0/Container/T_Tag"));
            Assert.True(Game.Active(Lobby + "Panel_LobbyMessage"));

            // Back from a hosted lobby does not leave at once; it opens a confirmation modal
            // first.
            string shown = game.Do("click " + Nav + "Nav_Back", "wait 0.2", "show");
            Assert.Contains("Modal/Panel/T_Message: Leaving will kick everyone and shut down the lobby.", shown);
            // B_Left dismisses the modal and keeps the server running. B_Right, on the next visit,
            // shuts the session down and returns to the main menu.
            game.Do("click Modal/Panel/B_Left", "wait 0.2");
            Assert.True(BoltNetwork.isServer);
            game.Do("click " + Nav + "Nav_Back", "wait 0.2", "click Modal/Panel/B_Right", "wait 0.5");
            Assert.False(BoltNetwork.isRunning);
            Assert.True(Game.Active(Menus + "MainMenu"));
            Assert.False(Game.Active("Modal/Panel"));

            // A second lobby follows its own GameManager: the screens let go of the first one at shutdown.
            game.Do("click " + Menus + "MainMenu/Panel/ButtonContainer/B_Online", "wait 0.5");
            NetworkManager.NetworkStartup(NetworkState.Server);
            game.Do("wait 1");
            // The name is set on the new session's state. The summary label updates only if the
            // lobby screen follows the second GameManager.
            Match.lobbyName = "SECOND";
            game.Do("wait 0.1");
            Assert.Equal("SECOND", Text(Summary + "LobbyName/T_Setting"));
            Game.NoErrors();
        }

        [Fact]
        public void LobbyBrowserFindsNoHostAndALostConnectionShowsDisconnected()
        {
            var game = OnlineOptions();
            game.Do("click " + Content + "Panel_Mid/B_LobbyBrowser", "wait 0.5");
            // The browser starts a client session. No GameManager exists before joining a lobby,
            // so the Match property would fail here.
            Assert.True(BoltNetwork.isClient);
            Assert.True(Game.Active(Menus + "LobbyBrowser"));
            Assert.Empty(BoltNetwork.SessionList);
            Assert.True(GameManager.instance == null);

            // What Bolt reports to a client whose connection to the lobby drops.
            NetworkManager.Instance.Disconnected(new BoltConnection());
            // After the disconnect report, the session is stopped, the main menu is shown, and a
            // modal explains the loss.
            string shown = game.Do("wait 0.2", "show");
            Assert.False(BoltNetwork.isRunning);
            Assert.True(Game.Active(Menus + "MainMenu"));
            Assert.Contains("Modal/Panel/T_Title: DISCONNECTED", shown);
            Assert.Contains("Modal/Panel/T_Message: THE CONNECTION TO THE LOBBY WAS LOST.", shown);
            game.Do("click Modal/Panel/B_Right", "wait 0.2");
            Assert.False(Game.Active("Modal/Panel"));

            // A kicked client's connection carries the token that the host's kick sent.
            game.Do("click " + Menus + "MainMenu/Panel/ButtonContainer/B_Online", "wait 0.5", "click " + Content + "Panel_Mid/B_LobbyBrowser", "wait 0.5");
            var kicked = new BoltConnection();
            // Disconnecting with the token before reporting it gives the handler the "Kicked"
            // data, which selects the kick message instead of the plain lost-connection one.
            kicked.Disconnect(new DisconnectToken { data = "Kicked" });
            NetworkManager.Instance.Disconnected(kicked);
            Assert.Contains("Modal/Panel/T_Message: YOU WERE KICKED FROM THE LOBBY.", game.Do("wait 0.2", "show"));
            Game.NoErrors();
        }

        [Fact]
        public void LobbyBrowserSaysNoLobbyFoundAndBackEndsTheClientSession()
        {
            var game = OnlineOptions();
            string shown = game.Do("click " + Content + "Panel_Mid/B_LobbyBrowser", "wait 0.5", "show");
            Assert.Contains(Menus + "LobbyBrowser/Panel_Main/T_NoLobbies: NO LOBBIES FOUND", shown);
            // Back from the browser ends the client session rather than only closing the screen.
            game.Do("press 0 Back", "wait 0.2");
            Assert.False(BoltNetwork.isRunning);
            Assert.True(Game.Active(Menus + "MainMenu"));
            Game.NoErrors();
        }

        [Fact]
        public void LobbySlotsSwapPublishMapAndStartCountdownIntoTheMatch()
        {
            var game = Hosted();
            Assert.Equal(6, Match.maxPlayers);
            for (int i = 0; i < 6; i++) Assert.True(UI_OnlineLobby.playerSlots[i].slotEnabled);
            // In FFA all six player slots are on, but the team-swap slot stays off.
            Assert.False(SlotOn(UI_OnlineLobbySlots.TeamSwap));
            Assert.Equal("CLASSIC", Text(Lobby + "Panel_Main/Panel_Content/ColumnContainer/LeftColumn/GameMode/T_Setting"));
            Assert.Equal("FFA", Text(Summary + "Teams/T_Setting"));

            game.Do("press 0 SwapTeams", "wait 0.2");
            // SwapTeams does nothing in FFA, so the host stays in slot 0.
            Assert.Equal(0, PlayerSlot());

            game.Do("click " + Summary + "SBI_Map", "press 0 SliderRight", "wait 0.1");
            // One SliderRight step on the map selector leaves the environment index at 2.
            Assert.Equal(2, Match.environment);

            game.Do("press 0 PublishLobby", "wait 0.2");
            Assert.True(NetworkManager._hostedLobbyPublished);
            Assert.False(Game.Active(Lobby + "Panel_LobbyMessage"));
            // After publishing, the lobby message is hidden and the publish button is disabled, so
            // publishing cannot be repeated.
            Assert.False(Game.Object(Nav + "Nav_PublishLobby").GetComponent<UI_Button>().interactable);

            string shown = game.Do("press 0 StartMenu", "wait 0.2", "show");
            Assert.Contains("Modal/Panel/T_Message: LOBBY MUST HAVE AT LEAST 2 PLAYERS.", shown);
            game.Do("click Modal/Panel/B_Right", "wait 0.2");
            // The mode is set on the state directly. The short wait lets the label read DODGEBOMB
            // before Start checks it against FFA.
            Match.gameMode = (int)GameMode.Dodgebomb;
            shown = game.Do("wait 0.1", "press 0 StartMenu", "wait 0.2", "show");
            Assert.Contains("LeftColumn/GameMode/T_Setting: DODGEBOMB", shown);
            Assert.Contains("Modal/Panel/T_Message: GAMEMODE DODGEBOMB IS NOT COMPATIBLE WITH TEAM SETTING FFA.", shown);
            game.Do("click Modal/Panel/B_Right", "wait 0.2");
            // Classic is restored so the countdown below does not depend on the mode check.
            Match.gameMode = (int)GameMode.Classic;

            // The event that Start sends once its check passes (no second player can join this host).
            LobbyCountdownEvent.Create().Send();
            game.Do("wait 0.5");
            // The timer counts down by seconds: it shows 5 half a second in and 3 after 2.5
            // seconds, and by about ten seconds the match scene has loaded with the host's player.
            Assert.Equal("5", Text(Lobby + "Panel_Timer/Text_Timer"));
            game.Do("wait 2");
            Assert.Equal("3", Text(Lobby + "Panel_Timer/Text_Timer"));
            game.Do("wait 8");
            Assert.Equal("City", Engine.activeScene);
            Assert.Contains("player 0 GamePlayer(Clone)", game.Do("show"));
            Game.NoErrors();
        }

        [Fact]
        public void LobbyOptionsSetNamePasswordAndTeamsThenLockOnPublish()
        {
            var game = Hosted();
            game.Do("click " + Summary + "B_LobbyOptions", "wait 0.2");
            Assert.True(Game.Active(Menus + "OnlineLobbyOptions"));

            game.Do("click " + Settings + "Panel_Left/B_LobbyName");
            Assert.True(UI_VirtualKeyboard.isOpen);
            game.Do(Type(2));
            Assert.False(UI_VirtualKeyboard.isOpen);
            // The name typed on the keyboard reaches both the shared lobby state and the network
            // manager's hosted lobby name.
            Assert.Equal("BC", Match.lobbyName);
            Assert.Equal("BC", NetworkManager._hostedLobbyName);

            game.Do("click " + Settings + "Panel_Left/SB_LobbyType", "press 0 SliderRight", "wait 0.1");
            game.Do("click " + Settings + "Panel_Mid/SB_MaxPlayers", "press 0 SliderLeft", "wait 0.1", "press 0 SliderLeft", "wait 0.1");
            game.Do("click " + Settings + "Panel_Mid/SB_Teams", "press 0 SliderRight", "wait 0.1");
            // Two SliderLeft steps take the player limit from 6 to 4, and one SliderRight step
            // switches the team setting from FFA to TEAM.
            Assert.Equal(4, Match.maxPlayers);
            Assert.Equal((int)TeamSetting.TEAM, Match.teamSetting);

            // The player listing shows the local player; a kick reaches no connection here, so the player stays.
            string shown = game.Do("click " + Settings + "Panel_Right/Players/Slot0", "wait 0.1", "show");
            Assert.Contains("Modal/Panel/T_Message: ARE YOU SURE YOU WANT TO KICK " + SaveManager.tagSetting + "?", shown);
            game.Do("click Modal/Panel/B_Right", "wait 0.2");
            // Confirming the kick leaves the count at 1, because the local player has no
            // connection to drop.
            Assert.Equal(1, LobbyPlayerRegistry.instance.state.lobbyPlayerCount);

            game.Do("click " + LobbyOptions + "Navigation/Anchor/Nav_Next", "wait 0.2");
            Assert.True(Game.Active(Menus + "OnlineLobby"));
            Assert.Equal("PRIVATE", Text(Summary + "LobbyType/T_Setting"));
            Assert.Equal("4", Text(Summary + "MaxPlayers/T_Setting"));
            Assert.Equal("TEAMS", Text(Summary + "Teams/T_Setting"));
            Assert.True(SlotOn(UI_OnlineLobbySlots.Red1) && SlotOn(UI_OnlineLobbySlots.Blue1) && SlotOn(UI_OnlineLobbySlots.TeamSwap));
            // With 4 players in teams, only the first two slots of each colour are on, and the
            // team-swap slot appears.
            Assert.False(SlotOn(UI_OnlineLobbySlots.Red2) || SlotOn(UI_OnlineLobbySlots.Blue2));

            shown = game.Do("press 0 PublishLobby", "wait 0.2", "show");
            Assert.Contains("Modal/Panel/T_Message: LOBBY TYPE IS PRIVATE, BUT NO PASSWORD WAS SET.", shown);
            // A private lobby without a secret cannot be published; the modal explains why, and
            // the flag stays false.
            Assert.False(NetworkManager._hostedLobbyPublished);
            game.Do("click Modal/Panel/B_Right", "wait 0.2");

            game.Do("click " + Summary + "B_LobbyOptions", "wait 0.2", "click " + Settings + "Panel_Left/B_LobbySecret");
            game.Do(Type(1));
            Assert.Equal("B", NetworkManager._hostedLobbySecret);
            game.Do("press 0 StartMenu", "wait 0.2", "press 0 PublishLobby", "wait 0.2");
            // Once the one-letter secret "B" is set, publishing succeeds.
            Assert.True(NetworkManager._hostedLobbyPublished);

            game.Do("click " + Summary + "B_LobbyOptions", "wait 0.2");
            // After publishing, the team slider is disabled and the secret button is not
            // interactable. The SliderLeft press that follows therefore leaves the setting at
            // TEAM.
            Assert.False(Game.Object(Settings + "Panel_Mid/SB_Teams").GetComponent<UI_SliderButton>().enabled);
            Assert.False(Game.Object(Settings + "Panel_Left/B_LobbySecret").GetComponent<UI_Button>().interactable);
            game.Do("click " + Settings + "Panel_Mid/SB_Teams", "press 0 SliderLeft", "wait 0.1");
            Assert.Equal((int)TeamSetting.TEAM, Match.teamSetting);
            Game.NoErrors();
        }

        [Fact]
        public void TeamSwapMovesToAFreeSlotOfTheOtherTeamOnlyWithTeams()
        {
            var game = Hosted();
            // The team setting is switched on the state directly, and the short wait lets the
            // host's slot move to Red0.
            Match.teamSetting = (int)TeamSetting.TEAM;
            game.Do("wait 0.1");
            Assert.Equal((int)UI_OnlineLobbySlots.Red0, PlayerSlot());

            game.Do("click " + Nav + "Nav_SwapTeams", "wait 0.2");
            Assert.Equal((int)UI_OnlineLobbySlots.Blue0, PlayerSlot());
            Assert.Equal((int)Team.BLUE, LobbyPlayerRegistry.lobbyPlayers[0].state.teamId);
            // The host's card moves with the swap, from the Slot0 container to the Slot3
            // container.
            Assert.False(Game.Active(Lobby + "PlayerSlots/Slot0/Container"));
            Assert.True(Game.Active(Lobby + "PlayerSlots/Slot3/Container"));

            // The SwapTeams input works like the navigation button and swaps back to Red0.
            game.Do("press 0 SwapTeams", "wait 0.2");
            Assert.Equal((int)UI_OnlineLobbySlots.Red0, PlayerSlot());
            Game.NoErrors();
        }

        [Fact]
        public void PerformanceOverlayShowsTheHostPing()
        {
            var game = Hosted();
            string shown = game.Do("wait 5", "show");
            // After five seconds the host-ping entry reads 0, and the state's hstpng value is 0 as
            // well. The plain ping label stays empty on the host.
            Assert.Contains("PerformanceStats/Anchor_TopLeft/Container/HSTPNG/T_HSTPNG: HST PNG: 0", shown);
            Assert.Equal(0, Match.hstpng);
            Assert.Equal("", Text("PerformanceStats/Anchor_TopLeft/Container/PNG/T_PNG"));
            Game.NoErrors();
        }
    }
}
