// The start: does Unity's part for the game. It builds the scenes and prefabs that the game's scripts
// look up, runs the frames and takes typed commands, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace balmy.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The loop stops before the last argument, so a trailing "--seed" with no value is
            // ignored. If --seed is given twice, the later value wins.
            int seed = 0;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--seed") seed = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
            var session = new Session(seed);
            string line;
            // Runs until the quit command sets Engine.quitRequested or standard input ends.
            while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
            {
                string output;
                // Only errors from malformed arguments become a "bad arguments" line; for example,
                // "wait" without a number fails on words[1]. ArgumentException also covers its
                // out-of-range and null subclasses, and any other exception ends the program.
                try { output = session.Execute(line); }
                catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException || e is ArgumentException)
                {
                    output = "bad arguments: " + line.Trim() + Environment.NewLine;
                }
                if (output.Length > 0) Console.Write(output);
            }
            return 0;
        }
    }

    // One run of the game: the world, its start and the commands.
    public class Session
    {
        /// <summary>
        /// The engine and the game's statics are reset before anything is built, and the seed is
        /// set before any game code draws random numbers. The prefabs are registered before Main
        /// loads, and then one frame runs.
        /// </summary>
        public Session(int seed)
        {
            Engine.Reset();
            ResetStatics();
            UnityEngine.Random.InitState(seed);
            Application.version = typeof(GameManager).Assembly.GetName().Version.ToString(3);
            Scenes.Register();
            Engine.LoadScene("Main");
            Engine.Frame();
        }

        /// <summary>
        /// The snapshot is taken once per process by the first Session; each later Session restores
        /// from it.
        /// </summary>
        static Dictionary<FieldInfo, object> firstValues;

        // A run starts as a fresh process would: the game's static fields back to their first values.
        static void ResetStatics()
        {
            if (firstValues == null)
            {
                firstValues = new Dictionary<FieldInfo, object>();
                // This map is shared by all captured fields, so two fields holding the same object
                // keep sharing one copy, and cycles end.
                var captured = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                foreach (Type type in typeof(GameManager).Assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters) continue;
                    // Running each static constructor first means the captured values are those
                    // left by field initializers and static constructors.
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsLiteral && !field.IsInitOnly) firstValues[field] = Copy(field.GetValue(null), captured);
                }
            }
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            // Each restore copies the snapshot again with a fresh map, so the game never holds the
            // snapshot's own objects and the next Session finds them as captured.
            foreach (var pair in firstValues) pair.Key.SetValue(null, Copy(pair.Value, copies));
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Strings, delegates, reflection objects, primitives, enums and instances of types outside
        /// the game's assembly and the core library are shared as they are. Arrays and other
        /// objects of the game's or core-library types are cloned field by field.
        /// </summary>
        static object Copy(object value, Dictionary<object, object> copies)
        {
            Type type = value?.GetType();
            if (value == null || value is string || value is Delegate || value is MemberInfo || type.IsPrimitive || type.IsEnum
                || (type.Assembly != typeof(GameManager).Assembly && type.Assembly != typeof(object).Assembly))
                return value;
            // Each copy is recorded before its contents are copied, so a cycle or a shared
            // reference returns the copy already made.
            if (copies.TryGetValue(value, out object done)) return done;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                copies[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), copies), i);
                return copy;
            }
            // MemberwiseClone is protected, hence the reflection call. Every field of the type and
            // of its base types is then replaced by its own copy.
            object clone = memberwiseClone.Invoke(value, null);
            copies[value] = clone;
            for (Type t = type; t != null; t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(clone, Copy(field.GetValue(value), copies));
            return clone;
        }

        /// <summary>
        /// Commands that feed input run one Engine.Frame afterwards, even when the input was
        /// refused. show and quit don't advance time, and wait runs for its given seconds.
        /// </summary>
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
                    // Each Feed call returns false for an unknown pad or action name. That is
                    // reported, while the frame still runs.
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
                case "mouse":
                    Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture), 0f);
                    Engine.Frame();
                    break;
                case "element":
                    // element PLAYER Keyboard|Mouse|Joystick NAME: a physical element pressed, which ends a remap that listens.
                    if (!ReInput.Feed.Element(int.Parse(words[1], CultureInfo.InvariantCulture), (ControllerType)Enum.Parse(typeof(ControllerType), words[2]), string.Join(" ", words, 3, words.Length - 3)))
                        output.WriteLine("no remap listening for " + string.Join(" ", words, 1, words.Length - 1));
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
            // An object that exists but is inactive is reported as missing.
            if (target == null || !target.activeInHierarchy) return "no active object " + path + "\n";
            var submitters = target.GetComponents<ISubmitHandler>();
            var selectable = target.GetComponent<UnityEngine.UI.Selectable>();
            // A click on a selectable with no submit (a slider button) only selects it, as in Unity.
            if (submitters.Length == 0 && selectable == null) return "no button at " + path + "\n";
            // selectable?.interactable != false is also true when there is no Selectable, so a
            // submit-only object is selected too. A non-interactable selectable is not selected.
            if (EventSystem.current != null && selectable?.interactable != false) EventSystem.current.SetSelectedGameObject(target);
            // Each ISubmitHandler on the object is called, with event data tied to the current
            // EventSystem, which may be null.
            foreach (ISubmitHandler submitter in submitters) submitter.OnSubmit(new BaseEventData(EventSystem.current));
            return "";
        }
    }
}
