using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace balmy.Tests
{
    // A match: from map selection's Select through the rounds, the scoreboard and the
    // winnerboard back to the lobby, in the plain arena. Kills go through the game's own damage call.
    public class MatchTests
    {
        const string Menus = "MenuManager/AbsoluteMenus/";
        const string Options = Menus + "MatchOptions/Panel_Main/Panel_Content/Panel_Options/";
        const string Pause = Menus + "PauseMenu/Panel/ButtonContainer/";
        const string Teams = "Scoreboard/Panel/Teams";

        static IGameManagerState Match { get { return GameManager.instance.state; } }

        static GameState State { get { return (GameState)Match.gameState; } }

        static Color MedalColor(int _team, int _medal)
        {
            return Game.Object(Teams).transform.GetChild(_team).Find("Panel_Medals").GetChild(_medal).GetComponent<Image>().color;
        }

        [Fact]
        public void AMatchPlaysRoundsToTheWinnerboardAndReturnsToTheLobby()
        {
            var game = Game.StartMatch();
            // The list starts with the state the match is in, then takes every change; it is
            // checked at the end.
            var states = new System.Collections.Generic.List<GameState> { State };
            Match.AddCallback("gameState", () => states.Add(State));

            // The Forest arena with its grid, the players standing where spawn points are, each with a HUD.
            Assert.True(Game.Active("Forest/Grid"));
            // The Forest grid holds 46 blocks.
            Assert.Equal(46, Game.Object("Forest/Grid").transform.childCount);
            float[] spawnXs = Game.Object("Forest/SpawnPoints").transform.Cast<Transform>().Select(t => t.position.x).ToArray();
            Assert.Contains(Game.Player(0).transform.position.x, spawnXs);
            Assert.Contains(Game.Player(1).transform.position.x, spawnXs);
            string shown = game.Do("show");
            Assert.Contains("HUDManager/HUD1/Tag/Panel_Tag/Text_Tag: P2", shown);
            Assert.Contains("HUDManager/HUD0/HUD/Panel_Items/Panel_BombCount/Text_BombCount: 2", shown);
            Assert.Contains("player 1 GamePlayer(Clone): position", shown);

            // The camera frames the players: towards them, at a match's zoom (-75 to -55; map selection's is -35).
            Vector3 camera = Camera_Movement.instance.transform.position;
            Assert.InRange(camera.z, -75f, -54.9f);
            // The camera's x is on the same side of 0 as the players' mean x.
            Assert.Equal(Mathf.Sign(Game.Player(0).transform.position.x + Game.Player(1).transform.position.x), Mathf.Sign(camera.x));

            // Player 2 breaks a block and brings player 1 down; the round ends, P2's team gets a medal,
            // the board shows the stats.
            Game.Object("Forest/Grid").GetComponentsInChildren<GridBlock>().First(b => b.breakable).HitLocal(1);
            Assert.True(Game.Active("HUDManager/HUD0/HUD"));
            Assert.True(Game.Damage(0, 1, 100));
            game.Do("wait 0.1");
            // A dead player's HUD is hidden.
            Assert.False(Game.Active("HUDManager/HUD0/HUD"));
            Game.WaitFor(game, () => State == GameState.Scoreboard, 3f);
            shown = game.Do("show");
            Assert.Contains(Teams + "/UI_TeamScore(Clone)/Panel_Tags/UI_TeamPlayer(Clone)/Panel_Stats/T_Dmg: DMG: 100", shown);
            Assert.Contains(Teams + "/UI_TeamScore(Clone)/Panel_Tags/UI_TeamPlayer(Clone)/Panel_Stats/T_Blocks: BLOCKS: 1", shown);
            Assert.Equal(1, Match.teamScore[Game.Team(1)].scoreTotal);
            Assert.NotEqual(MedalColor(1, 0), MedalColor(0, 0));
            // Three medals per team is what the match is played to.
            Assert.Equal(3, Game.Object(Teams).transform.GetChild(1).Find("Panel_Medals").childCount);
            ArenaLayout layout = Game.Object("Forest/Grid").GetComponent<ArenaLayout>();
            // Fifty empty rows add no blocks: the next round still has 46.
            layout.rows = layout.rows.Concat(Enumerable.Repeat("", 50)).ToArray(); // a taller layout, empty below the floor

            // The next round starts on its overlay, the pads still off the players; then they move them.
            Game.WaitFor(game, () => BomsyData.isInRoundStartScreen, 12f);
            game.Do("wait 0.05"); // the overlay opens when the round's event arrives
            Assert.True(Game.Active("MenuManager/OverlayMenus/RoundStart"));
            Assert.Equal(46, Game.Object("Forest/Grid").transform.childCount);
            // The giftbox's itemId is one past the last item index: items run from 0 to Count - 1.
            Assert.Contains(Game.Object("Forest/Grid").GetComponentsInChildren<GridBlock>(), b => b.itemId == BomsyData.itemPrefabIds.Count); // the round's giftbox
            float x = Game.Player(0).transform.position.x;
            game.Do("axis 0 X 1", "wait 0.5");
            // Input during the overlay does not move player 1.
            Assert.Equal(x, Game.Player(0).transform.position.x);
            Game.WaitFor(game, () => GameManager.roundActive, 4f);
            game.Do("wait 0.15", "axis 0 X 0");
            Assert.False(Game.Active("MenuManager/OverlayMenus/RoundStart"));
            Assert.True(Game.Player(0).transform.position.x > x);

            // Two more kills to the three medals: the winnerboard, then the lobby.
            for (int round = 2; round <= 3; round++)
            {
                Game.WaitFor(game, () => GameManager.roundActive, 12f);
                Game.Damage(0, 1, 100);
                // Each kill ends the round; the loop waits for the state to leave Round.
                Game.WaitFor(game, () => State != GameState.Round, 3f);
            }
            Assert.Equal(GameState.Scoreboard, State);
            Assert.True(BomsyData.gameFinished);
            Game.WaitFor(game, () => State == GameState.Winnerboard, 6f);
            Assert.Contains("WinnerBoard/Panel/T_Winner: " + BomsyData.teamData[Game.Team(1)].teamName + " WINS!", game.Do("show"));
            Game.WaitFor(game, () => State == GameState.Lobby, 9f);
            game.Do("wait 0.2");
            Assert.True(Game.Active(Menus + "LocalLobby"));
            Assert.False(Game.Active("WinnerBoard/Panel"));
            Assert.Empty(Object.FindObjectsOfType<GamePlayer>());
            // Round first, since StartMatch returns with the round under way.
            Assert.Equal(new[] { GameState.Round, GameState.Scoreboard, GameState.PreRound, GameState.Round, GameState.Scoreboard, GameState.PreRound,
                GameState.Round, GameState.Scoreboard, GameState.Winnerboard, GameState.Lobby }, states);
            Game.NoErrors();
        }

        // With items set: the breakable blocks hide them.
        [Fact]
        public void TheTimeLimitWipesTheArenaRowByRowAndEndsTheRoundWithNoMedal()
        {
            var game = Game.StartMatch(null, new[] { "click " + Options + "Panel_Left/SB_TimeLimit", "press 0 SliderRight", "wait 0.1",
                "click " + Options + "Panel_Mid/SB_ItemSet", "press 0 SliderRight", "wait 0.1" });
            GridBlock[] breakables = Game.Object("Forest/Grid").GetComponentsInChildren<GridBlock>().Where(b => b.breakable).ToArray();
            Assert.Equal(14, breakables.Length);
            // Each breakable block hides an item index within the prefab list.
            Assert.All(breakables, b => Assert.InRange(b.itemId, 0, BomsyData.itemPrefabIds.Count - 1));
            game.Do("wait 0.5");
            Assert.True(Game.Active("Timer/Panel_Timer"));
            Assert.Contains("Timer/Panel_Timer/Text_Timer: 0:59", game.Do("show"));

            // Past the first half minute: the alarm, the rows going from the top, only the ground left.
            Match.timeLeft = 30.5f;
            game.Do("wait 1");
            Assert.True(Game.Active("Timer/Alarm"));
            Assert.Contains("Timer/Panel_Timer/Text_Timer: 0:29", game.Do("show"));
            game.Do("wait 2.5");
            int left = Game.Object("Forest/Grid").transform.childCount;
            // Partway through the wipe some but not all of the 46 blocks are gone.
            Assert.InRange(left, 1, 45);
            game.Do("wait 4");
            Assert.Equal(0, Game.Object("Forest/Grid").transform.childCount);

            // At zero both players still stand: the round ends with no medal.
            Match.timeLeft = 1f;
            Game.WaitFor(game, () => State == GameState.Scoreboard, 3f);
            Assert.True(LobbyPlayerRegistry.instance.state.lobbyPlayers[0].isAlive && LobbyPlayerRegistry.instance.state.lobbyPlayers[1].isAlive);
            for (int t = 0; t < 6; t++) Assert.Equal(0, Match.teamScore[t].scoreTotal);
            Game.NoErrors();
        }

        [Fact]
        public void PauseHidesTheHudResumesAndReturnsToTheLobby()
        {
            var game = Game.StartMatch();
            // Pad 1 pauses while player 1's commotion is still showing.
            game.Do("press 0 Commotion0", "wait 0.1", "press 1 StartPlayer", "wait 0.2");
            Assert.True(Game.Active(Menus + "PauseMenu"));
            Assert.Contains(Pause + "B_QuitMatch [RETURN TO LOBBY]", game.Do("show"));
            Assert.False(Game.Active("HUDManager/HUD0/HUD"));

            game.Do("click " + Pause + "B_Resume", "wait 0.2");
            Assert.False(Game.Active(Menus + "PauseMenu"));
            Assert.True(Game.Active("HUDManager/HUD0/HUD"));
            game.Do("wait 2", "press 0 Commotion1", "wait 0.1"); // the commotion cut off by the pause does not block the next
            Assert.Equal(UI_HUDManager.instance.commotionSprites[1], Game.Object("HUDManager/HUD0/Commotion/Image_Commotion").GetComponent<Image>().sprite);

            game.Do("press 0 StartPlayer", "wait 0.2", "click " + Pause + "B_QuitMatch", "wait 0.5");
            Assert.Equal(GameState.Lobby, State);
            Assert.True(Game.Active(Menus + "LocalLobby"));
            Assert.Empty(Object.FindObjectsOfType<GamePlayer>());

            // The next match starts afresh.
            game.Do("press 0 StartMenu", "wait 0.2", "press 0 StartMenu", "wait 0.2", "press 0 Select");
            Game.WaitFor(game, () => GameManager.roundActive);
            Assert.Equal(2, Object.FindObjectsOfType<GamePlayer>().Length);
            Assert.Equal(46, Game.Object("Forest/Grid").transform.childCount);
            Game.NoErrors();
        }

        // Three players, pad 1 picks pad 0's team in the lobby: friendly fire, self-damage, the diamond skin, the wait
        // for every player before a new state, the round ending when one team is left, one medal for that team.
        [Fact]
        public void DamageRulesAndTheRoundEndingWithOneTeamLeft()
        {
            string[] down = { "axis 1 UIVertical -1", "wait 0.1", "axis 1 UIVertical 0", "wait 0.1" };
            string[] up = { "axis 1 UIVertical 1", "wait 0.1", "axis 1 UIVertical 0", "wait 0.1" };
            var lobby = new[] { "press 2 StartMenu", "wait 0.2" }.Concat(down).Concat(down).Concat(down).Concat(down)
                .Concat(new[] { "press 1 Select", "wait 0.1" }).Concat(up).Concat(new[] { "press 1 Select", "wait 0.2" }).ToArray();
            var game = Game.StartMatch(lobby);
            Assert.Equal(Game.Team(0), Game.Team(1));
            Assert.NotEqual(Game.Team(0), Game.Team(2));

            Game.Damage(0, 1, 50);
            Game.Damage(0, 2, 50);
            Game.Damage(0, 0, 10);
            game.Do("wait 0.1");
            // The teammate's 50 is blocked, pad 2's 50 and player 1's own 10 count: 100 - 50 - 10
            // = 40.
            Assert.Equal(40, Game.Player(0).state.health);
            Match.friendlyFireEnabled = true;
            Game.Damage(0, 1, 10);
            Game.Player(1).state.diamondSkinIsActive = true;
            Game.Damage(1, 2, 50);
            game.Do("wait 0.1");
            Assert.Equal(30, Game.Player(0).state.health);
            // Friendly fire on: the teammate's 10 counts, 40 - 10 = 30; the diamond skin keeps
            // player 2's health whole.
            Assert.Equal(100, Game.Player(1).state.health);

            // Pad 2 falls: one team is left, but the board waits until every player has caught up with the round.
            LobbyPlayerRegistry.lobbyPlayers[1].state.clientGameState = (int)GameState.PreRound;
            Game.Damage(2, 0, 100);
            game.Do("wait 2");
            Assert.False(GameManager.roundActive);
            // The round is over but the state stays Round until every client has reached it.
            Assert.Equal(GameState.Round, State);
            LobbyPlayerRegistry.lobbyPlayers[1].state.clientGameState = (int)GameState.Round;
            game.Do("wait 0.2");
            Assert.Equal(GameState.Scoreboard, State);
            Assert.Equal(1, Match.teamScore[Game.Team(0)].scoreTotal);
            Assert.Equal(0, Match.teamScore[Game.Team(2)].scoreTotal);
            Game.NoErrors();
        }
    }
}
