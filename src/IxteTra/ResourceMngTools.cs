/*
 * Shared constants and helpers for the resource loader: type-name strings, error messages,
 * callback delegate types, and static string, path, file and XML utilities. ResourceTypeToString
 * produces the string that ParserFactory switches on. CreateParsedRendererMaterialDescList turns a
 * bundle item's material entries into parsed descriptors. ParsedResourceDesc holds a requested
 * resource's name and supplies lookups into a bundle's item list.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace IxteTra {
public class ResourceMngTools {
    public const string RESOURCE_TYPE_SHADER = "Shader";
    public const string RESOURCE_TYPE_TEXTURE2D = "Texture2D";
    public const string RESOURCE_TYPE_TEXTURE3D = "Texture3D";
    public const string RESOURCE_TYPE_TEXTURE = "Texture";
    public const string RESOURCE_TYPE_MATERIAL = "Material";
    public const string RESOURCE_TYPE_TEXTASSET = "TextAsset";
    public const string RESOURCE_TYPE_AUDIOCLIP = "AudioClip";
    public const string RESOURCE_TYPE_ANIMATIONCLIP = "AnimationClip";
    public const string RESOURCE_TYPE_MESHRENDERER = "MeshRenderer";
    public const string RESOURCE_TYPE_SKINNEDMESHRENDERER = "SkinnedMeshRenderer";
    public const string RESOURCE_TYPE_BODYPART = "BodyPart";
    public const string RESOURCE_TYPE_ACTION = "ActionResource";
    public const string RESOURCE_TYPE_GAMEOBJECT = "GameObject";
    public const string RESOURCE_TYPE_SPECIALEFFECT = "SpecialEffect";
    public const string RESOURCE_TYPE_UNKNOWN = "ResourceUnknown";

    public const string ERROR_NO_ASSETBUNDLE_VERSION = "IxteTra Error: No assetBundle version info.";
    public const string ERROR_UNLOAD_LOADING_ASSETBUNDLE = "IxteTra Error: Can not unload the assetBundle that is onloading.";
    public const string ERROR_LOAD_RESOURCE_FORM_UNLOAD_BUNDLE = "IxteTra Error: Can not load resource form an unloaded bundle.";
    public const string ERROR_UNKNOWN_RESOURCE_TYPE = "IxteTra Error: Can not load an unknown type resource.";
    public const string ERROR_ASSETBUNDLE_ERROR = "IxteTra Error: AssetBundle Error.";
    public const string ERROR_LOAD_ASSETBUNDLE_FAILED = "IxteTra Error: AssetBundle Loading Failed.";

    /// <summary>
    /// Every bundle stores its BundleDesc under this asset name, and ResourceMaker loads it before
    /// building any parser.
    /// </summary>
    public const string BUNDLE_DESC_NAME = "BundleDesc";

    // callbacks for resourceloader
    public delegate void UpdateVersionCallback(string url, int percent, string error);
    public delegate void BundleLoadingCallback(string bundle_pathname, bool cached, int percent, string error);
    public delegate void ResourceLoadingCallback(string bundle_pathname, string name, int percent, string error);
    public delegate void ResourceLoadedCallback(string bundle_pathname, string name, System.Type type, System.Object res_obj);

    // ---------for string/xml
    public static XmlDocument StringToXml(string str) {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external references in the string, such as DTDs or entities, are not
        // fetched while loading.
        doc.XmlResolver = null;
        doc.Load(new StringReader(str));
        return doc;
    }

    public static string GetValueFromStringPairList(Pair[] pairs, string key) {
        // The result is the value of the first pair whose key matches exactly. It is null for a
        // null or empty array, a null key or no match.
        if (pairs == null || pairs.Length == 0 || key == null) {
            return null;
        }
        foreach (Pair p in pairs) {
            if (p.mKey == key) {
                return p.mValue;
            }
        }
        return null;
    }
    
    // ---------for ResourceLoader to parse resource
    public static string ResourceTypeToString(System.Type t)
    {
        // The comparison uses ==, so only exact types match and subclasses do not: Texture2D and
        // Texture3D get their own strings, not Texture. EffectRes shares the GameObject string.
        // Any other type gives RESOURCE_TYPE_UNKNOWN.
        if(t == typeof(UnityEngine.Shader))
        {
            return RESOURCE_TYPE_SHADER;
        }
        else if(t == typeof(UnityEngine.Texture2D))
        {
            return RESOURCE_TYPE_TEXTURE2D;
        }
        else if(t == typeof(UnityEngine.Texture3D))
        {
            return RESOURCE_TYPE_TEXTURE3D;
        }
        else if(t == typeof(UnityEngine.Texture))
        {
            return RESOURCE_TYPE_TEXTURE;
        }
        else if(t == typeof(UnityEngine.TextAsset))
        {
            return RESOURCE_TYPE_TEXTASSET;
        }
        else if(t == typeof(UnityEngine.Material))
        {
            return RESOURCE_TYPE_MATERIAL;
        }
        else if(t == typeof(UnityEngine.AudioClip))
        {
            return RESOURCE_TYPE_AUDIOCLIP;
        }
        else if(t == typeof(UnityEngine.AnimationClip))
        {
            return RESOURCE_TYPE_ANIMATIONCLIP;
        }
        else if(t == typeof(UnityEngine.MeshRenderer))
        {
            return RESOURCE_TYPE_MESHRENDERER;
        }
        else if(t == typeof(UnityEngine.SkinnedMeshRenderer))
        {
            return RESOURCE_TYPE_SKINNEDMESHRENDERER;
        }
        else if(t == typeof(UnityEngine.GameObject))
        {
            return RESOURCE_TYPE_GAMEOBJECT;
        }
        else if(t == typeof(BodyPartRes))
        {
            return RESOURCE_TYPE_BODYPART;
        }
        else if(t == typeof(ActionResource))
        {
            return RESOURCE_TYPE_ACTION;
        }
        else if(t == typeof(EffectRes))
        {
            return RESOURCE_TYPE_GAMEOBJECT;
        }

        return RESOURCE_TYPE_UNKNOWN;
    }
    // ---------for string
    static System.Random sRandom = new System.Random();
    public static string RandomString(int len)
    {
        char[] s = new char[len];
        // The upper bound of Next is exclusive, so each character is a lowercase a to z, and one
        // static generator serves all calls.
        for(int i = 0; i < len; ++i)s[i] = (char)sRandom.Next(97,97 + 26);
        return new string(s);
    }
    public static string GetFileName(string Path,bool WithSuffix)
    {
        // Backslashes become slashes first. For example, a\b\c.txt gives c.txt, or c without the
        // suffix. A name without a slash is kept whole.
        string Result = Path.Replace('\\','/');
        int npos = Result.LastIndexOf('/');
        Result = Result.Substring(npos + 1);
        if(!WithSuffix && Result.LastIndexOf('.') >= 0)
        {
            Result = Result.Substring(0,Result.LastIndexOf('.'));
        }
        return Result;
    }
    public static string GetFilePath(string Path)
    {
        // The result is everything before the last separator, so a/b/c.txt gives a/b. The path
        // must contain a separator, because an index of -1 makes Substring throw.
        string Result = Path.Replace('\\','/');
        int npos = Result.LastIndexOf('/');
        return Result.Substring(0,npos);
    }
    public static string RemoveSuffix(string path)
    {
        // The path is cut at the last dot, so a/b.png gives a/b, and a path with no dot is
        // returned unchanged.
        int s = path.LastIndexOf ('.');
        string res = s < 0 ? path : path.Substring (0, s);
        return res;
    }

    public static string GetCurrentFolder(string Path) {
        string Result = Path.Replace('\\','/');
        // A path with no dot is treated as a folder and given a trailing slash. For example,
        // Assets/Art becomes Assets/Art/, Slash is 10, Slash2 is 6, and Substring(7, 3) gives Art.
        // Assets/Art/hero.png also gives Art. With only one slash, Slash2 is -1 and the text from
        // the start is returned.
        if(Result.IndexOf('.') == -1)
            Result += '/';
            
        int Slash = Result.LastIndexOf('/');
        int Slash2 = Result.LastIndexOf('/',Slash - 1);
        return Result.Substring(Slash2 + 1,Slash - Slash2 - 1);
    }

    public static string GetUnityRelativePath(string FullPath) {
        if( FullPath.Length ==0 )
            return FullPath;
        // The whole path is lowercased and cut from the first assets/, so Game/Assets/Art/x.png
        // gives assets/art/x.png. Without assets/ the lowercased path is returned. An empty path
        // comes back as is.
        string url = FullPath.ToLower();
        int npos = url.IndexOf("assets/");
        return npos < 0 ? url : url.Substring(npos);
    }

    public static string GetFileString(string Path) {
        string file = string.Empty;
        StreamReader reader = null;
        // Any exception while opening or reading is logged, and an empty string is returned.
        try {
            reader = new StreamReader(Path);
            file = reader.ReadToEnd();
            reader.Close();
        } catch(System.Exception) {
            MidLayerTools.LogError("Load File Failed #" + Path);
        }
        
        return file;
    }

    public static void CheckFolder(string FolderPath) {
        if(!Directory.Exists(FolderPath))
            Directory.CreateDirectory(FolderPath);
    }

    // find all child objects renderer
    public static Renderer[] FindSubObjectsRenderer(GameObject obj) {
        List<Renderer> rends = new List<Renderer>();
        // Enumerating a Transform yields only its direct children, so neither the object's own
        // renderer nor deeper descendants are included.
        foreach(Transform item in obj.transform) {
            Renderer render = item.gameObject.renderer;
            if(render != null) {
                rends.Add(render);
            }
        }
        return rends.ToArray();
    }
    
    public static ParsedRendererMaterialDesc[] CreateParsedRendererMaterialDescList(BundleItemInfo item_info) {
        // When the item lists no materials, the result is null, not an empty array.
        if(item_info.mMats == null || item_info.mMats.Length == 0) {
            return null;
        }

        List<ParsedRendererMaterialDesc> retvals = new List<ParsedRendererMaterialDesc>();

        foreach(MatInfo mat_info in item_info.mMats) {
            ParsedRendererMaterialDesc mat_parsed_desc = new ParsedRendererMaterialDesc();
            mat_parsed_desc.mOwner = mat_info.mOwnerName;
            mat_parsed_desc.mMatDesc = new ParsedMaterialDesc(mat_info.mName);
            mat_parsed_desc.mMatDesc.LoadMaterialExternInfo(mat_info, item_info.mExterns);
            // A material whose path is a key in the item's externs is marked non-local. Its bundle
            // path is the value up to the first '-', so x/y-z gives x/y.
            string extdep_bundle_path = ResourceMngTools.GetValueFromStringPairList(item_info.mExterns, mat_info.mMatPath);
            mat_parsed_desc.mLocal = (extdep_bundle_path == null);
            if(!mat_parsed_desc.mLocal) {
                mat_parsed_desc.mMatDesc.mBundlePath = extdep_bundle_path.Split('-')[0];
            }
            mat_parsed_desc.mIndex = mat_info.mIndex;

            retvals.Add(mat_parsed_desc);
        }

        retvals.Sort(new ParsedRendererMaterialDescComper());
        return retvals.ToArray();
    }
    
} // class ResourceMngTools

/// <summary>
/// This is the base descriptor for one requested resource. Only the name is set by the constructor;
/// the type starts as RESOURCE_TYPE_UNKNOWN and the other fields start null.
/// </summary>
public class ParsedResourceDesc {
    public string mResourceName;
    public string mResourceType = ResourceMngTools.RESOURCE_TYPE_UNKNOWN;
    public string mBundlePath;
    public string mParseError;

    
    public ParsedResourceDesc(string _name) {
        mResourceName = _name;
    }

    // ---------for parse xml
    public static BundleItemInfo GetItemInfoFromName(BundleDesc bnd_desc, string name) {
        // Each lookup calls BundleDescHelper.LoadFromXML on the descriptor's XML, then returns the
        // first item whose mName equals name, or null.
        BundleItemInfo[] infos = BundleDescHelper.LoadFromXML(bnd_desc.DescXml);
        return GetItemInfoFromName(infos, name);
    }

    public static BundleItemInfo GetItemInfoFromName(BundleItemInfo[] infos, string name) {
        foreach(BundleItemInfo info in infos) {
            if(info.mName == name) {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// This is the same search by mPath instead of mName: the first match wins, and null means
    /// none.
    /// </summary>
    public static BundleItemInfo GetItemInfoFromPath(BundleDesc bnd_desc, string bundle_path) {
        BundleItemInfo[] infos = BundleDescHelper.LoadFromXML(bnd_desc.DescXml);
        foreach(BundleItemInfo info in infos) {
            if(info.mPath == bundle_path) {
                return info;
            }
        }
        return null;
    }
}

} // namespace IxteTra
