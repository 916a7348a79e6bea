// Stand-in for Unity's UnityEngine.AssetBundle and AssetBundleRequest (host engine, not rebuilt): the assets of a
// bundle file (an <AssetBundle> element); as in Unity 4, a bundle file loads once until that bundle is unloaded.
using System;
using System.Collections.Generic;
using System.Xml;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private static readonly HashSet<string> sLoaded = new HashSet<string>();
        private readonly string mKey;
        private readonly List<Object> mAssets;

        static AssetBundle()
        {
            Host.Resetting += () => sLoaded.Clear();
        }

        private AssetBundle(string key, List<Object> assets)
        {
            mKey = key;
            mAssets = assets;
        }

        // The bundle of this file's data, or null (and an error) while the same file is loaded.
        internal static AssetBundle FromData(string key, byte[] data)
        {
            if (sLoaded.Contains(key))
            {
                Debug.LogError("The asset bundle '" + key + "' can't be loaded because another asset bundle with the same files are already loaded");
                return null;
            }
            XmlElement root = AssetReader.Parse(data);
            if (root.Name != "AssetBundle")
            {
                throw new FormatException("not an <AssetBundle>");
            }
            AssetBundle bundle = new AssetBundle(key, new List<Object>(AssetReader.Read(AssetReader.Children(root), null)));
            bundle.name = key;
            sLoaded.Add(key);
            return bundle;
        }

        public Object Load(string name)
        {
            return Load(name, typeof(Object));
        }

        public Object Load(string name, Type type)
        {
            foreach (Object a in mAssets)
            {
                if (a != null && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(a))
                {
                    return a;
                }
            }
            return null;
        }

        /// <summary>
        /// The request is made with the asset already loaded, whereas in Unity the load runs over
        /// later frames and the asset is available once the request is done.
        /// </summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            return new AssetBundleRequest(Load(name, type));
        }

        public Object[] LoadAll()
        {
            return LoadAll(typeof(Object));
        }

        public Object[] LoadAll(Type type)
        {
            return mAssets.FindAll(a => a != null && type.IsInstanceOfType(a)).ToArray();
        }

        // Unload(true) also destroys the assets loaded from it, as Unity does.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Destroyed)
            {
                return;
            }
            sLoaded.Remove(mKey);
            if (unloadAllLoadedObjects)
            {
                foreach (Object a in mAssets)
                {
                    if (a != null)
                    {
                        DestroyImmediate(a);
                    }
                }
            }
            mAssets.Clear();
            DestroyImmediate(this);
        }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        private readonly Object mAsset;

        internal AssetBundleRequest(Object asset)
        {
            mAsset = asset;
        }

        public Object asset
        {
            get { return mAsset; }
        }
    }
}
