/*
 * Loads shared bundles and per-gender default resource bundles through an IResourceLoader, and
 * places the default resources in ResourceCache. Awake obtains the loader from MidLayerComponent
 * and subscribes OnBundleLoaded, which acts only at 100 percent progress. LoadDefResToCache starts
 * the bundles for a character or a pet; when the last one finishes, the resources mapped to those
 * bundles are cached, the bundles are unloaded and MSG_CACHE_DEFAULT_RES_DONE is raised. Common
 * bundles and the default FX bundle are registered as global bundles instead. Results and errors
 * go out through the OnMsg, OnLog and OnErrorMsg events.
 */
using UnityEngine;
using System.Collections;
using IxteTra;
using System.Collections.Generic;


namespace x52mobile
{
    public class DefaultResLoader : MonoBehaviour
    {
        /// <summary>
        /// msg names the event; the two parameters carry details such as a bundle path or an error
        /// text.
        /// </summary>
        public delegate void MsgCallback(string msg, string param1, string param2);
        public event MsgCallback OnMsg;
        public event MsgCallback OnLog;
        public event MsgCallback OnErrorMsg;


        public MidLayerComponent MidLayerComponent = null;

        private IResourceLoader mRscLoader = null;
        private X52DefaultResInfos mDefResInfos = null;

        /// <summary>
        /// Paths requested through StartLoadCommonBundle; a path is removed if its load fails.
        /// </summary>
        private List<string> mCommonBundle = new List<string>();

        /// <summary>
        /// Default bundles started but not finished; once it empties, the default resources are
        /// read from mLoadedBundles.
        /// </summary>
        private List<string>mLoadingBundles = new List<string>();
        private List<string> mLoadedBundles = new List<string>();
        /// <summary>
        /// Every resource taken from or added to the cache here, so ReleaseDefaultRes can call
        /// UnUseCachedResource once per entry.
        /// </summary>
        private List<DefaultResInf> mLoadedRes = new List<DefaultResInf>();

        bool mbDefaultBundleLoaded = false;
        bool mbDefaultResLoaded = false;

        bool mIsDefaultFXLoaded = false;
        bool mIsDefaultFXStartLoad = false;
        
        public X52DefaultResInfos GetDefaultResources()
        {
            return mDefResInfos;
        }

        public IResourceLoader GetResourceLoader()
        {
            return mRscLoader;
        }


        private void TriggerErrorMsg(string msg, string param0, string param1)
        {
            if (OnErrorMsg != null)
            {
                OnErrorMsg(msg, param0, param1);
            }
        }

        private void TriggerMsg(string msg, string param0, string param1)
        {
            if (OnMsg != null)
            {
                OnMsg(msg, param0, param1);
            }
        }

        private void TriggerLog(string msg, string param0, string param1)
        {
            if (OnLog != null)
            {
                OnLog(msg, param0, param1);
            }
        }

        /// <summary>
        /// The first call that finds a loader also starts the default FX bundle, once. A repeat
        /// request for a listed path raises MSG_COMMON_BUNDLE_DONE at once without loading again.
        /// </summary>
        public void StartLoadCommonBundle(string path)
        {
            if (!mIsDefaultFXStartLoad && mRscLoader != null)
            {
                TriggerLog("Start Loading DefaultFX Bundle",  this.mDefResInfos.GetDefaultFXBundlePath(), string.Empty);

                mRscLoader.StartLoadingAssetBundle(mDefResInfos.GetDefaultFXBundlePath());

                mIsDefaultFXStartLoad = true;
            }

            if (path == null)
            {
                TriggerErrorMsg("MSG_SHADER_LOADING_ERROR", "Shader path is null", string.Empty);
                return;
            }

            if (mRscLoader == null)
            {
                TriggerErrorMsg("MSG_SHADER_LOADING_ERROR", "ResourceLoader is null", string.Empty);
                return;
            }

            if (!mCommonBundle.Contains(path))
            {
                mCommonBundle.Add(path);
                mRscLoader.StartLoadingAssetBundle(path);
            }
            else
            {
                TriggerMsg("MSG_COMMON_BUNDLE_DONE", path, string.Empty);
            }
        }

      
        /// <summary>
        /// If MidLayerComponent is unset, mRscLoader stays null, and later loads report errors or
        /// throw.
        /// </summary>
        private void Awake()
        {
            if (MidLayerComponent == null)
            {
                TriggerErrorMsg("MSG_SHADER_LOADING_ERROR", "MidlayerComponent is null", string.Empty);
                return;
            }

            mDefResInfos = X52DefaultResInfos.GetIns();

            mRscLoader = MidLayerTools.GetResourceLoader(MidLayerComponent, string.Empty);

            mRscLoader.OnBundleLoading += new ResourceMngTools.BundleLoadingCallback(OnBundleLoaded);
        }

