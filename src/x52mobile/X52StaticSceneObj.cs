/*
 * Wraps one spawned GameObject together with the cache key of the resource it came from, so
 * destroying the object also releases its use of that cached resource.
 */
using UnityEngine;
using IxteTra;

namespace x52mobile
{
	public class X52StaticSceneObj : ISceneObj
	{
		protected GameObject	mGameObj = null;
		protected string 		mResourceName = string.Empty;

		public string GetName()
		{
			return mGameObj != null ? mGameObj.name : string.Empty;
		}

		public void SetActive(bool active)
		{
			if(mGameObj != null)
			{
				mGameObj.SetActive(active);
			}
		}

		public bool IsActive()
		{
			if(mGameObj != null)
			{
				return mGameObj.activeInHierarchy;
			}
			return false;
		}

		public Transform GetTransform()
		{
			if(mGameObj != null)
			{
				return mGameObj.transform;
			}
			return null;
		}

		public void Release(bool delete_res)
		{
			if(mGameObj != null)
			{
				GameObject.Destroy(mGameObj);
				mGameObj = null;

				// The cache entry is un-used only while a GameObject is held, so calling Release
				// twice un-uses it just once.
				if(mResourceName != null && mResourceName.Length != 0)
				{
					ResourceCache.UnUseCachedResource(mResourceName, delete_res);
					mResourceName = string.Empty;
				}
			}
		}

		public bool IsAvaliable()
		{
			return mGameObj != null;
		}

		public void SetNewGameObj(string res_name, GameObject o)
		{
			// Releasing first destroys any previous GameObject and drops its cache use before the
			// new pair is stored.
			Release(true);
			mResourceName = res_name;
			mGameObj = o;
		}
	}
}
