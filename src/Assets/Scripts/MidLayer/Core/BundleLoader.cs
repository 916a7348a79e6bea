/*
 * Loads asset bundles over WWW, one after another, in coroutines run by the owning ResourceLoader.
 * Progress, errors and completion are reported through that loader's events, and finished bundles
 * are kept in a dictionary by virtual path. StartLoadingAssetBundle queues a task and starts a
 * worker on an idle loading state; the worker keeps dequeuing tasks until the queue is empty. The
 * current task sits on the state's stack so cancel calls can reach it, and cancellation is a flag
 * the worker checks before and during each download. A list of used paths stops the same path from
 * being queued twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IxteTra
{
	/// <summary>
	/// One queued load request. Its cancel flag may be set at any time, and the worker drops the
	/// request at its next check.
	/// </summary>
	internal class BundleLoadingTask
	{
		public string bundle_vpath = string.Empty;
		public bool cancel = false;

		public BundleLoadingTask(string bundlepath)
		{
			bundle_vpath = bundlepath;
		}
	}

	public class BundleLoader
	{		
		/// <summary>
		/// Successfully loaded bundles keyed by virtual path; only the worker adds entries.
		/// </summary>
		private Dictionary<string, AssetBundle> mBundles = new Dictionary<string, AssetBundle>();

		private ResourceLoader mParent;
		

		private BundleLoadingState[] mLoadingStates = null;

		private const int CONTAINER_CAPACITY = 32;

		/// <summary>
		/// Paths that are queued, loading or loaded. The worker removes a path again when its task
		/// is cancelled or fails.
		/// </summary>
		private List<string> mUsedTaskUrls = new List<string>(CONTAINER_CAPACITY);
		private Queue<BundleLoadingTask> mPreLoadingTasks = new Queue<BundleLoadingTask>(CONTAINER_CAPACITY);
		public Boolean mCloseCache_Tmp = false;
		/// <summary>
		/// Number of loading states created, so with 1 at most one worker coroutine runs at a time.
		/// </summary>
		private int mMaxLoadingThreadNum = 1;

		/// <summary>
		/// 构造函数
		/// </summary>	
		public BundleLoader(ResourceLoader parent)
		{
			mParent = parent;
			mLoadingStates = new BundleLoadingState[mMaxLoadingThreadNum];
			for (int i = 0; i < mMaxLoadingThreadNum; ++i)
			{
				BundleLoadingState state = new BundleLoadingState();
				mLoadingStates[i] = state;
			}
		}


		public bool IsBundleLoaded(string bundle_vpath)
		{
			return mBundles.ContainsKey(bundle_vpath);
		}

		public AssetBundle GetLoadedBundle(string bundle_vpath)
		{
			AssetBundle rtv = null;
			mBundles.TryGetValue(bundle_vpath, out rtv);
			return rtv;
		}

		public bool UnLoadAllAssetBundle()
		{
			// Unload used bundle.Release Media memory.
			foreach (AssetBundle bundle in mBundles.Values)
			{
				// Unload(false) frees the bundle data but leaves objects already loaded from it
				// alive.
				if (bundle != null)
					bundle.Unload(false);
			}
			mBundles.Clear();
			mUsedTaskUrls.Clear();
			mPreLoadingTasks.Clear();
			
			// In-flight tasks are only flagged; their worker sees the flag, disposes the download
			// and removes the path itself.
			_CancelAllLoadingTask();

			// Collect the loaded bundles sent by the pending Loadinging queue.
			foreach (BundleLoadingState state in mLoadingStates)
			{
				// Paths of tasks still winding down are put back into the used list. A new request
				// for such a path is then ignored until that task removes it.
				mUsedTaskUrls.AddRange(state.TaskPath);
			}
			
			System.GC.Collect();
			
			return true;
		}
		
		/// <summary>
		/// UnLoad specific loaded bundle, or cancle the Loaded bundle.
		/// </summary>
		/// <param name="bundle_vpath">Bundle path</param>
		public bool UnLoadAssetBundle(string bundle_vpath)
		{
			return UnLoadAssetBundle(bundle_vpath, true);
		}
		
		/// <summary>
		/// UnLoad specific loaded bundle, or cancle the Loaded bundle.
		/// </summary>
		/// <param name="bundle_vpath">Bundle path</param>
		/// <param name="isUnloadRes">Means whether to unload the resources memory the bundle loaded. True: unload. false: Not to unload</param>
		public bool UnLoadAssetBundle(string bundle_vpath, bool isUnloadRes)
		{
			AssetBundle bundle = null;
			// A loaded bundle is unloaded and forgotten at once, and any running task for the same
			// path is flagged cancelled.
			if (mBundles.TryGetValue(bundle_vpath, out bundle))
			{
				_CancelLoadingTaskOnPath(bundle_vpath);

				bundle.Unload(isUnloadRes);
                mBundles.Remove(bundle_vpath);

                if (mUsedTaskUrls.Contains(bundle_vpath))
                {
                    mUsedTaskUrls.Remove(bundle_vpath);
                }
								
				return true;
			}

			// Only tasks still waiting in the queue are found here; the worker skips a flagged one
			// when it dequeues it. The method returns true in every case.
			BundleLoadingTask _pendingtask = _FindTaskInQueue(bundle_vpath);
			if (_pendingtask != null)
			{
				_pendingtask.cancel = true;
			}			
			return true;
		}
		
		/// <summary>
		/// Start the bundle Loading.
		/// </summary>
		/// <param name="bundle_vpath">Bundle path</param>
		public void StartLoadingAssetBundle(string bundle_vpath)
		{
			// A path already queued, loading or loaded is ignored, so repeat calls do not start
			// duplicate downloads.
			if (!mUsedTaskUrls.Contains(bundle_vpath))
			{
				mUsedTaskUrls.Add(bundle_vpath);
				
				BundleLoadingTask task = new BundleLoadingTask(bundle_vpath);
				
				mPreLoadingTasks.Enqueue(task);

				// Starts a worker only on the first idle state. If all states are busy, the
				// running worker picks up the new task because it keeps dequeuing while the queue
				// is not empty.
				foreach (BundleLoadingState state in mLoadingStates)
				{
					if (!state.mStarted)
					{
						mParent.StartCoroutine(_LoadingBundleInNewQueue(state));
						break;
					}
				}
			}
		}

		/// <summary>
		/// Marks the state busy for the whole run, including every chained task, and resets it only
		/// after the queue has drained.
		/// </summary>
		private IEnumerator _LoadingBundleInNewQueue(BundleLoadingState state)
		{
			state.mStarted = true;
			yield return mParent.StartCoroutine(this._CoLoadingAssetBundle(state));
            state.Reset();
		}

		/// <summary>
		/// Dequeue needs a non-empty queue. This holds because a task is enqueued before a worker
		/// starts and the chained call below checks Count first.
		/// </summary>
		private IEnumerator _CoLoadingAssetBundle(BundleLoadingState state)
		{
			BundleLoadingTask task = mPreLoadingTasks.Dequeue();
			state.mOnLoadingBundleTasks.Push(task);

			if (task.cancel)
			{
				mUsedTaskUrls.Remove(task.bundle_vpath);
			}
			else
			{
				string bundle_path = task.bundle_vpath;
				string bundle_vurl = mParent.UrlPrefix + task.bundle_vpath;

				// <1> Start loading the Bundle.
				WWW www = new WWW(bundle_vurl);
				www.threadPriority = ThreadPriority.BelowNormal;


				float p = 0f;
				while (!www.isDone)
				{
					if (task.cancel)
						break;

					// Sends a progress event only when the value changed and is below 1, so 100
					// percent is reported once, by the completion event. A progress of 0.456 is
					// sent as 45.
					if (p != www.progress && www.progress != 1f)
					{
						p = www.progress;
						mParent.RaiseOnBundleLoadingEvent(bundle_path, false,(int)(p * 100), null);
					}

					// Waiting zero seconds resumes the loop on a later frame.
					yield return new WaitForSeconds(0);
				}

				if (task.cancel)
				{
					mUsedTaskUrls.Remove(task.bundle_vpath);
				}
				// <2> If error happened, raise error event.
				else if (www.error != null)
				{
					mUsedTaskUrls.Remove(task.bundle_vpath);
					mParent.RaiseOnBundleLoadingEvent(task.bundle_vpath, false, 100, www.error);
				}
				else
				{
					AssetBundle bundle = www.assetBundle;

					if (bundle == null)
					{
						mUsedTaskUrls.Remove(task.bundle_vpath);
						mParent.RaiseOnBundleLoadingEvent(bundle_path, false, 100, ResourceMngTools.ERROR_ASSETBUNDLE_ERROR);
					}
					else
					{
						// The bundle is always reported as not cached.
						bool bnd_cached = false;
						mBundles[task.bundle_vpath] = bundle;

						mParent.RaiseOnBundleLoadingEvent(bundle_path, bnd_cached, 100, null);
					}
				}
				www.Dispose();
			}


			//清理出栈中当前的正在加载的任务，至少保持mPreLoadingTasks不断尾
			state.mOnLoadingBundleTasks.Pop();

			// The next task runs as a nested coroutine on the same state, so the state stays
			// started until the queue is empty.
			if (mPreLoadingTasks.Count > 0)
				yield return mParent.StartCoroutine(this._CoLoadingAssetBundle(state));
		}

		/// <summary>
		/// 通过URL查找当前未开始加载的CreatingTask。
		/// </summary>
		/// <param name="v_url"></param>
		/// <returns></returns>
		private BundleLoadingTask _FindTaskInQueue(string v_url)
		{
			foreach (BundleLoadingTask task in mPreLoadingTasks)
			{
				if (task.bundle_vpath == v_url)
					return task;
			}
			return null;
		}
		
		/// <summary>
		/// 取消所有正在加载的任务
		/// </summary>
		private void _CancelAllLoadingTask()
		{
			foreach (BundleLoadingState state in mLoadingStates)
			{
				foreach (BundleLoadingTask task in state.mOnLoadingBundleTasks)
				{
					task.cancel = true;
				}
			}
		}

		/// <summary>
		/// 取消正在加载并且加载指定路径文件的任务。
		/// </summary>
		/// <param name="bundle_vpath"></param>
		private void _CancelLoadingTaskOnPath(string bundle_vpath)
		{
			foreach (BundleLoadingState state in mLoadingStates)
			{
				foreach (BundleLoadingTask task in state.mOnLoadingBundleTasks)
				{
					if (task.bundle_vpath == bundle_vpath)
						task.cancel = true;
				}
			}
		}

		/// <summary>
		/// 获取正在加载才的队列数量。
		/// </summary>
		/// <returns></returns>
		private int _GetStartedQueueNumber()
		{
			int queue_num = 0;
			foreach (BundleLoadingState state in mLoadingStates)
			{
				if (state.mStarted)
					queue_num++;
			}
			return queue_num;
		}

		/// <summary>
		/// 获取正在加载的任务数量
		/// </summary>
		/// <returns></returns>
		private int _GetStartedTaskNumber()
		{
			int task_num = 0;
			foreach (BundleLoadingState state in mLoadingStates)
			{
				task_num += state.mOnLoadingBundleTasks.Count;
			}
			return task_num;
		}
		
		/// <summary>
		/// 代替MonoBehaviour的StartCoroutine方法
		/// </summary>
		/// <param name="routine"></param>
		private Coroutine StartCoroutine(IEnumerator routine)
		{
			return mParent.StartCoroutine(routine);
		}
		
		public string GetDebugInfo()
		{
			// Memory is the managed heap size in bytes, divided by 1024 and then by 1024f. For
			// example, 5767168 bytes becomes 5632 and then shows as 5.5.
			string allResInfo = "Loaded Bundles Num: " + mBundles.Count + System.Environment.NewLine + "Pre Loading Tasks Num : " + mPreLoadingTasks.Count + System.Environment.NewLine
				+ "On Loading Tasks Num : " + _GetStartedTaskNumber() + System.Environment.NewLine
				+ "Current Loading Queue Num : " + _GetStartedQueueNumber() + System.Environment.NewLine 
				+ "Total Memory: " + System.GC.GetTotalMemory(false) / 1024 / 1024f + " Mbytes";
			return allResInfo;
		}

        /// <summary>
        /// One worker slot. mStarted is true while a worker coroutine uses it, and the stack holds
        /// the task it is loading so the cancel methods and UnLoadAllAssetBundle can find it.
        /// </summary>
        private class BundleLoadingState
        {
            public bool mStarted = false;
            public Stack<BundleLoadingTask> mOnLoadingBundleTasks = new Stack<BundleLoadingTask>();

            public void Reset()
            {
                mStarted = false;
                mOnLoadingBundleTasks.Clear();
            }

            /// <summary>
            /// Builds a new list on every read, so callers may keep or change it.
            /// </summary>
            public List<string> TaskPath
            {
                get
                {
                    List<string> paths = new List<string>();
                    foreach (BundleLoadingTask task in mOnLoadingBundleTasks)
                    {
                        paths.Add(task.bundle_vpath);
                    }
                    return paths;
                }
            }
        }
	}
}