        // 载入一个性别对应的默认资源
        public void LoadDefResToCache(EActorGender gender, bool isPet, string defaultBptName)
        {
            ResSex sex = Helper.GenderToSex(gender);

            if (isPet)
            {
                LoadDefaultRes_Pet(sex);
            }
            else
            {
                LoadDefalutRes_Char(sex);
            }
        }

        /// <summary>
        /// Clears both flags so that a finished earlier load does not stop this one from caching
        /// its resources. Exceptions are turned into an error event instead of propagating.
        /// </summary>
        protected void LoadDefalutRes_Char(ResSex sex)
        {
            try
            {
                TriggerLog("Start LoadDefalutRes_Char1", sex.ToString(), string.Empty);

                mbDefaultBundleLoaded = false;
                mbDefaultResLoaded = false;

                List<string> infos = mDefResInfos.GetDefBundle_Stripped(sex);
                LoadBundle(infos);
                TriggerLog("Start LoadDefalutRes_Char2", sex.ToString(), string.Empty);
            }
            catch (System.Exception e)
            {
                TriggerErrorMsg("LoadDefalutRes_Char Failed", e.Message, e.StackTrace);
            }
        }


        protected void LoadDefaultRes_Pet(ResSex sex)
        {
            try
            {
                TriggerLog("Start LoadDefaultRes_Pet1", sex.ToString(), string.Empty);

                mbDefaultBundleLoaded = false;
                mbDefaultResLoaded = false;

                List<string> infos = mDefResInfos.GetDefBundle_PetDress(sex);

                LoadBundle(infos);

                TriggerLog("Start LoadDefaultRes_Pet2", sex.ToString(), string.Empty);
            }
            catch (System.Exception e)
            {
                TriggerErrorMsg("LoadDefaultRes_Pet Failed", e.Message, e.StackTrace);
            }
        }



        /// <summary>
        /// Skips bundles already loaded or in flight, so repeated calls do not start duplicate
        /// loads.
        /// </summary>
        protected void LoadBundle(ICollection<string> l)
        {
            foreach (string s in l)
            {
                if (!mLoadedBundles.Contains(s) && !this.mLoadingBundles.Contains(s))
                {
                    this.mLoadingBundles.Add(s);
                    mRscLoader.StartLoadingAssetBundle(s);
                    TriggerLog("Start Loading Default Bundle", s, string.Empty);
                }
            }
        }

        // 释放默认资源
        public void ReleaseDefaultRes()
        {
            foreach (DefaultResInf s in this.mLoadedRes)
            {
                ResourceCache.UnUseCachedResource(s.mResName, true);
            }

            TriggerLog("ReleaseDefaultRes", this.mLoadedRes.Count.ToString(), string.Empty);

            this.mLoadedRes.Clear();
            this.mLoadedBundles.Clear();
            this.mLoadingBundles.Clear();

            mbDefaultBundleLoaded = false;
            mbDefaultResLoaded = false;
        }

        /// <summary>
        /// Requires Awake to have obtained a loader, since mRscLoader is dereferenced without a
        /// check.
        /// </summary>
        public void Release()
        {
            ReleaseDefaultRes();

            mRscLoader.OnBundleLoading -= new ResourceMngTools.BundleLoadingCallback(OnBundleLoaded);

            mRscLoader.ClearCachedShader();
            mRscLoader = null;
        }

        public bool IsCachedDefRes(string resName)
        {
            return (ResourceCache.IsResourceCached(resName));
        }

        private void CheckDefaultFXBundleLoaded(string bundleName)
        {
            if (!mIsDefaultFXLoaded && bundleName == mDefResInfos.GetDefaultFXBundlePath())
            {
                mIsDefaultFXLoaded = true;
                mRscLoader.AddGlobalBundle(mDefResInfos.GetDefaultFXBundlePath(), true);
            }
        }

