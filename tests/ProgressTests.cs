using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace balmy.Tests
{
    // Achievements and stats, giftbox unlocks and the tutorial. Achievements and stats are read back
    // from the Steamworks stand-in, which the Main scene's SteamManager initialises.
    public class ProgressTests
    {
        /// <summary>
        /// Paths are full scene paths under the MenuManager root, matching what "show" prints and
        /// "click" takes.
        /// </summary>
        const string Menus = "MenuManager/AbsoluteMenus/";
        const string Pause = Menus + "PauseMenu/Panel/ButtonContainer/";
        const string GiftboxMenu = "MenuManager/OverlayMenus/Giftbox", Giftbox = GiftboxMenu + "/";

        static StatsTracker Stats { get { return StatsTracker.instance; } }

        static bool Achieved(Achievement _id)
        {
            SteamUserStats.GetAchievement(_id.ToString(), out bool _achieved);
            return _achieved;
        }

        static int Stat(string _name)
        {
            SteamUserStats.GetStat(_name, out int _value);
            return _value;
        }

        /// <summary>
        /// The game state is held as an int and cast back here, so comparisons below use the enum.
        /// </summary>
        static GameState State { get { return (GameState)GameManager.instance.state.gameState; } }

        // Player 1 (pad 0) kills a frozen player 2 in the round's first seconds: a kill counted, ICEBREAKER, then
        // LICKITYSPLIT for the round won under 10 s.
        [Fact]
        public void AQuickKillOfAFrozenPlayerCountsAndUnlocks()
        {
            var game = Game.StartMatch();
            Assert.True(SteamManager.Initialized);
            Stats.FrozePlayer(1);
            Assert.True(Game.Damage(1, 0, 100));
            // The kill stat is read only after frames have run, not straight after the damage
            // call.
            game.Do("wait 0.2");
            Assert.Equal(1, Stat("stat_PlayerKills"));
            Assert.True(Achieved(Achievement.ACH_ICEBREAKER));
            // This first comeback is cleared by the round's end, so the count below starts again
            // from zero.
            Stats.AchAlivenKickinDetection();
            Game.WaitFor(game, () => State == GameState.Scoreboard, 3f);
            Assert.True(Achieved(Achievement.ACH_LICKITYSPLIT));

            // ALIVENKICKIN takes two comebacks in one round: the round's end cleared the first.
            Stats.AchAlivenKickinDetection();
            Assert.False(Achieved(Achievement.ACH_ALIVENKICKIN));
            Stats.AchAlivenKickinDetection();
            Assert.True(Achieved(Achievement.ACH_ALIVENKICKIN));

            // The rules on a death: a suicide or a kill by the second local player counts nothing; a freeze lasts 1.75 s;
            // SPOOKYGHOST only while the killer is a bomb ghost.
            Stats.FrozePlayer(0);
            Stats.OnGamePlayerDeath(0, -1);
            Stats.OnGamePlayerDeath(0, 1);
            game.Do("wait 0.1");
            // Still 1: neither the suicide nor the kill by player index 1 was counted.
            Assert.Equal(1, Stat("stat_PlayerKills"));
            // Cleared so the next assertion shows whether a kill after the freeze unlocks it
            // again.
            SteamUserStats.ClearAchievement(Achievement.ACH_ICEBREAKER.ToString());
            // 1.8 s is past the 1.75 s freeze.
            game.Do("wait 1.8");
            Stats.OnGamePlayerDeath(1, 0);
            Assert.False(Achieved(Achievement.ACH_ICEBREAKER));
            Assert.False(Achieved(Achievement.ACH_SPOOKYGHOST));
            // Makes the killer, pad 0, a bomb ghost for the next death.
            LobbyPlayerRegistry.instance.state.lobbyPlayers[0].gamePlayerState = (int)GamePlayerState.Bomb;
            Stats.OnGamePlayerDeath(1, 0);
            game.Do("wait 0.1");
            Assert.True(Achieved(Achievement.ACH_SPOOKYGHOST));
            // 3 is the first kill plus the kills after the freeze expired and as a ghost; the two
            // uncounted deaths add nothing.
            Assert.Equal(3, Stat("stat_PlayerKills"));
            Game.NoErrors();
        }

        // Achievement rules: AIMBOT takes three direct hits within 5 s, AIRBORNE 10 s without landing; the detectors whose condition their callers check unlock at once; with no Steam nothing unlocks.
        [Fact]
        public void DetectorsUnlockOnTheirConditionsAndOnlyWithSteam()
        {
            var game = new Game();
            Stats.AchAimbotDirectHit();
            // The 5.1 s wait moves the first hit outside the 5 s window, so only the next two
            // count and AIMBOT needs a fourth call.
            game.Do("wait 5.1");
            Stats.AchAimbotDirectHit();
            Stats.AchAimbotDirectHit();
            Assert.False(Achieved(Achievement.ACH_AIMBOT));
            Stats.AchAimbotDirectHit();
            Assert.True(Achieved(Achievement.ACH_AIMBOT));

            Stats.StartAirborneTimer(true);
            game.Do("wait 9.5");
            // Landing after 9.5 s restarts the count, so 1 s more still falls short of 10 s.
            Stats.StartAirborneTimer(false);
            game.Do("wait 1");
            Assert.False(Achieved(Achievement.ACH_AIRBORNE));
            Stats.StartAirborneTimer(true);
            game.Do("wait 10.1");
            Assert.True(Achieved(Achievement.ACH_AIRBORNE));

            Stats.AchTwoBirdsOneGiganticBombDetection();
            Stats.AchHoleIn1Detection();
            Stats.AchCantDropThisDetection();
            Assert.True(Achieved(Achievement.ACH_TWOBIRDSONEGIGANTICBOMB) && Achieved(Achievement.ACH_HOLEIN1) && Achieved(Achievement.ACH_CANTDROPTHIS));

            // The main menu's reset clears them; then with Steam gone nothing unlocks and no stat is stored.
            SteamStatsAndAchievements.instance.ResetAchievements();
            Assert.False(Achieved(Achievement.ACH_AIMBOT));
            Object.Destroy(Game.Object("SteamManager").GetComponent<SteamManager>());
            // Object.Destroy takes effect at the end of the frame, so Initialized is checked after
            // a wait.
            game.Do("wait 0.1");
            Assert.False(SteamManager.Initialized);
            for (int i = 0; i < 3; i++) Stats.AchAimbotDirectHit();
            Stats.AchTwoBirdsOneGiganticBombDetection();
            Stats.AchLuckyDrawDetection();
            SteamStatsAndAchievements.instance.statTurretKills++;
            Stats.StartAirborneTimer(true);
            game.Do("wait 10.1");
            Assert.DoesNotContain(System.Enum.GetValues(typeof(Achievement)).Cast<Achievement>(), Achieved);
            // GetStat returns false here because the stat was never stored.
            Assert.False(SteamUserStats.GetStat("stat_TurretKills", out int _));
            Game.NoErrors();
        }

        // The round's giftbox, walked over by player 1 (pad 0): back in the lobby the overlay names the skin, Next
        // closes it, the skin is in the saved profile and player 1 chooses it in the lobby widget.
        [Fact]
        public void AGiftboxUnlocksASkinShownInTheLobbyAndChosenThere()
        {
            var game = Game.StartMatch();
            Vector3 at = Game.Player(0).transform.position;
            // The round hides one giftbox in a breakable block; broken, it lets the giftbox out (moved here beside player 1).
            UnityEngine.Object.FindObjectsOfType<GridBlock>().Single(b => b.itemId == BomsyData.itemPrefabIds.Count).HitGlobal();
            // Placed 1.5 right and 0.5 up so 0.6 s of walking right reaches it.
            UnityEngine.Object.FindObjectsOfType<Item_Giftbox>().Single().transform.position = at + new Vector3(1.5f, 0.5f, 0f);
            game.Do("axis 0 X 1", "wait 0.6", "axis 0 X 0");
            Assert.Single(UI_Giftbox.giftboxQueue);
            GiftboxPickupInfo gift = UI_Giftbox.giftboxQueue.Peek();
            var lists = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> {
                { "SKIN", SaveManager.skinsBodyUnlocked }, { "HEAD", SaveManager.skinsHeadgearUnlocked }, { "CANNON", SaveManager.skinsCannonUnlocked } };
            Assert.Contains(gift.skinName, lists[gift.typeName]);
            // The quoted name in the save file shows the unlock was written to disk, not only held
            // in the lists.
            Assert.Contains("\"" + gift.skinName + "\"", File.ReadAllText(Application.persistentDataPath + "/SaveData.json"));
            game.Do("wait 0.1");
            Assert.Equal(1, Stat("stat_SkinsUnlocked"));

            // Quitting the match returns to the lobby, where the queued giftbox overlay opens.
            game.Do("press 0 StartPlayer", "wait 0.2", "click " + Pause + "B_QuitMatch", "wait 0.5");
            Assert.True(Game.Active(GiftboxMenu));
            string shown = game.Do("show");
            Assert.Contains(Giftbox + "Panel/Text/T_Message: UNLOCKED " + gift.typeName + ": ", shown);
            Assert.Contains(Giftbox + "Panel/Text/T_Skin: " + gift.skinName, shown);
            game.Do("click " + Giftbox + "Navigation/Anchor/Nav_Next", "wait 0.5");
            Assert.False(Game.Active(GiftboxMenu));

            // In player 1's widget: the row of that kind, down to the skin, select.
            string[] rows = { "SKIN", "HEAD", "CANNON" };
            // Headgear names come from the first body skin's set.
            string[] names = gift.typeName == "SKIN" ? BomsyData.skinsBody.Select(s => s.name).ToArray()
                : gift.typeName == "HEAD" ? BomsyData.skinsBody[0].headgearSet.Select(s => s.name).ToArray() : BomsyData.skinsCannon.Select(s => s.name).ToArray();
            // The row's index is the number of Down steps: SKIN 0, HEAD 1, CANNON 2.
            for (int i = 0; i < System.Array.IndexOf(rows, gift.typeName); i++) game.Do(Down);
            game.Do("press 0 Select", "wait 0.1");
            // A skin at index 3 takes three Down steps from the top of the list.
            for (int i = 0; i < System.Array.IndexOf(names, gift.skinName); i++) game.Do(Down);
            game.Do("press 0 Select", "wait 0.2");
            Assert.Contains("[" + gift.typeName + ": " + gift.skinName + "]", game.Do("show"));
            Game.NoErrors();
        }

        /// <summary>
        /// Each step pushes and releases the axis with waits, so one call moves the cursor once.
        /// </summary>
        static readonly string[] Down = { "axis 0 UIVertical -1", "wait 0.1", "axis 0 UIVertical 0", "wait 0.1" };

        // Giftbox rules: a giftbox adds, saves and counts a skin only if it is still locked (the draw is among all skins, so a
        // skin already unlocked is announced again and adds nothing); two queued giftboxes unlock LUCKYDRAW.
        [Fact]
        public void GiftboxesAddOnlyLockedSkinsAndTwoMakeALuckyDraw()
        {
            var game = new Game();
            UI_Giftbox.GiftboxPickup();
            // A single queued giftbox is not a lucky draw.
            Assert.False(Achieved(Achievement.ACH_LUCKYDRAW));
            for (int i = 0; i < 29; i++) UI_Giftbox.GiftboxPickup();
            Assert.True(Achieved(Achievement.ACH_LUCKYDRAW));
            var unlocked = SaveManager.skinsBodyUnlocked.Concat(SaveManager.skinsHeadgearUnlocked).Concat(SaveManager.skinsCannonUnlocked).ToList();
            // No list holds a skin twice, however often it was drawn.
            Assert.Equal(unlocked.Count, SaveManager.skinsBodyUnlocked.Distinct().Count() + SaveManager.skinsHeadgearUnlocked.Distinct().Count() + SaveManager.skinsCannonUnlocked.Distinct().Count());
            // Every pickup is queued, repeats included.
            Assert.Equal(30, UI_Giftbox.giftboxQueue.Count);
            // Three skins are unlocked before any giftbox, so the stat counts only the rest.
            Assert.Equal(unlocked.Count - 3, SteamStatsAndAchievements.instance.statSkinsUnlocked);
            // At least 4: the 3 starting skins plus at least one drawn.
            Assert.InRange(unlocked.Count, 4, 12);
            Game.NoErrors();
        }

        // Tutorial from the main menu: the training arena, the welcome prompt; walking right, the signs open their
        // video and text prompts (each holding the pad on the menu until Continue), the ITEMS sign dispenses its item;
        // Exit Training in the pause menu returns to the main menu.
        [Fact]
        public void TheTutorialWelcomesShowsTheSignsTipsDispensesAndExits()
        {
            var game = new Game();
            game.Do("click " + Menus + "MainMenu/Panel/ButtonContainer/B_Tutorial");
            Game.WaitFor(game, () => UI_TrainingPrompt.isOpen, 10f);
            Assert.Equal(NetworkState.Tutorial, NetworkManager.NetworkState);
            Assert.True(Game.Active("Tutorial/Grid"));
            string shown = game.Do("show");
            Assert.Contains("TrainingPrompt/Container/Prompt/Title/T_Title: TUTORIAL", shown);
            Assert.Contains("TrainingPrompt/Container/Prompt/T_Message: Welcome to the tutorial area!", shown);

            // X is held so the player keeps walking right into each sign.
            game.Do("click TrainingPrompt/" + Continue, "wait 0.1", "axis 0 X 1");
            Game.WaitFor(game, () => UI_TutorialVideoPrompt.isOpen, 3f);
            Assert.Contains("TutorialVideoPrompt/Container/Prompt/Title/T_Title: Health", game.Do("show"));
            VideoPlayer video = Game.Object("TutorialVideoPrompt/Container/Prompt/RI_Video").GetComponent<VideoPlayer>();
            Assert.Equal("Vid_Tut01_Health", video.clip.name);
            Assert.True(video.isPlaying);
            game.Do("wait 0.3");
            float x = Game.Player(0).transform.position.x;
            game.Do("wait 0.3");
            // With the video prompt open the held axis moves nothing.
            Assert.Equal(x, Game.Player(0).transform.position.x);
            foreach (string tip in new[] { "Current Bomb", "Jump" })
            {
                game.Do("click TutorialVideoPrompt/" + Continue, "wait 0.1");
                Game.WaitFor(game, () => UI_TutorialVideoPrompt.isOpen, 3f);
                Assert.Contains("TutorialVideoPrompt/Container/Prompt/Title/T_Title: " + tip, game.Do("show"));
            }
            game.Do("click TutorialVideoPrompt/" + Continue, "wait 0.1");
            Game.WaitFor(game, () => UI_TrainingPrompt.isOpen, 3f);
            Assert.Contains("TrainingPrompt/Container/Prompt/Title/T_Title: ITEMS", game.Do("show"));
            Assert.Empty(Object.FindObjectsOfType<Item>());
            // The axis is released first so the player stops at the ITEMS sign.
            game.Do("axis 0 X 0", "click TrainingPrompt/" + Continue, "wait 0.1");
            Assert.Equal("Item_BombStandard(Clone)", Object.FindObjectsOfType<Item>().Single().name);

            game.Do("press 0 StartPlayer", "wait 0.2");
            // In the tutorial the quit button reads EXIT TRAINING.
            Assert.Contains(Pause + "B_QuitMatch [EXIT TRAINING]", game.Do("show"));
            game.Do("click " + Pause + "B_QuitMatch", "wait 1");
            Assert.True(Game.Active(Menus + "MainMenu"));
            Assert.Empty(Object.FindObjectsOfType<GamePlayer>());
            Game.NoErrors();
        }

        const string Continue = "Container/Prompt/Buttons/B_Continue";
    }
}
