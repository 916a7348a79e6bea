/*
 * Abstract base for an avatar built from a figure instance and slot arrays of body parts,
 * adornments and spe rings. Subclasses fill the slots through the abstract setters. This class
 * undresses, releases, tints and exposes them. UnDress releases and nulls the slots of one
 * category or all of them, and returns the freed names. Release calls UnDress(ALL), then drops the
 * arrays and the figure. The skin color is cached and pushed to every current body part.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxteTra {
    public abstract class AvatarImpl : IAvatar {

        protected UnityEngine.GameObject mFigInstance;
        protected BodyPartImpl[] mBodyParts;
        protected AdormentImpl[] mAdorments;
        protected SpeRingImpl[] mSpeRings;

        protected SkinColorData mSkinColor;

        /// <summary>
        /// Holds the last skin color. It stays null until SetSkinColor is first called.
        /// </summary>
        protected class SkinColorData {
            public UnityEngine.Vector4 mData = UnityEngine.Vector4.zero ;
        }

        public abstract void Initialize(GameObject fig_inst);
        public abstract void SetBodyPart(BodyPartRes bpt_res);
        public abstract void SetSpeRing(int pos, EffectRes eff_res);
        public abstract void SetAdorment(AdornmentType adp, EffectRes eff_res);
        public abstract void SetAdormentAnim(AdornmentType adp, string animName, float fadelen);
        
        /// <summary>
        /// Reset to zero whenever body parts are undressed.
        /// </summary>
        protected UnityEngine.Vector3 mAvatarAffectOffset = UnityEngine.Vector3.zero;

        /// <summary>
        /// Names come back in this order: body parts, then adornments, then spe rings. Empty slots
        /// are skipped. For example, ALL with two body parts and one adornment returns three names.
        /// Array lengths stay the same and only the slots are nulled.
        /// </summary>
        public virtual string[] UnDress(AvatarUnDressType t) {
            List<string> unDressedResourceNames = new List<string>();
            if (t == AvatarUnDressType.BodyPart || t == AvatarUnDressType.ALL) {
                if (mBodyParts != null) {
                    for (int i = 0; i < mBodyParts.Length; i++) {
                        if (mBodyParts[i] == null) continue;
                        unDressedResourceNames.Add(mBodyParts[i].GetBPTName());
                        mBodyParts[i].Release();
                        mBodyParts[i] = null;
                    }
                    // The offset is reset whenever the body-part array exists, even if every slot
                    // was already empty.
                    mAvatarAffectOffset = Vector3.zero;
                }
            }
            if (t == AvatarUnDressType.Adorment || t == AvatarUnDressType.ALL) {
                if (mAdorments != null) {
                    for (int i = 0; i < mAdorments.Length; i++) {
                        if (mAdorments[i] == null) continue;

                        unDressedResourceNames.Add(mAdorments[i].GetADOName());

                        mAdorments[i].Release();
                        mAdorments[i] = null;
                    }
                }
            }
            if (t == AvatarUnDressType.SpeRing || t == AvatarUnDressType.ALL) {
                if (mSpeRings != null) {
                    for (int i = 0; i < mSpeRings.Length; i++) {
                        if (mSpeRings[i] == null) continue;

                        unDressedResourceNames.Add(mSpeRings[i].GetSPRName());

                        mSpeRings[i].Release();
                        mSpeRings[i] = null;
                    }
                }
            }
            return unDressedResourceNames.ToArray();
        }

        public virtual void Release() {
            // Undressing first makes every part get its own Release call before the arrays are
            // dropped.
            UnDress(AvatarUnDressType.ALL);
            mBodyParts = null;
            mAdorments = null;
            mSpeRings = null;
            mFigInstance = null;
        }

        public void SetVisible(bool b) {
            // Needs a figure instance, which Release clears.
            mFigInstance.SetActive(b);
        }

        public virtual void SetSkinColor(Vector4 color) {
            if (mSkinColor == null)
                mSkinColor = new SkinColorData();

            mSkinColor.mData = color;

            // The null check is part of the loop condition. With no body parts the color is only
            // cached.
            for (int i = 0; mBodyParts != null && i < mBodyParts.Length; i++) {
                if (mBodyParts[i] != null){
                    mBodyParts[i].SetSkinColor(mSkinColor.mData);
                }
            }
        }

        public virtual void RemoveBodyPart(int pos) {
            // Positions outside the array are ignored. mBodyParts itself must be non-null.
            if (pos < 0 || pos >= mBodyParts.Length) {
                return;
            }

            if (mBodyParts[pos] != null) {
                mBodyParts[pos].Release();
                mBodyParts[pos] = null;

            }
        }

        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        public virtual void SetBodyPartDiffuseColorFactor( int pos , Vector4 fc1 , Vector4 fc2 ) {
        }

        /// <summary>
        /// Same two-property check as the adornment version. It tints a per-renderer material
        /// instance and logs the material name.
        /// </summary>
        protected void _SetDiffuseColorFactorToRenderer( Renderer renderer , Vector4 fc1 , Vector4 fc2 ) {
            if ( ( renderer.sharedMaterial.HasProperty( "DiffuseColorFactorC0" ) ) && ( renderer.sharedMaterial.HasProperty( "DiffuseColorFactorC1" ) ) ) {
                renderer.material.SetVector( "DiffuseColorFactorC0", fc1 );
                renderer.material.SetVector( "DiffuseColorFactorC1", fc2 );

                MidLayerTools.LogInfo("BodyPartImpl.SetDiffuseColorFactor To Mat:", renderer.sharedMaterial.name, string.Empty);
            }
        }

        /// <summary>
        /// Returns the live arrays, not copies. Array covariance lets BodyPartImpl[] pass as
        /// IBodyPart[], and storing any other IBodyPart type into it throws
        /// ArrayTypeMismatchException.
        /// </summary>
        public IBodyPart[] GetBodyParts () {
            return mBodyParts ;
        }
        public IAdorment[] GetAdorments () {
            return mAdorments ;
        }
        public ISpeRing[] GetSpeRings () {
            return mSpeRings ;
        }

        public GameObject FigInstance {
            get {return mFigInstance;}
        }

        public Vector3 AffectOffset {
            get { return  mAvatarAffectOffset;}
        }

    }

}
