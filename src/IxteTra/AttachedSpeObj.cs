using System ;
using System.Collections.Generic;
using UnityEngine;

namespace IxteTra {
    /// <summary>
    /// Base class for effects attached to a figure. Effect nodes carrying SpeNodeBone are moved
    /// onto matching bones. Without any such node, the whole effect follows the figure root.
    /// </summary>
    public abstract class AttachedSpeObj {

        protected const string ROOT_BONE_NAME = "Bip01";
        /// <summary>
        /// Targets whose name contains this flag are looked up on the figure skeleton. All other
        /// targets are looked up inside the sub-effects spawned for those.
        /// </summary>
        protected const string ROLE_BONE_FLAG = "Bip01";

        protected GameObject mFigInstance;
        protected GameObject mEffectObj;

        protected string mName = string.Empty;

        protected List<GameObject> mAttachedBoneEffects = new List<GameObject>();

        public AttachedSpeObj(string name, GameObject obj) {
            mName = name;
            mEffectObj = obj;
        }

        public List<GameObject> AttachedBoneEffects{
            get { return mAttachedBoneEffects; }
        }

        /// <summary>
        /// Bone effects have been re-parented away from mEffectObj, so they must be destroyed
        /// separately. DestroyImmediate removes them before this returns.
        /// </summary>
        public virtual void Release() {
            if (mEffectObj != null) {
                GameObject.DestroyImmediate(mEffectObj);
            }

            if (mAttachedBoneEffects.Count != 0) {
                for (int i = 0; i < mAttachedBoneEffects.Count; i++) {
                    GameObject.DestroyImmediate(mAttachedBoneEffects[i]);
                }

                mAttachedBoneEffects.Clear();
            }
        }

