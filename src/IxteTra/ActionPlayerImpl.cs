/*
 * Binds a set of action channels to a figure's legacy Unity Animation component and does the
 * low-level clip work for them. Initialize adds the component if it is missing and creates
 * mChannelNum channels, a count that subclasses set before calling it. SetAction is empty here;
 * subclasses fill it using _FlushChannelAnimationState to register a clip under a fresh
 * per-channel name and _DisableChannel to tear a channel down. The pause, time and exclusive
 * callbacks from a channel all act on the newest name in its queue.
 */
using UnityEngine;

namespace IxteTra
{
    /// <summary>
    /// ActionPlayer实现基类，进行U3D组件植入。
    /// </summary>
    public class ActionPlayerImpl : IActionPlayer
    {
        protected GameObject mFigInstance;
        protected Animation mU3DAnimation;
        protected int mChannelNum = 0;
        protected ActionChannelImpl[] mChannels;
        protected MidActor mActor;

        /// <summary>
        /// 初始化函数
        /// </summary>
        public virtual void Initialize(MidActor actor, GameObject fig_inst)
        {
            mActor = actor;
            mFigInstance = fig_inst;
            if (mFigInstance.animation == null)
            {
                mFigInstance.AddComponent<Animation>();
            }

            mU3DAnimation = mFigInstance.animation;
            // Nothing plays until a channel explicitly calls Play or CrossFade.
            mU3DAnimation.playAutomatically = false;
            mChannels = new ActionChannelImpl[mChannelNum];
            for (int i = 0; i < mChannels.Length; i++)
            {
                mChannels[i] = new ActionChannelImpl(i, this);
            }
        }

        /// <summary>
        /// 释放函数
        /// </summary>
        public virtual void Release()
        {
            // A null array marks an already released player, so a second Release returns early.
            if (mChannels == null)
                return;
            for (int i = 0; i < mChannels.Length; i++)
                mChannels[i] = null;
            mChannels = null;

            _DeleteU3DAnimation(mU3DAnimation);
            mFigInstance = null;
            mU3DAnimation = null;
        }

        /// <summary>
        /// 重置到初始化之后的状态
        /// </summary>
        public virtual void Reset()
        {
            if (mChannels == null)
                return;
            // Clearing each channel through SetAction(null, …) lets the subclass's SetAction tear
            // down the queued clips.
            for (int i = 0; i < mChannels.Length; i++)
            {
                if (mChannels[i] != null)
                    mChannels[i].SetAction(null, ActionPlayType.Loop);
            }
        }

        /// <summary>
        /// 获取通道
        /// </summary>
        /// <param name="index">通道ID</param>
        /// <returns>通道</returns>
        public virtual IActionChannel GetActionChannel(int index)
        {
            if (mChannels == null)
                return null;
            if (index > 0 && index < mChannels.Length)
                return mChannels[index];
            return null;
        }

        // virtual
        public virtual void OnMidActorLateUpdate(float delta_time) {}

        public virtual void SetAction(ActionResource action, ActionChannelImpl channel) {}

        public virtual void ExculsiveChannel(ActionChannelImpl channel, string boneName)
        {
            string animName = channel.StateQueue.Tail;
            if (animName == null) return; // can NOT do it

            AnimationState state = mU3DAnimation[animName];
            GameObject bone = MidCommonTools.FindFirstSubObjectByName(mFigInstance, boneName);
            if (bone == null)
            {
                Debug.LogWarning("ExculsiveChannel Failed, Cant Find Bone: " + boneName);
                return;
            }

            Transform trans = bone.transform;
            // A recursive mixing transform limits this state to the named bone and its whole
            // subtree.
            state.AddMixingTransform(trans, true);

            if (channel.IsExclusive)
            {
                state.AddMixingTransform(trans, true);
            }
            else
            {
                state.RemoveMixingTransform(trans);
            }
        }

        public virtual void SetCurrentAnimTime(float t, ActionChannelImpl channel)
        {
            string tail = channel.StateQueue.Tail;

            if (tail != null)
            {
                AnimationState tailState = mU3DAnimation[tail];
                tailState.time = t;
            }

            // Sample applies the new time to the pose immediately rather than at the next
            // animation update.
            mU3DAnimation.Sample();
        }

