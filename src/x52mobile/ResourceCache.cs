/*
 * Keeps loaded objects in one static table keyed by name, each with a use count. AddResource
 * registers an object, UseCachedResource and UnUseCachedResource raise and lower the count, and an
 * entry is released only when its count reaches zero with release requested, or by
 * ReleaseAllResource. Releasing calls Release on IMidLayerObj objects and logs when sLogger is
 * set.
 */
using System.Collections.Generic;
using IxteTra;

namespace x52mobile
{
	// 已加载资源的缓存：按名称保存，带引用计数
	public class CachedRes
	{
		public string	mName = string.Empty;
		public object	mResObj = null;
		public int		mUseCount = 0;

		/// <summary>
		/// Gives default(T), which is null for classes, when the stored object is not a T, instead
		/// of throwing on a cast.
		/// </summary>
		public T GetResourceObj<T>()
		{
			return mResObj is T ? (T)mResObj : default(T);
		}
	}

	public static class ResourceCache
	{
		public enum ADDCACHE_OP
		{
			ADD_AND_USE,		// 加入缓存并引用一次
			ONLY_ADD_TO_CACHE,	// 只加入缓存
		}

		public enum UNUSED_RESULT
		{
			NOT_CACHED,		// 缓存里没有
			STILL_USED,		// 还有引用
			UNUSED,			// 没有引用，但仍留在缓存里
			DEL_RES,		// 资源已释放并移出缓存
		}

		public static IMidLogWritter sLogger = null;

		static Dictionary<string, CachedRes> sCachedRes = new Dictionary<string, CachedRes>();

		public static void AddResource(string name, object obj, ADDCACHE_OP op)
		{
			CachedRes res = null;
			// For a name already cached, the passed obj is not stored. The first object stays and
			// only the count may rise.
			if (!sCachedRes.TryGetValue(name, out res))
			{
				res = new CachedRes();
				res.mName = name;
				res.mResObj = obj;
				sCachedRes.Add(name, res);
			}
			if (op == ADDCACHE_OP.ADD_AND_USE)
			{
				res.mUseCount++;
			}
		}

		public static CachedRes UseCachedResource(string name)
		{
			CachedRes res = null;
			if (sCachedRes.TryGetValue(name, out res))
			{
				res.mUseCount++;
			}
			return res;
		}

		public static UNUSED_RESULT UnUseCachedResource(string name, bool release)
		{
			CachedRes res = null;
			if (!sCachedRes.TryGetValue(name, out res))
			{
				return UNUSED_RESULT.NOT_CACHED;
			}
			// The count stops at zero. For example, 2 gives STILL_USED at 1, a later call at 1
			// reaches 0, and a call at 0 stays at 0 and takes the zero-use branches.
			if (res.mUseCount > 0)
			{
				res.mUseCount--;
			}
			if (res.mUseCount > 0)
			{
				return UNUSED_RESULT.STILL_USED;
			}
			if (!release)
			{
				return UNUSED_RESULT.UNUSED;
			}
			sCachedRes.Remove(name);
			ReleaseRes(res);
			return UNUSED_RESULT.DEL_RES;
		}

		public static T FindCachedObj<T>(string name)
		{
			CachedRes res = null;
			if (sCachedRes.TryGetValue(name, out res))
			{
				return res.GetResourceObj<T>();
			}
			return default(T);
		}

		public static bool IsResourceCached(string name)
		{
			return sCachedRes.ContainsKey(name);
		}

		public static void ReleaseAllResource()
		{
			// The table is copied and cleared first, so releasing walks a separate list and every
			// entry goes, whatever its use count.
			List<CachedRes> all = new List<CachedRes>(sCachedRes.Values);
			sCachedRes.Clear();
			foreach (CachedRes res in all)
			{
				ReleaseRes(res);
			}
		}

		static void ReleaseRes(CachedRes res)
		{
			IMidLayerObj obj = res.mResObj as IMidLayerObj;
			if (obj != null)
			{
				obj.Release();
			}
			if (sLogger != null)
			{
				sLogger.SendUnityLogMessage("ResourceCache Release", res.mName, string.Empty);
			}
		}
	}
}
