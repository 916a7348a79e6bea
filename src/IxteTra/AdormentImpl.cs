/*
 * Drives an adornment effect that is attached to a figure. Each operation works on the main effect
 * object mEffectObj and then on every object in mAttachedBoneEffects. The operations are animation
 * playback, looking up a node by name, and setting shader color factors. Attach runs the base
 * attach first and then records billboard quads in mBillBoardList. Release destroys those quads
 * before the base release. The stored AdornmentType is reported as an int position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxteTra {
    public class AdormentImpl : AttachedSpeObj , IAdorment {
        protected AdornmentType mType = AdornmentType.ACTOR_ADORNMENT_OVER;

        protected List<GameObject> mBillBoardList = new List<GameObject>();

        public AdormentImpl(string name, GameObject obj, AdornmentType type)
                : base(name,obj) {
            mType = type;
        }
        /// <summary>
        /// Gathers the Animation components under the main object and under every bone effect, then
        /// starts anim_name on all of them. A fadelen that MidCommonTools.IsZero treats as zero
        /// plays at once. Any other value crossfades over that many seconds. StopSameLayer stops
        /// other clips on the same layer.
        /// </summary>
        public void PlayAndormentAnim(string anim_name, float fadelen) {
            List<Animation> animations = new List<Animation>();

            Animation[] rs = mEffectObj.GetComponentsInChildren<Animation>();
            animations.AddRange(rs);

            for (int i = 0; i < mAttachedBoneEffects.Count; i++) {
                rs = mAttachedBoneEffects[i].GetComponentsInChildren<Animation>();
                animations.AddRange(rs);
            }

            for (int i = 0; i < animations.Count; i++) {
                Animation animation = animations[i];
                if (MidCommonTools.IsZero(fadelen))
                    animation.Play(anim_name, PlayMode.StopSameLayer);
                else
                    animation.CrossFade(anim_name, fadelen, PlayMode.StopSameLayer);
            }

        }

        /// <summary>
        /// The main object is searched first, then each bone effect in list order. The first match
        /// is returned, and null comes back if no object has the name.
        /// </summary>
        public GameObject FindSpeNodeObject(string name) {
            //direct finded
            GameObject findObj = MidCommonTools.FindFirstGameObjectByName(mEffectObj, name);
            if (findObj != null)
                return findObj;

            //find in sub objs
            foreach (GameObject tmpobj in mAttachedBoneEffects) {
                findObj = MidCommonTools.FindFirstGameObjectByName(tmpobj, name);
                if (findObj != null)
                    return findObj;
            }
            return null;
        }

        /// <summary>
        /// Only materials that have both factor properties are changed. Writing through
        /// renderer.material gives each renderer its own material instance, so the shared material
        /// asset is left unchanged.
        /// </summary>
        public void SetDiffuseColorFactor( Vector4 fc1, Vector4 fc2 ) {
            Renderer[] renderers = BodyPartMngTools.GetAllSubObjectsRenderers( mEffectObj ) ;
            for ( int j = 0 ; j < renderers.Length ; j ++ ) {
                // Renderers without a shared material are skipped, so the HasProperty checks below
                // never run on null.
                if ( renderers[j] == null || renderers[j].sharedMaterial == null ) continue ;

                if ( ( renderers[j].sharedMaterial.HasProperty( "DiffuseColorFactorC0" ) ) && ( renderers[j].sharedMaterial.HasProperty( "DiffuseColorFactorC1" ) ) ) {
                    renderers[j].material.SetVector( "DiffuseColorFactorC0", fc1 );
                    renderers[j].material.SetVector( "DiffuseColorFactorC1", fc2 );
                }
            }

            // Bone effects get the same check as the main object, renderer by renderer.
            for ( int i = 0; i < mAttachedBoneEffects.Count ; i ++ ) {
                GameObject obj = mAttachedBoneEffects[i];
                renderers = BodyPartMngTools.GetAllSubObjectsRenderers( obj ) ;
                for ( int j = 0 ; j < renderers.Length ; j ++ ) {
                    if ( renderers[j] == null || renderers[j].sharedMaterial == null ) continue ;

                    if ( ( renderers[j].sharedMaterial.HasProperty( "DiffuseColorFactorC0" ) ) && ( renderers[j].sharedMaterial.HasProperty( "DiffuseColorFactorC1" ) ) ) {
                        renderers[j].material.SetVector( "DiffuseColorFactorC0", fc1 );
                        renderers[j].material.SetVector( "DiffuseColorFactorC1", fc2 );
                    }
                }
            }
        }
        
        //overrided, for add bill boards
        public override void Attach(GameObject fig) {
            // The billboard scan runs only after the base attach has finished.
            base.Attach(fig);

            // On the main object only the first SpeNodeQuad found is checked. Under each bone
            // effect every quad is checked. Only BB_SINGLE quads are recorded.
            SpeNodeQuad quad = mEffectObj.GetComponentInChildren<SpeNodeQuad>();
            if (quad != null && quad.mMode == QUAD_MODE.BB_SINGLE) {
                mBillBoardList.Add(quad.gameObject);
            }

            foreach (GameObject subObj in mAttachedBoneEffects) {
                SpeNodeQuad[] quads = subObj.GetComponentsInChildren<SpeNodeQuad>();
                foreach (SpeNodeQuad qd in quads) {
                    if (qd != null && qd.mMode == QUAD_MODE.BB_SINGLE) {
                        mBillBoardList.Add(qd.gameObject);
                    }
                }
            }
        }

        //overrided
        public override void Release() {
            // The recorded billboards are destroyed first, then the base release runs.
            foreach (GameObject bb in mBillBoardList) {
                GameObject.Destroy(bb);
            }

            base.Release();
        }

        public string GetADOName() {
            return mName;
        }

        public int GetAdormentPos() {
            // Gives the numeric value of the AdornmentType passed to the constructor.
            return (int)mType;
        }

        public GameObject GetEffectObj() {
            return mEffectObj;
        }
    }
}