        public virtual void SetChannelAnimPaused(ActionChannelImpl channel)
        {
            string tail = channel.StateQueue.Tail;
            if (channel.IsActionPaused())
            {
                // Stop also rewinds the state, which is why the channel saves PausedStamp first
                // and the resume branch writes the time back before playing.
                mU3DAnimation.Stop(tail);
            }
            else
            {
                mU3DAnimation[tail].time = channel.PausedStamp;
                mU3DAnimation.Play(tail);
            }
        }

        public virtual Animation U3DAnimation
        {
            get
            {
                return mU3DAnimation;
            }
        }

        protected virtual void _FlushChannelAnimationState(AnimationClip new_animclip, ActionChannelImpl channel)
        {
            string newAnimName;
            string oldestAnimName = null;
            // Two names are kept per channel at most, so when two are present the oldest is
            // evicted and the previous clip survives as the fade-out source. Example on channel 1:
            // the first call adds channel_1_0, the second adds channel_1_1, the third evicts
            // channel_1_0 and adds channel_1_2, and the fourth evicts channel_1_1 and adds
            // channel_1_0 again as Stamp wraps.
            if (channel.StateQueue.Count == 2)
                oldestAnimName = channel.StateQueue.Dequeue();

            // remove oldest clip
            if (oldestAnimName != null)
            {
                AnimationState oast = mU3DAnimation[oldestAnimName];
                AnimationClip oac = oast.clip;
                mU3DAnimation.RemoveClip(oldestAnimName);
                // The evicted clip object is destroyed, so clips passed in here belong to the
                // player from then on.
                UnityEngine.Object.Destroy(oac);
            }

            int ch_idx = channel.GetChannelIndex();
            newAnimName = "channel_" + ch_idx + "_" + channel.StateQueue.Stamp;
            channel.StateQueue.Enqueue(newAnimName);

            mU3DAnimation.AddClip(new_animclip, newAnimName);
            AnimationState ast = mU3DAnimation[newAnimName];

            // The channel index is the layer, so channels with higher indices take animation
            // weight before lower ones.
            ast.layer = ch_idx;
            ast.blendMode = channel.BlendMode;

            // Play types not listed keep the wrap mode the state took from the clip.
            switch (channel.PlayType)
            {
                case ActionPlayType.EndToLastFrame:
                    ast.wrapMode = WrapMode.ClampForever;
                    break;
                case ActionPlayType.Loop:
                    ast.wrapMode = WrapMode.Loop;
                    break;
                case ActionPlayType.StopAfterLastFrame:
                    ast.wrapMode = WrapMode.Once;
                    break;
            }

            // The state is only enabled here; callers still Play or CrossFade the name read from
            // the queue's Tail.
            ast.enabled = true;
        }

        /// <summary>
        /// 禁用通道
        /// </summary>
        /// <param name="channel"></param>
        protected virtual void _DisableChannel(ActionChannelImpl channel)
        {
            string tail = channel.StateQueue.Tail;
            string head = channel.StateQueue.Head;

            // With one queued name, Head and Tail are the same, and the second shutdown finds no
            // state and returns early.
            if (tail != null)
            {
                _ShutDownAnimation(tail);
            }

            if (head != null) // not sure if this is useful
            {
                _ShutDownAnimation(head);
            }

            // Clear also resets the stamp, so the channel's next clip is suffixed _0 again.
            channel.StateQueue.Clear();
        }

        /// <summary>
        /// 关闭动作
        /// </summary>
        /// <param name="anim_name"></param>
        protected virtual void _ShutDownAnimation(string anim_name)
        {
            AnimationState state = mU3DAnimation[anim_name];

            if (state == null)
            {
                return;
            }

            state.enabled = false;
            mU3DAnimation.Stop(anim_name);
            mU3DAnimation.RemoveClip(anim_name);
        }

		protected virtual void _DeleteU3DAnimation(Animation u3d_anim)
		{
			MonoBehaviour.DestroyImmediate(u3d_anim);
		}
    } //class ActionPlayerImpl
} //namespace IxteTra
