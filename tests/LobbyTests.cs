/*
 * The tests drive the local lobby screens through the host's press, axis, click and show commands,
 * then check the results in three places: the lobby registry's slots, each LobbyPlayer's state,
 * the GameManager's match settings, and UI objects found by path. Every test builds a fresh Game
 * through LocalLobby, so slots, options and save data start from their defaults. The tests cover
 * pads joining and leaving, CPUs, widget edits saved to the profile, match options, the modal for
 * modes without CPUs, team balancing and map selection, in the order the screens appear.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace balmy.Tests
{
    // The local lobby and match setup: from the main menu's Local to map selection's Select.
    public class LobbyTests
    {
        const string Menus = "MenuManager/AbsoluteMenus/";
        const string Lobby = Menus + "LocalLobby/";
        /// <summary>
        /// Callers append a slot number and a child, so Panels + "0/Panel_Join" names the join
        /// panel of slot 0.
        /// </summary>
        const string Panels = Lobby + "panelLobbyPlayerList/panelLobbyPlayer";
        const string Options = Menus + "MatchOptions/Panel_Main/Panel_Content/Panel_Options/";
        /// <summary>
        /// TeamMenu is the screen itself for Active checks; Teams, with its trailing slash,
        /// prefixes paths inside it, and MapMenu and Maps are split the same way.
        /// </summary>
        const string TeamMenu = Menus + "GameModeTeamSelection", Teams = TeamMenu + "/";
        const string MapMenu = Menus + "LocalLobbyMapSelection", Maps = MapMenu + "/";

        // A game started into the local lobby with player 1 (pad 0) joined; _setup runs on the main menu.
        static Game LocalLobby(System.Action _setup = null)
        {
            var game = new Game();
            // Running _setup before the Local click means save settings such as an unlocked skin
            // are already in place when the lobby widgets are built.
            _setup?.Invoke();
            game.Do("click " + Menus + "MainMenu/Panel/ButtonContainer/B_Local", "wait 1");
            return game;
        }

        static ILobbyPlayerRegistryState Roster { get { return LobbyPlayerRegistry.instance.state; } }

        /// <summary>
        /// An empty slot gives null here, which the roster test checks for slot 3 after its pad
        /// leaves.
        /// </summary>
        static LobbyPlayer Player(int _slot) { return LobbyPlayerRegistry.lobbyPlayers[_slot]; }

        static IGameManagerState Match { get { return GameManager.instance.state; } }

        // Moves a pad's focus in a lobby widget: a tilt of UIVertical and back.
        static string[] Down(int _pad) { return new[] { "axis " + _pad + " UIVertical -1", "wait 0.1", "axis " + _pad + " UIVertical 0", "wait 0.1" }; }

        [Fact]
        public void LocalLobbyJoinsPadsAddsAndRemovesCpusAndLeaves()
        {
            var game = LocalLobby();
            Assert.True(Game.Active(Menus + "LocalLobby"));
            Assert.True(Game.Active(Panels + "0/LobbyPlayerWidget(Clone)"));
            Assert.False(Game.Active(Panels + "0/Panel_Join"));

            // Pad 1 takes slot 1 and the CPU takes slot 5, the highest free slot, so the count is
            // player 1, pad 1 and the CPU.
            game.Do("press 1 StartMenu", "wait 0.1", "press 0 AddCPU", "wait 0.5");
            Assert.True(Game.Active(Panels + "1/LobbyPlayerWidget(Clone)"));
            Assert.True(Game.Active(Panels + "5/LobbyDroneWidget(Clone)"));
            Assert.Equal(3, Roster.lobbyPlayerCount);

            // The navigation button removes the CPU just as the AddCPU and RemoveCPU presses do,
            // and slot 5 shows its join panel again.
            game.Do("click " + Lobby + "Navigation/Anchor/Nav_RemoveCPU", "wait 0.5");
            Assert.Equal(2, Roster.lobbyPlayerCount);
            Assert.True(Game.Active(Panels + "5/Panel_Join"));

            // A CPU removed at once after its add goes too.
            game.Do("press 0 AddCPU", "press 0 RemoveCPU", "wait 0.5");
            // No wait separates the two presses here, so the add and the remove are handled before
            // the count is read.
            Assert.Equal(2, Roster.lobbyPlayerCount);
            Assert.False(Game.Active(Panels + "5/LobbyDroneWidget(Clone)"));

            // StartMenu goes forward to match options. Two Backs return through the lobby to the
            // main menu, and leaving the lobby stops the Bolt network.
            game.Do("press 0 StartMenu", "wait 0.5");
            Assert.True(Game.Active(Menus + "MatchOptions"));
            game.Do("click " + Menus + "MatchOptions/Navigation/Anchor/Nav_Back", "wait 0.5");
            game.Do("click " + Lobby + "Navigation/Anchor/Nav_Back", "wait 0.5");
            Assert.True(Game.Active(Menus + "MainMenu"));
            Assert.False(BoltNetwork.isRunning);
            Game.NoErrors();
        }

        [Fact]
        public void RosterGivesHumansTheirPadsSlotAndCpusTheHighestFreeAndFreesItOnLeave()
        {
            var game = LocalLobby();
            // Pad 3 takes its own slot, 3. The two CPUs take 5 and then 4, filling downward from
            // the top.
            game.Do("press 3 StartMenu", "press 0 AddCPU", "wait 0.1", "press 0 AddCPU", "wait 0.5");

            // Expected: player 1 in slot 0, pad 3 in slot 3, CPUs in slots 4 and 5; slots 1 and 2
            // stay empty.
            Assert.Equal(new[] { true, false, false, true, true, true }, new[] { 0, 1, 2, 3, 4, 5 }.Select(i => Roster.lobbyPlayers[i].slotFilled));
            Assert.Equal(SaveManager.tagSetting, Player(0).state.tag);
            // Tags come from the slot: a pad in slot 3 is P4, and CPUs in slots 4 and 5 are AI5
            // and AI6. Player 1 takes the tag saved in the profile.
            Assert.Equal("P4", Player(3).state.tag);
            Assert.True(Player(5).token.isAI);
            Assert.Equal("AI6", Player(5).state.tag);
            Assert.Equal("AI5", Player(4).state.tag);
            // Each present player starts on the team numbered like its slot; empty slots are
            // skipped.
            for (int i = 0; i < 6; i++)
                if (Player(i) != null) Assert.Equal(i, Player(i).state.teamId);

            // Back from pad 3 empties slot 3, so the count drops from 4 to 3.
            game.Do("press 3 Back", "wait 0.5");
            Assert.False(Roster.lobbyPlayers[3].slotFilled);
            Assert.Null(Player(3));
            Assert.Equal(3, Roster.lobbyPlayerCount);
            Assert.True(Game.Active(Panels + "3/Panel_Join"));

            // A pad joining takes its own slot even after CPUs came.
            game.Do("press 2 StartMenu", "wait 0.5");
            Assert.Equal(2, Player(2).state.playerMatchId);
            Game.NoErrors();
        }

        [Fact]
        public void AtMostSixPlayersAndCpusFillFromSlotFiveDown()
        {
            var game = LocalLobby();
            // Seven adds with five free slots: the last two do nothing and the count stays at 6.
            for (int i = 0; i < 7; i++) game.Do("press 0 AddCPU", "wait 0.1");
            game.Do("wait 0.5");
            Assert.Equal(6, Roster.lobbyPlayerCount);
            for (int i = 1; i < 6; i++) Assert.True(Player(i).token.isAI);

            // No slot is left for a pad; RemoveCPU frees the lowest CPU slot, which the pad then takes.
            game.Do("press 1 StartMenu", "wait 0.5");
            // With every slot taken, pad 1's join leaves slot 1 with its CPU.
            Assert.True(Player(1).token.isAI);
            // RemoveCPU empties slot 1, the lowest CPU slot. Pad 1 then joins there, bringing the
            // count back to 6.
            game.Do("press 0 RemoveCPU", "wait 0.5", "press 1 StartMenu", "wait 0.5");
            Assert.False(Player(1).token.isAI);
            Assert.Equal(6, Roster.lobbyPlayerCount);
            Game.NoErrors();
        }

        [Fact]
        public void WidgetsSetSkinTagAndTeamFromTheirOwnPadAndSavePlayerOnesChoice()
        {
            // Unlocking Robo in the profile before the lobby opens puts it one step below the
            // first entry in the skin list.
            var game = LocalLobby(() => SaveManager.skinsBodyUnlocked.Add("Robo"));
            game.Do("press 1 StartMenu", "press 0 AddCPU", "wait 0.5");

            // Player 1: SKIN, down to Robo, select.
            game.Do("press 0 Select", "wait 0.1");
            game.Do(Down(0));
            game.Do("press 0 Select", "wait 0.1");
            Assert.Equal("Robo", Player(0).state.skinBodyName);
            // The saved index 1 matches Robo's place in that list, and the next line checks it was
            // written to the save file in the test's own folder.
            Assert.Equal(1, SaveManager.skinBodySetting);
            Assert.Contains("\"skinBody\":1", File.ReadAllText(Application.persistentDataPath + "/SaveData.json"));

            // Player 1: down to TAG, type "AB" on the keyboard, accept.
            game.Do(Down(0)); game.Do(Down(0)); game.Do(Down(0));
            // The first Select opens TAG and the second types the keyboard's first key; one step
            // right and a third Select types the next key, and StartMenu accepts.
            game.Do("press 0 Select", "wait 0.1", "press 0 Select", "wait 0.1", "axis 0 UIHorizontal 1", "wait 0.1", "axis 0 UIHorizontal 0",
                "press 0 Select", "wait 0.1", "press 0 StartMenu", "wait 0.2");
            Assert.Equal("AB", Player(0).state.tag);
            Assert.Equal("AB", SaveManager.tagSetting);

            // Player 2 (pad 1): TEAM (fifth), down one team from YELLOW; the profile keeps player 1's choice.
            for (int i = 0; i < 4; i++) game.Do(Down(1));
            // Four steps down from the top reach TEAM. Select opens it, one more step down picks
            // the next team, and the second Select sets it.
            game.Do("press 1 Select", "wait 0.1");
            game.Do(Down(1));
            game.Do("press 1 Select", "wait 0.2");
            Assert.Equal(2, Player(1).state.teamId);
            // Pad 1's edit leaves the profile's tag as player 1 set it, since only player 1's
            // choices are saved.
            Assert.Equal("AB", SaveManager.tagSetting);

            // Pad 0 moves to the CPU's widget and sets its team, up one from ORANGE.
            game.Do("press 0 SliderRight", "wait 0.1", "press 0 Select", "wait 0.1", "axis 0 UIVertical 1", "wait 0.1", "axis 0 UIVertical 0", "press 0 Select", "wait 0.2");
            // SliderRight moves pad 0's focus onto the CPU's widget; one step up from team 5 gives
            // 4.
            Assert.Equal(4, Player(5).state.teamId);
            game.Do(Down(0));
            game.Do("press 0 Select", "wait 0.1", "press 0 Select", "wait 0.1", "press 0 StartMenu", "wait 0.2");
            // Two Selects type one key and StartMenu accepts, so the CPU's tag becomes the single
            // letter A.
            Assert.Equal("A", Player(5).state.tag);
            // Editing the CPU's widget leaves player 1's own skin as it was.
            Assert.Equal("Robo", Player(0).state.skinBodyName);
            Game.NoErrors();
        }

        [Fact]
        public void MatchOptionsWriteEachSettingToTheGameManager()
        {
            var game = LocalLobby();
            game.Do("click " + Lobby + "Navigation/Anchor/Nav_Next", "wait 0.5");
            Assert.True(Game.Active(Menus + "MatchOptions"));

            game.Do("click " + Options + "Panel_Left/SB_Victory");
            for (int i = 1; i <= 4; i++)
            {
                game.Do("press 0 SliderRight", "wait 0.1");
                // The setting stops at 3, so the fourth right press (i = 4) leaves it at Min(4, 3)
                // = 3.
                int setting = System.Math.Min(i, 3);
                Assert.Equal(setting, Match.medalsForVictorySetting);
                // Each setting maps through BomsyData's table to the medal count the GameManager
                // uses.
                Assert.Equal(BomsyData.medalsForVictorySettings[setting], Match.medalsForVictory);
            }
            game.Do("click " + Options + "Panel_Left/SB_TimeLimit", "press 0 SliderRight", "wait 0.1");
            Assert.Equal(BomsyData.timelimitSettings[1], Match.timeLimit);
            game.Do("click " + Options + "Panel_Mid/SB_ItemModifier", "press 0 SliderLeft", "wait 0.1");
            Assert.Equal(BomsyData.itemModifierSettings[0], Match.itemModifier);
            game.Do("click " + Options + "Panel_Mid/SB_ItemSet", "press 0 SliderRight", "wait 0.1");
            Assert.Equal(1, Match.itemSetSetting);
            Assert.True(Game.Object(Options + "Panel_Mid/Panel_ItemButtons/Button_Item0").GetComponent<UI_ItemButton>().enabled);

            // An item's count runs 0-12 and wraps both ways.
            game.Do("click " + Options + "Panel_Mid/Panel_ItemButtons/Button_Item1");
            // Two lefts reaching 12 means the count started at 1: 1, then 0, then wraps to 12; one
            // right then wraps 12 to 0.
            game.Do("press 0 SliderLeft", "wait 0.1", "press 0 SliderLeft", "wait 0.1");
            Assert.Equal(12, Match.itemCountBase[1]);
            game.Do("press 0 SliderRight", "wait 0.1");
            Assert.Equal(0, Match.itemCountBase[1]);

            game.Do("click " + Options + "Panel_Right/SB_Comeback", "press 0 SliderRight", "wait 0.1");
            // One step right from the default turns the comeback system off, and one step left on
            // friendly fire turns it on.
            Assert.False(Match.comebackSystemEnabled);
            game.Do("click " + Options + "Panel_Right/SB_FriendlyFire", "press 0 SliderLeft", "wait 0.1");
            Assert.True(Match.friendlyFireEnabled);

            // Dodgebomb turns items off and forces comeback off; Next goes to team selection.
            game.Do("click " + Options + "Panel_Right/SB_Comeback", "press 0 SliderLeft", "wait 0.1");
            // The comeback slider is moved back first, so the next checks show that Dodgebomb
            // itself forces comeback to setting 1 (off) and disables the item set slider.
            game.Do("click " + Options + "Panel_Left/SB_GameType", "press 0 SliderRight", "wait 0.2");
            Assert.Equal((int)GameMode.Dodgebomb, Match.gameMode);
            Assert.Equal(1, Match.comebackSystemSetting);
            Assert.False(Match.comebackSystemEnabled);
            Assert.False(Game.Object(Options + "Panel_Mid/SB_ItemSet").GetComponent<UI_SliderButton>().enabled);
            game.Do("press 0 StartMenu", "wait 0.2");
            Assert.True(Game.Active(Menus + "GameModeTeamSelection"));
            Game.NoErrors();
        }

        [Fact]
        public void ModesWithoutCpusAskThroughTheModalContinueRemovesCpusCancelGoesBackToClassic()
        {
            var game = LocalLobby();
            game.Do("press 1 StartMenu", "press 0 AddCPU", "wait 0.1", "press 0 AddCPU", "wait 0.5", "press 0 StartMenu", "wait 0.5");

            // Options open with the game type slider focused, and changing it while CPUs are
            // present raises the modal; show returns the screen text that the next line searches.
            game.Do("press 0 SliderRight", "wait 0.2");
            Assert.Contains("INCOMPATIBLE WITH AI", game.Do("show"));
            // The right button continues: both CPUs are removed, leaving player 1 and pad 1 (count
            // 2), and the mode is set.
            game.Do("click Modal/Panel/B_Right", "wait 0.5");
            Assert.Equal(2, Roster.lobbyPlayerCount);
            Assert.False(Player(1).token.isAI);
            Assert.Equal((int)GameMode.Dodgebomb, Match.gameMode);

            // Back in the lobby with a CPU again, the options ask at once; Cancel sets Classic.
            game.Do("press 0 Back", "wait 0.3", "press 0 AddCPU", "wait 0.5", "press 0 StartMenu", "wait 0.5");
            // Dodgebomb was kept from before, so opening options with a CPU back raises the modal
            // at once.
            Assert.Contains("INCOMPATIBLE WITH AI", game.Do("show"));
            game.Do("click Modal/Panel/B_Left", "wait 0.5");
            // The left button cancels: the mode falls back to Classic and the CPU stays, so the
            // count is 3.
            Assert.Equal((int)GameMode.Classic, Match.gameMode);
            Assert.Equal(3, Roster.lobbyPlayerCount);
            Game.NoErrors();
        }

        [Fact]
        public void TeamSelectionTakesThreeATeamAndBalancesTheRandomOnes()
        {
            var game = LocalLobby();
            // Five pads join, giving six humans.
            game.Do("press 1 StartMenu", "press 2 StartMenu", "press 3 StartMenu", "press 4 StartMenu", "press 5 StartMenu", "wait 0.5");
            game.Do("press 0 StartMenu", "wait 0.3", "press 0 SliderRight", "wait 0.2", "press 0 StartMenu", "wait 0.3");
            Assert.True(Game.Active(TeamMenu));
            // All six start on team 5, the random middle column that shows a selector in slot 2.
            for (int i = 0; i < 6; i++) Assert.Equal(5, Player(i).state.teamId);
            Assert.True(Game.Active(Teams + "Panel_Main/Panel_Content/Panel_Mid/SlotContainer/Slot2/UI_PlayerTeamSelector(Clone)"));

            // Pads 0-3 go left to Red; the fourth finds it full. Pad 4 goes right to Blue, then back to Random.
            for (int pad = 0; pad < 4; pad++) game.Do("press " + pad + " SliderLeft", "wait 0.1");
            game.Do("press 4 SliderRight", "wait 0.1", "press 4 SliderLeft", "wait 0.1");
            Assert.Equal(new[] { 0, 0, 0, 5, 5, 5 }, new[] { 0, 1, 2, 3, 4, 5 }.Select(i => Player(i).state.teamId));
            Assert.True(Game.Active(Teams + "Panel_Main/Panel_Content/Panel_Left/SlotContainer/Slot2/UI_PlayerTeamSelector(Clone)"));
            // The third slot indicator is fully opaque when Red's three places are filled.
            Assert.Equal(1f, Game.Object(Teams + "Panel_Main/Panel_Content/Panel_Left/SlotsIndicator/Slot2").GetComponent<UnityEngine.UI.Image>().color.a);

            // Pad 2 leaves Red; pads 3 and 4 press left at once, both see a free place and join: Red shows full, and back.
            game.Do("press 2 SliderRight", "wait 0.1");
            // Both presses are fed before the next wait advances the game, so each pad sees Red's
            // freed place at the same moment.
            Rewired.ReInput.Feed.Press(3, "SliderLeft"); Rewired.ReInput.Feed.Press(4, "SliderLeft");
            game.Do("wait 0.1");
            // The indicator still shows Red full after both pads joined.
            Assert.Equal(1f, Game.Object(Teams + "Panel_Main/Panel_Content/Panel_Left/SlotsIndicator/Slot2").GetComponent<UnityEngine.UI.Image>().color.a);
            // Pads 3 and 4 leave and pad 2 returns, restoring Red to slots 0, 1 and 2.
            game.Do("press 3 SliderRight", "press 4 SliderRight", "wait 0.1", "press 2 SliderLeft", "wait 0.1");

            // Next puts the random ones into the smaller team.
            game.Do("click " + Teams + "Navigation/Anchor/Nav_Next", "wait 0.2");
            // The three random players all go to team 3, the empty side, giving three and three.
            Assert.Equal(new[] { 0, 0, 0, 3, 3, 3 }, new[] { 0, 1, 2, 3, 4, 5 }.Select(i => Player(i).state.teamId));
            Assert.True(Game.Active(MapMenu));

            // Back, everyone is random again; Next balances them three and three.
            game.Do("press 0 Back", "wait 0.2");
            Assert.True(Game.Active(TeamMenu));
            game.Do("click " + Teams + "Navigation/Anchor/Nav_Next", "wait 0.2");
            // With six random players, Next splits them between teams 0 and 3, three each.
            Assert.Equal(3, new[] { 0, 1, 2, 3, 4, 5 }.Count(i => Player(i).state.teamId == 0));
            Assert.Equal(3, new[] { 0, 1, 2, 3, 4, 5 }.Count(i => Player(i).state.teamId == 3));
            Game.NoErrors();
        }

        // Match options keep their settings over Next and Back. A second local session sets its screens up again: the join
        // panels, match options on its new GameManager, team selection on its LobbyPlayers, one who joined late too.
        [Fact]
        public void ASecondVisitKeepsTheOptionsAndASecondSessionSetsTheScreensUpAgain()
        {
            // show lists a button's value after its path, so the check compares this prefix with a
            // bracketed count.
            string item3 = "button " + Options + "Panel_Mid/Panel_ItemButtons/Button_Item3 ";
            string[] dodgebomb = { "click " + Options + "Panel_Left/SB_GameType", "press 0 SliderRight", "wait 0.2", "press 0 StartMenu", "wait 0.3" };
            var game = LocalLobby();
            game.Do("press 1 StartMenu", "press 3 StartMenu", "wait 0.3", "press 0 StartMenu", "wait 0.3", "click " + Options + "Panel_Mid/SB_ItemSet", "press 0 SliderRight", "wait 0.1");
            game.Do("click " + Options + "Panel_Mid/Panel_ItemButtons/Button_Item3", "press 0 SliderRight", "wait 0.1", "press 0 StartMenu", "wait 0.3", "press 0 Back", "wait 0.3");
            // One right press from the count of 1 gives [2], and it survives the trip to team
            // selection and Back.
            Assert.Contains(item3 + "[2]", game.Do("show"));
            game.Do(dodgebomb);
            // Two Backs reach the lobby, and its Back leaves for the main menu, ending the first
            // session.
            game.Do("press 0 Back", "wait 0.3", "press 0 Back", "wait 0.3", "click " + Lobby + "Navigation/Anchor/Nav_Back", "wait 0.5");

            game.Do("click " + Menus + "MainMenu/Panel/ButtonContainer/B_Local", "wait 1");
            // The second session shows join panels again for the slots pads 1 and 3 had held.
            Assert.True(Game.Active(Panels + "1/Panel_Join") && Game.Active(Panels + "3/Panel_Join"));
            game.Do("press 1 StartMenu", "press 3 StartMenu", "wait 0.3", "press 0 StartMenu", "wait 0.3");
            // The new session's GameManager starts from its defaults, so the item count reads [1]
            // again.
            Assert.Contains(item3 + "[1]", game.Do("show"));
            game.Do(dodgebomb);
            // After two Backs, pad 2 joins late; two StartMenus then pass through options to team
            // selection.
            game.Do("press 0 Back", "wait 0.3", "press 0 Back", "wait 0.3", "press 2 StartMenu", "wait 0.3", "press 0 StartMenu", "wait 0.3", "press 0 StartMenu", "wait 0.3");
            for (int pad = 0; pad < 4; pad++) game.Do("press " + pad + " SliderLeft", "wait 0.1");
            Assert.True(Game.Active(Teams + "Panel_Main/Panel_Content/Panel_Left/SlotContainer/Slot2/UI_PlayerTeamSelector(Clone)"));
            game.Do("click " + Teams + "Navigation/Anchor/Nav_Next", "wait 0.2");
            // Pads 0 to 2 fill Red and pad 3, turned away, stays random, so Next places it on team
            // 3.
            Assert.Equal(new[] { 0, 0, 0, 3 }, new[] { 0, 1, 2, 3 }.Select(i => Player(i).state.teamId));
            Game.NoErrors();
        }

        [Fact]
        public void MapSelectionSetsTheArenaAndSelectStartsTheMatch()
        {
            var game = LocalLobby();
            // Two StartMenus pass through match options to map selection, which starts on
            // environment 1.
            game.Do("press 0 StartMenu", "wait 0.3", "press 0 StartMenu", "wait 0.3");
            Assert.True(Game.Active(MapMenu));
            Assert.Equal(1, Match.environment);

            // A left tilt at the first map leaves it at 1, with no wrap.
            game.Do("axis 0 UIHorizontal -1", "wait 0.1", "axis 0 UIHorizontal 0", "wait 0.1");
            Assert.Equal(1, Match.environment);
            game.Do("axis 0 UIHorizontal 1", "wait 0.1", "axis 0 UIHorizontal 0", "wait 0.1", "axis 0 UIHorizontal 1", "wait 0.1", "axis 0 UIHorizontal 0", "wait 0.1");
            Assert.Equal(3, Match.environment);
            Assert.Contains(Maps + "TextBackPlate/Text: SWAMP", game.Do("show"));
            // Six clicks from 3 would pass 7, so the arena stops at 7 and the right arrow's image
            // is switched off there.
            for (int i = 0; i < 6; i++) game.Do("click " + Maps + "Button_Right");
            Assert.Equal(7, Match.environment);
            Assert.False(Game.Object(Maps + "Button_Right").GetComponent<UnityEngine.UI.Image>().enabled);

            // Select starts the match: the game state becomes PreMatch and map selection closes.
            game.Do("press 0 Select", "wait 0.3");
            Assert.Equal((int)GameState.PreMatch, Match.gameState);
            Assert.False(Game.Active(MapMenu));
            Game.NoErrors();
        }
    }
}
