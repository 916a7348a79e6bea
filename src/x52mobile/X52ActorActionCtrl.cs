/*
 * Switches the animation on one action channel of a mid actor, either straight from the resource
 * cache or after its asset bundle loads. SetActionToMidActor builds an ActionTask and tries the
 * cache first. On a miss, the task waits in mActionTasks and the bundle load is started. SetActive
 * must run with a loader before any action is set, because it subscribes OnBundleLoading. Once a
 * load reports 100 percent, that handler applies and drops every waiting task whose bundle name
 * matches. Both paths release the cache use of the animation being replaced and report
 * SetActionDone through the optional message sender.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using IxteTra;

namespace x52mobile
{
    public class X52ActorActionCtrl
    {
        protected ISendUnityMessage mMsgSender = null;
        protected IResourceLoader mResourceLoader = null;
        protected X52DefaultResInfos mDefaultResources = null;

        /// <summary>
        /// Requests whose bundle is still loading. Several may share one bundle, and all of them
        /// are applied when that bundle completes.
        /// </summary>
        protected List<ActionTask> mActionTasks = new List<ActionTask>();

        public X52ActorActionCtrl()
        {
        }

        /// <summary>
        /// The loader is stored even when deactivating, and the handler is removed from whichever
        /// loader is passed, so deactivation must pass the loader used to activate. Call this with
        /// a non-null loader before SetActionToMidActor, which starts its loads through it.
        /// </summary>
        public void SetActive(bool active, IResourceLoader loader)
        {
            mResourceLoader = loader;
            
            if (mDefaultResources == null)
            {
                mDefaultResources = X52DefaultResInfos.GetIns();
            }
            
            if (active)
            {
                mResourceLoader.OnBundleLoading += OnBundleLoading;
            }
            else
            {
                mResourceLoader.OnBundleLoading -= OnBundleLoading;
            }
        }

        public void SetUnityMessageSender(ISendUnityMessage sender)
        {
            mMsgSender = sender;
        }

        public void SetActionToMidActor(string act_name, string bundle_name, int channel_id, float crosstime, ActionPlayType pt, IMidActor mactor)
        {
            IActionChannel act_channel = mactor.GetActionPlayer().GetActionChannel(channel_id);
            // Asking for the animation the channel already plays does nothing: no task is built,
            // no cache use is taken and no SetActionDone message is sent.
            if (act_channel.GetCurrentAnimName() == act_name)
            {
                return;
            }

            ActionTask at = new ActionTask();
            at.mActionName = act_name;
            at.mBundleName = bundle_name;
            at.mChannelID = channel_id;
            at.mCrossTime = crosstime;
            at.mPlayType = pt;
            at.mMidActor = mactor;

            // A cache hit applies the action at once and never touches the loader.
            if (SetActionFromCache(at))
            {
                return;
            }

            // The task is listed before the load starts, so if the loader reports completion
            // during StartLoadingAssetBundle, the handler already finds it.
            mActionTasks.Add(at);
            mResourceLoader.StartLoadingAssetBundle(bundle_name);
        }

        protected void OnBundleLoading(string bundle_pathname, bool cached, int percent, string error)
        {
            // Progress reports below 100 are ignored. The error argument is not examined, so a
            // failed load shows up only as a null result in SetActionFromBundle.
            if (percent != 100)
            {
                // not finish loading
                return;
            }

            // find out which Action obj has been loaded.
            List<ActionTask> about_to_remove_actions = new List<ActionTask>();

            // Matches are gathered first and removed in a second pass, so mActionTasks is not
            // changed while this loop indexes into it. For example, tasks on channels 0 and 1
            // waiting on the same bundle are both applied by one completion.
            for (int i = 0; i < mActionTasks.Count; i++)
            {
                ActionTask at = mActionTasks[i];
                if (at.mBundleName == bundle_pathname)
                {
                    about_to_remove_actions.Add(at);
                }
            }

            for (int i = 0; i < about_to_remove_actions.Count; i++)
            {
                ActionTask at = about_to_remove_actions[i];
                SetActionFromBundle(at);

                // The task is dropped even when SetActionFromBundle reported an error, so a failed
                // load is not retried unless the action is requested again.
                mActionTasks.Remove(at);
            }
        }

        protected bool SetActionFromCache(ActionTask act_task)
        {
            // The cache is looked up by action name, so the bundle name plays no part in a cache
            // hit.
            CachedRes cres =  ResourceCache.UseCachedResource(act_task.mActionName);

            if (cres != null)
            {
                IActionChannel channel = act_task.mMidActor.GetActionPlayer().GetActionChannel(act_task.mChannelID);
                string oldactname = channel.GetCurrentAnimName();
                // The outgoing animation's name is read from the channel before SetAction replaces
                // it, and its cache use is released with the force flag set.
                ResourceCache.UnUseCachedResource(oldactname, true);

                ActionResource resobj = cres.GetResourceObj<ActionResource>();
                SetChannelTransitionMode(channel, resobj, act_task);
                channel.SetAction(resobj, act_task.mPlayType);

                SendUnityMessage("SetActionDone", act_task.mActionName, string.Empty);

                return true;
            }

            return false;
        }

        protected void SetActionFromBundle(ActionTask act_task)
        {
            // load resource obj from bundle
            string detail_err = string.Empty;
            object resobj = mResourceLoader.LoadResourceFromLocal(act_task.mBundleName, act_task.mActionName,
                                                        typeof(ActionResource), false, out detail_err);

             // On failure the channel keeps its current action and no SetActionDone is sent. Only
             // the error message reports the failure.
             if (resobj == null)
             {
                 // error messag
                 SendErrorMessage("MSG_RESOURCE_LOADING_ERROR", act_task.mActionName, detail_err);
                 return;
             }

             IActionChannel channel = act_task.mMidActor.GetActionPlayer().GetActionChannel(act_task.mChannelID);
             string oldactname = channel.GetCurrentAnimName();
             ResourceCache.UnUseCachedResource(oldactname, true);

             ActionResource action_res = resobj as ActionResource;
             SetChannelTransitionMode(channel, action_res, act_task);
             channel.SetAction(action_res, act_task.mPlayType);

             // cache it, for more quick access later.
             ResourceCache.AddResource(act_task.mActionName, resobj, ResourceCache.ADDCACHE_OP.ADD_AND_USE);

             // finish already, send message
             SendUnityMessage("SetActionDone", act_task.mActionName, string.Empty);
        }

        protected void SetChannelTransitionMode(IActionChannel channel, ActionResource res, ActionTask act_task)
        {
            // With a cross time of 0, the switch is instant and the mode is None. With a cross
            // time of 0.3 on a root-motion resource, the mode is CrossFadeFixFoot over 0.3; on any
            // other resource it is plain CrossFade.
            if (MidCommonTools.IsZero(act_task.mCrossTime))
            {
                channel.SetTransitionTime(0);
                channel.SetTransitionMode(ActionTransitionMode.None);
            }
            else
            {
                channel.SetTransitionTime(act_task.mCrossTime);
                if (res.IsRootMotion())
                {
                    channel.SetTransitionMode(ActionTransitionMode.CrossFadeFixFoot);
                }
                else
                {
                    channel.SetTransitionMode(ActionTransitionMode.CrossFade);
                }
            }
        }

        /// <summary>
        /// Messages are dropped silently until SetUnityMessageSender supplies a sender.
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

    /// <summary>
    /// Carries one request from SetActionToMidActor to the cache path or the bundle path.
    /// mChannelID starts at -1 until it is set.
    /// </summary>
    protected class ActionTask
    {
        public string mActionName = string.Empty;
        public string mBundleName = string.Empty;
        public int mChannelID = -1;
        public float mCrossTime;
        public ActionPlayType mPlayType;
        public IMidActor mMidActor;
    }
    }
}
