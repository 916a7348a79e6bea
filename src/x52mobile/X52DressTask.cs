using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using IxteTra;

namespace x52mobile
{
	/// <summary>
	/// dress task for single dress res.
	/// </summary>
	public class X52DressTask
	{
		/// <summary>
		/// mDressType holds one of these, and GetBaseResourceName searches for it as the suffix.
		/// </summary>
		public const string 	DRESS_TYPE_BPT 	= ".bpt";
		public const string 	DRESS_TYPE_SPE 	= ".spe";
		
		public int				mTaskID = 0;
		public IMidActor 		mActor 	= null;
		public string			mTaskState = "pending";
		
		public string 			mBundlePath = string.Empty;
		public string 			mDressName  = string.Empty;
		
		public string 			mBaseBundlePath = string.Empty;
		public string 			mBaseDressName = string.Empty;

		public string         mDressType = string.Empty;
		public int            mAttachedPos = -1;
		public bool           mIsRing = false;

		// index 0 for Spe.bundle; index 1 for BaseSpe.bundle
		public string[]			mBundleLoadStep = new string[]{ string.Empty, string.Empty };

		/// <summary>
		/// Finished only when both steps hold the expected paths. A task with no base bundle relies
		/// on mBundleLoadStep[1] staying empty to match its empty mBaseBundlePath.
		/// </summary>
		public bool IsBundleFinished()
		{
			if(mBundleLoadStep[0] == mBundlePath && mBundleLoadStep[1] == mBaseBundlePath)
			{
				return true;
			}
			return false;
		}
		
