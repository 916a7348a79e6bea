// Stand-in for Unity's UnityEngine.Resources (host engine, not rebuilt): loads the asset files under
// <Application.dataPath>/Resources (names matched ignoring case, as Unity does) and keeps them per file (UnloadUnusedAssets lets go of those nothing references).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Maps a Resources path to a file by walking its folder names one by one, then tries each
    /// known extension in order and returns the first asset of the requested type. Every loaded
    /// file is cached by full path, so repeated loads give the same object until it is unloaded or
    /// Host.Resetting clears both caches.
    /// </summary>
    public sealed class Resources
    {
        private static readonly string[] sTextExts = { ".txt", ".xml", ".bytes" };
        private static readonly string[] sExts = { ".txt", ".xml", ".bytes", ".prefab", ".mat", ".anim", ".shader", ".asset" };
        private static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();
        // Assets let go by UnloadUnusedAssets: kept only while something still references them.
        private static readonly Dictionary<string, WeakReference<Object>> sUnused = new Dictionary<string, WeakReference<Object>>();

        static Resources()
        {
            Host.Resetting += () => { sCache.Clear(); sUnused.Clear(); };
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type type)
        {
            string dir = Path.Combine(Application.dataPath, "Resources");
            string[] parts = path.Replace('\\', '/').Trim('/').Split('/');
            for (int i = 0; i < parts.Length - 1 && dir != null; ++i)
            {
                dir = Directory.Exists(dir) ? Entry(Directory.GetDirectories(dir), parts[i]) : null;
            }
            if (dir == null || !Directory.Exists(dir))
            {
                return null;
            }
            string[] files = Directory.GetFiles(dir);
            foreach (string ext in sExts)
            {
                string file = Entry(files, parts[parts.Length - 1] + ext);
                Object o = file != null ? LoadFile(file) : null;
                if (o != null && type.IsInstanceOfType(o))
                {
                    return o;
                }
            }
            return null;
        }

        // A path from the project root (the parent of dataPath), e.g. "Assets/Resources/x.prefab", or a full path.
        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            string file = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.dataPath.TrimEnd('/')), assetPath));
            Object o = File.Exists(file) ? LoadFile(file) : null;
            return o != null && type.IsInstanceOfType(o) ? o : null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(sCache))
            {
                if (ReferenceEquals(kv.Value, assetToUnload))
                {
                    sCache.Remove(kv.Key);
                }
            }
        }

        /// <summary>
        /// The work is done before this returns, whereas Unity's unloads asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            foreach (KeyValuePair<string, Object> kv in sCache)
            {
                sUnused[kv.Key] = new WeakReference<Object>(kv.Value);
            }
            sCache.Clear();
            return new AsyncOperation();
        }

        private static string Entry(string[] paths, string name)
        {
            foreach (string p in paths)
            {
                if (string.Equals(Path.GetFileName(p), name, StringComparison.OrdinalIgnoreCase))
                {
                    return p;
                }
            }
            return null;
        }

        private static Object LoadFile(string file)
        {
            Object o;
            WeakReference<Object> unused;
            if ((sCache.TryGetValue(file, out o) || sUnused.TryGetValue(file, out unused) && unused.TryGetTarget(out o)) && o != null)
            {
                sCache[file] = o;
                return o;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (Array.IndexOf(sTextExts, ext) >= 0)
            {
                o = new TextAsset(File.ReadAllBytes(file));
                o.name = name;
            }
            else if (Array.IndexOf(sExts, ext) >= 0)
            {
                o = AssetReader.Read(new List<System.Xml.XmlElement> { AssetReader.Parse(File.ReadAllBytes(file)) }, name)[0];
            }
            sCache[file] = o;
            return o;
        }
    }
}
