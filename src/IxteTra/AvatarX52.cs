/*
 * Builds and maintains an avatar from swappable body parts, adornments and ring effects, all
 * attached to one figure GameObject. AvatarX52 keeps slot arrays for each kind, and Initialize
 * must run first because it allocates them. Setting a body part releases the old occupant,
 * attaches the new one and then reruns layering logic for its group. The upper group is body, hand
 * and arms; the lower group is butt, shoe, legs and sock. The layering decides which side and
 * length entries are pushed and flushed, and the part's skinned meshes are then rebound to the
 * bones under the figure's "Bip01" child. BodyPartEntry and SockingEntry hold the per-variant
 * objects and materials, and BPTFileInfo reads a body part's XML description.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace IxteTra
{
    /// <summary>
    /// Setters index straight into mBodyParts, mAdorments and mSpeRings, so Initialize must have
    /// been called before any of them.
    /// </summary>
    public class AvatarX52 : AvatarImpl
    {
		/// <summary>
		/// Values double as slot indices into mBodyParts (SKIN is 0 and LEGS is 10), and
		/// BODYPART_OVER is both the slot count (11) and the "no such part" sentinel.
		/// </summary>
		protected enum BODYPART_TYPEX52
        {
            BODYPART_SKIN = 0,
            BODYPART_EYES,
            BODYPART_FACE,
            BODYPART_HAIR,
            BODYPART_BODY,
            BODYPART_HAND,
            BODYPART_BUTT,
            BODYPART_SOCK,
            BODYPART_SHOE,
            BODYPART_ARMS,
            BODYPART_LEGS,
            BODYPART_OVER
        };
        /// <summary>
        /// Result of the layering tests that pick which of two overlapping parts is drawn outside;
        /// AVATARLOGIC_END means no fatness rule matched.
        /// </summary>
        protected enum AVATARLOGIC_TYPE
        {
            BODY_OUTSIDE = 0,
            HAND_OUTSIDE,
            BUTT_OUTSIDE,
            SHOE_OUTSIDE,
            AVATARLOGIC_END
        };

        /// <summary>
        /// Multiplies the shoe part's Height into the avatar's vertical offset, for example a
        /// height of 3 gives 0.21.
        /// </summary>
        protected const float SHOE_HEEL_OFFSET = 0.07f;
        /// <summary>
        /// Matched as a substring against material names that the caller has already lowercased.
        /// </summary>
        protected const string SOCKING_MAT_NAME = "stocking_";
        /// <summary>
        /// Searched for only among the figure's direct children; it is the root under which bones
        /// are looked up by name.
        /// </summary>
        protected const string ROOT_BONE_NAME = "Bip01";
        /// <summary>
        /// Size of the ring array, so SetSpeRing positions run from 0 to 15.
        /// </summary>
        protected const int SPE_RING_NUM = 16;

        public AvatarX52()
        { 
        }

        /// <summary>
        /// Replaces the slot arrays with fresh empty ones sized from the enums and constant above;
        /// anything held in earlier arrays is not released here.
        /// </summary>
        public override void Initialize(GameObject fig_inst)
        {
            mFigInstance = fig_inst;
            mBodyParts = new BodyPartImpl[(int)BODYPART_TYPEX52.BODYPART_OVER];
            mAdorments = new AdormentImpl[(int)AdornmentType.ACTOR_ADORNMENT_OVER];
            mSpeRings = new SpeRingImpl[SPE_RING_NUM];
        }

        /// <summary>
        /// eff_res is expected to be an EffectResX52. The old ring at pos is released before the
        /// null check, so passing null just clears the slot.
        /// </summary>
        public override void SetSpeRing(int pos, EffectRes eff_res)
        {
            EffectResX52 sef_res = eff_res as EffectResX52;
            if (mFigInstance == null)
            {
                MidLayerTools.LogError("Avatar SetAdorment Failed: FigInstance is Null!");
                return;
            }
            // Release old
            if (mSpeRings[pos] != null)
            {
                mSpeRings[pos].Release();
                mSpeRings[pos] = null;
            }
            if (eff_res == null)
            {
                return;
            }

            // Unity appends "(Clone)" to instantiated names; resetting it keeps the prefab name
            // for later name-based lookups.
            GameObject new_go = UnityEngine.Object.Instantiate(sef_res.EffectResObj()) as GameObject;
            new_go.name = sef_res.EffectResObj().name;

            SpeRingImpl new_sre = new SpeRingImpl(sef_res.GetResourceName(), new_go, pos);
            // The ring is attached to the figure before it is stored, so the slot only ever holds
            // an attached ring.
            new_sre.Attach(mFigInstance);
            mSpeRings[pos] = new_sre;
        }

        /// <summary>
        /// Works like SetSpeRing, keyed by adornment type: release the old one, and for non-null
        /// eff_res instantiate, attach and store the new one. Shared-skeleton adornments are then
        /// rebound to the figure's bones.
        /// </summary>
        public override void SetAdorment(AdornmentType adp, EffectRes eff_res)
        {
            if (mFigInstance == null)
            {
                Debug.LogError("Avatar SetAdorment Failed: FigInstance is Null!");
                return;
            }
            int adp_idx = (int)adp;
            // Release old
            if (mAdorments[adp_idx] != null)
            {
                mAdorments[adp_idx].Release();
                mAdorments[adp_idx] = null;
            }
            if (eff_res == null)
            {
                // remove only
                return;
            }
            // Instantiate new
            EffectResX52 adp_res_x52 = eff_res as EffectResX52;
            GameObject new_go = UnityEngine.Object.Instantiate(adp_res_x52.EffectResObj()) as GameObject;
            new_go.name = adp_res_x52.EffectResObj().name;
            AdormentImpl new_adp = new AdormentImpl(adp_res_x52.GetResourceName(), new_go, adp);
            new_adp.Attach(mFigInstance);
            mAdorments[adp_idx] = new_adp;
            // Update logic depends
            if (adp_res_x52.IsShareSkeleton())
            {
                Transform root_trans = null;
                for (int i = 0; i < FigInstance.transform.childCount; i++)
                {
                    if (FigInstance.transform.GetChild(i).name == ROOT_BONE_NAME)
                    {
                        root_trans = FigInstance.transform.GetChild(i);
                        break;
                    }
                }
                _UpdateAdormentSkeleton(new_adp, root_trans);
            }
        }

        /// <summary>
        /// ACTOR_ADORNMENT_OVER equals the array length, so it is filtered out before indexing;
        /// empty slots are skipped silently.
        /// </summary>
        public override void SetAdormentAnim(AdornmentType adp, string anim_name, float fade_len)
        {
            if (adp == AdornmentType.ACTOR_ADORNMENT_OVER)
            {
                return;
            }
            AdormentImpl adrn = mAdorments[(int)adp];
            if (adrn != null)
            {
                adrn.PlayAndormentAnim(anim_name, fade_len);
            }
        }

        /// <summary>
        /// Has two modes. For an ordinary part, the factors go to that part's own renderers whose
        /// first material is not a stocking one. For the stocking part, they go instead to stocking
        /// materials on the butt, shoe and legs parts, because _UpdateAvatarLogicDn copies the sock
        /// material onto those parts.
        /// </summary>
        public override void SetBodyPartDiffuseColorFactor(int pos, Vector4 fc1, Vector4 fc2)
        {
            if (pos < 0 || pos >= mBodyParts.Length || mBodyParts[pos] == null)
            {
                return;
            }
            BodyPartImpl bpt = mBodyParts[pos];
            string bpt_type = bpt.BptType();
            // BODYPART_STOCK_FLAG is compared as a char elsewhere, so ToString gives the
            // one-character type string a stocking part reports.
            if (bpt_type != BodyPartMngTools.BODYPART_STOCK_FLAG.ToString())
            {
                // general renderer
                SkinnedMeshRenderer[] bpt_smrs = BodyPartMngTools.FindAllChrsRenderer(bpt, false);
                for (int i = 0; i < bpt_smrs.Length; i++)
                {
                    if (bpt_smrs[i] == null || bpt_smrs[i].sharedMaterial == null)
                    {
                        continue;
                    }
                    // Only sharedMaterial, the renderer's first material, is tested, so stocking
                    // materials in later slots do not decide the case.
                    if (!BodyPartMngTools.IsStockingMaterial(bpt_smrs[i].sharedMaterial))
                    {
                        _SetDiffuseColorFactorToRenderer(bpt_smrs[i], fc1, fc2);
                    }
                }
            }
            else
            {
                // body socking material
                List<SkinnedMeshRenderer> all_smrs = new List<SkinnedMeshRenderer>();
                // An enum's GetHashCode equals its integer value, so this is the BUTT slot index;
                // SHOE and LEGS below work the same way.
                if (mBodyParts[BODYPART_TYPEX52.BODYPART_BUTT.GetHashCode()] != null)
                {
                    all_smrs.AddRange(BodyPartMngTools.FindAllChrsRenderer(mBodyParts[BODYPART_TYPEX52.BODYPART_BUTT.GetHashCode()], false));
                }
                if (mBodyParts[BODYPART_TYPEX52.BODYPART_SHOE.GetHashCode()] != null)
                {
                    all_smrs.AddRange(BodyPartMngTools.FindAllChrsRenderer(mBodyParts[BODYPART_TYPEX52.BODYPART_SHOE.GetHashCode()], false));
                }
                if (mBodyParts[BODYPART_TYPEX52.BODYPART_LEGS.GetHashCode()] != null)
                {
                    all_smrs.AddRange(BodyPartMngTools.FindAllChrsRenderer(mBodyParts[BODYPART_TYPEX52.BODYPART_LEGS.GetHashCode()], false));
                }
                for (int i = 0; i < all_smrs.Count; i++)
                {
                    if (all_smrs[i] == null || all_smrs[i].sharedMaterial == null)
                    {
                        continue;
                    }
                    if (BodyPartMngTools.IsStockingMaterial(all_smrs[i].sharedMaterial))
                    {
                        _SetDiffuseColorFactorToRenderer(all_smrs[i], fc1, fc2);
                    }
                }
            }
        }

        /// <summary>
        /// The resource is instantiated into a new part, slotted with layering enabled, and the
        /// stored skin color is reapplied so the new meshes pick it up. Body part info is logged
        /// only outside the Windows and macOS editors.
        /// </summary>
        public override void SetBodyPart(BodyPartRes bpt_res)
        {
            BodyPartResImpl bpt_res_impl = bpt_res as BodyPartResImpl;
            if (mFigInstance != null)
            {
                BodyPartImpl new_bpt = bpt_res_impl.Instantiate();
                _SetBodyPart(new_bpt, true);
                // apply color
                if (mSkinColor != null)
                {
                    SetSkinColor(mSkinColor.mData);
                }
                if (Application.platform != RuntimePlatform.OSXEditor
                    && Application.platform != RuntimePlatform.WindowsEditor)
                {
                    MidLayerTools.LogInfo("SetBodyPart Info:", BodyPartMngTools.GetAllBodyPartInfo(mFigInstance), string.Empty);
                }
            }
            else
            {
                MidLayerTools.LogError("Avatar SetBodyPart Failed: FigInstance is Null!");
            }
        }

        /// <summary>
        /// The slot comes from the part's type string. An unparseable string gives slot 0, because
        /// int.TryParse writes 0 to its out value on failure. The previous occupant is released
        /// before being overwritten, and the new part is attached to this avatar rather than to a
        /// GameObject.
        /// </summary>
        protected void _SetBodyPart(BodyPartImpl bpt, bool update_logic)
        {
            // Release old
            int bpt_type = _StrToBPTIdx(bpt.BptType());
            if (mBodyParts[bpt_type] != null)
            {
                mBodyParts[bpt_type].Release();
            }
            mBodyParts[bpt_type] = bpt;
            bpt.Attach(this);
            // Update logic depends
            _UpdateBodyPartsEntry(bpt, update_logic);
        }

        /// <summary>
        /// Head parts (skin, eyes, face, hair) have a single entry keyed by BPT_NEGATIVE side and
        /// length, which is pushed and flushed at once. Upper and lower parts rerun their group's
        /// layering only when update_logic is true, and unknown types fall to default. Skeleton
        /// rebinding runs in every case.
        /// </summary>
        protected void _UpdateBodyPartsEntry(BodyPartImpl bpt, bool update_logic)
        {
            switch (_StrToBPTType(bpt.BptType()))
            {
                case BODYPART_TYPEX52.BODYPART_SKIN:
                case BODYPART_TYPEX52.BODYPART_EYES:
                case BODYPART_TYPEX52.BODYPART_FACE:
                case BODYPART_TYPEX52.BODYPART_HAIR:
                    bpt.PushActiveEntry(BodyPartImpl.BPT_NEGATIVE, BodyPartImpl.BPT_NEGATIVE);
                    bpt.FlushUpdatedEntry();
                    break;
                case BODYPART_TYPEX52.BODYPART_BODY:
                case BODYPART_TYPEX52.BODYPART_HAND:
                case BODYPART_TYPEX52.BODYPART_ARMS:
                    if (update_logic)
                    {
                        _UpdateAvatarLogicUp();
                    }
                    break;
                case BODYPART_TYPEX52.BODYPART_BUTT:
                case BODYPART_TYPEX52.BODYPART_SOCK:
                case BODYPART_TYPEX52.BODYPART_SHOE:
                case BODYPART_TYPEX52.BODYPART_LEGS:
                    if (update_logic)
                    {
                        _UpdateAvatarLogicDn();
                    }
                    break;
                default:
                    break;
            }

            // root transform
            Transform root_trans = null;
            // Same direct-child search as SetAdorment; a deeper Bip01 is not found.
            for (int i = 0; i < FigInstance.transform.childCount; i++)
            {
                if (FigInstance.transform.GetChild(i).name == ROOT_BONE_NAME)
                {
                    root_trans = FigInstance.transform.GetChild(i);
                    break;
                }
            }

            _UpdateBPTSkeleton(bpt, root_trans);
        }

        /// <summary>
        /// Re-layers body, hand and arms together, because the length each one shows depends on the
        /// others. Body always gets a mid-side entry of length 0. For each side, the outside part
        /// keeps its max length and the inside one is cut so the two sum to at most 2. Arms entries
        /// fill what remains. All three are flushed at the end, hand first.
        /// </summary>
        protected void _UpdateAvatarLogicUp()
        {
            BodyPartImpl body_bpt = _GetBptByType(BODYPART_TYPEX52.BODYPART_BODY);
            BodyPartImpl hand_bpt = _GetBptByType(BODYPART_TYPEX52.BODYPART_HAND);
            BodyPartImpl arms_bpt = _GetBptByType(BODYPART_TYPEX52.BODYPART_ARMS);

            if (body_bpt != null)
            {
                body_bpt.PushActiveEntry(BodyPartImpl.BPT_SIDE_MID, BodyPartImpl.BPT_LENGTH_0);
            }
            // Sides run from BPT_SIDE_LEFT through BPT_SIDE_RIGHT inclusive, and each side is
            // decided independently.
            for (int i = BodyPartImpl.BPT_SIDE_LEFT; i <= BodyPartImpl.BPT_SIDE_RIGHT; i++)
            {
                int side = i;
                int body_len = body_bpt != null ? body_bpt.GetMaxLen(side) : 0;
                int hand_len = hand_bpt != null ? hand_bpt.GetMaxLen(side) : 0;

                AVATARLOGIC_TYPE test_type = _TestUpLogic(body_bpt, hand_bpt, side);
                switch (test_type)
                {
                    case AVATARLOGIC_TYPE.BODY_OUTSIDE:
                        // Body is outside, so hand shrinks: body 1 and hand 2 sum to 3, which is
                        // over 2, so hand becomes 1. Body 0 and hand 2 stays unchanged.
                        hand_len = ((hand_len + body_len) > 2) ? 2 - body_len : hand_len;
                        break;
                    case AVATARLOGIC_TYPE.HAND_OUTSIDE:
                        body_len = ((hand_len + body_len) > 2) ? 2 - hand_len : body_len;
                        break;
                    default:
                        // Reached only when a fatness is neither thin nor fat; returning here
                        // skips every FlushUpdatedEntry call below.
                        MidLayerTools.LogError("avatar up logic error !");
                        return;
                }

                if (body_bpt != null)
                {
                    body_bpt.PushActiveEntry(side, body_len);
                }
                if (hand_bpt != null)
                {
                    hand_bpt.PushActiveEntry(side, hand_len);
                }

                // Lengths are read again after the pushes, and these values decide the arms
                // entries.
                body_len = body_bpt != null ? body_bpt.GetMaxLen(side) : 0;
                hand_len = hand_bpt != null ? hand_bpt.GetMaxLen(side) : 0;
                // Arms length 0 is pushed when neither body nor hand reaches 2. If the hand is
                // also 0, length 1 is pushed as well, for example body 1 and hand 0 push arms 0
                // and 1.
                if (hand_len != 2 && body_len != 2 && arms_bpt != null)
                {
                    arms_bpt.PushActiveEntry(side, 0);
                }
                if (hand_len == 0 && body_len != 2 && arms_bpt != null)
                {
                    arms_bpt.PushActiveEntry(side, 1);
                }
            }

            if (hand_bpt != null)
            {
                hand_bpt.FlushUpdatedEntry();
            }
            if (body_bpt != null)
            {
                body_bpt.FlushUpdatedEntry();
            }
            if (arms_bpt != null)
            {
                arms_bpt.FlushUpdatedEntry();
            }
        }

        /// <summary>
        /// Same scheme as the upper logic for butt, shoe and legs, with a length budget of 4
        /// instead of 2. It then copies the sock part's material onto the stocking materials of
        /// those three parts and sets the avatar's vertical offset from the shoe height.
        /// </summary>
        protected void _UpdateAvatarLogicDn()
        {
            BodyPartImpl butt_bpt = _GetBptByType(BODYPART_TYPEX52.BODYPART_BUTT);
            BodyPartImpl shoe_bpt = _GetBptByType(BODYPART_TYPEX52.BODYPART_SHOE);
            BodyPartImpl legs_bpt = _GetBptByType(BODYPART_TYPEX52.BODYPART_LEGS);

            if (butt_bpt != null)
            {
                butt_bpt.PushActiveEntry(BodyPartImpl.BPT_SIDE_MID, BodyPartImpl.BPT_LENGTH_0);
            }
            if (shoe_bpt != null)
            {
                shoe_bpt.PushActiveEntry(BodyPartImpl.BPT_SIDE_MID, BodyPartImpl.BPT_LENGTH_0);
            }
            for (int i = BodyPartImpl.BPT_SIDE_LEFT; i <= BodyPartImpl.BPT_SIDE_RIGHT; i++)
            {
                int side = i;
                int butt_len = butt_bpt != null ? butt_bpt.GetMaxLen(side) : 0;
                int shoe_len = shoe_bpt != null ? shoe_bpt.GetMaxLen(side) : 0;

                AVATARLOGIC_TYPE test_type = _TestDnLogic(butt_bpt, shoe_bpt, side);
                switch (test_type)
                {
                    case AVATARLOGIC_TYPE.BUTT_OUTSIDE:
                        // Butt is outside, so shoe shrinks: butt 3 and shoe 2 sum to 5, which is
                        // over 4, so shoe becomes 1.
                        shoe_len = ((shoe_len + butt_len) > 4) ? 4 - butt_len : shoe_len;
                        break;
                    case AVATARLOGIC_TYPE.SHOE_OUTSIDE:
                        butt_len = ((shoe_len + butt_len) > 4) ? 4 - shoe_len : butt_len;
                        break;
                    default:
                        MidLayerTools.LogError("avatar up logic error !");
                        return;
                }

                if (butt_bpt != null)
                {
                    butt_bpt.PushActiveEntry(side, butt_len);
                }
                if (shoe_bpt != null)
                {
                    shoe_bpt.PushActiveEntry(side, shoe_len);
                }

                butt_len = butt_bpt != null ? butt_bpt.GetMaxLen(side) : 0;
                shoe_len = shoe_bpt != null ? shoe_bpt.GetMaxLen(side) : 0;
                // A butt length of 0 counts as 1 so that the legs range below starts at length 0
                // rather than -1.
                butt_len = butt_len == 0 ? 1 : butt_len;
                // Legs get one entry per length from butt_len-1 upward, legs_max_len of them. Butt
                // 2 and shoe 1 give 2 entries, lengths 1 and 2. Butt 0 and shoe 0 give 4 entries,
                // lengths 0 through 3. A full-length butt (4) or a negative result gives none.
                int legs_max_len = 4 - (butt_len + shoe_len) + 1;
                legs_max_len = (legs_max_len < 0 || butt_len == 4) ? 0 : legs_max_len;
                if (legs_bpt != null)
                {
                    for (int j = 0; j < legs_max_len; ++j)
                    {
                        legs_bpt.PushActiveEntry(side, butt_len + j - 1);
                    }
                }
            }

            // try stocking replacing
            Material body_sock_mat = null;
            // The sock part's first entry is taken as its SockingEntry. Without a sock part the
            // material stays null, and the replace calls below then change nothing.
            BodyPartImpl sock_bpt = _GetBptByType(BODYPART_TYPEX52.BODYPART_SOCK);
            if (sock_bpt != null)
            {
                SockingEntry body_sock = sock_bpt.AllEntries[0] as SockingEntry;
                body_sock_mat = body_sock.StockMaterial;
            }
            if (butt_bpt != null)
            {
                // Each part is flushed first, then has its stocking materials swapped for the sock
                // material.
                butt_bpt.FlushUpdatedEntry();
                _ReplaceSockingMaterial(butt_bpt, body_sock_mat);
            }
            if (shoe_bpt != null)
            {
                shoe_bpt.FlushUpdatedEntry();
                _ReplaceSockingMaterial(shoe_bpt, body_sock_mat);
            }
            if (legs_bpt != null)
            {
                legs_bpt.FlushUpdatedEntry();
                _ReplaceSockingMaterial(legs_bpt, body_sock_mat);
            }

            // avatar affect
            float shoe_height = shoe_bpt == null ? 0 : shoe_bpt.Height();
            // Only y changes: shoe Height times SHOE_HEEL_OFFSET, or 0 with no shoe. x and z are
            // kept.
            mAvatarAffectOffset.Set(mAvatarAffectOffset.x, shoe_height * SHOE_HEEL_OFFSET, mAvatarAffectOffset.z);
        }

        /// <summary>
        /// If either part is missing, body counts as outside, which leaves the single present part
        /// uncut unless its own length exceeds 2. A thin hand puts the body outside and a fat hand
        /// puts the hand outside, whatever the body's fatness.
        /// </summary>
        protected AVATARLOGIC_TYPE _TestUpLogic(BodyPartImpl body, BodyPartImpl hand, int side)
        {
            // None
            if (body == null || hand == null)
            {
                return AVATARLOGIC_TYPE.BODY_OUTSIDE;
            }
            // Same
            if ((hand.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN && body.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN) ||
                (hand.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN && body.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT))
            {
                return AVATARLOGIC_TYPE.BODY_OUTSIDE;
            }
            if ((hand.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT && body.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN) ||
                (hand.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT && body.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT))
            {
                return AVATARLOGIC_TYPE.HAND_OUTSIDE;
            }
            return AVATARLOGIC_TYPE.AVATARLOGIC_END;
        }

        /// <summary>
        /// Mirrors _TestUpLogic with shoe in the hand's role, except that unmatched fatness values
        /// fall back to BUTT_OUTSIDE instead of AVATARLOGIC_END.
        /// </summary>
        protected AVATARLOGIC_TYPE _TestDnLogic(BodyPartImpl butt, BodyPartImpl shoe, int side)
        {
            // None
            if (butt == null || shoe == null)
            {
                return AVATARLOGIC_TYPE.BUTT_OUTSIDE;
            }
            // Same
            if ((shoe.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN && butt.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN) ||
                (shoe.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN && butt.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT))
            {
                return AVATARLOGIC_TYPE.BUTT_OUTSIDE;
            }
            if ((shoe.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT && butt.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_THIN) ||
                (shoe.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT && butt.GetMaxFat(side) == BodyPartImpl.BPT_FATNESS_FAT))
            {
                return AVATARLOGIC_TYPE.SHOE_OUTSIDE;
            }
            return AVATARLOGIC_TYPE.BUTT_OUTSIDE;
        }

        /// <summary>
        /// Reads ExternInfo strings of the form "Bone:object:bone1:bone2..." and
        /// "RootBone:object:root", collecting them per skinned object. It then finds each object
        /// and its SkinnedMeshRenderer under the adornment and points them at the same-named bones
        /// under root_trans. Objects or renderers that cannot be found are logged and skipped.
        /// </summary>
        protected virtual void _UpdateAdormentSkeleton(AdormentImpl adorment, Transform root_trans)
        {
            // RunTime Skeleton is Extern Information of ADO perfab
            ExternInfo extern_info = adorment.GetEffectObj().GetComponent<ExternInfo>();
            Dictionary<string, SkinnedMeshInfo> adorment_bones = new Dictionary<string,SkinnedMeshInfo>();
            for (int ext_idx = 0; ext_idx < extern_info.Externs.Count; ext_idx++)
            {
                string dec_str = extern_info.Externs[ext_idx];
                // Empty fields are dropped, so consecutive colons do not produce blank names.
                string[] dec_line = dec_str.Split(
                    new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (dec_line == null || dec_line.Length == 0)
                {
                    continue;
                }
                string skinned_obj_name = string.Empty;
                SkinnedMeshInfo render_info = null;
                switch (dec_line[0])
                {
                    case "Bone":
                        skinned_obj_name = dec_line[1];
                        List<string> bone_names = new List<string>();
                        if (!adorment_bones.TryGetValue(skinned_obj_name, out render_info))
                        {
                            render_info = new SkinnedMeshInfo();
                            adorment_bones.Add(skinned_obj_name, render_info);
                        }
                        for (int bn_idx = 2; bn_idx < dec_line.Length; bn_idx++)
                        {
                            bone_names.Add(dec_line[bn_idx]);
                        }
                        // A later Bone line for the same object replaces the earlier bone list
                        // rather than adding to it.
                        render_info.mBoneNames = bone_names.ToArray();
                        break;
                    case "RootBone":
                        skinned_obj_name = dec_line[1];
                        if (!adorment_bones.TryGetValue(skinned_obj_name, out render_info))
                        {
                            render_info = new SkinnedMeshInfo();
                            adorment_bones.Add(skinned_obj_name, render_info);
                        }
                        render_info.mRootBoneName = dec_line[2];
                        break;
                    default:
                        break;
                }
            }
            // The effect object is activated only when at least one Bone or RootBone declaration
            // was parsed.
            if (adorment_bones.Count != 0)
            {
                adorment.GetEffectObj().SetActive(true);
            }
            // set bone attr
            foreach (KeyValuePair<string, SkinnedMeshInfo> skm_it in adorment_bones)
            {
                GameObject target_skm_go = adorment.FindSpeNodeObject(skm_it.Key);
                if (target_skm_go == null)
                {
                    MidLayerTools.LogError("can not find adorment target skinned object: "
                        + adorment.GetADOName() + "," + skm_it.Key);
                    continue;
                }
                SkinnedMeshRenderer target_skm = target_skm_go.GetComponent<SkinnedMeshRenderer>();
                if (target_skm == null)
                {
                    MidLayerTools.LogError("can not find adorment target skinnedmeshrenderer component: "
                        + adorment.GetADOName() + "," + skm_it.Key);
                    continue;
                }
                List<Transform> bone_trans = new List<Transform>();
                // Bones are added in declaration order, because a SkinnedMeshRenderer's bone
                // weights index into its bones array by position.
                foreach (string tbn in skm_it.Value.mBoneNames)
                {
                    GameObject res_bone_go = MidCommonTools.FindFirstGameObjectByName(root_trans.gameObject, tbn);
                    bone_trans.Add(res_bone_go.transform);
                }
                GameObject res_rbone_go = MidCommonTools.FindFirstGameObjectByName(root_trans.gameObject, skm_it.Value.mRootBoneName);
                target_skm.rootBone = res_rbone_go.transform;
                target_skm.bones = bone_trans.ToArray();
            }

            // clear
            adorment_bones.Clear();
        }

        /// <summary>
        /// Pairs each chr's renderers with its recorded mSkins by index, so the renderer order
        /// found under mGameObj must match the skin order. Each bone name resolves to root_trans
        /// itself or to the first same-named object beneath it. Names not found leave a null slot,
        /// and the bone whose name equals mRootBoneName becomes the renderer's rootBone.
        /// </summary>
        protected virtual void _UpdateBPTSkeleton(BodyPartImpl bpt, Transform root_trans)
        {
            List<BodyPartChr> bpt_chrs = new List<BodyPartChr>(BodyPartMngTools.GetAllBPTChrs(bpt, false));
            foreach (BodyPartChr chr in bpt_chrs)
            {
                SkinnedMeshRenderer[] all_smrs = BodyPartMngTools.FindSubObjectsRenderer(chr.mGameObj);
                for (int skm_idx = 0; skm_idx < chr.mSkins.Length; skm_idx++)
                {
                    SkinnedMeshRenderer smr = all_smrs[skm_idx];
                    string[] bns = chr.mSkins[skm_idx].mBoneNames;
                    Transform[] skm_bns = new Transform[chr.mSkins[skm_idx].mBoneNames.Length];
                    for (int i = 0; i < bns.Length; i++)
                    {
                        if (root_trans.name == bns[i])
                        {
                            skm_bns[i] = root_trans;
                        }
                        else
                        {
                            GameObject gobj = MidCommonTools.FindFirstSubObjectByName(root_trans.gameObject, bns[i]);
                            if (gobj != null)
                            {
                                skm_bns[i] = gobj.transform;
                            }
                        }
                        // root bone case
                        if (skm_bns[i] != null && skm_bns[i].name == chr.mSkins[skm_idx].mRootBoneName)
                        {
                            smr.rootBone = skm_bns[i];
                        }
                    }
                    smr.bones = skm_bns;
                }              
            }
        }

        /// <summary>
        /// A null material means there is no sock part, and all renderers are left as they are.
        /// </summary>
        protected virtual void _ReplaceSockingMaterial(BodyPartImpl bpt, Material mat)
        {
            if (mat == null)
            {
                return;
            }
            SkinnedMeshRenderer[] all_smrs = BodyPartMngTools.FindAllChrsRenderer(bpt, false);
            for (int i = 0; i < all_smrs.Length; i++)
            {
                _ReplaceRendererSockingMaterial(all_smrs[i], mat);
            }
        }

        /// <summary>
        /// Swaps null or stocking-named materials for mat, first in sharedMaterial and then in
        /// every slot of sharedMaterials. Names are lowercased before the test.
        /// </summary>
        protected void _ReplaceRendererSockingMaterial(SkinnedMeshRenderer sr, Material mat)
        {
            // For face socking material replacing issue
            if (sr.sharedMaterial == null || _IsSockingMaterial(sr.sharedMaterial.name.ToLower()))
            {
                sr.sharedMaterial = mat;
            }
            if (sr.sharedMaterials == null)
            {
                return;
            }

            Material[] shared_mats = sr.sharedMaterials;
            for (int mat_idx = 0; mat_idx < shared_mats.Length; ++mat_idx)
            {
                // For Context dress meterial missing problem
                if (shared_mats[mat_idx] == null || _IsSockingMaterial(shared_mats[mat_idx].name.ToLower()))
                {
                    shared_mats[mat_idx] = mat;
                }
            }
            // Unity's sharedMaterials getter returns a copy, so the edited array has to be
            // assigned back to take effect.
            sr.sharedMaterials = shared_mats;
        }

        /// <summary>
        /// Returns null for the OVER sentinel and otherwise the slot content, which may itself be
        /// null.
        /// </summary>
        protected BodyPartImpl _GetBptByType(BODYPART_TYPEX52 t)
        {
            if (t == BODYPART_TYPEX52.BODYPART_OVER)
            {
                return null;
            }
            return mBodyParts[t.GetHashCode()];
        }

        /// <summary>
        /// "a" and "b" map to arms and legs, which sit at slots 9 and 10. Other strings are parsed
        /// as decimal slot numbers, where out of range gives OVER and an unparseable string gives
        /// 0, which is SKIN.
        /// </summary>
        protected BODYPART_TYPEX52 _StrToBPTType(string s)
        {
            if (s == "a")
            {
                return BODYPART_TYPEX52.BODYPART_ARMS;
            }
            else if (s == "b")
            {
                return BODYPART_TYPEX52.BODYPART_LEGS;
            }
            int ns = -1;
            int.TryParse(s, out ns);
            return _IntToBPTType(ns);
        }

        /// <summary>
        /// Same mapping as _StrToBPTType but returns the raw number with no range check, so the
        /// caller indexes mBodyParts with whatever was parsed.
        /// </summary>
        protected int _StrToBPTIdx(string s)
        {
            if (s == "a")
            {
                return (int)BODYPART_TYPEX52.BODYPART_ARMS;
            }
            else if (s == "b")
            {
                return (int)BODYPART_TYPEX52.BODYPART_LEGS;
            }
            int ns = -1;
            int.TryParse(s, out ns);
            return ns;
        }

        /// <summary>
        /// Maps the OVER sentinel to -1 and any other type to its slot index.
        /// </summary>
        protected int _BPTTypeToInt(BODYPART_TYPEX52 t)
        {
            if (t == BODYPART_TYPEX52.BODYPART_OVER)
            {
                return -1;
            }
            return (int)t;
        }

        /// <summary>
        /// Any value outside 0 to 10 becomes the OVER sentinel.
        /// </summary>
        protected BODYPART_TYPEX52 _IntToBPTType(int i)
        {
            if (i < 0 || i >= (int)BODYPART_TYPEX52.BODYPART_OVER)
            {
                return BODYPART_TYPEX52.BODYPART_OVER;
            }
            return (BODYPART_TYPEX52)i;
        }

        /// <summary>
        /// Expects a lowercased name. It matches on "stocking_" anywhere in the name, on the stock
        /// flag as the third character, or on the suit flag followed by the stock flag as the third
        /// and fourth characters. The length checks keep those index reads in range.
        /// </summary>
        protected bool _IsSockingMaterial(string mat_name)
        {
            if (mat_name.Contains(SOCKING_MAT_NAME))
            {
                return true;
            }
            // Chr then def locate
            if (mat_name.Length > 3 && mat_name[2] == BodyPartMngTools.BODYPART_STOCK_FLAG)
            {
                return true;
            }
            if (mat_name.Length > 4 && mat_name[2] == BodyPartMngTools.BODYPART_SUIT_FLAG
                && mat_name[3] == BodyPartMngTools.BODYPART_STOCK_FLAG)
            {
                return true;
            }
            return false;
        }

    }

    /// <summary>
    /// Overrides skeleton rebinding and stocking replacement to gather renderers with the recursive
    /// lookup. It rebinds using the bones already set on each renderer instead of the recorded skin
    /// info.
    /// </summary>
    public class AvatarX52_Editor : AvatarX52
    {
        public AvatarX52_Editor()
        {
        }

        /// <summary>
        /// Each existing bone is swapped for the first same-named object under root_trans. The root
        /// bone is found by its current name, or by the renderer's own GameObject name when it has
        /// none. A renderer with no bones keeps its rootBone, since the lookup runs inside the bone
        /// loop.
        /// </summary>
        protected override void _UpdateBPTSkeleton(BodyPartImpl bpt, Transform root_trans)
        {
            // face musk donot rebuild GameObject tree
            SkinnedMeshRenderer[] all_smrs = BodyPartMngTools.FindAllChrsRendererRec(bpt, false);
            foreach (SkinnedMeshRenderer smr in all_smrs)
            {
                Transform[] replaced_trans = new Transform[smr.bones.Length];
                Transform replaced_root_trans = null;
                for (int skb_idx = 0; skb_idx < smr.bones.Length; skb_idx++)
                {
                    Transform old_trans = smr.bones[skb_idx];
                    GameObject replace_trans_go = MidCommonTools.FindFirstGameObjectByName(root_trans.gameObject, old_trans.gameObject.name);
                    replaced_trans[skb_idx] = replace_trans_go.transform;
                    if (smr.rootBone != null)
                    {
                        replaced_root_trans = MidCommonTools.FindFirstGameObjectByName(root_trans.gameObject, smr.rootBone.gameObject.name).transform;
                    }
                    else
                    {
                        GameObject tobj = MidCommonTools.FindFirstGameObjectByName(root_trans.gameObject, smr.gameObject.name);
                        if (tobj != null)
                        {
                            replaced_root_trans = tobj.transform;
                        }
                    }
                }
                if (replaced_root_trans != null)
                {
                    smr.rootBone = replaced_root_trans;
                }
                smr.bones = replaced_trans;
            }
        }

        protected override void _ReplaceSockingMaterial(BodyPartImpl bpt, Material mat)
        {
            if (mat == null)
            {
                return;
            }
            // Differs from the base version only in using the recursive renderer search.
            SkinnedMeshRenderer[] all_smrs = BodyPartMngTools.FindAllChrsRendererRec(bpt, false);
            for (int i = 0; i < all_smrs.Length; i++)
            {
                _ReplaceRendererSockingMaterial(all_smrs[i], mat);
            }
        }
    }

    /// <summary>
    /// One GameObject plus the skin records whose entries line up by index with the
    /// SkinnedMeshRenderers found under it.
    /// </summary>
    public class BodyPartChr
    {
        public GameObject mGameObj;
        public SkinnedMeshInfo[] mSkins;
    }

    /// <summary>
    /// One variant of a body part for a given side, length and fatness. It owns its chr
    /// GameObjects: Release destroys them, while Detach only unparents them.
    /// </summary>
    public class BodyPartEntry
    {
        public int side;
        public int length;
        public int fatness;

        protected bool mActive;
        protected BodyPartChr[] mChrs;
        protected GameObject mAttachTo;
        
        public BodyPartEntry(List<BodyPartChr> chrs, int _side, int _len, int _fat)
        {
            mChrs = chrs.ToArray();
            side = _side;
            length = _len;
            fatness = _fat;
        }

        public BodyPartChr[] Chrs
        {
            get
            {
                return mChrs;
            }
        }

        /// <summary>
        /// Sets the flag and every chr object together; chrs without an object are skipped.
        /// </summary>
        public virtual void setActive(bool b)
        {
            mActive = b;
            foreach (BodyPartChr chr in mChrs)
            {
                if (chr.mGameObj != null)
                {
                    chr.mGameObj.SetActive(b);
                }
            }
        }

        public bool isActive()
        {
            return mActive;
        }

        public virtual void Attach(GameObject go)
        {
            mAttachTo = go;
            foreach (BodyPartChr chr in mChrs)
            {
                if (chr.mGameObj != null)
                {
                    // Assigning transform.parent keeps each object's world pose rather than its
                    // local one.
                    chr.mGameObj.transform.parent = mAttachTo.transform;
                }
            }
        }

        public virtual void Detach()
        {
            mAttachTo = null;
            foreach (BodyPartChr chr in mChrs)
            {
                if (chr.mGameObj != null)
                {
                    chr.mGameObj.transform.parent = null;
                }
            }
        }

        /// <summary>
        /// The chr array keeps its references after the objects are destroyed.
        /// </summary>
        public virtual void Release()
        {
            foreach (BodyPartChr chr in mChrs)
            {
                if (chr.mGameObj != null)
                {
                    GameObject.Destroy(chr.mGameObj);
                }
            }
        }

        /// <summary>
        /// Duplicates every chr GameObject and restores its original name, while the mSkins arrays
        /// are shared with the source. Construction goes through _NewBodyPartEntry so a subclass
        /// can return its own type.
        /// </summary>
        public virtual BodyPartEntry Clone()
        {
            List<BodyPartChr> new_chrs = new List<BodyPartChr>();
            foreach (BodyPartChr chr in mChrs)
            {
                BodyPartChr new_chr = new BodyPartChr();
                new_chr.mGameObj = UnityEngine.Object.Instantiate(chr.mGameObj) as GameObject;
                new_chr.mGameObj.name = chr.mGameObj.name;
                new_chr.mSkins = chr.mSkins;
                new_chrs.Add(new_chr);
            }
            return _NewBodyPartEntry(new_chrs, side, length, fatness);
        }

        protected virtual BodyPartEntry _NewBodyPartEntry(List<BodyPartChr> chrs, int _side, int _len, int _fat)
        {
            return new BodyPartEntry(chrs, _side, _len, _fat);
        }
    }

    /// <summary>
    /// An entry with no GameObjects and BPT_NEGATIVE side, length and fatness, carrying only the
    /// material that _UpdateAvatarLogicDn spreads onto the lower parts.
    /// </summary>
    public class SockingEntry : BodyPartEntry
    {
        protected Material mStockMaterial;
        public SockingEntry(Material stock_mat)
            : base(new List<BodyPartChr>(), BodyPartImpl.BPT_NEGATIVE, BodyPartImpl.BPT_NEGATIVE, BodyPartImpl.BPT_NEGATIVE)
        {
            mStockMaterial = stock_mat;
        }

        /// <summary>
        /// Each clone gets its own material copy, so releasing one entry does not destroy another's
        /// material.
        /// </summary>
        public override BodyPartEntry Clone()
        {
            Material rep_mat = UnityEngine.Object.Instantiate(mStockMaterial) as Material;
            return new SockingEntry(rep_mat);
        }

        public override void Release()
        {
            base.Release();
            GameObject.Destroy(mStockMaterial);
        }

        public Material StockMaterial
        {
            get
            {
                return mStockMaterial;
            }
        }
    }

    /// <summary>
    /// Parsed form of a body part XML file: a BodyPart root with BodypartEntry children, each
    /// holding Skin elements with SubEntityMat children.
    /// </summary>
    public class BPTFileInfo
    {
        public class BPTMatInfo
        {
            public string owner_mesh = string.Empty;
            public string mat_name = string.Empty;
            public string mat_path = string.Empty;
        }

        public class BPTSkinInfo
        {
            public string mMeshFilename;
            public BPTMatInfo[] mMatInfos;
        }

        public class EntryInfo
        {
            public string side = string.Empty;
            public string fat;
            public string len = string.Empty;
            public string type = string.Empty;
            public BPTSkinInfo[] mSkins;
        }

        public string type = string.Empty;
        public string bpt_name = string.Empty;
        public string gender = string.Empty;
        public int height;
        public EntryInfo[] entrys;
        public bool strippedbody;

        /// <summary>
        /// Any attribute read here that is absent makes the indexer return null, and reading .Value
        /// then throws. A non-numeric Height leaves height at 0.
        /// </summary>
        public BPTFileInfo(System.Xml.XmlDocument bpt_xml)
        {
            System.Xml.XmlNode bpt_node = bpt_xml.SelectSingleNode("BodyPart");
            type = bpt_node.Attributes["Type"].Value;
            bpt_name = bpt_node.Attributes["Name"].Value;
            gender = bpt_node.Attributes["Gender"].Value;
            string h = bpt_node.Attributes["Height"].Value;
            int.TryParse(h, out height);
            System.Xml.XmlNodeList entry_nodes = bpt_node.SelectNodes("BodypartEntry");            
            entrys = new EntryInfo[entry_nodes.Count];
            int et_idx = 0;
            foreach (System.Xml.XmlNode entry_node in entry_nodes)
            {
                EntryInfo bpie = new EntryInfo();   
                bpie.side = entry_node.Attributes["Side"].Value;
                bpie.fat = entry_node.Attributes["FatNess"].Value;
                bpie.len = entry_node.Attributes["LengthType"].Value;

                System.Xml.XmlNodeList skins = entry_node.SelectNodes("Skin");
                bpie.mSkins = new BPTSkinInfo[skins.Count];
                // The part's own Type is copied onto every entry so an entry can be handled
                // without its parent.
                bpie.type = type;
                int skin_idx = 0;
                foreach (System.Xml.XmlNode skin in skins)
                {
                    BPTSkinInfo bpsi = new BPTSkinInfo();
                    bpsi.mMeshFilename = skin.Attributes["Mesh"].Value;
                    System.Xml.XmlNodeList subent_mats = skin.SelectNodes("SubEntityMat");
                    bpsi.mMatInfos = new BPTMatInfo[subent_mats.Count];
                    int smat_idx = 0;
                    foreach (System.Xml.XmlNode smat in subent_mats)
                    {
                        bpsi.mMatInfos[smat_idx] = new BPTMatInfo();
                        BPTMatInfo mat_info = bpsi.mMatInfos[smat_idx];
                        mat_info.owner_mesh = smat.Attributes["MeshName"].Value;
                        mat_info.mat_name = smat.Attributes["MatName"].Value;
                        mat_info.mat_path = smat.Attributes["Mat"].Value;
                        smat_idx++;
                    }
                    bpie.mSkins[skin_idx] = bpsi;
                    skin_idx++;
                }
                entrys[et_idx] = bpie;
                et_idx++;
            }
        }
    }
}