		/*
		 * Again, here's the trick in Dressing logic:
		 * If mDressName = HRInf03201, mAttachedPos = Hair. The removed dress name must be different => HRInf02201
		 * If mDressName = ST060201_01, mAttachedPos = Mouth. The removed dress name must be different => ST060201_02
		 */
		public string GetMidActorRemovedDressName()
		{
			switch(mDressType)
			{
			case DRESS_TYPE_BPT:
				return GetRemoveBodyPartName();
			case DRESS_TYPE_SPE:
				if(mIsRing)
				{
					return GetRemoveSpeRingName();
				}
				return GetRemoveAdormentName();
			}
			// default none
			return string.Empty; 
		}
		protected string GetRemoveBodyPartName()
		{
			// -1 means the position is not given, and it is then derived from the dress name.
			int pos = mAttachedPos;
			if(pos == -1)
			{
				pos = MidLayerTools.getBodyPartIndexByName(mDressName);
			}
			if(pos != -1)
			{
				IBodyPart[] bodyparts = mActor.GetAvatar().GetBodyParts();
				// Returns empty when the slot is empty or already holds this dress, so nothing is
				// removed.
				if(bodyparts[pos] != null)
				{
					if(bodyparts[pos].GetBPTName() != mDressName)
					{
						return bodyparts[pos].GetBPTName();
					}
				}
			}
			return string.Empty;
		}
		protected string GetRemoveAdormentName()
		{
			IAdorment[] adorments = mActor.GetAvatar().GetAdorments();
			foreach(IAdorment ado in adorments)
			{
				if(ado == null)
				{
					continue;
				}
				// we need to remove the dresses on same poss ! there is only one placement in the same pos.
				if(ado.GetAdormentPos() == mAttachedPos)
				{
					if(ado.GetADOName() != mDressName)
					{
						return ado.GetADOName();
					}
				}
			}
			return string.Empty;
		}
		protected string GetRemoveSpeRingName()
		{
			ISpeRing[] rings = mActor.GetAvatar().GetSpeRings();
			foreach(ISpeRing ring in rings)
			{
				if(ring == null)
				{
					continue;
				}
				// we need to remove the dresses on same poss ! there is only one placement in the same pos.
				if(ring.GetSpeRingPos() == mAttachedPos)
				{
					if(ring.GetSPRName() != mDressName)
					{
						return ring.GetSPRName();
					}
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// dress task group for actor, fresh action fresh dress in the same group will be in the same issue !!!
	/// </summary>
	public class X52DressTaskGroup
	{
		public X52DressTask[]	mTasks = new X52DressTask[0];
		public int 				mGroupID = -1;

		public int				mGCStamp = 0;

		/// <summary>
		/// One loading task makes the whole group loading. A done task counts as both finished and
		/// done. An empty group reports done.
		/// </summary>
		public string GetTaskGroupState()
		{
			int finished = 0;
			int done = 0;
			for(int i=0; i<mTasks.Length; i++)
			{
				// current task loading.. whatever
				if(mTasks[i].mTaskState == X52DressTaskHelper.TASK_STATE_LOADING)
				{
					return X52DressTaskHelper.TASK_STATE_LOADING;
				}
				if(mTasks[i].mTaskState == X52DressTaskHelper.TASK_STATE_LOADED || mTasks[i].mTaskState == X52DressTaskHelper.TASK_STATE_DONE)
				{
					finished++;
				}
				if(mTasks[i].mTaskState == X52DressTaskHelper.TASK_STATE_DONE)
				{
					done++;
				}
			}
			// all done
			if(done == mTasks.Length)
			{
				return X52DressTaskHelper.TASK_STATE_DONE;
			}
			// all load
			if(finished == mTasks.Length)
			{
				return X52DressTaskHelper.TASK_STATE_LOADED;
			}
			if(finished != 0)
			{
				// some are loaded and some are still loading..
				return X52DressTaskHelper.TASK_STATE_LOADING;
			}
			// nobody loaded
			return X52DressTaskHelper.TASK_STATE_PENDING;
		}
	}

	public class X52DressTaskHelper
	{
		public const string		TASK_STATE_PENDING	= "pending";
		public const string 	TASK_STATE_LOADING 	= "loading";
		public const string 	TASK_STATE_LOADED 	= "loaded";
		public const string 	TASK_STATE_DONE 	= "done";

		/// <summary>
		/// Sets the character before the suffix to '1', e.g. "ring/a5.spe" gives "ring/a1.spe".
		/// Under "/suit/", the character before the last '/' is also set, e.g. "suit/k2/a5.spe"
		/// gives "suit/k1/a1.spe".
		/// </summary>
		public static string GetBaseResourcePath(string res_path, string suffix)
		{
			if(string.IsNullOrEmpty(res_path))
			{
				return string.Empty;
			}
			int pos = res_path.IndexOf(suffix);
			if(pos == -1)
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder(res_path);
			sb[pos - 1] = '1';
			if(res_path.Contains("/suit/"))
			{
				int dash_pos = res_path.LastIndexOf('/');
				sb[dash_pos - 1] = '1';
			}
			string ret = sb.ToString();
			return ret;
		}

		/// <summary>
		/// Returns empty when the suffix is absent or the digit before it is already '1' or '0',
		/// i.e. the dress is itself a base. Example: "x05.spe" gives "x01.spe", while "x01.spe"
		/// gives empty.
		/// </summary>
		public static string GetBaseResourceName(string res_name, string suffix)
		{
			if(string.IsNullOrEmpty(res_name))
			{
				return string.Empty;
			}
			int pos = res_name.IndexOf(suffix);
			if(pos == -1 || res_name[pos - 1] == '1' || res_name[pos - 1] == '0')
			{
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder(res_name);
			sb[pos - 1] = '1';
			string ret = sb.ToString();
			return ret;
		}

		public static bool IsBodyPartOnDressed(string bpt_name, IMidActor mactor)
		{
			IBodyPart[] bodyparts = mactor.GetAvatar().GetBodyParts();
			foreach(IBodyPart bodypart in bodyparts)
			{
				if(bodypart == null)
				{
					continue;
				}
				if(bodypart.GetBPTName() == bpt_name)
				{
					return true;
				}
			}
			return false;
		}
		
		public static bool IsAdormentOnDressed(string ado_name, IMidActor mactor)
		{
			IAdorment[] adorments = mactor.GetAvatar().GetAdorments();
			foreach(IAdorment ado in adorments)
			{
				if(ado == null)
				{
					continue;
				}
				if(ado.GetADOName() == ado_name)
				{
					return true;
				}
			}
			return false;
		}
		
		public static bool IsSpeRingOnDressed(string ring_name, IMidActor mactor)
		{
			ISpeRing[] rings = mactor.GetAvatar().GetSpeRings();
			foreach(ISpeRing ring in rings)
			{
				if(ring == null)
				{
					continue;
				}
				if(ring.GetSPRName() == ring_name)
				{
					return true;
				}
			}
			return false;
		}

		public static void CkeckDressTaskBaseResource(X52DressTask org_task)
		{
			// The base bundle path is derived only when a base name exists. Base dresses therefore
			// keep both fields empty, which IsBundleFinished depends on.
			org_task.mBaseDressName = GetBaseResourceName(org_task.mDressName, org_task.mDressType);
			if(!string.IsNullOrEmpty(org_task.mBaseDressName))
			{
				org_task.mBaseBundlePath = GetBaseResourcePath(org_task.mBundlePath, org_task.mDressType);
			}
		}
		// a dress task in the queue which loads complex ring may use the base file !
		public static bool IsBundleUsedByPendingTasks(string bundle_path, Queue<X52DressTask> task_queue)
		{
			// The argument is compared with the main and base dress names of each queued task.
			foreach(X52DressTask task in task_queue)
			{
				if(task.mDressName == bundle_path || task.mBaseDressName == bundle_path)
				{
					return true;
				}
			}
			return false;
		}
		// a dress group may use the base file of spe ring !
		public static bool IsBundleUsedByPendingGroups(string bundle_path, Queue<X52DressTaskGroup> group_queue)
		{
			foreach(X52DressTaskGroup group in group_queue)
			{
				for(int i=0; i<group.mTasks.Length; i++)
				{
					X52DressTask task = group.mTasks[i];
					if(task.mDressName == bundle_path || task.mBaseDressName == bundle_path)
					{
						return true;
					}
				}
			}
			return false;
		}

		// again make sure that both "Spe00101.bundle" and "Spe10101.bundle" are in cache !!!
		public static T LoadDressResourceFromCache<T>(X52DressTask dress_task) where T : class
		{
			// If the main resource is not cached, this returns null without touching the base.
			// Otherwise the base entry is marked used as well, so both stay cached together.
			CachedRes spe0_cache = ResourceCache.UseCachedResource(dress_task.mDressName);
			if(spe0_cache == null)
			{
				return null;
			}
			if(dress_task.mBaseDressName.Length != 0)
			{
				ResourceCache.UseCachedResource(dress_task.mBaseDressName);
			}
			return spe0_cache.GetResourceObj<T>();
		}

		public static T LoadDressResourceFromBundle<T>(X52DressTask dress_task, IResourceLoader loader, out string _error) where T : class
		{
			// now load base resource one !!!
			if(dress_task.mBaseBundlePath.Length != 0 && ResourceCache.UseCachedResource(dress_task.mBaseDressName) == null)
			{
				object base_res = loader.LoadResourceFromLocal(dress_task.mBaseBundlePath, dress_task.mBaseDressName, typeof(T), false, out _error);
				if(base_res != null)
				{
					ResourceCache.AddResource(dress_task.mBaseDressName, base_res, ResourceCache.ADDCACHE_OP.ADD_AND_USE);
				}
			}
			
			// load the main ring resource
			object res = loader.LoadResourceFromLocal(dress_task.mBundlePath, dress_task.mDressName, typeof(T), false, out _error);
			if(res != null)
			{
				ResourceCache.AddResource(dress_task.mDressName, res, ResourceCache.ADDCACHE_OP.ADD_AND_USE);
			}
			// Null when loading failed. A loaded object of another type makes the cast throw.
			return (T)res;
		}
		// prefix string at App.data... may change on android ....
		public static void FixDefaultResourceBundlePath(X52DefaultResInfos defres_info, X52DressTask task)
		{
			// Only paths beginning with "default" are relative and get the streaming assets
			// prefix. Other paths are left unchanged.
			if(!task.mBundlePath.StartsWith("default"))
			{
				return;
			}
			task.mBundlePath = defres_info.GetUrlPrefix() + UnityEngine.Application.dataPath +  defres_info.GetStreamingAssetsPrefix() + task.mBundlePath;
		}
	}
}
