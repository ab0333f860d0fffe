// Stand-in for the Unity engine: Resources and TextAsset, assets read from the Resources folder beside the assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        // Loaded assets, so a path gives the same instance each time, as in Unity.
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        // A TextAsset from <path>.json or <path>.txt, a ScriptableObject from <path>.json; else null
        // (prefabs, being art, are not shipped).
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        private static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (cache.TryGetValue(key, out Object asset) && asset)
            {
                return asset;
            }
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file) && type == typeof(TextAsset))
            {
                file = Path.Combine(Root, path + ".txt");
            }
            bool scriptable = typeof(ScriptableObject).IsAssignableFrom(type);
            if (!File.Exists(file) || !scriptable && type != typeof(TextAsset))
            {
                return null;
            }
            asset = scriptable ? (Object)Activator.CreateInstance(type, true) : new TextAsset(File.ReadAllText(file));
            if (scriptable)
            {
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            cache[key] = asset;
            if (scriptable)
            {
                EngineLoop.Send(asset, "OnEnable");
            }
            return asset;
        }

        // Every asset of that kind directly in the folder, by file name.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder))
            {
                return new T[0];
            }
            return Directory.GetFiles(folder).Select(Path.GetFileNameWithoutExtension).Distinct().OrderBy(name => name, StringComparer.Ordinal)
                .Select(name => Load<T>(Path.Combine(path, name))).Where(asset => asset != null).ToArray();
        }

        // Nothing is unloaded here: an operation already done.
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { progress = 1f, isDone = true };
    }
}
