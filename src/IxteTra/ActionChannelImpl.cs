/*
 * Holds one animation channel's settings, pause state and queue of clip names, and hands the
 * actual playback to the owning ActionPlayerImpl, which reads these values back through the
 * properties. The player creates each channel with its array index. That index later serves as the
 * channel's animation layer and as part of its clip names. Transition, blend mode and play type
 * must be set before or during SetAction, because the player reads them while it registers the new
 * clip. Pausing records the newest clip's time so the player can restore it on resume.
 */
using UnityEngine;

namespace IxteTra
{
    public class ActionChannelImpl : IActionChannel
    {
        protected ActionPlayerImpl mPlayer;
        protected ActionPlayType mPlayType;
        protected AnimationBlendMode mBlendMode;

        protected bool mPaused;
        protected float mPausedStamp;

        protected bool mExclusive = false;
        protected string[] mExclusiveRootBoneNames;


        /// <summary>
        /// Position in the player's channel array; it also becomes the Unity animation layer and
        /// part of every generated clip name.
        /// </summary>
        protected int mIndex = -1;

        protected string mCurrentActionName = string.Empty;

        protected float mTransitionTime = 0.3f;
        protected ActionTransitionMode mTransitionMode = ActionTransitionMode.CrossFade;

        /// <summary>
        /// The newest entry (Tail) is the clip currently in use; the player's flush step keeps at
        /// most one older entry alongside it.
        /// </summary>
        protected ChannelActionNameQueue mStateQueue = new ChannelActionNameQueue();

        public ActionChannelImpl(int idx, ActionPlayerImpl player)
        {
            mIndex = idx;
            mPlayer = player;
        }

        public void SetAction(ActionResource actres, ActionPlayType t)
        {
            // The play type is stored before delegating, since the player reads PlayType when it
            // picks the new clip's wrap mode; a new action also clears any pause.
            mPlayType = t;
            mPaused = false;

            if (actres != null)
                mCurrentActionName = actres.Name();
            else
                mCurrentActionName = string.Empty;

            mPlayer.SetAction(actres, this);

            // Only the first configured root bone is passed on, and only after the player has
            // queued the new clip that this call restricts.
            if (mExclusive && (mExclusiveRootBoneNames.Length>0))
            {
                mPlayer.ExculsiveChannel(this, mExclusiveRootBoneNames[0]);
            }
        }

        public void SetTransitionTime(float t)
        {
            mTransitionTime = t;
        }

        public void SetTransitionMode(ActionTransitionMode mode)
        {
            mTransitionMode = mode;
        }

        public void SetBlendMode(AnimationBlendMode mode)
        {
            mBlendMode = mode;
        }

        public void SetActionPaused(bool p)
        {
            mPaused = p;

            AnimationState state = (mStateQueue.Tail != null) ? mPlayer.U3DAnimation[this.mStateQueue.Tail] : null;

            if (mPaused)
            {
                // Stopping a legacy Animation state rewinds it, so the time is captured here and
                // restored from PausedStamp on resume; with no clip queued the stamp is 0, and
                // unpausing leaves the last stamp as it was.
                mPausedStamp = (state != null) ? state.time : 0;
            }

            mPlayer.SetChannelAnimPaused(this);
        }

        public string GetCurrentAnimName()
        {
            return mCurrentActionName;
        }

        public int GetChannelIndex()
        {
            return mIndex;
        }

        public float GetCurrentAnimLength()
        {
            // Length and time both come from the newest queued clip; an empty channel reports 0.
            if (mStateQueue.Tail == null)
                return 0;
            AnimationState state = mPlayer.U3DAnimation[mStateQueue.Tail];
            return (state != null) ? state.length : 0;
        }

        public float GetCurrentAnimTime()
        {
            if (mStateQueue.Tail == null)
                return 0;
            AnimationState state = mPlayer.U3DAnimation[mStateQueue.Tail];
            return (state != null) ? state.time : 0;
        }

        public void SetCurrentAnimTime(float t)
        {
            mPlayer.SetCurrentAnimTime(t, this);
        }


        public bool IsActionPaused()
        {
            return mPaused;
        }

        public float TransitionTime
        {
            get
            {
                return mTransitionTime;
            }
        }

        public ActionTransitionMode TransitionMode
        {
            get
            {
                return mTransitionMode;
            }
        }

        public ActionPlayType PlayType
        {
            get
            {
                return mPlayType;
            }
        }

        public AnimationBlendMode BlendMode
        {
            get
            {
                return mBlendMode;
            }
        }

        public ChannelActionNameQueue StateQueue
        {
            get
            {
                return mStateQueue;
            }
        }

        public bool IsExclusive
        {
            get
            {
                return mExclusive;
            }
        }

        public string[] ExclusiveRootBoneNames
        {
            get
            {
                return mExclusiveRootBoneNames;
            }
        }

        public float PausedStamp
        {
            get
            {
                return mPausedStamp;
            }
        }
    } //class ActionChannelImpl
} //namespace IxteTra
