/*
 * Loads one asset of type TResource, named by the descriptor, from the Resources folder,
 * synchronously from a bundle, or asynchronously through a coroutine run on the parent
 * ResourceMaker. Both bundle paths store the asset in mResource. When the asset is missing, they
 * record a message in mLoadingError. Callers read the outcome afterwards through GetResource and
 * LoadingError.
 */
using System.Collections;
using System;

using UnityEngine;
using Object = UnityEngine.Object;
using Animation = UnityEngine.Animation;

namespace IxteTra
{
    public class ResourceParser<TDesc, TResource> : IResourceParser
        where TDesc : ParsedResourceDesc
        where TResource : class
    {
        public const string RESOURCE_LOADING_ERROR_NO_RESOURCE = "Resource Loading Error: No Resource In Bundle";

        protected TDesc mDesc;
        protected TResource mResource;
        protected ResourceMaker mParent = null;
        protected AssetBundle mTargetBundle = null;
        protected string mLoadingError = null;

        public ResourceParser(TDesc desc, ResourceMaker parent, AssetBundle target_bundle)
        {
            this.mDesc = desc;
            this.mParent = parent;
            this.mTargetBundle = target_bundle;
        }

        public ResourceParser(TDesc desc, ResourceMaker parent)
        {
            this.mDesc = desc;
            this.mParent = parent;
            this.mTargetBundle = null;
        }

        public virtual object MakeResourceFromResourcesFolder()
        {
            // Returns null when nothing matches and leaves mResource and mLoadingError untouched.
            Object pfb= Resources.Load(mDesc.mResourceName,typeof(TResource));
            return pfb;
        }

        public virtual object MakeResourceFromBundle()
        {
            // Needs the bundle passed to the three-argument constructor; the two-argument one
            // leaves it null.
            Object obj = mTargetBundle.Load(mDesc.mResourceName, typeof(TResource));
            if (obj == null)
            {
                mLoadingError = "Resource Loading Error: No Resource In Bundle " +",Resource: " + mDesc.mResourceName;
                return null;
            }

            // If the loaded object is not a TResource, mResource becomes null with no error
            // recorded.
            mResource = (obj as TResource);
            return mResource;
        }

        public virtual IEnumerator CoMakeResourceFromBundle()
        {
            TCoBox<TResource> box = new TCoBox<TResource>();
            // Waits for the nested coroutine to finish before reading the box. On a missing asset,
            // box.mRef stays null, so mResource ends up null and the error is set by the nested
            // coroutine.
            yield return mParent.StartCoroutine(CoLoadObjectFormBundle(mTargetBundle, mDesc.mResourceName, box));
            mResource = box.mRef;
        }

        /// <summary>
        /// Mutable holder that carries a coroutine's result back to its caller, since iterator
        /// methods cannot take out or ref parameters.
        /// </summary>
        public class TCoBox<T>
            where T : class
        {
            public T mRef;
        }

        protected virtual IEnumerator CoLoadObjectFormBundle<T>(AssetBundle bnd, string name, TCoBox<T> box)
            where T : class
        {
            Debug.Log(name);
            AssetBundleRequest bnd_q = bnd.LoadAsync(name, typeof(T));
            yield return bnd_q;
            if (bnd_q.asset == null)
            {
                mLoadingError = "Resource Loading Error: No Resource In Bundle Resource: " + mDesc.mResourceName;
                yield break;
            }

            box.mRef = bnd_q.asset as T;
        }

        protected virtual AssetBundle GetAssetBundleFromBundlePath(string bundle_path)
        {
            AssetBundle bnd = mParent.GetLoadedAssetBundle(bundle_path);
            return bnd;
        }

        protected virtual void CheckParseError(string error)
        {
            // A null argument keeps any earlier error, so this never clears mLoadingError.
            if (error != null)
            {
                this.mLoadingError = error;
            }
        }

        public virtual void SetResource(TResource res)
        {
            mResource = res;
        }

        public virtual object GetResource()
        {
            return mResource;
        }

        /// <summary>
        /// Stays null until a bundle load fails or CheckParseError receives a message.
        /// </summary>
        public virtual string LoadingError
        {
            get
            {
                return mLoadingError;
            }
        }
    }
}