        public virtual void Attach(GameObject fig) {
            mFigInstance = fig;
            if (mEffectObj == null || mFigInstance == null) {
                return;
            }


            List<SpeNodeBone> speNodeBoneList = new List<SpeNodeBone>();

            MidCommonTools.FindAllComponentsRec<SpeNodeBone>(mEffectObj, speNodeBoneList);

            if (speNodeBoneList.Count != 0) {
                List<SpeNodeBone> speNodeBoneListToBones = new List<SpeNodeBone>();
                List<SpeNodeBone> speNodeBoneListOthers = new List<SpeNodeBone>();
                List<GameObject> attachBoneEffects = new List<GameObject>();

                // Nodes are partitioned first because the second pass searches only the
                // sub-effects built by the first.
                for (int i = 0; i < speNodeBoneList.Count; i++) {
                    SpeNodeBone speNodeBone = speNodeBoneList[i];

                    if (speNodeBone.BoneName.Contains(ROLE_BONE_FLAG)) {
                        speNodeBoneListToBones.Add(speNodeBone);
                    } else {
                        speNodeBoneListOthers.Add(speNodeBone);
                    }
                }

                for (int i = 0; i < speNodeBoneListToBones.Count; i++) {
                    SpeNodeBone speNodeBone = speNodeBoneListToBones[i];
                    GameObject speNodeBoneObj = speNodeBone.gameObject;
                    GameObject boneObjInEffect = speNodeBoneObj.transform.parent.gameObject;

                    // The search starts from the direct child named Bip01 if there is one,
                    // otherwise from the figure itself.
                    GameObject rootObj = mFigInstance;
                    for ( int j = 0 ; j < mFigInstance.transform.childCount ; j ++ ) {
                        if ( mFigInstance.transform.GetChild( j ).name == ROOT_BONE_NAME ) {
                            rootObj = mFigInstance.transform.GetChild( j ).gameObject ;
                            break ;
                        }
                    }

                    GameObject otherBone = MidCommonTools.FindFirstGameObjectByName( rootObj, speNodeBone.BoneName );
                    if (otherBone == null) {
                        Debug.LogWarning("Adroment Attach Failed! Can Not Find Bone: " + speNodeBone.BoneName);
                        // A missing bone aborts the whole attach. Nodes already attached stay in
                        // mAttachedBoneEffects, so Release still destroys them, but mEffectObj is
                        // left unparented.
                        return;
                    }

                    GameObject subEffectObj = SpawnSubEffectObject();
                    attachBoneEffects.Add(subEffectObj);
                    var pos = new Vector3();
                    // An ignored axis takes world 0, not the bone's value.
                    pos.Set(speNodeBone.IgnoreBoneX? 0f: otherBone.transform.position.x, speNodeBone.IgnoreBoneY ? 0f : otherBone.transform.position.y, speNodeBone.IgnoreBoneZ ? 0f : otherBone.transform.position.z);

                    subEffectObj.transform.localScale = otherBone.transform.localScale;
                    subEffectObj.transform.rotation = otherBone.transform.rotation;
                    subEffectObj.transform.position = pos;
                    // Assigning parent keeps the world pose just set, so the sub-effect sits on
                    // the bone with the ignored axes zeroed.
                    subEffectObj.transform.parent = otherBone.transform;

                    boneObjInEffect.transform.localScale = subEffectObj.transform.localScale;
                    boneObjInEffect.transform.rotation = subEffectObj.transform.rotation;
                    boneObjInEffect.transform.position = subEffectObj.transform.position;
                    // The effect's bone node leaves mEffectObj and travels with the sub-effect.
                    boneObjInEffect.transform.parent = subEffectObj.transform;

                    subEffectObj.SetActive(true);
                    mAttachedBoneEffects.Add(subEffectObj);
                }

                mEffectObj.transform.parent = mFigInstance.transform;

                for (int i = 0; i < speNodeBoneListOthers.Count; i++) {
                    SpeNodeBone speNodeBone = speNodeBoneListOthers[i];
                    GameObject speNodeBoneObj = speNodeBone.gameObject;
                    GameObject boneObjInEffect = speNodeBoneObj.transform.parent.gameObject;

                    GameObject otherBone = null;

                    foreach (GameObject boneEffects in attachBoneEffects) {
                        // The first sub-effect that holds a matching name wins.
                        otherBone = MidCommonTools.FindFirstGameObjectByName(boneEffects, speNodeBone.BoneName);
                        if (otherBone != null) {
                            break;
                        }
                    }

                    if (otherBone == null) {
                        Debug.LogWarning("Adroment Attach Failed! Can Not Find Bone: " + speNodeBone.BoneName);
                        return;
                    }
                    var pos = new Vector3();
                    pos.Set(speNodeBone.IgnoreBoneX ? 0f : otherBone.transform.position.x, speNodeBone.IgnoreBoneY ? 0f : otherBone.transform.position.y, speNodeBone.IgnoreBoneZ ? 0f : otherBone.transform.position.z);

                    boneObjInEffect.transform.localScale = otherBone.transform.localScale;
                    boneObjInEffect.transform.rotation = otherBone.transform.rotation;
                    boneObjInEffect.transform.position = pos;
                    boneObjInEffect.transform.parent = otherBone.transform;

                    boneObjInEffect.SetActive(true);
                    mAttachedBoneEffects.Add(boneObjInEffect);
                }

            } else {
                // With no SpeNodeBone, the whole effect takes the figure's pose and follows it.
                mEffectObj.transform.localScale = fig.transform.localScale;
                mEffectObj.transform.rotation = fig.transform.rotation;
                mEffectObj.transform.position = fig.transform.position;
                mEffectObj.transform.parent = fig.transform;

                mEffectObj.SetActive(true);
            }
            
        }

        /// <summary>
        /// Builds an empty object that copies the name, pose and default animation clip of
        /// mEffectObj. Returns null when there is no effect object.
        /// </summary>
        protected GameObject SpawnSubEffectObject() {
            if (mEffectObj == null) {
                return null;
            }

            GameObject ret = new GameObject(mEffectObj.name);

            ret.transform.localScale = mEffectObj.transform.localScale;
            ret.transform.rotation = mEffectObj.transform.rotation;
            ret.transform.position = mEffectObj.transform.position;

            if (mEffectObj.animation != null && mEffectObj.animation.clip != null) {
                Animation animation = ret.AddComponent<Animation>();
                animation.AddClip(mEffectObj.animation.clip, mEffectObj.animation.clip.name );
                animation.clip = mEffectObj.animation.clip;
                animation.wrapMode = mEffectObj.animation.wrapMode;
                animation.playAutomatically = mEffectObj.animation.playAutomatically;

                if (animation.playAutomatically) {
                    animation.Play();
                }
            }

            return ret;
        }
    }
}
