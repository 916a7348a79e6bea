/*
 * Wraps a pair of animation clips, one for root motion and one for the action itself, as an
 * ActionResource. It exposes the clips, a name, the clip length and a pet flag. Release unloads
 * both clips through Resources.UnloadAsset.
 */
using UnityEngine;

namespace IxteTra {
    public class ActionResourceX52 : ActionResource {

        protected AnimationClip  mActionData = null;
        protected AnimationClip mRootMotion = null;

        protected string[] mExclusiveNames = null;

        protected bool mIsPetAction = false ;

        protected string mName = string.Empty ;

        /// <summary>
        /// datas needs at least two entries: index 0 is the root-motion clip and index 1 the action
        /// clip. datas[1] must not be null, because its name is read to set the pet flag.
        /// </summary>
        public ActionResourceX52( string name , AnimationClip[] datas , string[] excroot ) {
            mName = name ;
            mRootMotion = datas[0] ;
            mActionData= datas[1] ;
            mExclusiveNames = excroot;
            // The match is case-sensitive, so a clip named "run_pet" sets the flag but "Pet_run"
            // does not.
            mIsPetAction = mActionData.name.Contains("pet");
        }

        public AnimationClip ActionData {
            get {
                return mActionData ;
            }
        }

        public AnimationClip RootMotion {
            get {
                return mRootMotion ;
            }
        }

        public string[] ExclusiveNames {
            get {
                return mExclusiveNames;
            }
        }

        public bool IsPetAction {
            get {
                return mIsPetAction;
            }
        }

        public override string Name () {
            return mName ;
        }

        public override float Length() {
            // Reports 0 once Release has cleared the clip, so callers never read the length of an
            // unloaded asset.
            return mActionData == null? 0 : mActionData.length ;
        }

        public override bool IsRootMotion() {
            // A null root-motion entry in the constructor array makes this false from the start.
            return mRootMotion != null ;
        }

        /// <summary>
        /// Each field is nulled after unloading, so calling Release twice does nothing the second
        /// time.
        /// </summary>
        public override void Release() {
            if (mActionData != null) {
                Resources.UnloadAsset( mActionData);
                mActionData = null;
            }

            if (mRootMotion != null) {
                Resources.UnloadAsset( mRootMotion) ;
                mRootMotion = null;
            }
        }
    }
}
