/*
 * Manages character body parts and effect resources for Unity rendering, plus camera-facing quad
 * billboards and components for effect and particle nodes. A BodyPartImpl template held by
 * BodyPartResImpl is cloned per avatar through Instantiate. Callers then queue (side, length)
 * pairs with PushActiveEntry and apply them with FlushUpdatedEntry, which switches entries on or
 * off and empties the queue. BodyPartMngTools gathers renderers from the game objects of entries
 * and builds text for inspection. SpeNodeQuad builds a BillBoard from a QUAD_MODE, puts its mesh
 * on a MeshFilter and re-orients it every LateUpdate against the main or deepest camera, while
 * EffTwistAffector rotates live particles about an axis each frame.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace IxteTra
{
    /// <summary>
    /// Body part made of BodyPartEntry items, each keyed by a side and a length; the active set is
    /// chosen by queuing pairs and then flushing them, and entries are bound to the avatar's
    /// FigInstance while attached.
    /// </summary>
    public class BodyPartImpl : IBodyPart
    {
        /// <summary>
        /// Passing this as both side and length to PushActiveEntry queues every entry.
        /// </summary>
        public const int BPT_NEGATIVE = -1;
        public const int BPT_SIDE_MID = 0;
        public const int BPT_SIDE_LEFT = 1;
        public const int BPT_SIDE_RIGHT = 2;
        public const int BPT_FATNESS_THIN = 0;
        public const int BPT_FATNESS_FAT = 1;
        public const int BPT_LENGTH_0 = 0;
        public const int BPT_LENGTH_1 = 1;
        public const int BPT_LENGTH_2 = 2;
        public const int BPT_LENGTH_3 = 3;
        public const int BPT_LENGTH_4 = 4;

        /// <summary>
        /// Avatar this part is attached to; null while detached, and Detach uses it as the attached
        /// flag.
        /// </summary>
        protected AvatarImpl mParent = null;

        protected int mHeight;

        /// <summary>
        /// Queue of (side, length) pairs filled by PushActiveEntry; FlushUpdatedEntry reads it and
        /// then clears it, so the pairs pushed since the last flush decide the next active set.
        /// </summary>
        protected List<tEntryPair> mActiveEntrys = new List<tEntryPair>();

        /// <summary>
        /// Every entry this part owns; also exposed live through AllEntries, so clearing it from
        /// outside empties this list.
        /// </summary>
        protected List<BodyPartEntry> mEntrys = new List<BodyPartEntry>();

        protected string mBptType = string.Empty;

        protected string mBptName = string.Empty;

        /// <summary>
        /// Largest entry length added so far, -1 while no entry has been added.
        /// </summary>
        protected int mMaxLen = -1;

        public BodyPartImpl(string _name, string _type, int height)
        {
            this.mBptName = _name;
            this.mBptType = _type;
            this.mHeight = height;
        }
        public string GetBPTName()
        {
            return this.mBptName;
        }
        /// <summary>
        /// Passing null is treated as Detach. Otherwise every current entry is attached to the
        /// parent's FigInstance; entries added later through AddBodyPareEntry are not attached by
        /// this call.
        /// </summary>
        public void Attach(AvatarImpl parent)
        {
            if (parent == null)
            {
                this.Detach();
                return;
            }
            this.mParent = parent;
            foreach (BodyPartEntry current in this.mEntrys)
            {
                current.Attach(this.mParent.FigInstance);
            }
        }

        /// <summary>
        /// Only acts when attached, so a second call or a call before Attach does nothing.
        /// </summary>
        public void Detach()
        {
            if (this.mParent != null)
            {
                foreach (BodyPartEntry current in this.mEntrys)
                {
                    current.Detach();
                }
                this.mParent = null;
            }
        }
        /// <summary>
        /// Releases each entry and empties the list; the parent link and any queued pairs are left
        /// as they are.
        /// </summary>
        public virtual void Release()
        {
            foreach (BodyPartEntry current in this.mEntrys)
            {
                current.Release();
            }
            this.mEntrys.Clear();
        }
        public virtual void AddBodyPareEntry(BodyPartEntry new_entry)
        {
            this.mEntrys.Add(new_entry);
            // Keeps the running maximum: with lengths 2, then 4, then 3 added, mMaxLen goes -1 to
            // 2 to 4 and stays 4.
            this.mMaxLen = ((this.mMaxLen <= new_entry.length) ? new_entry.length : this.mMaxLen);
        }
        /// <summary>
        /// Queues a pair for the next FlushUpdatedEntry. (-1,-1) queues every entry's own pair; a
        /// pair that matches an entry is queued as is; any other pair is replaced by the longest
        /// length on that side. Example: with entries (LEFT,1) and (LEFT,3), pushing (LEFT,2)
        /// queues (LEFT,3). If the side has no entries GetMaxLen gives 0, so (side,0) is queued and
        /// matches no entry.
        /// </summary>
        public virtual void PushActiveEntry(int _side, int _len)
        {
            if (_side == BPT_NEGATIVE && _len == BPT_NEGATIVE)
            {
                foreach (BodyPartEntry current in this.mEntrys)
                {
                    this.mActiveEntrys.Add(new tEntryPair(current.side,current.length));
                }
            }
            else if (this.IsEnabledEntry(_side, _len))
            {
                this.mActiveEntrys.Add(new tEntryPair(_side,_len));
            }
            else
            {
                this.mActiveEntrys.Add(new tEntryPair(_side,this.GetMaxLen(_side)));
            }
        }
        /// <summary>
        /// True when some entry has exactly this side and length.
        /// </summary>
        protected virtual bool IsEnabledEntry(int _side, int _len)
        {
            foreach (BodyPartEntry current in this.mEntrys)
            {
                if (current.side == _side && current.length == _len)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when the entry's side and length equal any queued pair; duplicate pairs in the
        /// queue have no extra effect.
        /// </summary>
        protected virtual bool IsActiveEntrys(BodyPartEntry entry)
        {
            foreach (tEntryPair current in this.mActiveEntrys)
            {
                if (entry.side == current.side && entry.length == current.len)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Applies the queue: each entry is switched on when a queued pair matches it and off
        /// otherwise, so an empty queue turns every entry off. The queue is cleared afterwards, so
        /// each push-then-flush round starts fresh.
        /// </summary>
        public virtual void FlushUpdatedEntry()
        {
            foreach (BodyPartEntry current in this.mEntrys)
            {
                if (this.IsActiveEntrys(current))
                {
                    current.setActive(true);
                }
                else
                {
                    current.setActive(false);
                }
            }
            this.mActiveEntrys.Clear();
        }
        /// <summary>
        /// Longest length among entries on the given side, or 0 when the side has none; lengths of
        /// 0 or below also give 0.
        /// </summary>
        public virtual int GetMaxLen(int side)
        {
            int maxLen = 0;
            foreach (BodyPartEntry current in this.mEntrys)
            {
                if (current.side == side && current.length > maxLen)
                {
                    maxLen = current.length;
                }
            }
            return maxLen;
        }
        /// <summary>
        /// Same scan as GetMaxLen but over fatness, with 0 as the floor.
        /// </summary>
        public virtual int GetMaxFat(int side)
        {
            int maxFat = 0;
            foreach (BodyPartEntry current in this.mEntrys)
            {
                if (current.side == side && current.fatness > maxFat)
                {
                    maxFat = current.fatness;
                }
            }
            return maxFat;
        }
        /// <summary>
        /// Looks through the renderers directly under the game objects of every entry, active or
        /// not, and sets the SkinColor vector only where the shared material has that property.
        /// Writing through material instead of sharedMaterial gives each renderer its own material
        /// copy, so the color does not spread to other users of the shared one.
        /// </summary>
        public virtual void SetSkinColor(Vector4 color)
        {
            SkinnedMeshRenderer[] array = BodyPartMngTools.FindAllChrsRenderer(this, false);
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].sharedMaterial != null && array[i].sharedMaterial.HasProperty("SkinColor"))
                {
                    array[i].material.SetVector("SkinColor", color);
                }
            }
        }
        /// <summary>
        /// Builds a detached copy with the same name, type and height and a Clone of every entry;
        /// the queue is not copied, and entries go through AddBodyPareEntry so the copy's mMaxLen
        /// is rebuilt.
        /// </summary>
        public virtual BodyPartImpl Instantiate()
        {
            BodyPartImpl bodyPartImpl = new BodyPartImpl(this.mBptName, this.mBptType, this.mHeight);
            foreach (BodyPartEntry current in this.mEntrys)
            {
                bodyPartImpl.AddBodyPareEntry(current.Clone());
            }
            return bodyPartImpl;
        }
        public List<BodyPartEntry> AllEntries
        {
            get
            {
                return this.mEntrys;
            }
        }
        public string BptType()
        {
            return this.mBptType;
        }
        public int Height()
        {
            return this.mHeight;
        }

        /// <summary>
        /// Queued (side, length) pair; a value type, so the queue holds copies.
        /// </summary>
        protected struct tEntryPair
        {
            public int side;
            public int len;

            public tEntryPair(int s, int l)
            {
                this.side = s;
                this.len = l;
            }
        }
    }

    /// <summary>
    /// Static helpers that collect renderers from the game objects of body part entries and turn
    /// object trees into text for inspection.
    /// </summary>
    public class BodyPartMngTools
    {
        public const string STOCKING_MATERIAL_FLAG = "stocking_";
        public const char BODYPART_SUIT_FLAG = '9';
        public const char BODYPART_STOCK_FLAG = '7';
        /// <summary>
        /// A material counts as stocking when its name contains STOCKING_MATERIAL_FLAG, or, for
        /// names longer than 4 characters, when the character at index 2 is BODYPART_STOCK_FLAG, or
        /// the characters at indexes 2 and 3 are BODYPART_SUIT_FLAG then BODYPART_STOCK_FLAG.
        /// Example: a five-character name whose third character is '7' returns true.
        /// </summary>
        public static bool IsStockingMaterial(Material mat)
        {
            if (mat.name.Contains(STOCKING_MATERIAL_FLAG))
            {
                return true;
            }
            if (mat.name.Length > 4)
            {
                if (mat.name[2] == BODYPART_SUIT_FLAG && mat.name[3] == BODYPART_STOCK_FLAG)
                {
                    return true;
                }
                if (mat.name[2] == BODYPART_STOCK_FLAG)
                {
                    return true;
                }
            }
            return false;
        }
        public static SkinnedMeshRenderer[] FindSubObjectsRenderer(GameObject obj)
        {
            return BodyPartMngTools.GetSubObjectsRendererList(obj).ToArray();
        }
        /// <summary>
        /// Only direct children of obj are checked, not obj itself and not deeper descendants;
        /// children without a SkinnedMeshRenderer are skipped.
        /// </summary>
        public static List<SkinnedMeshRenderer> GetSubObjectsRendererList(GameObject obj)
        {
            List<SkinnedMeshRenderer> list = new List<SkinnedMeshRenderer>();
            foreach (Transform current in obj.transform)
            {
                SkinnedMeshRenderer skinnedMeshRenderer = current.gameObject.renderer as SkinnedMeshRenderer;
                if (skinnedMeshRenderer != null)
                {
                    list.Add(skinnedMeshRenderer);
                }
            }
            return list;
        }
        /// <summary>
        /// Like GetSubObjectsRendererList, but over every object returned by
        /// MidCommonTools.FindAllSubObjects.
        /// </summary>
        public static List<SkinnedMeshRenderer> GetAllSubObjectsSkinRendererList(GameObject obj)
        {
            List<SkinnedMeshRenderer> list = new List<SkinnedMeshRenderer>();
            GameObject[] array = MidCommonTools.FindAllSubObjects(obj);
            for (int i = 0; i < array.Length; i++)
            {
                GameObject gameObject = array[i];
                SkinnedMeshRenderer skinnedMeshRenderer = gameObject.renderer as SkinnedMeshRenderer;
                if (skinnedMeshRenderer != null)
                {
                    list.Add(skinnedMeshRenderer);
                }
            }
            return list;
        }
        /// <summary>
        /// Gathers the BodyPartChr items of all entries in list order; with only_active set,
        /// entries whose isActive is false are left out.
        /// </summary>
        public static BodyPartChr[] GetAllBPTChrs(BodyPartImpl bpt, bool only_active)
        {
            List<BodyPartChr> list = new List<BodyPartChr>();
            List<BodyPartEntry> allEntries = bpt.AllEntries;
            for (int i = 0; i < allEntries.Count; i++)
            {
                BodyPartEntry bodyPartEntry = allEntries[i];
                if (!(only_active && !bodyPartEntry.isActive()))
                {
                    list.AddRange(bodyPartEntry.Chrs);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Collects the direct-child skinned renderers of each chr's game object through
        /// GetSubObjectsRendererList.
        /// </summary>
        public static SkinnedMeshRenderer[] FindAllChrsRenderer(BodyPartImpl bpt, bool only_active)
        {
            List<SkinnedMeshRenderer> list = new List<SkinnedMeshRenderer>();
            BodyPartChr[] allBPTChrs = BodyPartMngTools.GetAllBPTChrs(bpt, only_active);
            for (int i = 0; i < allBPTChrs.Length; i++)
            {
                BodyPartChr bodyPartChr = allBPTChrs[i];
                list.AddRange(BodyPartMngTools.GetSubObjectsRendererList(bodyPartChr.mGameObj));
            }
            return list.ToArray();
        }
        /// <summary>
        /// Same as FindAllChrsRenderer, but collects through GetAllSubObjectsSkinRendererList, so
        /// it covers whatever FindAllSubObjects returns for each chr.
        /// </summary>
        public static SkinnedMeshRenderer[] FindAllChrsRendererRec(BodyPartImpl bpt, bool only_active)
        {
            List<SkinnedMeshRenderer> list = new List<SkinnedMeshRenderer>();
            BodyPartChr[] allBPTChrs = BodyPartMngTools.GetAllBPTChrs(bpt, only_active);
            for (int i = 0; i < allBPTChrs.Length; i++)
            {
                BodyPartChr bodyPartChr = allBPTChrs[i];
                list.AddRange(BodyPartMngTools.GetAllSubObjectsSkinRendererList(bodyPartChr.mGameObj));
            }
            return list.ToArray();
        }
        /// <summary>
        /// For each object, checks four renderer component types in a fixed order and adds every
        /// one found, so one object can add more than one entry.
        /// </summary>
        public static Renderer[] GetAllSubObjectsRenderers(GameObject obj)
        {
            List<Renderer> list = new List<Renderer>();
            GameObject[] array = MidCommonTools.FindAllSubObjects(obj);
            for (int i = 0; i < array.Length; i++)
            {
                GameObject gameObject = array[i];
                Renderer component = gameObject.GetComponent<SkinnedMeshRenderer>();
                if (component != null)
                {
                    list.Add(component);
                }
                component = gameObject.GetComponent<MeshRenderer>();
                if (component != null)
                {
                    list.Add(component);
                }
                component = gameObject.GetComponent<ParticleRenderer>();
                if (component != null)
                {
                    list.Add(component);
                }
                component = gameObject.GetComponent<ParticleSystemRenderer>();
                if (component != null)
                {
                    list.Add(component);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Builds one '{name:state};' item per skinned renderer, where state is 'hide' if the
        /// object is inactive and otherwise 'mesh-' plus the shared mesh name, or 'no_mesh'.
        /// Example: an active object A using mesh M and an inactive object B give
        /// '{A:mesh-M};{B:hide};'. Other renderer types are skipped.
        /// </summary>
        public static string GetAllBodyPartInfo(GameObject obj)
        {
            string text = string.Empty;
            Renderer[] array = BodyPartMngTools.GetAllSubObjectsRenderers(obj);
            for (int i = 0; i < array.Length; i++)
            {
                Renderer renderer = array[i];
                SkinnedMeshRenderer skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
                if (skinnedMeshRenderer == null)
                {
                    continue;
                }
                string entryInfo = "{";
                entryInfo = entryInfo + skinnedMeshRenderer.gameObject.name + ":";
                if (!skinnedMeshRenderer.gameObject.activeInHierarchy || !skinnedMeshRenderer.gameObject.activeSelf)
                {
                    entryInfo += "hide";
                }
                else
                {
                    entryInfo = entryInfo + "mesh-" + ((skinnedMeshRenderer.sharedMesh == null) ? "no_mesh" : skinnedMeshRenderer.sharedMesh.name);
                }
                entryInfo += "};";
                text += entryInfo;
            }
            return text;
        }
        /// <summary>
        /// Returns one line per object, tab-indented by depth, then recurses into children,
        /// skipping any child named Bip01 together with its subtree. Fields are name, show or hide,
        /// renderer state, mesh, material and root bone; mesh, material and root are filled in only
        /// for skinned renderers. With bRemoveShader set, the object's material shader is cleared,
        /// so this call also changes what renders.
        /// </summary>
        public static string PrintGameObjectsInfo(GameObject o, int indent, bool bRemoveShader)
        {
            string text = string.Empty;
            for (int i = 0; i < indent; i++)
            {
                text += "\t";
            }
            string objName = o.name;
            string activeInfo = o.activeInHierarchy ? "show" : "hide";
            string rendererInfo = "no renderer";
            if (o.renderer != null)
            {
                if (o.renderer is SkinnedMeshRenderer)
                {
                    rendererInfo = "skin:";
                    if (!o.renderer.enabled)
                    {
                        rendererInfo = "skin:-disabled";
                    }
                    else if (!o.renderer.isVisible)
                    {
                        rendererInfo = "skin:-invisible";
                    }
                }
                else
                {
                    rendererInfo = "no skin renderer " + o.renderer.ToString();
                }
            }
            string meshInfo = "no mesh";
            // The 'skin:' prefix is only set for a SkinnedMeshRenderer, so the cast below cannot
            // yield null.
            if (rendererInfo.Contains("skin:"))
            {
                Mesh sharedMesh = (o.renderer.renderer as SkinnedMeshRenderer).sharedMesh;
                if (sharedMesh != null)
                {
                    meshInfo = "mesh-" + sharedMesh.name;
                }
                else
                {
                    meshInfo = "mesh == null";
                }
            }
            string matInfo = "no mat";
            if (rendererInfo.Contains("skin:"))
            {
                matInfo = ((o.renderer.sharedMaterial == null) ? "mat == null" : ("mat-" + o.renderer.sharedMaterial.name));
            }
            // Only reached for a skinned renderer with a shared material; reading material makes a
            // per-renderer copy, and that copy's shader is set to null.
            if (matInfo.Contains("mat-") && bRemoveShader)
            {
                o.renderer.material.shader = null;
            }
            string rootInfo = "no root";
            if (rendererInfo.Contains("skin:"))
            {
                Transform rootBone = (o.renderer.renderer as SkinnedMeshRenderer).rootBone;
                if (rootBone == null)
                {
                    rootInfo = "root == null";
                }
                else
                {
                    rootInfo = "root-" + rootBone.name;
                }
            }
            text += "{";
            text = text + objName + ";";
            text = text + activeInfo + ";";
            // rendererInfo is joined to meshInfo with ':', so an enabled, visible skinned renderer
            // prints as 'skin::mesh-...'.
            text = text + rendererInfo + ":";
            text = text + meshInfo + ";";
            text = text + matInfo + ";";
            text = text + rootInfo + ";";
            text += "}";
            text += Environment.NewLine;
            foreach (Transform transform in o.transform)
            {
                if (transform.gameObject.name != "Bip01")
                {
                    text += BodyPartMngTools.PrintGameObjectsInfo(transform.gameObject, indent + 1, bRemoveShader);
                }
            }
            return text;
        }
    }
    /// <summary>
    /// Resource wrapper around a template BodyPartImpl loaded from an asset bundle; Instantiate
    /// hands out clones, and Release tears down the template and unloads the bundle.
    /// </summary>
    public class BodyPartResImpl : BodyPartRes
    {
        protected BodyPartImpl mOrgBodyPart;
        protected BundleLoader mBundleLoader;
        protected string mBundlePath = string.Empty;
        public BodyPartResImpl(string _name, string _bundlepath, BundleLoader loader, string _type, int _h)
        {
            this.mOrgBodyPart = new BodyPartImpl(_name, _type, _h);
            this.mBundlePath = _bundlepath;
            this.mBundleLoader = loader;
        }
        /// <summary>
        /// Each call returns a new clone; the template itself stays unattached.
        /// </summary>
        public virtual BodyPartImpl Instantiate()
        {
            return this.mOrgBodyPart.Instantiate();
        }
        /// <summary>
        /// Returns at once after the first call, since the template is set to null at the end.
        /// Materials are destroyed first, while the chr game objects still exist to be searched;
        /// then SockingEntry items release themselves and every other entry's chr objects are
        /// destroyed immediately and their references cleared. The bundle is unloaded last, only
        /// when a path and a loader were given.
        /// </summary>
        public override void Release()
        {
            if (this.mOrgBodyPart == null)
            {
                return;
            }
            SkinnedMeshRenderer[] array = BodyPartMngTools.FindAllChrsRenderer(this.mOrgBodyPart, false);
            for (int i = 0; i < array.Length; i++)
            {
                SkinnedMeshRenderer skinnedMeshRenderer = array[i];
                if (!(skinnedMeshRenderer.material == null))
                {
                    UnityEngine.Object.Destroy(skinnedMeshRenderer.material);
                }
            }
            foreach (BodyPartEntry current in this.mOrgBodyPart.AllEntries)
            {
                if (current is SockingEntry)
                {
                    current.Release();
                }
                else
                {
                    foreach (BodyPartChr chr in current.Chrs)
                    {
                        // allowDestroyingAssets is true, so objects that are assets loaded from
                        // the bundle can be destroyed.
                        UnityEngine.Object.DestroyImmediate(chr.mGameObj, true);
                        chr.mGameObj = null;
                        chr.mSkins = null;
                    }
                }
            }
            // Clearing through AllEntries empties the template's own list.
            this.mOrgBodyPart.AllEntries.Clear();
            this.mOrgBodyPart = null;
            if (this.mBundlePath.Length != 0 && this.mBundleLoader != null)
            {
                this.mBundleLoader.UnLoadAssetBundle(this.mBundlePath);
            }
        }
        public BodyPartImpl Org
        {
            get
            {
                return this.mOrgBodyPart;
            }
        }
    }
    /// <summary>
    /// Effect resource holding a loaded effect object and its bone info; the object is kept
    /// inactive as a source.
    /// </summary>
    public class EffectResX52 : EffectRes
    {
        protected string mName = string.Empty;
        protected string mBundlePath = string.Empty;
        protected bool mShareSkeleton;
        protected GameObject mEffectObj;
        protected SkinnedMeshInfo[] mBoneInfo;

        protected IResourceLoader mLoader;
        public EffectResX52(string name, string bundle_path, GameObject Obj, SkinnedMeshInfo[] BoneInfo, bool ShareSkeleton, IResourceLoader loader)
        {
            this.mName = name;
            this.mEffectObj = Obj;
            this.mBoneInfo = BoneInfo;
            this.mShareSkeleton = ShareSkeleton;
            // Deactivates the source object at construction; Obj must not be null here.
            Obj.SetActive(false);
            this.mBundlePath = bundle_path;
            this.mLoader = loader;
        }
        /// <summary>
        /// Destroys renderer materials, then the effect object with asset destruction allowed, and
        /// unloads the bundle only when its path contains '/link/'.
        /// </summary>
        public override void Release()
        {
            Renderer[] array = BodyPartMngTools.GetAllSubObjectsRenderers(this.mEffectObj);
            for (int i = 0; i < array.Length; i++)
            {
                Renderer renderer = array[i];
                if (!(renderer.material == null))
                {
                    UnityEngine.Object.Destroy(renderer.material);
                }
            }
            if (this.mEffectObj != null)
            {
                UnityEngine.Object.DestroyImmediate(this.mEffectObj, true);
            }
            if (this.mBundlePath != null && this.mBundlePath.Contains("/link/"))
            {
                this.mLoader.UnLoadAssetBundle(this.mBundlePath,true);
            }
        }
        public GameObject EffectResObj()
        {
            return this.mEffectObj;
        }
        public bool IsShareSkeleton()
        {
            return this.mShareSkeleton;
        }
        public SkinnedMeshInfo[] GetBoneInfos()
        {
            return this.mBoneInfo;
        }
        public string GetResourceName()
        {
            return this.mName;
        }
    }
    /// <summary>
    /// Attached special object that also stores the slot position given at construction; its name
    /// comes from the base class.
    /// </summary>
    public class SpeRingImpl : AttachedSpeObj, ISpeRing
    {
        protected int mPos = -1;
        public SpeRingImpl(string name, GameObject obj, int pos) : base(name, obj)
        {
            this.mPos = pos;
        }
        public string GetSPRName()
        {
            return this.mName;
        }
        public int GetSpeRingPos()
        {
            return this.mPos;
        }
    }
    /// <summary>
    /// Base for quad meshes of a set size; subclasses supply the four vertices through CreateVB and
    /// orient the object each frame through UpdateBillBoard.
    /// </summary>
    public abstract class BillBoard
    {
        protected float mWidth = 100f;
        protected float mHeight = 100f;
        protected Mesh mMesh = null;
        protected BillBoard()
        {
        }
        /// <summary>
        /// Destroys any previous mesh before storing the new size, so calling it again rebuilds the
        /// mesh at the new size instead of keeping the old one.
        /// </summary>
        public virtual void Initialize(float w, float h)
        {
            this.Release();
            this.mWidth = w;
            this.mHeight = h;
            this.mMesh = this.CreateBillBoardMesh();
        }
        /// <summary>
        /// Uses DestroyImmediate, so the mesh is gone at once, and mMesh is reset so a later call
        /// can rebuild it.
        /// </summary>
        public virtual void Release()
        {
            if (this.mMesh != null)
            {
                UnityEngine.Object.DestroyImmediate(this.mMesh);
                this.mMesh = null;
            }
        }
        /// <summary>
        /// Builds the mesh lazily if Initialize was not called or Release cleared it; the mesh then
        /// uses the current width and height, 100 by default.
        /// </summary>
        public virtual Mesh GetBillBoardMesh()
        {
            if (this.mMesh == null)
            {
                this.mMesh = this.CreateBillBoardMesh();
            }
            return this.mMesh;
        }
        /// <summary>
        /// Triangles (0,2,1) and (2,3,1) cover the quad from four vertices that the subclasses
        /// order left-low, right-low, left-high, right-high; the UVs follow the same order, so
        /// (0,0) lands on vertex 0 and (1,1) on vertex 3. Normals point along -Z and tangents along
        /// -X.
        /// </summary>
        protected virtual Mesh CreateBillBoardMesh()
        {
            Mesh mesh = new Mesh();
            mesh.vertices = this.CreateVB();
            mesh.triangles = new int[]
			{
				0,
				2,
				1,
				2,
				3,
				1
			};
            mesh.normals = new Vector3[]
			{
				-Vector3.forward,
				-Vector3.forward,
				-Vector3.forward,
				-Vector3.forward
			};
            mesh.tangents = new Vector4[]
			{
				new Vector4(-1f, 0f, 0f, 1f),
				new Vector4(-1f, 0f, 0f, 1f),
				new Vector4(-1f, 0f, 0f, 1f),
				new Vector4(-1f, 0f, 0f, 1f)
			};
            mesh.uv = new Vector2[]
			{
				new Vector2(0f, 0f),
				new Vector2(1f, 0f),
				new Vector2(0f, 1f),
				new Vector2(1f, 1f)
			};
            return mesh;
        }
        protected virtual Vector3[] CreateVB()
        {
            return null;
        }
        /// <summary>
        /// Maps a QUAD_MODE to a new billboard with no mesh yet; any other value gives null. A mesh
        /// is built by Initialize or lazily by GetBillBoardMesh.
        /// </summary>
        public static BillBoard CreateBillBoard(QUAD_MODE mode)
        {
            switch (mode)
            {
                case QUAD_MODE.BB_SIMPLE:
                    return new BillBoardSimple();
                case QUAD_MODE.BB_SINGLE:
                    return new BillBoardSingle();
                case QUAD_MODE.BB_AXIS:
                    return new BillBoardAxis();
                case QUAD_MODE.BB_DECAL:
                    return new BillBoardDecal();
                default:
                    return null;
            }
        }
        public abstract QUAD_MODE GetQuadMode();
        public abstract void UpdateBillBoard(Camera cam, Transform trans);
    }
    public class BillBoardSimple : BillBoard
    {
        public BillBoardSimple()
        {
        }
        /// <summary>
        /// Flat quad in the local XZ plane centered on the origin; with the default 100 by 100 size
        /// the corners sit at x and z of plus or minus 50.
        /// </summary>
        protected override Vector3[] CreateVB()
        {
            return new Vector3[]
			{
				new Vector3(-this.mWidth / 2f, 0f, -this.mHeight / 2f),
				new Vector3(this.mWidth / 2f, 0f, -this.mHeight / 2f),
				new Vector3(-this.mWidth / 2f, 0f, this.mHeight / 2f),
				new Vector3(this.mWidth / 2f, 0f, this.mHeight / 2f)
			};
        }
        public override QUAD_MODE GetQuadMode()
        {
            return QUAD_MODE.BB_SIMPLE;
        }
        /// <summary>
        /// Does nothing, so the quad keeps whatever transform it has.
        /// </summary>
        public override void UpdateBillBoard(Camera cam, Transform trans)
        {
        }
    }
    public class BillBoardSingle : BillBoard
    {
        /// <summary>
        /// Captured on the first UpdateBillBoard: the quad's object, its original parent and its
        /// local position at that time.
        /// </summary>
        private GameObject mBillBoardObj = null;
        private Transform mBillBoardParent = null;
        private Vector3 mLocalPosition = Vector3.zero;
        public BillBoardSingle()
        {
        }
        protected override Vector3[] CreateVB()
        {
            return new Vector3[]
			{
				new Vector3(-this.mWidth / 2f, -this.mHeight / 2f, 0f),
				new Vector3(this.mWidth / 2f, -this.mHeight / 2f, 0f),
				new Vector3(-this.mWidth / 2f, this.mHeight / 2f, 0f),
				new Vector3(this.mWidth / 2f, this.mHeight / 2f, 0f)
			};
        }
        public override QUAD_MODE GetQuadMode()
        {
            return QUAD_MODE.BB_SINGLE;
        }
        /// <summary>
        /// On the first call records the transform's object, parent and local position and hides
        /// the object from the hierarchy. Every call then unparents the transform, places it at the
        /// recorded parent's world position plus the recorded local position as a world offset, and
        /// turns it to face the way the camera faces, using the camera's up. Example: parent at
        /// (0,2,0) and local position (0,1,0) put the quad at (0,3,0) whatever the parent's
        /// rotation. Nothing moves when the original parent was null.
        /// </summary>
        public override void UpdateBillBoard(Camera cam, Transform trans)
        {
            if (cam == null)
            {
                return;
            }
            if (this.mBillBoardObj == null)
            {
                this.mLocalPosition = trans.localPosition;
                this.mBillBoardObj = trans.gameObject;
                this.mBillBoardParent = trans.parent;
                this.mBillBoardObj.hideFlags |= HideFlags.HideInHierarchy;
            }
            if (this.mBillBoardObj != null && this.mBillBoardParent != null)
            {
                // Detaching each frame keeps the parent's rotation and scale from affecting the
                // quad, while the stored parent is still followed for position.
                trans.parent = null;
                trans.position = this.mBillBoardParent.position + this.mLocalPosition;
                trans.LookAt(trans.position + cam.transform.rotation * Vector3.forward, cam.transform.rotation * Vector3.up);
            }
        }
    }
    public class BillBoardAxis : BillBoard
    {
        public BillBoardAxis()
        {
        }
        /// <summary>
        /// Quad whose bottom edge is centered on the origin and which rises to the full height
        /// along local Y, so it turns about its base.
        /// </summary>
        protected override Vector3[] CreateVB()
        {
            return new Vector3[]
			{
				new Vector3(-this.mWidth / 2f, 0f, 0f),
				new Vector3(this.mWidth / 2f, 0f, 0f),
				new Vector3(-this.mWidth / 2f, this.mHeight, 0f),
				new Vector3(this.mWidth / 2f, this.mHeight, 0f)
			};
        }
        public override QUAD_MODE GetQuadMode()
        {
            return QUAD_MODE.BB_AXIS;
        }
        /// <summary>
        /// Turns the transform about local Y by 90 degrees minus the angle between camera forward
        /// and the transform's right axis; Vector3.Angle lies in 0..180, so each step is between
        /// -90 and 90. Example: a right axis at 60 degrees to camera forward adds 30 degrees; at 90
        /// degrees nothing changes, so the quad settles with its right axis square to the view
        /// direction.
        /// </summary>
        public override void UpdateBillBoard(Camera cam, Transform trans)
        {
            if (cam == null)
            {
                return;
            }
            float num = 90f - Vector3.Angle(cam.transform.forward, trans.right);
            Vector3 vector = trans.localRotation.eulerAngles + new Vector3(0f, num, 0f);
            trans.localRotation = Quaternion.Euler(vector);
        }
    }
    /// <summary>
    /// Reuses the flat XZ quad of BillBoardSimple.
    /// </summary>
    public class BillBoardDecal : BillBoardSimple
    {
        public BillBoardDecal()
        {
        }
        public override QUAD_MODE GetQuadMode()
        {
            return QUAD_MODE.BB_DECAL;
        }
        /// <summary>
        /// Ignores the camera; each frame clears the world rotation and drops the position to y =
        /// 0, keeping x and z.
        /// </summary>
        public override void UpdateBillBoard(Camera cam, Transform trans)
        {

            trans.rotation = Quaternion.identity;
            trans.position = new Vector3(trans.position.x, 0f, trans.position.z);
        }
    }
}

namespace IxteTra
{
    /// <summary>
    /// Moves each live particle of the attached ParticleSystem around TwistAxis through TwistCenter
    /// every frame, at a speed drawn at random between MinAngle and MaxAngle.
    /// </summary>
    [System.Serializable]
    [AddComponentMenu("ZALROVIA/特效节点/效果器/旋转运动效果器")]
    public class EffTwistAffector : MonoBehaviour
    {
        /// <summary>
        /// Reusable particle buffer with 200 slots to start; LateUpdate grows it when the system
        /// holds more particles and never shrinks it.
        /// </summary>
        protected ParticleSystem.Particle[] mParticles = new ParticleSystem.Particle[200];

        public float MinAngle;

        public float MaxAngle = 1f;

        public Vector3 TwistAxis = Vector3.forward;

        public Vector3 TwistCenter = Vector3.zero;

        public bool ClockWist = true;

        protected Vector3 mOffset = Vector3.zero;

        protected Vector3 mOffsetNor = Vector3.zero;

        protected Vector3 mWAxis = Vector3.zero;

        protected Vector3 mUAxis = Vector3.zero;

        protected Vector3 mVAxis = Vector3.zero;

        /// <summary>
        /// Reads the particles, rotates each one's offset from TwistCenter, and writes them all
        /// back in one SetParticles call.
        /// </summary>
        private void LateUpdate()
        {
            ParticleSystem particleSystem = this.particleSystem;
            if (this.mParticles.Length < particleSystem.particleCount)
            {
                this.mParticles = new ParticleSystem.Particle[particleSystem.particleCount];
            }
            int particleCount = particleSystem.GetParticles(this.mParticles);
            for (int i = 0; i < particleCount; i++)
            {

                // A new speed is drawn per particle per frame, so the motion varies between the
                // two bounds.
                float angleSpeed = UnityEngine.Random.Range(this.MinAngle, this.MaxAngle);

                this.mOffset = this.mParticles[i].position - this.TwistCenter;
                float magnitude = this.mOffset.magnitude;
                // The 1E-05 term keeps the division finite for a particle sitting on TwistCenter;
                // its offset is then near zero and it stays where it is.
                this.mOffsetNor = this.mOffset / (magnitude + 1E-05f);

                // Splits the unit offset into W, its part along TwistAxis, and U, the part across
                // it; V = axis x U is U turned 90 degrees around the axis. When TwistAxis has unit
                // length, U and V share a length, so U cos + V sin + W keeps the distance from the
                // center.
                float axisDot = Vector3.Dot(this.mOffsetNor, this.TwistAxis);
                this.mWAxis = this.TwistAxis * axisDot;
                this.mUAxis = this.mOffsetNor - this.mWAxis;
                this.mVAxis = Vector3.Cross(this.TwistAxis, this.mUAxis);
                // Dividing by distance makes the angle shrink with radius, so the arc moved per
                // frame is about angleSpeed times deltaTime at any radius. Example: speed 1,
                // deltaTime 0.02 and distance 2 give 0.01 radians.
                float twistAngle = angleSpeed * Time.deltaTime / (magnitude + 1E-05f);
                float sin = Mathf.Sin(twistAngle);
                float cos = Mathf.Cos(twistAngle);
                this.mOffset = (this.mUAxis * cos + this.mVAxis * sin + this.mWAxis) * magnitude;
                this.mParticles[i].position = this.TwistCenter + this.mOffset;
            }
            // Only the first particleCount slots are written back.
            particleSystem.SetParticles(this.mParticles, particleCount);
        }
    }
    /// <summary>
    /// Holds a bone name and three per-axis ignore flags; it has no methods of its own.
    /// </summary>
    [UnityEngine.AddComponentMenu("")]
    public class SpeNodeBone : SpeTreeNode
    {
        public bool IgnoreBoneX;
        public bool IgnoreBoneY;
        public bool IgnoreBoneZ;
        public string BoneName = string.Empty;
    }
    [UnityEngine.AddComponentMenu("")]
    public class SpeNodeEffect : SpeTreeNode
    {
    }
    [UnityEngine.AddComponentMenu("")]
    public class SpeNodeModle : MonoBehaviour
    {
    }
    /// <summary>
    /// Draws a billboard quad on its object: it builds the mesh once, then each LateUpdate
    /// re-orients it toward the chosen camera and, when IsColorAnim is set, pushes NodeColor to the
    /// material.
    /// </summary>
    [System.Serializable]
    [UnityEngine.AddComponentMenu("")]
    public class SpeNodeQuad : SpeTreeNode
    {
        private IxteTra.BillBoard mBillBoard = null;
        private MeshFilter mMeshFilter = null;
        private MeshRenderer mMeshRenderer = null;
        public float mWidth = 100f;
        public float mHeight = 100f;
        public IxteTra.QUAD_MODE mMode = IxteTra.QUAD_MODE.BB_SINGLE;

        /// <summary>
        /// Builds the quad from the serialized fields unless InitQuadNode was already called, for
        /// example right after AddComponent.
        /// </summary>
        public void Start()
        {
            if (this.mBillBoard == null)
            {
                this.InitQuadNode(this.mMode, null, this.mWidth, this.mHeight);
            }
        }
        /// <summary>
        /// Orientation is updated first, then color, each frame.
        /// </summary>
        public void LateUpdate()
        {
            this.UpdateQuad();
            this.UpdateMaterialAnim();
        }
        /// <summary>
        /// Frees the billboard mesh and, with color animation, also the per-renderer material copy
        /// made by UpdateMaterialAnim.
        /// </summary>
        private void OnDestroy()
        {
            if (this.mBillBoard != null)
            {
                this.mBillBoard.Release();
                this.mBillBoard = null;
            }
            if (this.IsColorAnim && this.mMeshRenderer != null)
            {
                UnityEngine.Object.Destroy(this.mMeshRenderer.material);
            }
        }
        /// <summary>
        /// Creates the billboard for the mode, reuses or adds a MeshFilter and a MeshRenderer, and
        /// points the filter at the billboard mesh. A null mat leaves the renderer's current
        /// material in place.
        /// </summary>
        public void InitQuadNode(IxteTra.QUAD_MODE mode, Material mat, float w, float h)
        {
            this.mWidth = w;
            this.mHeight = h;
            this.mMode = mode;
            this.mBillBoard = IxteTra.BillBoard.CreateBillBoard(mode);
            this.mBillBoard.Initialize(w, h);

            this.mMeshFilter = base.gameObject.GetComponent<MeshFilter>();
            if (this.mMeshFilter == null)
            {
                this.mMeshFilter = base.gameObject.AddComponent<MeshFilter>();
            }
            // sharedMesh is assigned, so the filter uses the billboard's own mesh, and the
            // billboard's Release destroys the mesh the filter shows.
            this.mMeshFilter.sharedMesh = this.mBillBoard.GetBillBoardMesh();

            this.mMeshRenderer = base.gameObject.GetComponent<MeshRenderer>();
            if (this.mMeshRenderer == null)
            {
                this.mMeshRenderer = base.gameObject.AddComponent<MeshRenderer>();
            }
            if (mat != null)
            {
                this.mMeshRenderer.sharedMaterial = mat;
            }
        }
        protected void UpdateQuad()
        {
            if (this.mBillBoard != null)
            {
                this.mBillBoard.UpdateBillBoard(this.GetCamera(), base.gameObject.transform);
            }
        }
        /// <summary>
        /// Writing through material makes a per-renderer copy, which OnDestroy destroys when
        /// IsColorAnim is set.
        /// </summary>
        protected void UpdateMaterialAnim()
        {
            if (this.IsColorAnim)
            {
                this.mMeshRenderer.material.SetVector(SpeTreeNode.NODECOLOR_SHADERPROPERTY_NAME, this.NodeColor);
            }
        }
        /// <summary>
        /// Prefers Camera.main; without one, takes the enabled camera with the highest depth,
        /// keeping the first on ties, or returns null when there is no camera.
        /// </summary>
        protected UnityEngine.Camera GetCamera()
        {
            UnityEngine.Camera main = UnityEngine.Camera.main;
            if (main == null)
            {
                UnityEngine.Camera[] allCameras = UnityEngine.Camera.allCameras;
                if (allCameras.Length > 0)
                {
                    main = allCameras[0];
                }
                for (int i = 0; i < allCameras.Length; i++)
                {
                    UnityEngine.Camera camera = allCameras[i];
                    if (camera.depth > main.depth)
                    {
                        main = camera;
                    }
                }
            }
            return main;
        }
    }
    /// <summary>
    /// Base component for effect tree nodes, holding the color that quad nodes push to the shader
    /// when IsColorAnim is set.
    /// </summary>
    [UnityEngine.AddComponentMenu("")]
    public class SpeTreeNode : MonoBehaviour
    {
        /// <summary>
        /// Shader property name that SpeNodeQuad writes NodeColor to.
        /// </summary>
        public const string NODECOLOR_SHADERPROPERTY_NAME = "HightLightC0";
        public bool IsColorAnim;
        /// <summary>
        /// Defaults to white with full alpha.
        /// </summary>
        public Vector4 NodeColor = new Vector4(1f, 1f, 1f, 1f);
        public string ExternInfo = string.Empty;
    }
}
