/*
 * Dresses a mid actor with body parts, adornments and rings by queuing requests and working them
 * off in a coroutine, one head per queue at a time. SetActive must start with a loader and a
 * MonoBehaviour, since it subscribes OnBundleLoading and starts CoProcessDressTask. On each pass,
 * a pending head finishes at once if it is already worn or can be set from ResourceCache.
 * Otherwise its base and main bundles are requested and it waits in the loading state.
 * OnBundleLoading records finished bundles on the heads. Adornment and ring heads are applied
 * straight from the bundle, while body-part groups only cache their resources and are applied from
 * the cache once the group reports loaded; the coroutine then unloads unused assets and collects
 * garbage. Replaced or removed dresses have their cache uses released.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using IxteTra;
using UnityEngine;

namespace x52mobile
{
    public class X52ActorDressCtrl
    {
        protected UnityEngine.MonoBehaviour mMono = null;
        /// <summary>
        /// The running enumerator is kept so that this exact instance can be stopped by SetActive
        /// or ClearPendingDressTasks.
        /// </summary>
        protected IEnumerator mCoProcess = null;
        protected ISendUnityMessage mMsgSender = null;
        protected IResourceLoader mResourceLoader = null;
        protected X52DefaultResInfos mDefaultResources = null;

        /// <summary>
        /// Type codes accepted by SetDiffuseColorToMidActor, selecting body-part slots or adornment
        /// slots. Any other value is ignored.
        /// </summary>
        protected const int SET_DIFFUSE_BPT = 0;
        protected const int SET_DIFFUSE_ADO = 1;

        /// <summary>
        /// Result of one pass over the body-part group queue. RequestGC tells the coroutine to
        /// unload unused assets and force a collection.
        /// </summary>
        protected enum DressTaskGroupLoadingResult
        {
            RequestGC,
            None,
        }

        /// <summary>
        /// These delegates let one queue routine serve both body parts and attached effects, each
        /// with its own worn check and its own apply steps.
        /// </summary>
        protected delegate bool IsDressTaskOnDressed(string dress_name, IMidActor mactor);
        protected delegate bool IsDressTaskSetFromCache(X52DressTask dt);
        protected delegate void SetDressTaskFromBundle(X52DressTask dt);

        /// <summary>
        /// Adornments and rings are processed one task at a time, in request order; only the head
        /// of each queue advances.
        /// </summary>
        protected Queue<X52DressTask> mAdormentTasks = new Queue<X52DressTask>();
        protected Queue<X52DressTask> mRingTasks = new Queue<X52DressTask>();
        /// <summary>
        /// Body parts are queued as groups, and every task in the head group is worked on together.
        /// </summary>
        protected Queue<X52DressTaskGroup> mBodyPartTaskGroups = new Queue<X52DressTaskGroup>();
        /// <summary>
        /// One shared zero-length wait, reused on every pass instead of allocating a new one.
        /// </summary>
        protected WaitForSeconds CoYield = new WaitForSeconds(0f);

        #region
        public X52ActorDressCtrl()
        {
        }
        #endregion

        /// <summary>
        /// Activation needs a non-null mono, since the coroutine is started on it. Deactivation
        /// stops the coroutine and drops all queued work. Bundle loads already requested may still
        /// finish, but their events are no longer received here.
        /// </summary>
        public void SetActive(bool active, IResourceLoader loader, MonoBehaviour mono)
        {
            mResourceLoader = loader;
            
            mDefaultResources = X52DefaultResInfos.GetIns();

            if (active)
            {
                mResourceLoader.OnBundleLoading += OnBundleLoading;

                mMono = mono;
                mCoProcess = CoProcessDressTask();
                mMono.StartCoroutine(mCoProcess);
            }
            else
            {
                mResourceLoader.OnBundleLoading -= OnBundleLoading;

                if (mMono != null)
                {
                    mMono.StopCoroutine(mCoProcess);
                    mMono = null;
                }
                mAdormentTasks.Clear();
                mRingTasks.Clear();
                mBodyPartTaskGroups.Clear();
            }
        }

        public void SetUnityMessageSender(ISendUnityMessage sender)
        {
            mMsgSender = sender;
        }

        public void SetSkinColorToMidActor(IMidActor mactor, Vector4 skincolor)
        {
            mactor.GetAvatar().SetSkinColor(skincolor);
        }

        /// <summary>
        /// Stops the coroutine, empties all three queues and starts a new coroutine, so later
        /// requests are processed from an empty state. If SetActive has not supplied a
        /// MonoBehaviour, only the queues are cleared.
        /// </summary>
        public void ClearPendingDressTasks()
        {
            if (mMono != null)
            {
                mMono.StopCoroutine(mCoProcess);
            }
            mAdormentTasks.Clear();
            mRingTasks.Clear();
            mBodyPartTaskGroups.Clear();

            // lets begin
            if (mMono != null)
            {
                // A fresh enumerator is created because the stopped one would resume where it left
                // off rather than start over.
                mCoProcess = CoProcessDressTask();
                mMono.StartCoroutine(mCoProcess);
            }
        }

        /// <summary>
        /// pos is range-checked against the avatar's current slot array, and empty slots are
        /// skipped. An out-of-range or empty position changes nothing and sends no log.
        /// </summary>
        public void SetDiffuseColorToMidActor(IMidActor mactor, int type, int pos, Vector4 fc0, Vector4 fc1)
        {
            switch (type)
            {
                case SET_DIFFUSE_BPT:
                    {
                        IBodyPart[] bparts = mactor.GetAvatar().GetBodyParts();
                        if (pos >= 0 && pos < bparts.Length && bparts[pos] != null)
                        {
                            mactor.GetAvatar().SetBodyPartDiffuseColorFactor(pos, fc0, fc1);
                            SendLogMessage("SetDiffuseColorToMidActor", bparts[pos].GetBPTName(), pos.ToString());
                        }
                        break;
                    }
                case SET_DIFFUSE_ADO:
                    {
                        IAdorment[] ados = mactor.GetAvatar().GetAdorments();
                        if (pos >= 0 && pos < ados.Length && ados[pos] != null)
                        {
                            ados[pos].SetDiffuseColorFactor(fc0, fc1);
                            SendLogMessage("SetDiffuseColorToMidActor", ados[pos].GetADOName(), pos.ToString());
                        }
                        break;
                    }
            }
        }

        public void UnDressMidActor(IMidActor mactor, AvatarUnDressType t)
        {
            // Each removed name ending in .bpt or .spe also has its base resource released, while
            // other names release only themselves. For example, removing one body part and one
            // effect can release up to four cache entries.
            string[] removed = mactor.GetAvatar().UnDress(t);
            for (int i = 0; i < removed.Length; ++i)
            {
                string dress = removed[i];
                string dress_base = string.Empty;

                if (dress.EndsWith(".bpt"))
                {
                    dress_base = X52DressTaskHelper.GetBaseResourceName(removed[i], ".bpt");
                }
                else if (dress.EndsWith(".spe"))
                {
                    dress_base = X52DressTaskHelper.GetBaseResourceName(removed[i], ".spe");
                }

                // The force flag is set, as in ReleaseUnDressedResource for replaced dresses.
                ResourceCache.UnUseCachedResource(dress, true);
                if (!string.IsNullOrEmpty(dress_base))
                {
                    ResourceCache.UnUseCachedResource(dress_base, true);
                }
            }
        }

        /// <summary>
        /// bpt_bundles is read row by row: column 0 holds the dress name and column 1 the bundle
        /// path.
        /// </summary>
        public void SetBodyPartGroupToMidActor(int group_id, string[,] bpt_bundles, IMidActor mactor)
        {
            X52DressTaskGroup g = new X52DressTaskGroup();
            g.mGroupID = group_id;

            // x5s server sometimes return #bpt_bundles.GetLength(0)# size, but there are empty resources in array.   
            string str_slist = string.Empty;
            List<X52DressTask> tasklist = new List<X52DressTask>();
            for (int i = 0; i < bpt_bundles.GetLength(0); ++i)
            {
                X52DressTask dress_task = new X52DressTask();
                // Rows with an empty name are skipped. For example, three rows whose middle name
                // is empty yield a group of two tasks and a log list such as "a,b,".
                if (string.IsNullOrEmpty(bpt_bundles[i, 0]))
                {
                    continue;
                }

                // A default-resource entry for the name replaces both the name and the bundle path
                // from the row.
                DefaultResInf di = mDefaultResources.GetDefResInf(bpt_bundles[i, 0]);

                if (di != null)
                {
                    dress_task.mDressName = di.mResName;
                }
                else
                {
                    dress_task.mDressName = bpt_bundles[i, 0];
                }

                str_slist = str_slist + dress_task.mDressName + ",";

                if (di != null)
                {
                    dress_task.mBundlePath = di.mBundlePath;
                }
                else
                {
                    dress_task.mBundlePath = bpt_bundles[i, 1];
                }

                X52DressTaskHelper.FixDefaultResourceBundlePath(mDefaultResources, dress_task);

                dress_task.mActor = mactor;
                dress_task.mDressType = ".bpt";

                X52DressTaskHelper.CkeckDressTaskBaseResource(dress_task);

                tasklist.Add(dress_task);
            }

            // An empty group is never queued, so no MSG_SETBODYPART_GROUP_DONE follows for this
            // group_id.
            if (tasklist.Count > 0)
            {
                g.mTasks = tasklist.ToArray();
                SendLogMessage("Add GroupTask", str_slist, string.Empty);
                mBodyPartTaskGroups.Enqueue(g);
            }
            else
            {
                SendErrorMessage("SetBodyPartGroupToMidActor Failed!", "bpt_tasks.Cout == 0", string.Empty);
            }
        }

        public void SetAdromentToMidActor(string bundle_name, string spe_name, int task_id, int pos, IMidActor mactor)
        {
            X52DressTask dress_task = new X52DressTask();
            dress_task.mDressName = spe_name;
            dress_task.mBundlePath = bundle_name;
            dress_task.mActor = mactor;
            dress_task.mDressType = ".spe";
            dress_task.mAttachedPos = pos;
            dress_task.mTaskID = task_id;

            X52DressTaskHelper.CkeckDressTaskBaseResource(dress_task);

            // An empty effect name means removal. It happens at once and bypasses the queue, so it
            // can take effect ahead of adornments queued earlier.
            if (string.IsNullOrEmpty(dress_task.mDressName))
            {
                RemoveAttachedSpeFromMidActor(dress_task);
            }
            else
            {
                SendLogMessage("Add DressTask", spe_name, bundle_name);
                mAdormentTasks.Enqueue(dress_task);
            }
        }

        public void SetSpeRingToMidActor(string bundle_name, string spe_name, int pos, IMidActor mactor)
        {
            X52DressTask dress_task = new X52DressTask();
            dress_task.mDressName = spe_name;
            dress_task.mBundlePath = bundle_name;
            dress_task.mActor = mactor;
            dress_task.mDressType = ".spe";
            dress_task.mAttachedPos = pos;
            // mTaskID is not assigned here, so ring messages carry whatever value X52DressTask
            // starts with.
            dress_task.mIsRing = true;

            X52DressTaskHelper.CkeckDressTaskBaseResource(dress_task);

            if (string.IsNullOrEmpty(dress_task.mDressName))
            {
                RemoveAttachedSpeFromMidActor(dress_task);
            }
            else
            {
                SendLogMessage("Add DressTask", spe_name, bundle_name);
                mRingTasks.Enqueue(dress_task);
            }
        }

        /// <summary>
        /// Runs until stopped. Each pass advances the adornment head, the ring head and the head
        /// body-part group once.
        /// </summary>
        protected IEnumerator CoProcessDressTask()
        {
            while (true)
            {
                ProcessDressTaskQueue(mAdormentTasks, X52DressTaskHelper.IsAdormentOnDressed, SetAttachedSpeFromCached);
                ProcessDressTaskQueue(mRingTasks, X52DressTaskHelper.IsSpeRingOnDressed, SetAttachedSpeFromCached);
                
                // need GC when the dress tasks are already done
                DressTaskGroupLoadingResult r = ProcessGroupTaskQueue(mBodyPartTaskGroups, 
                                                                        X52DressTaskHelper.IsBodyPartOnDressed, SetBodyPartFromCache);
                if (r == DressTaskGroupLoadingResult.RequestGC)
                {
                    // Waits for the asset unload to finish before forcing a managed collection.
                    yield return Resources.UnloadUnusedAssets();
                    System.GC.Collect();
                }

                yield return CoYield;
            }
        }

        /// <summary>
        /// Moves a pending task forward. It is marked done at once if the actor already wears it or
        /// the cache can supply it; otherwise it goes into loading. In the already-worn case, only
        /// body parts send MSG_SETBODYPART_DONE, and effects finish with just the log.
        /// </summary>
        protected void ProcessPendingDressTask(X52DressTask dt, IsDressTaskOnDressed is_ondressed, IsDressTaskSetFromCache is_setfromcache)
        {
            if (is_ondressed(dt.mDressName, dt.mActor))
            {
                dt.mTaskState = "done";
                if (dt.mDressType == ".bpt")
                {
                    SendUnityMessage("MSG_SETBODYPART_DONE", dt.mDressName, string.Empty);
                }
                this.SendLogMessage("DressTask Done", dt.mDressName, "Already Dressed");
                return;
            }

            if (is_setfromcache(dt))
            {
                dt.mTaskState = "done";
                this.SendLogMessage("DressTask Done", dt.mDressName, "From Cache");
                return;
            }

            // The state is set before the loads start, so a completion event raised inside
            // StartLoadingAssetBundle still finds a loading task.
            dt.mTaskState = "loading";
            // load base resource first
            if (!string.IsNullOrEmpty(dt.mBaseBundlePath))
            {
                mResourceLoader.StartLoadingAssetBundle(dt.mBaseBundlePath);
            }

            mResourceLoader.StartLoadingAssetBundle(dt.mBundlePath);

            // For example, main bundle m and base bundle b are logged as "m;b".
            string bundle_str = string.IsNullOrEmpty(dt.mBaseBundlePath) ? dt.mBundlePath : dt.mBundlePath + ';' + dt.mBaseBundlePath;
            this.SendLogMessage("DressTask Start Loading", dt.mDressName, bundle_str);
        }

        /// <summary>
        /// A head in any other state, such as loading, is left in place. It blocks its queue until
        /// OnBundleLoading marks it done.
        /// </summary>
        protected void ProcessDressTaskQueue(Queue<X52DressTask> queue, IsDressTaskOnDressed is_ondressed, IsDressTaskSetFromCache is_setfromcache)
        {
            if (queue.Count == 0)
            {
                return;
            }

            X52DressTask task = queue.Peek();
            switch (task.mTaskState)
            {
                case "pending":
                    {
                        ProcessPendingDressTask(task, is_ondressed, is_setfromcache);
                        break;
                    }
                case "done":
                    {
                        queue.Dequeue();
                        break;
                    }
            }
        }

        protected DressTaskGroupLoadingResult ProcessGroupTaskQueue(Queue<X52DressTaskGroup> queue, 
                                                                IsDressTaskOnDressed is_ondressed, IsDressTaskSetFromCache is_setfromcache)
        {
            DressTaskGroupLoadingResult group_res = DressTaskGroupLoadingResult.None;
            if (queue.Count == 0)
            {
                return group_res;
            }

            X52DressTaskGroup group_task = queue.Peek();
            switch (group_task.GetTaskGroupState())
            {
                case "pending":
                    {
                        // process all pending dress tasks in the group
                        for (int i = 0; i < group_task.mTasks.Length; ++i)
                        {
                            // Every task in the group is started in the same pass, so all of the
                            // group's bundle requests are issued together.
                            ProcessPendingDressTask(group_task.mTasks[i], is_ondressed, is_setfromcache);
                        }
                        break;
                    }
                case "loaded":
                    {
                        for (int i = 0; i < group_task.mTasks.Length; ++i)
                        {
                            X52DressTask task = group_task.mTasks[i];
                            if (task.mTaskState != "loaded")
                            {
                                continue;
                            }

                            // CacheBodyPartFronBundle has already put the resource in the cache,
                            // so applying from the cache finishes the task. A miss is reported as
                            // an error, and the task is still marked done so the group can
                            // complete.
                            if (!is_setfromcache(task))
                            {
                                task.mTaskState = "done";
                                this.SendErrorMessage("DressTask Error", task.mDressName, "From Cache");
                            }
                            else
                            {
                                task.mTaskState = "done";
                                this.SendLogMessage("DressTask Done", task.mDressName, "From Cache");
                            }
                        }
                        break;
                    }
                case "done":
                    {
                        // bpt group already done
                        this.SendLogMessage("MSG_SETBODYPART_GROUP_DONE", group_task.mGroupID.ToString(), string.Empty);
                        SendUnityMessage("MSG_SETBODYPART_GROUP_DONE", group_task.mGroupID.ToString(), string.Empty);

                        // The group leaves the queue only after its done message, and the next
                        // group starts on a later pass.
                        queue.Dequeue();
                        break;
                    }
            }

            // mGCStamp counts bundles cached for this group since the last check, and any nonzero
            // count becomes one RequestGC. For example, three body parts cached between two passes
            // give a stamp of 3, then one collection, then a reset to 0.
            if (group_task.mGCStamp != 0)
            {
                group_res = DressTaskGroupLoadingResult.RequestGC;
                group_task.mGCStamp = 0;
            }

            return group_res;
        }

        /// <summary>
        /// Only the head task is checked. Slot 0 of mBundleLoadStep records the main bundle and
        /// slot 1 the base bundle.
        /// </summary>
        protected void ProcessHeadTaskLoaded(Queue<X52DressTask> queue, string bundle_pathname, SetDressTaskFromBundle proc)
        {
            if (queue.Count == 0)
            {
                return;
            }

            X52DressTask task = queue.Peek();
            if (task.mBundlePath == bundle_pathname)
            {
                task.mBundleLoadStep[0] = bundle_pathname;
            }

            if (task.mBaseBundlePath == bundle_pathname)
            {
                task.mBundleLoadStep[1] = bundle_pathname;
            }

            // The task is applied only once both of its bundles have been seen and it is still
            // loading, so a repeated completion event does not apply it twice.
            if (!task.IsBundleFinished() || task.mTaskState != "loading")
            {
                return;
            }

            this.SendLogMessage("DressTask Loaded", task.mDressName, string.Empty);

            proc(task);
            // The task is marked done whether or not proc managed to apply it, so a failed load
            // does not stall the queue.
            task.mTaskState = "done";
        }

        /// <summary>
        /// Unlike single tasks, group members are only cached here, not applied. Each newly
        /// complete one is set to loaded and raises the group's GC stamp by one.
        /// </summary>
        protected void ProcessHeadGroupLoaded(Queue<X52DressTaskGroup> queue, string bundle_pathname, SetDressTaskFromBundle proc)
        {
            if (queue.Count == 0)
            {
                return;
            }

            X52DressTaskGroup group_task = queue.Peek();
            for (int i = 0; i < group_task.mTasks.Length; ++i)
            {
                X52DressTask task = group_task.mTasks[i];

                if (task.mBundlePath == bundle_pathname)
                {
                    task.mBundleLoadStep[0] = bundle_pathname;
                }

                if (task.mBaseBundlePath == bundle_pathname)
                {
                    task.mBundleLoadStep[1] = bundle_pathname;
                }

                if (!task.IsBundleFinished())
                {
                    continue;
                }

                if (task.mTaskState == "loading")
                {
                    this.SendLogMessage("DressTask Loaded", task.mDressName, string.Empty);

                    task.mTaskState = "loaded";
                    CacheBodyPartFronBundle(task, mResourceLoader);
                    group_task.mGCStamp++;
                }
            }
        }

        protected void OnBundleLoading(string bundle_pathname, bool cached, int percent, string error)
        {
            // An error is reported, and the report is then processed like any other.
            if (!string.IsNullOrEmpty(error))
            {
                SendErrorMessage("Bundle Loading Error: ", bundle_pathname, error);
            }

            if (percent != 100)
            {
                // not finish loading
                return;
            }

            ProcessHeadTaskLoaded(mAdormentTasks, bundle_pathname, SetAttachedSpeFromBundle);
            ProcessHeadTaskLoaded(mRingTasks, bundle_pathname, SetAttachedSpeFromBundle);
            ProcessHeadGroupLoaded(mBodyPartTaskGroups, bundle_pathname, SetBodyPartFromBundle);
        }

        /// <summary>
        /// The removed name is read before SetBodyPart changes the avatar, and it is released only
        /// after the new part is set.
        /// </summary>
        protected bool SetBodyPartFromCache(X52DressTask bpt_task)
        {
            BodyPartRes bres = X52DressTaskHelper.LoadDressResourceFromCache<BodyPartRes>(bpt_task);

            if (bres == null)
            {
                return false;
            }

            string removed_dress_name = bpt_task.GetMidActorRemovedDressName();
            string removed_dress_base = X52DressTaskHelper.GetBaseResourceName(removed_dress_name, bpt_task.mDressType);

            // do the task
            bpt_task.mActor.GetAvatar().SetBodyPart(bres);

            SendUnityMessage("MSG_SETBODYPART_DONE", bpt_task.mDressName, string.Empty);

            // release resource
            ReleaseUnDressedResource(removed_dress_name, removed_dress_base);

            return true;
        }

        protected void SetBodyPartFromBundle(X52DressTask bpt_task)
        {
            // load resource obj from bundle
            string detail_err = string.Empty;
            BodyPartRes bres = X52DressTaskHelper.LoadDressResourceFromBundle<BodyPartRes>(bpt_task, mResourceLoader, out detail_err);

             if (!string.IsNullOrEmpty(detail_err))
             {
                 // error messag
                 SendErrorMessage("SetBodyPartFromBundle.LoadDressResourceFromBundle Error: ", bpt_task.mDressName, bpt_task.mBundlePath);
             }

             string removed_dress_name = bpt_task.GetMidActorRemovedDressName();
             string removed_dress_base = X52DressTaskHelper.GetBaseResourceName(removed_dress_name, bpt_task.mDressType);

             // do the task
             bpt_task.mActor.GetAvatar().SetBodyPart(bres);

             // finish already, send message
             SendUnityMessage("MSG_SETBODYPART_DONE", bpt_task.mDressName, string.Empty);
             this.SendLogMessage("DressTask Done", bpt_task.mDressName, "From Bundle");

             // release resource          
             ReleaseUnDressedResource(removed_dress_name, removed_dress_base);
        }

        protected bool SetAttachedSpeFromCached(X52DressTask spe_task)
        {
            EffectRes res = X52DressTaskHelper.LoadDressResourceFromCache<EffectRes>(spe_task);
            
            if (res == null)
            {
                return false;
            }

            string removed_dress_name = spe_task.GetMidActorRemovedDressName();
            string removed_dress_base = X52DressTaskHelper.GetBaseResourceName(removed_dress_name, spe_task.mDressType);

            // mAttachedPos is cast to an AdornmentType slot for adornments and used as a plain
            // ring index for rings.
            if (!spe_task.mIsRing)
            {
                spe_task.mActor.GetAvatar().SetAdorment((AdornmentType)spe_task.mAttachedPos, res);
                SendUnityMessage("MSG_SETADORMENT_DONE", spe_task.mTaskID.ToString(), spe_task.mDressName);
            }
            else
            {
                spe_task.mActor.GetAvatar().SetSpeRing(spe_task.mAttachedPos, res);
                SendUnityMessage("MSG_SETSPERING_DONE", spe_task.mTaskID.ToString(), spe_task.mDressName);
            }

            // release resource
            ReleaseUnDressedResource(removed_dress_name, removed_dress_base);

            return true;
        }

        protected void SetAttachedSpeFromBundle(X52DressTask spe_task)
        {
            // load resource obj from bundle
            string detail_err = string.Empty;
            EffectRes res = X52DressTaskHelper.LoadDressResourceFromBundle<EffectRes>(spe_task, mResourceLoader, out detail_err);

            // A failed load still sends MSG_SETADORMENT_DONE, with error text and even for rings,
            // so a caller waiting on that message gets an answer.
            if (!string.IsNullOrEmpty(detail_err))
            {
                // error messag
                SendErrorMessage("SetAttachedSpeFromBundle.LoadDressResourceFromBundle Error: ", spe_task.mDressName, spe_task.mBundlePath);
                SendUnityMessage("MSG_SETADORMENT_DONE", spe_task.mTaskID.ToString(), "error: spe_res == null");
                return;
            }

            string removed_dress_name = spe_task.GetMidActorRemovedDressName();
            string removed_dress_base = X52DressTaskHelper.GetBaseResourceName(removed_dress_name, spe_task.mDressType);

            if (!spe_task.mIsRing)
            {
                spe_task.mActor.GetAvatar().SetAdorment((AdornmentType)spe_task.mAttachedPos, res);
                SendUnityMessage("MSG_SETADORMENT_DONE", spe_task.mTaskID.ToString(), spe_task.mDressName);
            }
            else
            {
                spe_task.mActor.GetAvatar().SetSpeRing(spe_task.mAttachedPos, res);
                SendUnityMessage("MSG_SETSPERING_DONE", spe_task.mTaskID.ToString(), spe_task.mDressName);
            }

            this.SendLogMessage("DressTask Done", spe_task.mDressName, "From Bundle");

            // release resource
            ReleaseUnDressedResource(removed_dress_name, removed_dress_base);
        }

        /// <summary>
        /// Loads the base and main body-part resources into ResourceCache without marking them
        /// used, leaving that to SetBodyPartFromCache, then unloads both bundles. mBaseBundlePath
        /// must not be null here, and a base resource that is already cached is not loaded again.
        /// </summary>
        protected void CacheBodyPartFronBundle(X52DressTask dress_task, IResourceLoader loader)
        {
            string detail_err = string.Empty;
            if(dress_task.mBaseBundlePath.Length > 0 && !ResourceCache.IsResourceCached(dress_task.mBaseDressName))
            {
                object base_resobj = loader.LoadResourceFromLocal(dress_task.mBaseBundlePath, dress_task.mBaseDressName,
                                                         typeof(BodyPartRes), false, out detail_err);
                if (base_resobj != null)
                {
                    ResourceCache.AddResource(dress_task.mBaseDressName, base_resobj, ResourceCache.ADDCACHE_OP.ONLY_ADD_TO_CACHE);
                }
                else
                {
                    SendLogMessage("CacheBodyPartFronBundle.BaseResource==null", dress_task.mBaseDressName, dress_task.mBaseBundlePath);
                }
            }

            object resobj = loader.LoadResourceFromLocal(dress_task.mBundlePath, dress_task.mDressName, 
                                                         typeof(BodyPartRes), false, out detail_err);

            if (resobj != null)
            {
                ResourceCache.AddResource(dress_task.mDressName, resobj, ResourceCache.ADDCACHE_OP.ONLY_ADD_TO_CACHE);
            }
            else
            {
                SendLogMessage("CacheBodyPartFronBundle.Resource==null", dress_task.mDressName, dress_task.mBundlePath);
            }

            // Bundles are unloaded even when a resource failed to load from them.
            if (dress_task.mBaseBundlePath.Length > 0)
            {
                loader.UnLoadAssetBundle(dress_task.mBaseBundlePath, false);
            }
            loader.UnLoadAssetBundle(dress_task.mBundlePath, false);
        }

        // Clean up resources already removed from actors.
        protected void ReleaseUnDressedResource(string removed_dress, string removed_basedress)
        {
            // Empty names are skipped, and a log is written only when the cache returns DEL_RES.
            if (!string.IsNullOrEmpty(removed_dress))
            {
                bool forceReleaseResFromCache = true;
                ResourceCache.UNUSED_RESULT res = ResourceCache.UnUseCachedResource(removed_dress, forceReleaseResFromCache);
                if (res == ResourceCache.UNUSED_RESULT.DEL_RES)
                {
                    this.SendLogMessage("Release Resource", removed_dress, string.Empty);
                }
            }

            if (!string.IsNullOrEmpty(removed_basedress))
            {
                bool forceReleaseResFromCache = true;
                ResourceCache.UNUSED_RESULT res = ResourceCache.UnUseCachedResource(removed_basedress, forceReleaseResFromCache);
                if (res == ResourceCache.UNUSED_RESULT.DEL_RES)
                {
                    this.SendLogMessage("Release Resource", removed_basedress, string.Empty);
                }
            }
        }

        /// <summary>
        /// Releases the effect currently in the slot, then clears the slot with null.
        /// MSG_SETADORMENT_DONE with an empty name is sent for rings as well.
        /// </summary>
        protected void RemoveAttachedSpeFromMidActor(X52DressTask spe_task)
        {
            string removed_dress_name = spe_task.GetMidActorRemovedDressName();
            string removed_dress_base = X52DressTaskHelper.GetBaseResourceName(removed_dress_name, spe_task.mDressType);
            ReleaseUnDressedResource(removed_dress_name, removed_dress_base);

            if(!spe_task.mIsRing)
            {
                spe_task.mActor.GetAvatar().SetAdorment((AdornmentType)spe_task.mAttachedPos, null);
            }
            else
            {
                spe_task.mActor.GetAvatar().SetSpeRing(spe_task.mAttachedPos, null);
            }

            SendUnityMessage("MSG_SETADORMENT_DONE", spe_task.mTaskID.ToString(), string.Empty);
        }

        /// <summary>
        /// A throwaway task with an empty name is built only to look up, through
        /// GetMidActorRemovedDressName, what sits at pos. This lets its resources be released
        /// before the slot is emptied.
        /// </summary>
        public void RemoveBodyPartFromMidActor(int pos, IMidActor mactor)
        {
            X52DressTask bpt_task = new X52DressTask();
            bpt_task.mDressName = string.Empty;
            bpt_task.mBundlePath = string.Empty;
            bpt_task.mAttachedPos = pos;
            bpt_task.mActor = mactor;
            bpt_task.mDressType = ".bpt";

            // release resource
            string removed_dress_name = bpt_task.GetMidActorRemovedDressName();
            string removed_dress_base = X52DressTaskHelper.GetBaseResourceName(removed_dress_name, bpt_task.mDressType);
            ReleaseUnDressedResource(removed_dress_name, removed_dress_base);

            bpt_task.mActor.GetAvatar().RemoveBodyPart(pos);
        }

        /// <summary>
        /// Messages, errors and logs are all dropped while no sender is set.
        /// </summary>
        protected void SendUnityMessage(string msg, string param1, string param2)
        {
            if (mMsgSender != null)
            {
                mMsgSender.SendUnityMessage(msg, param1, param2);
            }
        }

        protected void SendErrorMessage(string msg, string param1, string param2)
        {
            if (mMsgSender != null)
            {
                mMsgSender.SendUnityErrorMessage(msg, param1, param2);
            }
        }

        protected void SendLogMessage(string msg, string param1, string param2)
        {
            if (mMsgSender != null)
            {
                mMsgSender.SendUnityLogMessage(msg, param1, param2);
            }
        }
    }
}
