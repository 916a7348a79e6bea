/*
 * Front door for asset loading: it owns a BundleLoader and a ResourceMaker, both built with a
 * reference back to this object, and forwards requests to them. Those components report progress
 * through the Raise methods, which fire the three public events. Initialize must run before
 * loading. With both arguments null the loader is offline: bundle operations and coroutine
 * requests return early, while Resources-folder loads still work. ResourceMaker.FindShader
 * searches a kept list of global bundle names.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace IxteTra {

public class ResourceLoader : IMidLayerObj, IResourceLoader {
    public event ResourceMngTools.ResourceLoadingCallback OnResourceLoading;
    public event ResourceMngTools.ResourceLoadedCallback OnResourceLoaded;
    public event ResourceMngTools.BundleLoadingCallback OnBundleLoading;

    /// <summary>
    /// ResourceMaker.FindShader searches these names in order when Shader.Find fails, and a name is
    /// never added twice.
    /// </summary>
    List<string> GlobalBundle = new List<string>();

public void AddGlobalBundle(string Bundle)
{
    AddGlobalBundle(Bundle, false);
}
    
public void AddGlobalBundle(string Bundle, bool loadAll)
{
    // With loadAll the name is listed only briefly. Every asset is loaded and its shaders are kept
    // in mCachedShaders, then the name is removed and the bundle unloaded with false. That removal
    // and unload happen even when no loaded bundle was found.
    if(!GlobalBundle.Contains(Bundle))
    {
        GlobalBundle.Add(Bundle);

        if(loadAll)
        {
            AssetBundle package = mBundleLoader.GetLoadedBundle(Bundle);
            if(package != null) {
                MidLayerTools.LogInfo("Load ALL Asset In Bundle: ", "Common Bundle: ", Bundle);
                var allobj = package.LoadAll();
                CacheShaders(allobj);
            }
            package = null;
            
            GlobalBundle.Remove(Bundle);
            mBundleLoader.UnLoadAssetBundle(Bundle, false);
        }
    }
}

/// <summary>
/// Holds references to Shader objects from a LoadAll result until ClearCachedShader; other objects
/// are dropped.
/// </summary>
List<object> mCachedShaders = new List<object>();
void CacheShaders(System.Object[] o)
{
    foreach(var obj in o)
    {
        if(obj is Shader)
        {
            mCachedShaders.Add(obj);
        }
    }
}

public void ClearCachedShader()
{
    if(mCachedShaders != null)
    {
        mCachedShaders.Clear();
    }
}

public string[] GetGlobalBundle()
{
    return GlobalBundle.ToArray();
}
    
    // construct and init
    BundleLoader mBundleLoader;
    ResourceMaker mResourceMaker;
    MonoBehaviour mMono;
    bool mStateOffLine;
    string mURLPrefix;

    public ResourceLoader() {
        mBundleLoader = new BundleLoader(this);
        mResourceMaker = new ResourceMaker(this);
    }

    public void Initialize(MonoBehaviour mono, string urlprefix) {
        mMono = mono;
        mURLPrefix = urlprefix;
        // Offline mode needs both values null, and every bundle and coroutine method below reads
        // the flag.
        mStateOffLine = (mMono == null && mURLPrefix == null);
    }
        
    public void Release() {
    }
    /// <summary>
    /// In offline mode this returns null without running the routine; otherwise the routine runs on
    /// mMono.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine) {
        if(mStateOffLine) {
            return null;
        }
        return mMono.StartCoroutine(routine);
    }
    public void UnLoadAssetBundle(string bundle_pathname, bool isUnloadRes) {
        if(mStateOffLine) {
            return ;
        }

        // A false result is only logged, as an attempt to unload a bundle that is still loading.
        if(!mBundleLoader.UnLoadAssetBundle(bundle_pathname, isUnloadRes)) {
            MidLayerTools.LogError (ResourceMngTools.ERROR_UNLOAD_LOADING_ASSETBUNDLE);
        }
    }

    // for bundles loading
    public void StartLoadingAssetBundle(string bundle_pathname) {
        if(mStateOffLine) {
            return ;
        }
        // An already loaded bundle is reported at once through OnBundleLoading with 100 percent,
        // cached false and no error, instead of being loaded again.
        if(mBundleLoader.IsBundleLoaded(bundle_pathname)) {
            RaiseOnBundleLoadingEvent(bundle_pathname, false, 100, null);
        } else {
            mBundleLoader.StartLoadingAssetBundle(bundle_pathname);
        }
    }
    
    public object LoadResourceFromLocal(string bundle_pathname, string name, System.Type type, bool async, out string error) {
        error = null;
        
        // Any path containing resources/ in any letter case skips bundles and the offline check,
        // and async is ignored. For example, Assets/Resources/ui/icons with name btn gives
        // res_folder ui/icons and loads ui/icons/btn. The index comes from the lowercased copy but
        // is applied to the original string, so the caller's casing is kept.
        if(bundle_pathname != null && bundle_pathname.ToLower().Contains("resources/")) { // 2.from Resources folder
            string res_folder = bundle_pathname.Substring(bundle_pathname.ToLower().IndexOf("resources/") + "resources/".Length);
            return mResourceMaker.LoadResourceFromResFolder(res_folder + "/" + name, type, out error);
        }

        if(mStateOffLine) {
            return null;
        }
        
        if(bundle_pathname == null) {
            error = ResourceMngTools.ERROR_NO_ASSETBUNDLE_VERSION;
            return null;
        }
        
        // The async path returns null at once. The object arrives later through OnResourceLoaded,
        // or an error arrives through OnResourceLoading.
        if(async) {
            // async load
            mResourceMaker.StartLoadResourceFromBundle(bundle_pathname, name, type);
            return null;
        } else{
            // 3.sync load from local bundle
            object res = mResourceMaker.LoadResourceFromBundle(bundle_pathname, name, type, out error);
            return res;	
        }
    }

    public void StopLoadingResource(string bundle_pathname, string name, System.Type type) {
        if(mStateOffLine) {
            return ;
        }
        mResourceMaker.StopLoadingResource(bundle_pathname, name, type);
    }

    // event raisers
    public void RaiseOnBundleLoadingEvent(string bundle_pathname, bool cached, int percent, string error) {
        if(OnBundleLoading != null) {
            OnBundleLoading(bundle_pathname, cached, percent, error);
        }
    }

    public void RaiseOnResourceLoadingEvent(string bundle_pathname, string name, int percent, string error) {
        if(OnResourceLoading != null) {
            OnResourceLoading(bundle_pathname, name, percent, error);
        }
    }

    public void RaiseOnResourceLoadedEvent(string bundle_pathname, string name, System.Type type, System.Object res_obj) {
        if(OnResourceLoaded != null) {
            OnResourceLoaded(bundle_pathname, name, type, res_obj);
        }
    }

    
    public AssetBundle GetLoadedAssetBundle(string bundle_path) {
        return mBundleLoader.GetLoadedBundle(bundle_path);
    }

    // debug

    public string GetBundleLoadingDebugInfo() {
        return mBundleLoader.GetDebugInfo();
    }

    
    public int GetOnLoadingResourcesNum() {
        return mResourceMaker.GetOnLoadingResourcesNum();
    }
    public void ForceCloseBundleCache() {
        mBundleLoader.mCloseCache_Tmp = true;
    }

    public string UrlPrefix { get { return mURLPrefix; } }
    public BundleLoader BundleLoader { get {return mBundleLoader;} }
}

} // namespace IxteTra
