using System.IO;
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
    }
}
