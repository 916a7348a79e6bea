/*
 * Builds a body-part resource from a BPT description file for editor use, loading every asset from
 * local resources. LoadBPTFromPath reads the file as a TextAsset and parses it into entries. Each
 * entry becomes either a socket entry holding one material, or a regular entry holding hidden FBX
 * copies with their materials, bone names and root-bone names. The BPT path is stored in a field
 * first because type "7" material paths are resolved relative to its folder. Missing materials are
 * replaced by a plain Diffuse material and logged; missing FBX files are logged and skipped.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

//处理直接引用研发工程的操作逻辑 EditPart Tool


namespace IxteTra
{

    /// <summary>
    /// BPT身体部件解析类 Editor 中使用的类
    /// </summary>
    public class BodyPartParserLocal {

                /// <summary>
                /// Tries Resources.Load first, which wants a path without extension. Paths
                /// containing ".fbx" or ".mat" therefore lose everything from their last dot:
                /// "parts/arm.mat" becomes "parts/arm". If that finds nothing, the unmodified path
                /// is tried with LoadAssetAtPath. The method is virtual so a subclass can load from
                /// another source.
                /// </summary>
                protected virtual Object LoadResourceFromLocal(string path, System.Type t)
        {
            string unityPath = path;

            if (unityPath.Contains(".fbx") || unityPath.Contains(".mat"))
            {
                int index = unityPath.LastIndexOf('.');
                unityPath = unityPath.Substring(0, index);
            }

            Object res = Resources.Load(unityPath, t);
            if (res == null)
            {
                res = Resources.LoadAssetAtPath(path, t);
            }

            return res;
        }

        /// <summary>
        /// A non-null socket material takes priority and yields a SockingEntry; the list and the
        /// three numbers are then ignored. Otherwise a plain BodyPartEntry is built from the parts
        /// and the side, length and fat values.
        /// </summary>
        protected virtual BodyPartEntry CreateBodyPartEntry(Material sockmat, List<BodyPartChr> chrs, int _side, int _len, int _fat)
        {
            if (sockmat != null)
            {
                SockingEntry entry = new SockingEntry(sockmat);
                return entry;
            }

            BodyPartEntry __entry = new BodyPartEntry(chrs, _side, _len, _fat);

            return __entry;
        }

		private const string NO_MATERIAL_ASSET_ERROR = "Error! No material asset found: ";


        /// <summary>
        /// Assigned by LoadBPTFromPath and read by GetFBXResDescs, so it must be set before any
        /// entry is built.
        /// </summary>
        protected string mBPTFullname = null;

        public BodyPartRes LoadBPTFromPath(string path)       
        {
            mBPTFullname = path;

            TextAsset asset = LoadResourceFromLocal(path, typeof(TextAsset)) as TextAsset;
			XmlDocument doc = ResourceMngTools.StringToXml(asset.text);
			BPTFileInfo bptinfo = new BPTFileInfo(doc);
			
			BodyPartResImpl bptres = new BodyPartResImpl(bptinfo.bpt_name, string.Empty, null, bptinfo.type, bptinfo.height);
			// Each parsed entry becomes exactly one body-part entry, added to the resource's Org
			// set in file order.
			for (int i = 0; i < bptinfo.entrys.Length; ++i)
			{
				BPTFileInfo.EntryInfo ei = bptinfo.entrys[i];				
                BodyPartEntry entry = _CreateBodyPartEntry(ei);
				bptres.Org.AddBodyPareEntry(entry);
			}

			return bptres;
        }
        /// <summary>
        /// GetFBXResDescs decides the branch: a non-empty material list means a socket entry,
        /// otherwise the mesh list is used.
        /// </summary>
        protected BodyPartEntry _CreateBodyPartEntry(BPTFileInfo.EntryInfo ei)
        {
            BPTFileInfo.BPTSkinInfo[] fbx_descs = null;
            string[] mats = null;

            GetFBXResDescs(ei, out fbx_descs, out mats);

            // Only the first material is used, even if several socket skins were listed.
            if (mats.Length > 0)
            {
                string mat_name = mats[0];
                Object bpt_mat = LoadResourceFromLocal(mat_name, typeof(Material));
                if (bpt_mat == null)
                {
                    bpt_mat = _CreateDefaultMaterial(ResourceMngTools.GetFileName(mat_name, false));
                    MidLayerTools.LogError(NO_MATERIAL_ASSET_ERROR + mat_name);
                }

                // The material is cloned so edits do not change the loaded asset. Instantiate
                // appends "(Clone)" to the name, so the original name is restored.
                Material edit_mat = Object.Instantiate(bpt_mat) as Material;
                edit_mat.name = bpt_mat.name;

                var en = CreateBodyPartEntry(edit_mat,null,0,0,0);
                return en;
            }
            else
            {

                List<BodyPartChr> chrs = new List<BodyPartChr>();
                for (int i = 0; i < fbx_descs.Length; ++i)
                {
                    BPTFileInfo.BPTSkinInfo skin_info = fbx_descs[i];

                    // A missing FBX is logged and skipped, so the entry may hold fewer parts than
                    // fbx_descs has items.
                    Object bpt_fbx = LoadResourceFromLocal(skin_info.mMeshFilename, typeof(GameObject));
                    if (bpt_fbx == null)
                    {
                        MidLayerTools.LogError("Error! No fbx asset found: " + skin_info.mMeshFilename);
                        continue;
                    }
                    GameObject edit_fbx = Object.Instantiate(bpt_fbx) as GameObject;
                    edit_fbx.name = bpt_fbx.name;
                    // The clone is inactive and hidden from the hierarchy, so it stays out of view
                    // in the scene while kept for editing.
                    edit_fbx.SetActive(false);

                    edit_fbx.hideFlags |= HideFlags.HideInHierarchy;

                    SkinnedMeshRenderer[] skinmeshes = BodyPartMngTools.GetAllSubObjectsSkinRendererList(edit_fbx).ToArray();
                    SkinnedMeshInfo[] smis = new SkinnedMeshInfo[skinmeshes.Length];
                    for (int j = 0; j < skinmeshes.Length; ++j)
                    {
                        SkinnedMeshRenderer smr = skinmeshes[j];

                        smis[j] = new SkinnedMeshInfo();

                        // Renderers are matched to material infos by shared mesh name against each
                        // info's owner mesh. A renderer with no match keeps an empty
                        // SkinnedMeshInfo with no bone or root-bone names.
                        BPTFileInfo.BPTMatInfo bptm = FindMatInfoByOwner(skin_info.mMatInfos, smr.sharedMesh.name);
                        if (bptm == null)
                        {
                            continue;
                        }

                        // The material file is looked up in a "materials" folder under the path
                        // GetFilePath returns for the info's path, with ".mat" added.
                        string mat__path = ResourceMngTools.GetFilePath(bptm.mat_path);
                        string mat_name = mat__path + "/materials/" + bptm.mat_name + ".mat";

                        Object bpt_mat = LoadResourceFromLocal(mat_name, typeof(Material));
                        if (bpt_mat == null)
                        {
                            bpt_mat = _CreateDefaultMaterial(ResourceMngTools.GetFileName(mat_name, false));
                            MidLayerTools.LogError(NO_MATERIAL_ASSET_ERROR + mat_name);
                        }
                        Material edit_mat = Object.Instantiate(bpt_mat) as Material;
                        edit_mat.name = bpt_mat.name;

                        smr.sharedMaterial = edit_mat;
                        smr.sharedMaterials[0] = edit_mat;

                        string[] bones = new string[smr.bones.Length];
                        for (int k = 0; k < smr.bones.Length; ++k)
                        {
                            bones[k] = (smr.bones[k]).name;
                        }

                        smis[j].mBoneNames = bones;
                        
                        // Without a root bone, the renderer's own GameObject name is recorded as
                        // the root name.
                        if (smr.rootBone != null)
                        {
                            smis[j].mRootBoneName = (smr.rootBone).name;
                        }
                        else
                        {
                            smis[j].mRootBoneName = smr.gameObject.name;
                        }
                    }

                    BodyPartChr chr = new BodyPartChr();
                    chr.mGameObj = edit_fbx;
                    chr.mSkins = smis;
                    chrs.Add(chr);
                }

                // Side, length and fat are held as strings in the entry and parsed here. int.Parse
                // throws a FormatException if any of them is not a whole number.
                var en = CreateBodyPartEntry(null,chrs, int.Parse(ei.side), int.Parse(ei.len), int.Parse(ei.fat));
                return en;
            }
        }

        /// <summary>
        /// Splits an entry's skins into two outputs. For type "7" entries, each skin adds one
        /// material path under the BPT file's folder and no meshes are returned. For any other
        /// type, skins with a mesh file name pass through and no materials are returned. A type "7"
        /// entry with no skins yields two empty arrays and so takes the mesh branch with an empty
        /// part list.
        /// </summary>
        private void GetFBXResDescs(BPTFileInfo.EntryInfo ei, out BPTFileInfo.BPTSkinInfo[] bpt_fbxs, out string[] sock_mats)
        {
            string basepath = ResourceMngTools.GetFilePath(mBPTFullname);

            List<BPTFileInfo.BPTSkinInfo> bfs = new List<BPTFileInfo.BPTSkinInfo>();
            List<string> pms = new List<string>();

            for (int i = 0; i < ei.mSkins.Length; ++i)
            {
                BPTFileInfo.BPTSkinInfo bsi = ei.mSkins[i];

                //socketing 
                if (ei.type == "7")
                {
                    // Reads the skin's first material info, so each skin of a type "7" entry needs
                    // at least one.
                    string mat_path = basepath + "/materials/" + bsi.mMatInfos[0].mat_name + ".mat";
                    pms.Add(mat_path);
                }
                else
                {
                    //非socketing 
                    if (bsi.mMeshFilename.Length == 0)
                    {
                        continue;
                    }

                    bfs.Add(bsi);
                }
            }

            bpt_fbxs = bfs.ToArray();
            sock_mats = pms.ToArray();
        }


        /// <summary>
        /// Linear search that returns the first material info whose owner mesh equals the name
        /// exactly, or null if none does.
        /// </summary>
        private BPTFileInfo.BPTMatInfo FindMatInfoByOwner(BPTFileInfo.BPTMatInfo[] mats, string ownername)
        {
            for (int i = 0; i < mats.Length; ++i)
            {
                if (mats[i].owner_mesh == ownername)
                {
                    return mats[i];
                }
            }

            return null;
        }

		/// <summary>
		/// Fallback used when a material asset is missing. It uses the built-in "Diffuse" shader
		/// and takes the requested file name.
		/// </summary>
		private Material _CreateDefaultMaterial(string name)
		{
			Shader shader = Shader.Find("Diffuse");
			Material manual = new Material(shader);
			manual.name = name;
			return manual;
		}

    }
}
