/*
 * Turns a request for a named static scene object into a GameObject: it tries the resource cache,
 * then the Resources folder, and otherwise queues the request until its asset bundle finishes
 * loading. SetActive must run with a loader before CreateStaticObject, because bundles start
 * loading through that loader and completion events reach OnBundleLoading only while it is
 * subscribed. The caller gets the X52StaticSceneObj at once, and the object gains its GameObject
 * when one of the three paths succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxteTra;

namespace x52mobile
{
	public partial class X52SceneObjLoader
	{
		protected IResourceLoader					mResourceLoader = null;
		/// <summary>
		/// Requests waiting on a bundle; several may wait on the same bundle, and one completion
		/// event serves them all.
		/// </summary>
		protected List<LoadStaticSceneObjTask> 		mStaticObjTasks = new List<LoadStaticSceneObjTask>();

		protected class LoadStaticSceneObjTask
		{
			public X52StaticSceneObj		mSceneObj	= null;
			public string					mObjectName	= string.Empty;
			public string					mResourceName = string.Empty;
			public string					mBundleName	= string.Empty;
		}

		public void SetActive(bool active, IResourceLoader loader)
		{
			mResourceLoader = loader;

			if(active == true)
			{
				mResourceLoader.OnBundleLoading += OnBundleLoading;
			}
			else
			{
				mResourceLoader.OnBundleLoading -= OnBundleLoading;
			}
		}

		public X52StaticSceneObj CreateStaticObject(string inst_name, string res_name, string bundle_name)
		{
			LoadStaticSceneObjTask obj_task = new LoadStaticSceneObjTask();

			X52StaticSceneObj obj = new X52StaticSceneObj();
			obj_task.mSceneObj		= obj;
			obj_task.mBundleName 	= bundle_name;
			obj_task.mObjectName 	= inst_name;
			obj_task.mResourceName	= res_name;

			// The order matters: a cache hit reuses an already loaded prefab, and the Resources
			// path registers its prefab in the cache, so later requests for the same resource name
			// take the first branch.
			if(CreateStaticObjectFromCache(obj_task) == true)
			{}
			else if(CreateStaticObjectFromResFolder(obj_task))
			{}
			else
			{
				mStaticObjTasks.Add(obj_task);
				mResourceLoader.StartLoadingAssetBundle(bundle_name);
			}

			return obj_task.mSceneObj;
		}

		protected void OnBundleLoading(string bundle_pathname, bool cached, int percent, string error)
		{
			// Progress reports below 100 are ignored; only completion serves waiting tasks.
			if(percent != 100)
			{
				return;
			}
			// Matches are gathered first so that removing them from mStaticObjTasks doesn't
			// disturb the index loop over that list.
			List<LoadStaticSceneObjTask> loaded_tasks = new List<LoadStaticSceneObjTask>();
			for(int i=0; i<mStaticObjTasks.Count; i++)
			{
				LoadStaticSceneObjTask obj_task = mStaticObjTasks[i];
				if(obj_task.mBundleName == bundle_pathname)
				{
					loaded_tasks.Add(obj_task);
				}
			}
			for(int i=0; i<loaded_tasks.Count; i++)
			{
				LoadStaticSceneObjTask obj_task = loaded_tasks[i];
				CreateStaticObjectFromBundle(obj_task);
				mStaticObjTasks.Remove(obj_task);
			}
		}

		protected bool CreateStaticObjectFromResFolder(LoadStaticSceneObjTask obj_task)
		{
			if(!obj_task.mBundleName.ToLower().Contains("resources/"))
			{
				return false;
			}
			// The path is the bundle name joined directly to the resource name, so bundle
			// Resources/scene/ and resource tree give Resources/scene/tree; any separator must
			// already end the bundle name.
			GameObject obj_prefab = Resources.Load(obj_task.mBundleName + obj_task.mResourceName) as GameObject;
			if(obj_prefab == null)
			{
				return false;
			}
			GameObject obj_inst = GameObject.Instantiate(obj_prefab) as GameObject;
			obj_inst.name = obj_task.mObjectName;
			obj_task.mSceneObj.SetNewGameObj(obj_task.mResourceName, obj_inst);

			X52PrefabRes pref_res = new X52PrefabRes(obj_task.mResourceName, string.Empty, obj_prefab, null);
			ResourceCache.AddResource(obj_task.mResourceName, pref_res, ResourceCache.ADDCACHE_OP.ADD_AND_USE);

			return true;
		}

		protected bool CreateStaticObjectFromCache(LoadStaticSceneObjTask obj_task)
		{
			CachedRes cache_res = ResourceCache.UseCachedResource(obj_task.mResourceName);
			if(cache_res != null)
			{
				IxteTra.PrefabRes pref_res = cache_res.GetResourceObj<IxteTra.PrefabRes>();
				IxteTra.X52PrefabRes pr_res = pref_res as IxteTra.X52PrefabRes;
				GameObject obj_inst = GameObject.Instantiate(pr_res.GetPrefabRes()) as GameObject;
				obj_inst.name = obj_task.mObjectName;
				obj_task.mSceneObj.SetNewGameObj(obj_task.mResourceName, obj_inst);
				return true;
			}

			return false;
		}
	}
}
