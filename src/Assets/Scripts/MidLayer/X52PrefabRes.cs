/*
 * Holds a prefab that came either from an asset bundle or, when the bundle name is empty, from the
 * Resources folder. Release destroys the asset and unloads the bundle in the first case, and only
 * drops the reference in the second.
 */
using UnityEngine;

namespace IxteTra
{
	public class X52PrefabRes : PrefabRes
	{
		protected GameObject mPrefabRes;

		protected IResourceLoader mLoader;

		protected string mName = string.Empty;
		protected string mBundleName = string.Empty;

		public X52PrefabRes(string name, string bundlename, GameObject prefab_res, IResourceLoader loader)
		{
			mName = name;
			mBundleName = bundlename;

			mLoader = loader;
			mPrefabRes = prefab_res;
		}

		/// <summary>
		/// DestroyImmediate needs allowDestroyingAssets true to destroy a loaded asset. The bundle
		/// is then unloaded with true, passed to the loader.
		/// </summary>
		public override void Release()
		{
			if (mBundleName != null && mBundleName.Length > 0)
			{
				if (mPrefabRes != null)
				{
					Object.DestroyImmediate(mPrefabRes, true);
					mPrefabRes = null;
				}

				mLoader.UnLoadAssetBundle(mBundleName, true);
			}
			else
			{
				if (mPrefabRes != null)
				{
					Debug.Log("Prefab Res From Resource Folder is Not Released !");
					mPrefabRes = null;
				}
			}
		}

		/// <summary>
		/// Returns null after Release.
		/// </summary>
		public GameObject GetPrefabRes()
		{
			return mPrefabRes;
		}

	}

}
