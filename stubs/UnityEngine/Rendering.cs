// Stand-in for Unity's presentation types: renderers, materials, shaders, meshes, textures, sprites, particles,
// Animator, Camera, Canvas, QualitySettings, Screen and Input.mousePosition. They keep what is set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Material and Animator keep values keyed by an FNV-1a hash of the property name, so the
    /// string and int overloads reach one dictionary. Renderer copies its shared materials once, on
    /// the first read of material or materials.
    /// </summary>
    public class Mesh : Object { }

    public class Texture : Object { }

    public class RenderTexture : Texture { }

    public class Sprite : Object { }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a fresh Shader and never null, and two calls with one name give distinct
        /// objects, whereas Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static int PropertyToID(string name) { return NameHash(name); }

        // Stable across runs and resets: FNV-1a of the name (also used by Animator.StringToHash).
        internal static int NameHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }
    }

    public class Material : Object
    {
        public Shader shader;
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        internal Material() { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
        }

        public void SetFloat(string name, float value) { floats[Shader.PropertyToID(name)] = value; }

        public void SetFloat(int nameID, float value) { floats[nameID] = value; }

        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public float GetFloat(int nameID) { return floats.TryGetValue(nameID, out float v) ? v : 0f; }

        public void SetColor(string name, Color value) { colors[Shader.PropertyToID(name)] = value; }

        public void SetColor(int nameID, Color value) { colors[nameID] = value; }
    }

    // material/materials hand out per-renderer copies of the shared materials, made on first access;
    // the materials getter returns a copy of the array and its setter stores a copy.
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        Material[] slots = new Material[0];
        [System.NonSerialized] bool instanced;

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            if (slots.Length == 0) slots = new[] { new Material((Shader)null) { name = "Default-Material" } };
            for (int i = 0; i < slots.Length; i++)
                if (slots[i] != null) slots[i] = new Material(slots[i]) { name = slots[i].name + " (Instance)" };
        }

        public Material material
        {
            get { Instance(); return slots[0]; }
            set
            {
                Instance();
                slots[0] = value;
            }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])slots.Clone(); }
            set { slots = (Material[])value.Clone(); instanced = true; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])slots.Clone(); }
            set { slots = (Material[])value.Clone(); instanced = false; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class TrailRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, this.positions, System.Math.Min(positions.Length, this.positions.Length));
        }

        public Vector3 GetPosition(int index) { return positions[index]; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        bool playing;
        float shapeRadius = 1f;

        public bool isPlaying { get { return playing; } }

        public ShapeModule shape { get { return new ShapeModule(this); } }

        public void Play() { Play(true); }

        public void Play(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = true; }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.playing = false; }

        ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    // Keeps the parameter values set on it (triggers are bools that ResetTrigger clears). The host declares the
    // controller's parameters with AddParameter; values are kept whether declared or not.
    public class Animator : Behaviour
    {
        List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public static int StringToHash(string name) { return Shader.NameHash(name); }

        public AnimatorControllerParameter[] parameters { get { return declared.ToArray(); } }

        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            declared.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        /// <summary>
        /// A trigger stays true until ResetTrigger; in Unity a transition that consumes it also
        /// clears it.
        /// </summary>
        public void SetTrigger(string name) { bools[StringToHash(name)] = true; }

        public void SetTrigger(int id) { bools[id] = true; }

        public void ResetTrigger(string name) { bools[StringToHash(name)] = false; }

        public void ResetTrigger(int id) { bools[id] = false; }

        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }

        public void SetBool(int id, bool value) { bools[id] = value; }

        public bool GetBool(string name) { return GetBool(StringToHash(name)); }

        public bool GetBool(int id) { return bools.TryGetValue(id, out bool v) && v; }

        public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }

        public void SetFloat(int id, float value) { floats[id] = value; }

        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

        public float GetFloat(int id) { return floats.TryGetValue(id, out float v) ? v : 0f; }

        public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }

        public void SetInteger(int id, int value) { ints[id] = value; }
    }

    // No projection: the screen is a linear map of the world plane around the camera's x and y,
    // pixelsPerUnit screen pixels to a world unit, the camera at the centre of a Screen.width x Screen.height screen;
    // screen z is the depth in front of the camera (world z minus camera z), so ScreenToWorldPoint(x, y, -camera.z) lands on z = 0.
    public class Camera : Behaviour
    {
        public const float pixelsPerUnit = 40f;

        public RenderTexture targetTexture { get; set; }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(Screen.width * 0.5f + (position.x - c.x) * pixelsPerUnit,
                Screen.height * 0.5f + (position.y - c.y) * pixelsPerUnit, position.z - c.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width * 0.5f) / pixelsPerUnit,
                c.y + (position.y - Screen.height * 0.5f) / pixelsPerUnit, c.z + position.z);
        }
    }

    public class Canvas : Behaviour { }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        static QualitySettings() { Engine.reset += () => { vSyncCount = 1; shadows = ShadowQuality.All; }; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }

        static Screen()
        {
            Defaults();
            Engine.reset += Defaults;
        }

        static void Defaults()
        {
            width = 1920;
            height = 1080;
            fullScreen = true;
        }

        public static Resolution[] resolutions
        {
            get
            {
                // Always the same three 60 Hz modes, whereas Unity lists the modes the monitor
                // supports.
                return new[] {
                    new Resolution { width = 1280, height = 720, refreshRate = 60 },
                    new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
            }
        }

        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

        /// <summary>
        /// The new size applies at once and preferredRefreshRate is ignored, so currentResolution
        /// still reports 60 Hz. Unity applies the switch when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    // The host feeds the mouse position (pixels, z = 0).
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }

        static Input() { Engine.reset += () => mousePosition = Vector3.zero; }
    }
}
