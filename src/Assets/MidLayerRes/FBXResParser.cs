/*
 * Describes and builds FBX model resources. ParsedFBXDesc turns a bundle item's extern data into a
 * list of renderer material descriptions, plus bone descriptions for skinned-mesh items only.
 * FBXParser instantiates the model inactive and hidden, then runs a MeshRendererParser over each
 * direct child that has a renderer. For skinned children it also records bone and root names from
 * the bone descriptions. The description has to be loaded first, because the parser reads
 * mMeshMaterialDescs and mBoneDescs from it. The blocking and coroutine builds do the same work,
 * but only the blocking one returns the GameObject.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace IxteTra
{
    /**@class ParsedFBXDesc
     *@brief 保存单个FBXRes的信息，资源名称，资源bundle所在路径等，包括了它的材质信息与骨架信息。 
     */
    public class ParsedFBXDesc : ParsedResourceDesc
    {
        /// 此FBX拥有的材质材质信息
        public ParsedRendererMaterialDesc[] mMeshMaterialDescs;

        /// 该FBX拥有的骨骼信息
        public ParsedBoneDesc[] mBoneDescs;

        public ParsedFBXDesc(string _name) : base(_name)
        {
            mResourceType = "MeshRenderer";
        }

        /// 从最外层的bundle中获取该FBX包含的信息
        public bool LoadFBXExternInfo(BundleDesc bnd_desc)
        {
            BundleItemInfo iteminfo = GetItemInfoFromName(bnd_desc, mResourceName);
            return LoadFBXExternInfo(iteminfo);
        }

        /**
         *@brief 读取fbx的外部信息，制作相对应的材质描述结构体数组以及骨架信息
         * 骨架信息，保存该FBX拥有的各个skinnedmeshrenderer的rootbone名字跟包含的骨头列表，每个组件的骨头列表相互独立，都需要存储自己的骨头
         * 描述了项目从Unity资源库中导出的fbx资源的外部信息，包括材质与骨骼信息。
         * 材质描述了这个fbx模型使用的材质列表
         * 骨架信息，每一个对象记录一根骨骼的名字跟它不同的属性
         */
        public bool LoadFBXExternInfo(BundleItemInfo fbx_info)
        {
            // Bones are read only for items typed Resource_SkinnedMesh. Otherwise mBoneDescs keeps
            // its value, which is null on a new description, and FBXParser then gathers no skin
            // info.
            if (fbx_info.mType == "Resource_SkinnedMesh")
            {
                List<ParsedBoneDesc> bonelist = new List<ParsedBoneDesc>();
                List<string> rootboneList = new List<string>();

                for (int i = 0; i < fbx_info.mUserData.Length; i++)
                {
                    Pair userData = fbx_info.mUserData[i];

                    // Keys are split on '-'. A key starting with RootBone names a root bone in its
                    // value. Any other key, such as "Bone-Hero-Body", gives a bone named by the
                    // value, with GameObject Hero and skinned mesh Body, so it needs at least
                    // three parts.
                    string[] dataKey = userData.mKey.Split('-');
                    if (dataKey[0] == "RootBone")
                    {
                        rootboneList.Add(userData.mValue);
                    }
                    else
                    {
                        ParsedBoneDesc singlebone = new ParsedBoneDesc();
                        singlebone.mBoneName = userData.mValue; //Bone:SkinnedMeshObjName-SkinnedMeshName-BoneObjName
                        singlebone.mGameObjectName = dataKey[1];
                        singlebone.mSkinnedMeshName = dataKey[2];
                        bonelist.Add(singlebone);
                    }
                }

                mBoneDescs = bonelist.ToArray();

                // Root flags are set only after all bones are read, so a RootBone entry may come
                // before or after its bone. Every bone with a matching name is flagged, whatever
                // its mesh.
                for (int i = 0; i < mBoneDescs.Length; i++)
                {
                    if (rootboneList.Contains(mBoneDescs[i].mBoneName))
                    {
                        mBoneDescs[i].mRoot = true;
                    }
                }
            }

            // Material descriptions are built for every item type. The return value reflects only
            // whether this list exists, not the bone parsing.
            mMeshMaterialDescs = ResourceMngTools.CreateParsedRendererMaterialDescList(fbx_info);

            return (mMeshMaterialDescs != null);
        }
    } // ParsedFBXDesc end

    /// 描述了此次操作取到的骨架信息，保存下一个SkinnedMeshRenderer的rootbone名字跟包含的骨头列表。之后将用以构造各个角色独立的骨架。
    public class SkinnedMeshInfo
    {
        /// SkinnedMeshRenderer的root-bone名字，用以构造该角色的独立骨架
        public string mRootBoneName;

        /// 该SkinnedMeshRenderer的骨骼名字列表，用以构造该角色的独立骨架
        public string[] mBoneNames;
    }


    public class FBXResourcePerfab
    {
        /// 已经实例化的fbx模型
        public GameObject mFBXObj;

        /// 该模型的的骨骼信息
        public SkinnedMeshInfo[] mSkinInfo;
    }

    public class FBXParser : ResourceParser<ParsedFBXDesc, FBXResourcePerfab>
    {
        public FBXParser(ParsedFBXDesc desc, ResourceMaker parent, AssetBundle target_bundle)
            : base(desc, parent, target_bundle)
        {}
        public FBXParser(ParsedFBXDesc desc, ResourceMaker parent)
            : base(desc, parent)
        {}
        /// <summary>
        /// Callers of GetResource get the model GameObject. GetFBXResource also gives the skin
        /// info.
        /// </summary>
        public override object GetResource()
        {
            return mResource.mFBXObj;
        }

        public FBXResourcePerfab GetFBXResource()
        {
            return mResource;
        }

        public override object MakeResourceFromBundle()
        {
            UnityEngine.Object bundle_asset = mTargetBundle.Load(mDesc.mResourceName, typeof (GameObject));
            GameObject o_ins = _InstantiateGameObjFromAssetBundle(bundle_asset);

            mResource = new FBXResourcePerfab();
            mResource.mFBXObj = o_ins;

            List<SkinnedMeshInfo> skin_infos = new List<SkinnedMeshInfo>();

            // Looping over the transform visits only direct children, so the root's own renderer
            // and deeper renderers are not processed.
            foreach(Transform sub_t in mResource.mFBXObj.transform)
            {
                Renderer mr = sub_t.gameObject.renderer;
                if (mr == null)
                {
                    continue;
                }

                MeshRendererParser parser = _CreateMeshParserFromMeshRenderer(mr);
                parser.AssembleMeshRenderer();

                CheckParseError(parser.LoadingError);

                // Skin info is added only for skinned children, and only when bone descriptions
                // were loaded. It follows child order.
                if (mDesc.mBoneDescs != null && mr is SkinnedMeshRenderer)
                {
                    
                    SkinnedMeshInfo skin_info = new SkinnedMeshInfo();

                    // mr.name is the child's GameObject name, which _GetNamesBones compares with
                    // each bone's mSkinnedMeshName.
                    _GetNamesBones(mr.name, mDesc.mBoneDescs, out skin_info.mBoneNames, out skin_info.mRootBoneName);
                    skin_infos.Add(skin_info);
                }

            }
            mResource.mSkinInfo = skin_infos.ToArray();
            return mResource.mFBXObj;
        }
        public override IEnumerator CoMakeResourceFromBundle()
        {
            AssetBundleRequest bnd_q = mTargetBundle.LoadAsync(mDesc.mResourceName, typeof (GameObject));
            yield return bnd_q;

            GameObject o_ins = _InstantiateGameObjFromAssetBundle(bnd_q.asset);

            mResource = new FBXResourcePerfab();
            mResource.mFBXObj = o_ins;

            List<SkinnedMeshInfo> skinf = new List<SkinnedMeshInfo>();
            foreach (Transform sub_t in mResource.mFBXObj.transform)
            {
                Renderer mr = sub_t.gameObject.renderer;
                if (mr == null)
                {
                    continue;
                }

                MeshRendererParser parser = _CreateMeshParserFromMeshRenderer(mr);
                // Waiting on the nested coroutine finishes each child's materials before the next
                // child starts.
                yield return mParent.StartCoroutine(parser.CoAssembleMeshRenderer());

                CheckParseError(parser.LoadingError);

                if (mDesc.mBoneDescs != null && mr is SkinnedMeshRenderer)
                {
                    SkinnedMeshInfo skm= new SkinnedMeshInfo();

                    _GetNamesBones(mr.name,mDesc.mBoneDescs,out skm.mBoneNames,out skm.mRootBoneName);
                    skinf.Add(skm);
                }
            }
            mResource.mSkinInfo = skinf.ToArray();
        }

        private MeshRendererParser _CreateMeshParserFromMeshRenderer(Renderer mr)
        {
            ParsedMeshRendererDesc renderer_desc = new ParsedMeshRendererDesc(mr.gameObject.name);

            renderer_desc.FindOwnedMaterials(mDesc.mMeshMaterialDescs);

            MeshRendererParser parser = new MeshRendererParser(renderer_desc, mParent, mTargetBundle);
            parser.SetResource(mr);

            return parser;
        }

        /// <summary>
        /// The clone is made inactive and hidden in the hierarchy. Renaming drops the "(Clone)"
        /// suffix.
        /// </summary>
        private GameObject _InstantiateGameObjFromAssetBundle(UnityEngine.Object bundle_asset)
        {
            GameObject o_ins = (GameObject)GameObject.Instantiate(bundle_asset);
            o_ins.SetActive(false);
            o_ins.hideFlags |= HideFlags.HideInHierarchy;
            o_ins.name = bundle_asset.name;

            return o_ins;
        }

        /// <summary>
        /// Collects, in array order, the names of bones whose mSkinnedMeshName equals
        /// renderer_name. The root is the last such bone flagged mRoot, or null if none is. For
        /// Body/Hip(root), Body/Spine, Arm/Hand and renderer Body, the result is [Hip, Spine] with
        /// root Hip.
        /// </summary>
        private void _GetNamesBones(string renderer_name, ParsedBoneDesc[] bone_descs, out string[] out_bones, out string out_rootbone)
        {
            out_rootbone = null;
            List<string> bone_list = new List<string>();

            for (int i = 0; i < bone_descs.Length; ++i)
            {
                ParsedBoneDesc bone_desc = bone_descs[i];
                if (bone_desc.mSkinnedMeshName != renderer_name)
                {
                    continue;
                }
                bone_list.Add(bone_desc.mBoneName);

                if (bone_desc.mRoot == true)
                {
                    out_rootbone = bone_desc.mBoneName;
                }
            }
            out_bones = bone_list.ToArray();
             
        }
    }
}
