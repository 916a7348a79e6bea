/*
 * Adds to the partial X52SceneObjLoader the step run once a static object's bundle has loaded. The
 * task supplies the bundle, resource and object names, and the scene object that receives the
 * instance.
 */
using UnityEngine;
using IxteTra;

namespace x52mobile
{
	public partial class X52SceneObjLoader
	{
		// bundle已加载完成：通过资源加载器取出prefab，实例化并缓存（释放缓存时卸载bundle）
		protected void CreateStaticObjectFromBundle(LoadStaticSceneObjTask obj_task)
		{
			string error = string.Empty;
			GameObject obj_prefab = mResourceLoader.LoadResourceFromLocal(obj_task.mBundleName, obj_task.mResourceName,
			                                                              typeof(GameObject), false, out error) as GameObject;
			// On a failed load the error is only logged. Nothing is instantiated or cached.
			if(obj_prefab == null)
			{
				Debug.LogError("CreateStaticObjectFromBundle failed: " + obj_task.mResourceName + " " + error);
				return;
			}
			GameObject obj_inst = GameObject.Instantiate(obj_prefab) as GameObject;
			obj_inst.name = obj_task.mObjectName;
			obj_task.mSceneObj.SetNewGameObj(obj_task.mResourceName, obj_inst);

			X52PrefabRes pref_res = new X52PrefabRes(obj_task.mResourceName, obj_task.mBundleName, obj_prefab, mResourceLoader);
			// Keyed by resource name with one use. If that name is already cached, this
			// X52PrefabRes is not stored and only the count rises.
			ResourceCache.AddResource(obj_task.mResourceName, pref_res, ResourceCache.ADDCACHE_OP.ADD_AND_USE);
		}
	}
}
