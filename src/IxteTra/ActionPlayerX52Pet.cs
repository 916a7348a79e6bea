/*
 * Pet variant of the role player. When a role action with root motion plays on a pet, each late
 * update shrinks the root bone's animated local position by the ratio of pet to role root bone
 * heights. SetAction decides whether that scaling applies, and a pause suspends it. Pending root
 * motion is applied as in the role player, but the avatar offset step is not.
 */
using UnityEngine;
#pragma warning disable 0219

namespace IxteTra
{
    /// <summary>
    /// 宠物的ActionPlayer实现
    /// </summary>
    public class ActionPlayerX52Pet : ActionPlayerX52Role
    {
        protected const float ROLE_ROOTBONE_Y = 1.712247f;
        protected const float PET_ROOTBONE_Y = 0.701334f;
        /// <summary>
        /// 0.701334 / 1.712247 ≈ 0.41, so a root bone at height 1.712247 ends up at 0.701334.
        /// </summary>
        protected const float PET_ROOTMOTION_SCALE = PET_ROOTBONE_Y / ROLE_ROOTBONE_Y;

        private bool mIsPlaying = false; 
        public override void OnMidActorLateUpdate(float delta_time)
        {
            Vector3 offset = mRoleDeltaRootMotion;
            if (mUseRoleRootAction && mIsPlaying)
            {
                mRootBone.localPosition *= PET_ROOTMOTION_SCALE;
            }
            if (mIsRootMotionDirty)
            {
                mFigInstance.transform.position += offset;  //for role
                mIsRootMotionDirty = false;
            }
        }

        private bool mUseRoleRootAction = false;
        public override void SetChannelAnimPaused(ActionChannelImpl channel)
        {
            mIsPlaying = !channel.IsActionPaused();
            base.SetChannelAnimPaused(channel);
        }
        public override void SetAction(ActionResource _action, ActionChannelImpl channel)
        {
            ActionResourceX52 action = _action as ActionResourceX52;

            if (action != null)
            {
                // Only role actions, not pet actions, that carry root motion are scaled; null or
                // non-X52 resources turn scaling off.
                mUseRoleRootAction = !action.IsPetAction && (action.RootMotion != null);
            }
            else
            {
                mUseRoleRootAction = false;
            }
            base.SetAction(_action, channel);
            mIsPlaying = true;
        }
    }
}
