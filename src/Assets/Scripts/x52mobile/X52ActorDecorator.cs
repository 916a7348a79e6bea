using UnityEngine;
using System.Collections.Generic;
using IxteTra;

namespace x52mobile
{
	/// <summary>
	/// Builds a separate decorative figure from a prefab, wraps it in a mid-layer actor, and loads
	/// a main action and an idle action. The actions dictionary maps keys to bundle and resource
	/// names. Release tears down the actor, the object and both actions.
	/// </summary>
	public class X52ActorDecorator
	{
		public GameObject mGameObj = null;
		public IMidActor mMidActor = null;
		public ActionResource mAction = null;
		public ActionResource mIdle = null;
		public string mFigPath = string.Empty;
		
		public X52ActorDecorator(string name, string figpath, string type, string action, string idle, Dictionary<string, DefaultResInf> actions, IResourceLoader loader)
		{
			mFigPath = figpath;
			Object obj = Resources.Load(mFigPath, typeof(GameObject));
			mGameObj = Object.Instantiate(obj) as GameObject;
			mGameObj.name = name;
			
			mMidActor = MidLayerTools.newActor(mGameObj);
			mMidActor.InitAvatar(AvatarType.AvatarX52);
			mMidActor.InitActionPlayer(ActionType.ActionX52Role);
	
			// Both keys must be present; a missing key throws KeyNotFoundException before any
			// action loads.
			DefaultResInf actInfo = actions[action];
			DefaultResInf idleInfo = actions[idle];
			string errMsg = string.Empty;
			object ani = loader.LoadResourceFromLocal(actInfo.mBundlePath, actInfo.mResName, typeof(ActionResource), false, out errMsg);
			// Load errors are only logged; the field then holds null, or whatever the cast gives.
			if (errMsg != null && errMsg != string.Empty)
				UnityEngine.Debug.Log(errMsg);
			object idl = loader.LoadResourceFromLocal(idleInfo.mBundlePath, idleInfo.mResName, typeof(ActionResource), false, out errMsg);
			if (errMsg != null && errMsg != string.Empty)
				UnityEngine.Debug.Log(errMsg);
			
			mAction = ani as ActionResource;
			mIdle = idl as ActionResource;
		}
		public IMidActor GetActor()
		{
			return mMidActor;
		}
		public GameObject GetFigure()
		{
			return mGameObj;
		}
		
		public void Release()
		{
			// The actor is released before its game object is destroyed. The actions are released
			// only when loaded, and every field is nulled.
			mMidActor.Release();
			mMidActor = null;
			Object.Destroy(mGameObj);
			mGameObj = null;
			if (mAction != null)
				mAction.Release();
			mAction = null;
			if (mIdle != null)
				mIdle.Release();
			mIdle = null;
		}
	}
}
