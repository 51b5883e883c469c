/*
 * Each Game points Unity's persistentDataPath at a new temporary folder, opens a host Session and
 * drives it with text commands; Do joins the commands' outputs into one string. The static helpers
 * read the scene, the lobby registry and Engine.errors directly. StartMatch chains the menu steps
 * up to a running round, and WaitFor polls a condition between 0.1 s waits.
 */
using System.IO;
using System.Linq;
using balmy.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace balmy.Tests
{
    // A run of the game from its start, each with its own save folder, driven by the host's commands.
    public class Game
    {
        public readonly Session session;

        public Game(int seed = 0)
        {
            // A new random folder for each game means one test's save file is not read by the
            // next.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BomsyTests", Path.GetRandomFileName());
            session = new Session(seed);
            session.Execute("wait 0.2");
        }

        public string Do(params string[] commands)
        {
            string output = "";
            foreach (string command in commands) output += session.Execute(command);
            return output;
        }

        public static GameObject Object(string path) { return View.FindPath(path); }

        public static bool Active(string path)
        {
            GameObject go = Object(path);
            return go != null && go.activeInHierarchy;
        }

        public static void NoErrors() { Assert.Empty(Engine.errors); }

        public static GamePlayer Player(int _matchId)
        {
            // Dead players are skipped, so this returns null once that match id's player has died.
            return UnityEngine.Object.FindObjectsOfType<GamePlayer>().FirstOrDefault(g => g.token.playerMatchId == _matchId && g.playerState != PlayerState.Dead);
        }

        public static int Team(int _matchId) { return LobbyPlayerRegistry.lobbyPlayers[_matchId].state.teamId; }

        public static bool Damage(int _victim, int _attacker, int _amount)
        {
            return Player(_victim).health.AdjustHealthLocal(-_amount, _attacker, Team(_attacker), Vector3.up);
        }

        // Local lobby with pads 0 and 1 (and more pads' StartMenu in lobby), the options, the arena (BomsyData.environments
        // index, Forest by default), Select; returns once the round runs.
        public static Game StartMatch(string[] _lobby = null, string[] _options = null, int _arena = 1)
        {
            var game = new Game();
            game.Do("click MenuManager/AbsoluteMenus/MainMenu/Panel/ButtonContainer/B_Local", "wait 0.5", "press 1 StartMenu", "wait 0.2");
            game.Do(_lobby ?? new string[0]);
            game.Do("press 0 StartMenu", "wait 0.2");
            game.Do(_options ?? new string[0]);
            game.Do("press 0 StartMenu", "wait 0.2");
            // Arena 1 needs no tilt; arena 3 (Swamp) takes two tilts to the right from the first
            // map.
            for (int i = 1; i < _arena; i++) game.Do("axis 0 UIHorizontal 1", "wait 0.1", "axis 0 UIHorizontal 0", "wait 0.1");
            game.Do("press 0 Select");
            WaitFor(game, () => GameManager.roundActive);
            return game;
        }

        public static void WaitFor(Game _game, System.Func<bool> _condition, float _seconds = 10f)
        {
            // With the 10 s default this is about a hundred 0.1 s waits, and it stops early once
            // the condition holds; the final assert fails the test if time ran out first.
            for (float t = 0f; t < _seconds && !_condition(); t += 0.1f) _game.Do("wait 0.1");
            Assert.True(_condition());
        }

    }
}
