/*
 * Drives a character rig with five channels, where channel 0 carries the root motion clip of the
 * body channel's action. Initialize records the rest pose of the root bone and of every bone below
 * it whose name contains "Bip", and Reset restores that pose after clearing the channels.
 * SetAction on the body channel also loads the action's root motion clip into channel 0 and notes
 * the root bone's horizontal offset, which OnMidActorLateUpdate adds to the figure position once.
 * Pause and time changes are applied to channel 0 together with the target channel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 0219

namespace IxteTra
{
	/// <summary>
	/// 角色的ActionPlayer实现
	/// </summary>
    public class ActionPlayerX52Role : ActionPlayerImpl
	{
        protected const string ROOTBONE_CHANNEL_NAME = "Bip01";
        protected const string BIP_BONE_PREFIX = "Bip";

        protected const int ROLE_CHANNEL_NUM = 5;
        protected const int ROOTBONE_CHANNEL_INDEX = 0;

        protected Transform mRootBone;

        protected Matrix4x4[] mFigTransforms;

        protected bool mIsRootMotionDirty = false;
        protected Vector3 mAvatarAffect = Vector3.zero;
        protected Vector3 mRoleDeltaAvatarOffset = Vector3.zero;
        protected Vector3 mRoleDeltaRootMotion = Vector3.zero;

		public override void Initialize(MidActor actor, GameObject fig_inst)
        {
            // Set before base.Initialize, which sizes the channel array from it.
            mChannelNum = ROLE_CHANNEL_NUM;
            base.Initialize(actor,fig_inst);

            // mRootBone is dereferenced right below, so the figure must have a child with this
            // name.
            mRootBone = mFigInstance.transform.FindChild(ROOTBONE_CHANNEL_NAME);

            // record initial states
            List<Matrix4x4> transList = new List<Matrix4x4>();
            // Index 0 holds the root bone; the rest follow in FindAllSubObjects order, filtered to
            // names containing Bip.
            transList.Add(MidCommonTools.NewMatrix44FromTransform(mRootBone));
            GameObject[] commonbones = MidCommonTools.FindAllSubObjects(mRootBone.gameObject);
            foreach (GameObject o in commonbones)
            {
                if (o.name.Contains(BIP_BONE_PREFIX))
                    transList.Add(MidCommonTools.NewMatrix44FromTransform(o.transform));
            }

            mFigTransforms = new Matrix4x4[transList.Count];
            transList.CopyTo(mFigTransforms);
        }

        //resetting the actor, include transform & animation
        public override void Reset()
        {
            base.Reset();
            // The pose is restored by position in mFigTransforms, so the bone list and its order
            // must match what Initialize saw; an extra Bip bone would index past the array.
            MidCommonTools.Matrix442Transform(ref mFigTransforms[0], mRootBone);
            GameObject[] commonbones = MidCommonTools.FindAllSubObjects(mRootBone.gameObject);
            int idx = 1;
            foreach (GameObject o in commonbones)
            {
                if (o.name.Contains(BIP_BONE_PREFIX))
                {
                    MidCommonTools.Matrix442Transform(ref mFigTransforms[idx], o.transform);
                    idx++;
                }
            }

            mRoleDeltaRootMotion = Vector3.zero;
            mRoleDeltaAvatarOffset = Vector3.zero;
            mAvatarAffect = Vector3.zero;
        }

        public override void SetCurrentAnimTime(float t, ActionChannelImpl channel)
        {
            // The root motion clip on channel 0 gets the same time as the target channel so the
            // two stay aligned.
            ActionChannelImpl root_channel = mChannels[ROOTBONE_CHANNEL_INDEX];

            string tail = root_channel.StateQueue.Tail;
            if (tail != null)
            {
                AnimationState rootState = mU3DAnimation[tail];
                rootState.time = t;
            }

            tail = channel.StateQueue.Tail;
            if (tail != null)
            {
                AnimationState actionState = mU3DAnimation[tail];
                actionState.time = t;
            }
        }

        public override void SetChannelAnimPaused(ActionChannelImpl channel)
        {
            ActionChannelImpl root_channel = mChannels[ROOTBONE_CHANNEL_INDEX];
            
            string root_anim_name = root_channel.StateQueue.Tail;
            string action_anim_name = channel.StateQueue.Tail;
            // Root and action clips stop and resume together, and both are restored to the target
            // channel's PausedStamp; on resume the root clip is touched only if one is queued.
            if (channel.IsActionPaused())
            {
                mU3DAnimation.Stop(root_anim_name);
                mU3DAnimation.Stop(action_anim_name);
            }
            else
            {
                if (root_anim_name != null)
                {
                    mU3DAnimation[root_anim_name].time = channel.PausedStamp;
                    mU3DAnimation.Play(root_anim_name);
                }
                mU3DAnimation[action_anim_name].time = channel.PausedStamp;
                mU3DAnimation.Play(action_anim_name);
            }
        }

        private bool IsVec3Zero(ref Vector3 v)
        {
            // float.Epsilon is the smallest positive float, so each test passes only for exact
            // zero, including -0.
            return
                (Mathf.Abs(v.x) < float.Epsilon) &&
                (Mathf.Abs(v.y) < float.Epsilon) &&
                (Mathf.Abs(v.z) < float.Epsilon);
        }

        public override void OnMidActorLateUpdate(float delta_time)
        {
            if (mActor.Avatar != null)
            {
                // Only the change since the last frame is applied: if AffectOffset goes from
                // (0,0,0) to (0,0.2,0), the figure moves up 0.2 once and the next frame's delta is
                // zero.
                mRoleDeltaAvatarOffset = mActor.Avatar.AffectOffset - mAvatarAffect;
                mAvatarAffect = mActor.Avatar.AffectOffset;
            }

            if (!IsVec3Zero(ref mRoleDeltaAvatarOffset))
            {
                mFigInstance.transform.position += mRoleDeltaAvatarOffset;
            }
            // Root motion noted in SetAction is added once, then the flag is cleared so later
            // frames do not repeat it.
            if (mIsRootMotionDirty)
            {
                mFigInstance.transform.position += mRoleDeltaRootMotion;
                mIsRootMotionDirty = false;
            }
            
        }


        public override void SetAction(ActionResource _action, ActionChannelImpl channel)
        {
            // BUG:133223  因为rootmotion的获取时用localposition减去tran.position，所以flush的时候需要又加回去。
            if (_action != null && channel.GetChannelIndex() == (int)ActionChannels.Body)
            {
                // Read before the new clips are registered, so this is the root bone's offset left
                // by the outgoing action; y is dropped, so the figure moves only in x and z.
                mRoleDeltaRootMotion.Set(mRootBone.localPosition.x, 0.0f, mRootBone.localPosition.z);
                mIsRootMotionDirty = true;
            }

            // A resource that is not ActionResourceX52 casts to null and is handled below like a
            // cleared action.
            ActionResourceX52 action = _action as ActionResourceX52;
            SetActionX52Role(action, channel);
        }

        // set action as well as the associated root motion
        protected void SetActionX52Role(ActionResourceX52 action, ActionChannelImpl channel)
        {
            ActionChannelImpl root_channel = mChannels[ROOTBONE_CHANNEL_INDEX];

            if (action == null)
            {
                if (channel.GetChannelIndex() == (int)ActionChannels.Body)
                {
                    // Clearing the body stops every clip on the Animation, not just this
                    // channel's, and also empties the root channel.
                    mU3DAnimation.Stop();
                    _DisableChannel(root_channel);
                }
                _DisableChannel(channel);
                return;
            }

            string neo_tail, neo_action_tail;

            // when channel.index == 1, always set root_action too.
            if (channel.GetChannelIndex() == (int)ActionChannels.Body)
            {
                if (action.RootMotion != null)
                {
                    // These settings are copied before the flush, because the flush reads the
                    // blend mode from the root channel.
                    root_channel.SetTransitionMode(channel.TransitionMode);
                    root_channel.SetTransitionTime(channel.TransitionTime);
                    root_channel.SetBlendMode(AnimationBlendMode.Additive);
                    _FlushChannelAnimationState(action.RootMotion, root_channel);
                    neo_tail = root_channel.StateQueue.Tail;
                    // For the root clip only CrossFade fades; CrossFadeFixFoot and None both start
                    // it at once.
                    switch (channel.TransitionMode)
                    {
                        case ActionTransitionMode.CrossFade:
                            {
                                mU3DAnimation.CrossFade(neo_tail, root_channel.TransitionTime);
                            } break;
                        default:
                            {
                                mU3DAnimation.Play(neo_tail);
                            } break;
                    }
                }
                else
                {
                    _DisableChannel(root_channel);
                }
            }

            // set action_resource
            if (action.ActionData != null)
            {
                _FlushChannelAnimationState(action.ActionData, channel);
                neo_action_tail = channel.StateQueue.Tail;
                // Both crossfade modes fade the action clip; any other mode leaves the clip
                // enabled but neither played nor faded.
                switch (channel.TransitionMode)
                {
                    case ActionTransitionMode.CrossFade:
                    case ActionTransitionMode.CrossFadeFixFoot:
                        {
                            mU3DAnimation.CrossFade(neo_action_tail, channel.TransitionTime);
                        }
                        break;
                    case ActionTransitionMode.None:
                        {
                            mU3DAnimation.Play(neo_action_tail);
                        }
                        break;
                }
            }
            else
            {
                _DisableChannel(channel);
            }
        }
    } // class ActionPlayerX52Role
} // namespace IxteTra
