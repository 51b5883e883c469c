// Stand-in for Unity's Resources: the assets that the host registered by path; any other asset is a blank
// placeholder named after the path (the same object for the same path and type). Cleared on Engine.reset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        // The type of asset that each top-level Resources folder holds, for the non-generic Load.
        static readonly Dictionary<string, Type> folderTypes = new Dictionary<string, Type>
        {
            { "prefabs", typeof(GameObject) },
            { "materials", typeof(Material) },
            { "textures", typeof(RenderTexture) },
            { "audio", typeof(AudioClip) },
            { "sfx", typeof(AudioClip) },
            { "music", typeof(AudioClip) },
            { "videos", typeof(Video.VideoClip) },
        };

        static Resources()
        {
            Engine.reset += () => { registered.Clear(); placeholders.Clear(); };
        }

        public static void Register(string path, Object asset) { registered[path] = asset; }

        public static Object Load(string path)
        {
            if (registered.TryGetValue(path, out Object asset)) return asset;
            int slash = path.IndexOf('/');
            // Unity's Load gives null for any missing asset, but here a path under one of the
            // listed folders gets a placeholder instead.
            if (slash > 0 && folderTypes.TryGetValue(path.Substring(0, slash).ToLowerInvariant(), out Type type))
                return Placeholder(path, type);
            Debug.LogWarning("Resources: nothing at '" + path + "'");
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            if (registered.TryGetValue(path, out Object asset) && asset is T found) return found;
            // Here only component and abstract types give null for a missing asset, where Unity
            // gives null for every missing asset.
            if (typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T).IsAbstract) return null;
            return (T)Placeholder(path, typeof(T));
        }

        static Object Placeholder(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (placeholders.TryGetValue(key, out Object placeholder)) return placeholder;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject))
            {
                Debug.LogWarning("Resources: no prefab registered at '" + path + "', using an empty placeholder");
                bool building = Engine.buildingAsset;
                Engine.buildingAsset = true;
                placeholder = new GameObject(name);
                Engine.buildingAsset = building;
            }
            else
            {
                placeholder = (Object)Activator.CreateInstance(type, true);
                placeholder.name = name;
            }
            placeholders[key] = placeholder;
            return placeholder;
        }
    }
}