        private void CheckCommonBundleLoaded(string bundleName)
        {
            if (mCommonBundle.Contains(bundleName))
            {
                mRscLoader.AddGlobalBundle(bundleName, false);
                TriggerMsg("MSG_COMMON_BUNDLE_DONE", bundleName, string.Empty);
            }
        }

        private void CheckDefaultBundleLoaded(string bundleName)
        {
            if (!mbDefaultBundleLoaded && mLoadingBundles.Contains(bundleName))
            {
                mLoadingBundles.Remove(bundleName);
                mLoadedBundles.Add(bundleName);

                TriggerLog("Default Resource Bundle Loaded", bundleName, string.Empty);

                if (mLoadingBundles.Count == 0)
                {
                    mbDefaultBundleLoaded = true;
                }
            }
        }

        /// <summary>
        /// Ignores intermediate progress and handles each bundle once it reports 100.
        /// </summary>
        private void OnBundleLoaded(string bundleName, bool cache, int percent, string error)
        {
            if (percent != 100)
            {
                return;
            }

            if (!string.IsNullOrEmpty(error))
            {
                TriggerErrorMsg("MSG_BUNDLE_LOADING_ERROR", "bundleName: " + bundleName + " error: " + error, string.Empty);
                mCommonBundle.Remove(bundleName);
                // For a failed default bundle, loading still completes with the bundles that
                // succeeded, but only when it was the last one outstanding and at least one other
                // loaded; otherwise handling stops here.
                if (!mLoadingBundles.Remove(bundleName) || mLoadingBundles.Count != 0 || mLoadedBundles.Count == 0)
                    return;
                mbDefaultBundleLoaded = true;
            }

            CheckDefaultFXBundleLoaded(bundleName);

            CheckDefaultBundleLoaded(bundleName);

            CheckCommonBundleLoaded(bundleName);

            // Runs once per load cycle: mbDefaultResLoaded blocks reruns until
            // LoadDefalutRes_Char, LoadDefaultRes_Pet or ReleaseDefaultRes resets it.
            if (mbDefaultBundleLoaded && !mbDefaultResLoaded)
            {
                LoadDefResFromBundles();
                // Must come after LoadDefResFromBundles, which reads mLoadedBundles before this
                // clears it.
                UnLoadBundles();
                TriggerMsg("MSG_CACHE_DEFAULT_RES_DONE", "All default resources loaded", string.Empty);
            }
        }

        private void UnLoadBundles()
        {
            foreach (string s in this.mLoadedBundles)
            {
                mRscLoader.UnLoadAssetBundle(s, false);
            }

            mLoadedBundles.Clear();
        }

        /// <summary>
        /// Bundles with no entry in sBundleToRes contribute nothing. The flag is set even if
        /// individual resources fail.
        /// </summary>
        private void LoadDefResFromBundles()
        {
            foreach (string s in this.mLoadedBundles)
            {
                if (X52DefaultResInfos.sBundleToRes.ContainsKey(s))
                {
                    List<DefaultResInf> resTable = X52DefaultResInfos.sBundleToRes[s];

                    LoadDefResources(resTable);
                }
            }


            mbDefaultResLoaded = true;
        }

        private void LoadDefResources(ICollection<DefaultResInf> resTable)
        {
            string error = string.Empty;

            foreach (DefaultResInf res in resTable)
            {
                string bundleName = res.mBundlePath;
                string resName = res.mResName;

                // A resource already in the cache is reused and still recorded, so release stays
                // balanced with this use.
                if (ResourceCache.UseCachedResource(resName) != null)
                {
                    mLoadedRes.Add(res);
                    continue;
                }

                // A failed load reports an error and is not recorded; a non-empty error is
                // reported separately, even when an object was returned.
                object obj = mRscLoader.LoadResourceFromLocal(bundleName, resName, res.mType, false, out error);

                if (obj != null)
                {
                    ResourceCache.AddResource(resName, obj, ResourceCache.ADDCACHE_OP.ADD_AND_USE);
                    mLoadedRes.Add(res);
                }
                else
                {
                    TriggerErrorMsg("MSG_RESOURCE_LOADING_ERROR", "Default resName: " + resName, string.Empty);
                }

                if (error != null && error != string.Empty)
                {
                    TriggerErrorMsg("MSG_RESOURCE_LOADING_ERROR", "Default resName: " + resName + " error: " + error, string.Empty);
                }
            }
        }
    }
}
