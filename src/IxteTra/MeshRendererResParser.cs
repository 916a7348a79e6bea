/*
 * Descriptions and a parser that patch a renderer's materials in place. Each
 * ParsedRendererMaterialDesc links a material description to an owner name and a slot index. It
 * counts as local when the item's extern pairs have no entry for its material path.
 * ParsedMeshRendererDesc sorts these into local and extern lists ordered by slot, either from a
 * bundle item or by filtering a shared list by owner. MeshRendererParser needs a renderer from
 * SetResource. Local entries re-assemble the material already in their slot, while extern entries
 * build a new material from their own bundle and write it into the slot.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace IxteTra
{
    public class ParsedBoneDesc
    {
        public string mBoneName;

        public string mGameObjectName;

        public string mSkinnedMeshName;

        public bool mRoot;
    }

    public class ParsedRendererMaterialDesc
    {
        public ParsedMaterialDesc mMatDesc;
        public string mOwner;
        public bool mLocal;
        
        /// <summary>
        /// Index into the renderer's sharedMaterials, and -1 until it is set from MatInfo.
        /// </summary>
        public int mIndex = -1;
    }

    public class ParsedMeshRendererDesc : ParsedResourceDesc
    {
        public ParsedRendererMaterialDesc[] mLocalMaterialDescs;
        public ParsedRendererMaterialDesc[] mExternMaterialDescs;

        public ParsedMeshRendererDesc(string _name)
            : base(_name)
        {
            mResourceType = "MeshRenderer";
        }
        public bool LoadMeshRendererExternInfo(BundleDesc mesh_bundle_desc)
        {
            BundleItemInfo mesh_info = GetItemInfoFromName(mesh_bundle_desc, mResourceName);

            // With no materials this returns false and leaves both lists as they were.
            if (mesh_info.mMats == null || mesh_info.mMats.Length==0)
            {
                return false;
            }

            List<ParsedRendererMaterialDesc> local_mats = new List<ParsedRendererMaterialDesc>();
            List<ParsedRendererMaterialDesc> extern_mats = new List<ParsedRendererMaterialDesc>();
            foreach (MatInfo matinfo in mesh_info.mMats)
            {
                ParsedRendererMaterialDesc mat_desc = new ParsedRendererMaterialDesc();

                mat_desc.mOwner = matinfo.mOwnerName;

                mat_desc.mMatDesc = new ParsedMaterialDesc(matinfo.mName);
                mat_desc.mMatDesc.LoadMaterialExternInfo(matinfo, mesh_info.mExterns);

                string mat_path = ResourceMngTools.GetValueFromStringPairList(mesh_info.mExterns,matinfo.mMatPath);
                // A local material is read from the renderer's own slot when assembled. Any other
                // material is loaded through its description's bundle path.
                mat_desc.mLocal = (mat_path == null);
                mat_desc.mIndex = matinfo.mIndex;

                List<ParsedRendererMaterialDesc> target_list = mat_desc.mLocal ? local_mats : extern_mats;
                target_list.Add(mat_desc);
            }

            // Sorting by mIndex handles slots in order, so 2,0,1 become 0,1,2. List.Sort is
            // unstable, so equal indices keep no set order.
            local_mats.Sort(new ParsedRendererMaterialDescComper());
            extern_mats.Sort(new ParsedRendererMaterialDescComper());

            mLocalMaterialDescs = local_mats.ToArray();
            mExternMaterialDescs = extern_mats.ToArray();

            return true;
        } // LoadMeshRendererExternInfo() end.

        /// <summary>
        /// Keeps entries whose owner equals this resource name, which the parsers set to the
        /// renderer's GameObject name. The entries are split by mLocal and sorted by slot, and they
        /// are the same objects as in the shared list.
        /// </summary>
        public void FindOwnedMaterials(ParsedRendererMaterialDesc[] meshmat_list)
        {
            List<ParsedRendererMaterialDesc> local_mats = new List<ParsedRendererMaterialDesc>();
            List<ParsedRendererMaterialDesc> extern_mats = new List<ParsedRendererMaterialDesc>();

            foreach (ParsedRendererMaterialDesc meshmat_desc in meshmat_list)
            {
                if (meshmat_desc.mOwner == mResourceName)
                {

                    List<ParsedRendererMaterialDesc> target_list = meshmat_desc.mLocal ? local_mats : extern_mats;

                    target_list.Add(meshmat_desc);
                }

            }

            local_mats.Sort(new ParsedRendererMaterialDescComper());
            extern_mats.Sort(new ParsedRendererMaterialDescComper());

            mLocalMaterialDescs = local_mats.ToArray();
            mExternMaterialDescs = extern_mats.ToArray();
        }
    }

    internal class MeshRendererParser : ResourceParser<ParsedMeshRendererDesc,Renderer>
    {
        public MeshRendererParser(ParsedMeshRendererDesc desc, ResourceMaker parent, AssetBundle target_bundle)
            : base(desc, parent, target_bundle)
        {
        }

        public MeshRendererParser(ParsedMeshRendererDesc desc, ResourceMaker parent)
            : base(desc, parent)
        {
        }

        public override System.Object MakeResourceFromBundle()
        {
            AssembleMeshRenderer();
            return mResource;
        }

        public override IEnumerator CoMakeResourceFromBundle()
        {
            yield return mParent.StartCoroutine(CoAssembleMeshRenderer());
        }

        /// <summary>
        /// Local slots are handled before extern ones. Each material parser's error is passed to
        /// CheckParseError in turn.
        /// </summary>
        public void AssembleMeshRenderer()
        {
            foreach (ParsedRendererMaterialDesc meshmat_desc in mDesc.mLocalMaterialDescs)
            {
                MaterialParser mat_parser = _CreateMaterialParserFormLocal(meshmat_desc);
                mat_parser.AssembleMaterial();
                CheckParseError(mat_parser.LoadingError);
            }

            foreach (ParsedRendererMaterialDesc meshmat_desc in mDesc.mExternMaterialDescs)
            {
                AssetBundle mat_bnd = GetAssetBundleFromBundlePath(meshmat_desc.mMatDesc.mBundlePath);
                // The material bundle's description asset, stored under BUNDLE_DESC_NAME,
                // describes the material, which is then built fresh.
                BundleDesc mat_bnd_desc = (BundleDesc)mat_bnd.Load(ResourceMngTools.BUNDLE_DESC_NAME, typeof(BundleDesc));

                MaterialParser mat_parser = _CreateMaterialPerserFromBundle(meshmat_desc.mMatDesc.mResourceName, mat_bnd_desc, mat_bnd);
                Material mesh_mat = mat_parser.MakeResourceFromBundle() as Material;

                // A null material leaves the slot as it was, but the parser's error is still
                // checked.
                _SetRendererMaterial(meshmat_desc.mIndex, mesh_mat);
                CheckParseError(mat_parser.LoadingError);
            }
        }
        public IEnumerator CoAssembleMeshRenderer()
        {
            foreach (ParsedRendererMaterialDesc meshmat_desc in mDesc.mLocalMaterialDescs)
            {
                MaterialParser mat_parser = _CreateMaterialParserFormLocal(meshmat_desc);
                yield return mParent.StartCoroutine(mat_parser.CoAssembleMaterial());
                CheckParseError(mat_parser.LoadingError);
            }

            foreach (ParsedRendererMaterialDesc meshmat_desc in mDesc.mExternMaterialDescs)
            {
                AssetBundle mat_bnd = GetAssetBundleFromBundlePath(meshmat_desc.mMatDesc.mBundlePath);

                // Here the bundle description loads asynchronously, unlike in the blocking path.
                AssetBundleRequest mat_bnd_req = mat_bnd.LoadAsync(ResourceMngTools.BUNDLE_DESC_NAME, typeof(BundleDesc));
                yield return mat_bnd_req;

                BundleDesc mat_bnd_desc = mat_bnd_req.asset as BundleDesc;

                MaterialParser mat_parser = _CreateMaterialPerserFromBundle(meshmat_desc.mMatDesc.mResourceName, mat_bnd_desc, mat_bnd);

                yield return mParent.StartCoroutine(mat_parser.CoMakeResourceFromBundle());

                // The built material is read through GetResource once the coroutine has finished.
                Material mesh_mat = mat_parser.GetResource() as Material;
                _SetRendererMaterial(meshmat_desc.mIndex, mesh_mat);
                CheckParseError(mat_parser.LoadingError);
            }
        }

        private MaterialParser _CreateMaterialParserFormLocal(ParsedRendererMaterialDesc meshmat_desc)
        {
            // The slot's shared material is edited directly, so every renderer using that Material
            // sees the change.
            Material local_mat = mResource.sharedMaterials[meshmat_desc.mIndex];
            MaterialParser parser = new MaterialParser(meshmat_desc.mMatDesc, mParent, mTargetBundle);
            parser.SetResource(local_mat);

            return parser;
        }

        private MaterialParser _CreateMaterialPerserFromBundle(string name, BundleDesc bnd_dec, AssetBundle mat_bnd)
        {
            ParsedMaterialDesc mat_desc = new ParsedMaterialDesc(name);


            mat_desc.LoadMaterialExternInfo(bnd_dec);

            MaterialParser mat_parser = new MaterialParser(mat_desc, mParent, mat_bnd);

            return mat_parser;
        }

        private void _SetRendererMaterial(int idx, Material mesh_mat)
        {
            if (mesh_mat == null)
            {
                return;
            }

            // sharedMaterials returns a copy of the array, so the slot is set on the copy and the
            // whole array is assigned back.
            Material[] mats = mResource.sharedMaterials;
            mats[idx] = mesh_mat;
            mResource.sharedMaterials = mats;
        }
    } // Class MeshRendererParser end

    internal class ParsedRendererMaterialDescComper : IComparer<ParsedRendererMaterialDesc>
    {
        /// <summary>
        /// Orders by slot index ascending, and equal indices compare as 0.
        /// </summary>
        public int Compare(ParsedRendererMaterialDesc x, ParsedRendererMaterialDesc y)
        {
            if (x.mIndex < y.mIndex)
            {
                return -1;
            }
            else if (x.mIndex > y.mIndex)
            {
                return 1;
            }
            return 0;
        }
    }
}
