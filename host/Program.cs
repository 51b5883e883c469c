// The start: does Unity's part for the game. It builds the scenes and prefabs that the game's scripts
// look up, runs the frames and takes typed commands, one a line, from standard input.
using System;
using System.Globalization;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace balmy.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int seed = 0;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--seed") seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
            var session = new Session(seed);
            string line;
            while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
            {
                string output = session.Execute(line);
                if (output.Length > 0) Console.Write(output);
            }
            return 0;
        }
    }

    // One run of the game: the world, its start and the commands.
    public class Session
    {
        public Session(int seed)
        {
            Engine.Reset();
            UnityEngine.Random.InitState(seed);
            Application.version = typeof(GameManager).Assembly.GetName().Version.ToString(3);
            Scenes.Register();
            Engine.LoadScene("Main");
            Engine.Frame();
        }

        public string Execute(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return "";
            var output = new StringWriter();
            switch (words[0])
            {
                case "wait":
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "press":
                case "hold":
                case "release":
                    int pad = int.Parse(words[1], CultureInfo.InvariantCulture);
                    bool known = words[0] == "press" ? ReInput.Feed.Press(pad, words[2])
                        : words[0] == "hold" ? ReInput.Feed.Hold(pad, words[2]) : ReInput.Feed.Release(pad, words[2]);
                    if (!known) output.WriteLine("no pad " + words[1] + " or action " + words[2]);
                    Engine.Frame();
                    break;
                case "axis":
                    if (!ReInput.Feed.Axis(int.Parse(words[1], CultureInfo.InvariantCulture), words[2], float.Parse(words[3], CultureInfo.InvariantCulture)))
                        output.WriteLine("no pad " + words[1] + " or action " + words[2]);
                    Engine.Frame();
                    break;
                case "click":
                    output.Write(Click(words[1]));
                    Engine.Frame();
                    break;
                case "show":
                    output.Write(View.Show());
                    break;
                case "quit":
                    Engine.quitRequested = true;
                    break;
                default:
                    output.WriteLine("unknown command: " + words[0]);
                    break;
            }
            return output.ToString();
        }

        // A pointer click on the button at that object path (its root's name first).
        static string Click(string path)
        {
            GameObject target = View.FindPath(path);
            if (target == null || !target.activeInHierarchy) return "no active object " + path + "\n";
            var submitters = target.GetComponents<ISubmitHandler>();
            if (submitters.Length == 0) return "no button at " + path + "\n";
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(target);
            foreach (ISubmitHandler submitter in submitters) submitter.OnSubmit(new BaseEventData(EventSystem.current));
            return "";
        }
    }
}
