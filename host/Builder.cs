// Builds objects from the plain text layouts in host/layouts/: one object a line, children indented
// two spaces under their parent, then its words:
//   Name [-] [path=P] [tag=T] [layer=N] [pos=x,y,z] [rot=x,y,z] [scale=x,y,z] [Component ...] [Component.field=value ...]
// "-" leaves the object inactive; path=P registers it with Resources under P. A field value is a number, a word, x,y[,z] for vectors, r,g,b[,a] for
// colours, @path for an object of the layout (a path from the layout's root, "@" alone for the root), and
// items separated by ";" for arrays and lists; AnimationCurve takes time:value;time:value.
// "include=NAME" (first word after the name) puts the lines of layouts/NAME.txt under the object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace balmy.Host
{
    public static class Builder
    {
        /// <summary>
        /// FindType searches these in order: UnityEngine's assembly, the one loaded by the name
        /// "Bomsy", then this host's own. Assembly.Load runs in the static initializer, so if that
        /// assembly can't be loaded, the first use of Builder fails with a type initialization
        /// error.
        /// </summary>
        static readonly Assembly[] assemblies = { typeof(GameObject).Assembly, Assembly.Load("Bomsy"), typeof(Builder).Assembly };
        /// <summary>
        /// Caches FindType's answers by simple name. Only found types are stored, so an unknown
        /// name rescans every assembly each time before it throws.
        /// </summary>
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static string LayoutFolder = Path.Combine(AppContext.BaseDirectory, "layouts");

        // Builds the named layout file; returns its root objects.
        public static List<GameObject> Build(string layout) { return BuildText(Read(layout, "")); }

        // The layout's text, with each "include=NAME" line followed by that layout's lines as its children.
        static string Read(string layout, string indent)
        {
            var text = new StringWriter();
            foreach (string line in File.ReadAllLines(Path.Combine(LayoutFolder, layout + ".txt")))
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                // The match needs the space before include=, so it only works after the object's
                // name. For example, "  Arena include=Grid tag=x" gives at = 5 and rest =
                // ["include=Grid", "tag=x"]; the line is written as "  Arena tag=x" and Grid's
                // lines follow it.
                int at = trimmed.IndexOf(" include=");
                string own = indent + line.TrimEnd();
                if (at < 0) { text.WriteLine(own); continue; }
                string[] rest = trimmed.Substring(at + 1).Split(' ', 2);
                text.WriteLine(indent + line.Substring(0, line.Length - trimmed.Length) + trimmed.Substring(0, at) + (rest.Length > 1 ? " " + rest[1] : ""));
                // The children's indent is the inherited indent, plus this line's own leading
                // spaces, plus two more, so the included top-level lines land one level under the
                // object. Read recurses, so an included layout may include others.
                text.Write(Read(rest[0].Substring("include=".Length), indent + line.Substring(0, line.Length - trimmed.Length) + "  "));
            }
            return text.ToString();
        }

        // Builds a layout's roots as prefabs (they never run); those named as Bolt prefabs are registered with Bolt.
        public static List<GameObject> Prefabs(string layout)
        {
            Engine.BeginAsset();
            List<GameObject> roots = Build(layout);
            Engine.EndAsset();
            // Roots are matched by name against every path. A root with no matching path is still
            // returned, just not registered.
            foreach (GameObject root in roots)
                foreach (var pair in BoltPrefabs.paths)
                    if (pair.Value == root.name) BoltNetwork.RegisterPrefab(pair.Key, root);
            return roots;
        }

        /// <summary>
        /// Parents come from a stack holding the latest object at each depth. For lines A, "  B", "
        /// C", "  D" the stack goes [A], [A,B], [A,B,C]; then D takes stack[0] as its parent and
        /// the stack is cut to [A] before D is pushed. An indent deeper than one level below the
        /// previous line makes stack[depth - 1] throw.
        /// </summary>
        public static List<GameObject> BuildText(string text)
        {
            // Field assignments are queued and run only after every line exists. This lets an
            // @path name an object further down the layout, and lets a field belong to a component
            // added later on the same line.
            var setters = new List<Action>();
            var stack = new List<GameObject>();
            var roots = new List<GameObject>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                // Indents are halved with rounding down, so three spaces count as depth 1.
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var go = new GameObject(words[0]);
                // The object is parented before its words are applied, with worldPositionStays
                // false, so pos, rot and scale are local to the parent.
                if (depth > 0) go.transform.SetParent(stack[depth - 1].transform, false);
                else roots.Add(go);
                if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                stack.Add(go);
                GameObject root = stack[0];
                for (int i = 1; i < words.Length; i++) Apply(go, root, words[i], setters);
            }
            // Queued setters run in file order, so a field set twice keeps the later value.
            foreach (Action set in setters) set();
            return roots;
        }

        static void Apply(GameObject go, GameObject root, string word, List<Action> setters)
        {
            int eq = word.IndexOf('=');
            // "-" is tested first because, having no '=', it would otherwise be taken for a
            // component name.
            if (word == "-") { go.SetActive(false); return; }
            if (eq < 0) { go.AddComponent(FindType(word)); return; }
            string key = word.Substring(0, eq), value = word.Substring(eq + 1);
            switch (key)
            {
                case "tag": go.tag = value; return;
                case "path": Resources.Register(value, go); return;
                case "layer": go.layer = int.Parse(value, CultureInfo.InvariantCulture); return;
                case "pos": go.transform.localPosition = (Vector3)Parse(typeof(Vector3), value, root); return;
                case "rot": Vector3 e = (Vector3)Parse(typeof(Vector3), value, root); go.transform.localRotation = Quaternion.Euler(e.x, e.y, e.z); return;
                case "scale": go.transform.localScale = (Vector3)Parse(typeof(Vector3), value, root); return;
            }
            // Any other key is Type.member, split at the last dot: "Rigidbody2D.mass=2" gives type
            // Rigidbody2D and member mass. A key with no dot makes Substring throw.
            int dot = key.LastIndexOf('.');
            Type type = FindType(key.Substring(0, dot));
            string field = key.Substring(dot + 1);
            // The member is looked up and the value parsed only when the setter runs, so both
            // kinds of failure surface after the whole layout is built.
            setters.Add(() =>
            {
                Component target = go.GetComponent(type);
                MemberInfo member = Member(type, field);
                Type memberType = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
                object parsed = Parse(memberType, value, root);
                if (member is FieldInfo fi) fi.SetValue(target, parsed);
                else ((PropertyInfo)member).SetValue(target, parsed);
            });
        }

        /// <summary>
        /// Walks up the base types with DeclaredOnly at each level, which reaches private fields
        /// declared in base classes that a plain GetField misses. At each level a field is
        /// preferred over a property, and the most derived declaration wins.
        /// </summary>
        static MemberInfo Member(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                MemberInfo m = (MemberInfo)t.GetField(name, flags) ?? t.GetProperty(name, flags);
                if (m != null) return m;
            }
            throw new ArgumentException("no member " + type.Name + "." + name);
        }

        public static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var cached)) return cached;
            foreach (Assembly a in assemblies)
                foreach (Type t in a.GetTypes())
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t)) return types[name] = t;
            throw new ArgumentException("no component type " + name);
        }

        /// <summary>
        /// The checks run in this order, so strings, numbers, enums, vectors, curves and lists are
        /// settled before the @ and Resources cases, which only reach the remaining types.
        /// </summary>
        static object Parse(Type type, string value, GameObject root)
        {
            // Splits on commas and parses with the invariant culture, so "0.5,2" always reads as
            // (0.5, 2).
            float[] Numbers() => Array.ConvertAll(value.Split(','), s => float.Parse(s, CultureInfo.InvariantCulture));
            // Words are split on spaces, so underscores stand for them: "Start_Game" becomes
            // "Start Game".
            if (type == typeof(string)) return value.Replace('_', ' ');
            if (type == typeof(int)) return int.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(value, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(LayerMask)) return (LayerMask)int.Parse(value, CultureInfo.InvariantCulture);
            // A missing z is 0, so "1,2" gives (1, 2, 0). In the Color case below, a missing alpha
            // is 1.
            if (type == typeof(Vector3)) { var n = Numbers(); return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f); }
            if (type == typeof(Vector2)) { var n = Numbers(); return new Vector2(n[0], n[1]); }
            if (type == typeof(Color)) { var n = Numbers(); return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f); }
            if (type == typeof(AnimationCurve))
            {
                var keys = new List<Keyframe>();
                foreach (string k in value.Split(';'))
                {
                    string[] tv = k.Split(':');
                    // Each "time:value" pair becomes one key: "0:0;1:2" gives a curve from 0 at
                    // time 0 to 2 at time 1.
                    keys.Add(new Keyframe(float.Parse(tv[0], CultureInfo.InvariantCulture), float.Parse(tv[1], CultureInfo.InvariantCulture)));
                }
                return new AnimationCurve(keys.ToArray());
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                // An empty value makes an empty array or list rather than one empty item. Each
                // item goes through Parse again, so a list of objects can hold @paths.
                string[] parts = value.Length == 0 ? new string[0] : value.Split(';');
                IList list = type.IsArray ? (IList)Array.CreateInstance(item, parts.Length) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < parts.Length; i++)
                {
                    object v = Parse(item, parts[i], root);
                    if (type.IsArray) list[i] = v; else list.Add(v);
                }
                return list;
            }
            if (value.StartsWith("@"))
            {
                // "@" alone is the root; otherwise the rest is a Transform.Find path below the
                // root, such as "@Body/Gun". For other component types, the result is whatever
                // GetComponent returns on that object.
                Transform t = value.Length == 1 ? root.transform : root.transform.Find(value.Substring(1));
                if (t == null) throw new ArgumentException("no object " + value + " in " + root.name);
                if (type == typeof(GameObject)) return t.gameObject;
                if (type == typeof(Transform)) return t;
                return t.GetComponent(type);
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                return typeof(Resources).GetMethod("Load", 1, new[] { typeof(string) }).MakeGenericMethod(type).Invoke(null, new object[] { value });
            throw new ArgumentException("cannot set " + type.Name + " from " + value);
        }
    }
}
