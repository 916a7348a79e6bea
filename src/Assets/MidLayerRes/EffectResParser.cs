/*
 * Builds an effect resource from an asset bundle. The effect prefab is loaded by its resource name
 * and instantiated. SetMaterialShader then reads the ExternInfo lines to assign shaders, set the
 * ShareSkeleton flag and possibly remove a "Bip01" bone. GetSkinBones then collects bone names per
 * skinned mesh, and everything is wrapped in an EffectResX52 stored in mResource.
 * SetMaterialShader must run before the constructor, since the flag it fills by ref goes into that
 * call. The remaining helpers pick renderers off an object and build MeshRendererParser instances
 * from this effect's material descriptions.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace IxteTra
{
    internal class EffectParser : ResourceParser<ParsedEffectDesc, EffectRes>
    {
        public EffectParser(ParsedEffectDesc desc, ResourceMaker parent, AssetBundle target_bundle)
            : base(desc, parent, target_bundle)
        {}

        public EffectParser(ParsedEffectDesc desc, ResourceMaker parent)
            : base(desc, parent)
        {}
        
        /// <summary>
        /// Each ExternInfo line is split on ':'. "Shader:MatA:ShaderX" maps material MatA to shader
        /// ShaderX, and a repeated material name keeps its first mapping. "ShareSkeleton:true" sets
        /// the ref flag through Boolean.Parse. With no ExternInfo, or no such line, the flag keeps
        /// the caller's value.
        /// </summary>
        private void SetMaterialShader(GameObject Obj, ref bool ShareSkeleton)
        {
            {
                ExternInfo externInfo = Obj.GetComponentInChildren<ExternInfo>();
                if (externInfo != null)
                {
                    //主要是存储材质名称和使用shader名称的关系
                    Dictionary<string, string> matShaderNameMap = new Dictionary<string, string>();
                    foreach (string line in externInfo.Externs)
                    {
                        string[] strs = line.Split(':');
                        //保存材质名称和对应的shader名称
                        if (strs[0] == "Shader" && !matShaderNameMap.ContainsKey(strs[1]))
                        {
                            matShaderNameMap.Add(strs[1], strs[2]);
                        }
                        if (strs[0]=="ShareSkeleton")
                        {
                            ShareSkeleton = Boolean.Parse(strs[1]);
                        }
                    }

                    // The four renderer kinds are gathered into one list so the same name matching
                    // applies to all of them.
                    List<UnityEngine.Renderer> mrs = new List<UnityEngine.Renderer>();
                    mrs.AddRange(Obj.GetComponentsInChildren<SkinnedMeshRenderer>());
                    mrs.AddRange(Obj.GetComponentsInChildren<MeshRenderer>());
                    mrs.AddRange(Obj.GetComponentsInChildren<ParticleRenderer>());
                    mrs.AddRange(Obj.GetComponentsInChildren<ParticleSystemRenderer>());

                    foreach (var mr in mrs)
                    {
                        if (mr.sharedMaterial == null)
                        {
                            Debug.LogWarning("Effect Renderer no material!\t" + mDesc.mResourceName + " " + mr.gameObject.name);
                            continue;
                        }
                        string nowMatName = mr.sharedMaterial.name;
                        // Matching is by the shared material's name, so a renderer whose material
                        // is not in the map keeps its shader.
                        if (matShaderNameMap.ContainsKey(nowMatName))
                        {
                            string matName = mr.sharedMaterial.name;
                            // Reading mr.material gives the renderer its own material copy, which
                            // Unity names with an " (Instance)" suffix. Copying the shared name
                            // back keeps it equal to the map key.
                            mr.material.name = matName;
                            mr.material.shader = mParent.FindShader(matShaderNameMap[nowMatName]);
                        }
                    }
                }
                if (ShareSkeleton)
                {
                    //删除model上面的特效骨架
                    GameObject bone = MidCommonTools.FindFirstGameObjectByName(Obj, "Bip01");
                    if (bone!=null)
                    {
                        // Detaching first and destroying immediately means the bone is gone before
                        // GetSkinBones scans the same instance.
                        bone.transform.parent = null;
                        GameObject.DestroyImmediate(bone);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one SkinnedMeshInfo per SkinnedMeshRenderer, matched to ExternInfo lines by
        /// renderer name. For a renderer named Body, "Bone:Body:Hip::Spine" gives [Hip, Spine],
        /// because empty fields are dropped. "RootBone:Body:Hip" sets the root to Hip, and with
        /// several RootBone lines the last one wins. Without ExternInfo each entry has no bones and
        /// an empty root name.
        /// </summary>
        private SkinnedMeshInfo[] GetSkinBones(GameObject Obj)
        {
            SkinnedMeshRenderer[] ss = Obj.GetComponentsInChildren<SkinnedMeshRenderer>();
            ExternInfo externInfo = Obj.GetComponentInChildren<ExternInfo>();

            List<SkinnedMeshInfo> Items = new List<SkinnedMeshInfo>();
            for (int i = 0; i < ss.Length; i++)
            {
                SkinnedMeshInfo item = new SkinnedMeshInfo();
                List<string> bnames = new List<string>();
                string rootb = string.Empty;

                foreach (string line in (externInfo != null ? externInfo.Externs : new List<string>()))
                {
                    string[] strs = line.Split(':');
                    if (strs[0] == "Bone" && strs[1] == ss[i].name)
                    {
                        for (int j = 2; j < strs.Length; j++)
                        {
                            if (!string.IsNullOrEmpty(strs[j]))
                            {
                                bnames.Add(strs[j]);
                            }
                        }
                    }
                    else if (strs[0] == "RootBone" && strs[1] == ss[i].name)
                    {
                        rootb = strs[2];
                    }
                }
                item.mBoneNames = bnames.ToArray();
                item.mRootBoneName = rootb;
                Items.Add(item);
            }
            return Items.ToArray();
        }

        public override object MakeResourceFromBundle()
        {
            UnityEngine.Object orgEffect = mTargetBundle.Load(mDesc.mResourceName, typeof(GameObject));
            GameObject insEffect = GameObject.Instantiate(orgEffect) as GameObject;
            // The instance takes the asset's name so it does not carry Instantiate's "(Clone)"
            // suffix. The shader and bone edits below work on this instance.
            insEffect.name = orgEffect.name;
            bool ShareSkeleton = false;
            SetMaterialShader(insEffect, ref ShareSkeleton);
            mResource = new EffectResX52(mDesc.mResourceName, mDesc.mBundlePath, insEffect,GetSkinBones(insEffect),ShareSkeleton,mParent.GetResourceLoader());
            return mResource;
        }

        /// <summary>
        /// This follows the same steps after waiting on the asynchronous load. It returns nothing,
        /// so the result is read from mResource.
        /// </summary>
        public override IEnumerator CoMakeResourceFromBundle()
        {
            AssetBundleRequest bnd_q = mTargetBundle.LoadAsync(mDesc.mResourceName, typeof(GameObject));
            yield return bnd_q;

            GameObject Effect = GameObject.Instantiate(bnd_q.asset) as GameObject;
            Effect.name = bnd_q.asset.name;

            bool ShareSkeleton = false;
            SetMaterialShader(Effect, ref ShareSkeleton);

            mResource =
                new EffectResX52(mDesc.mResourceName, mDesc.mBundlePath, Effect, GetSkinBones(Effect), ShareSkeleton, mParent.GetResourceLoader());
        }

        /// <summary>
        /// The description is keyed by the renderer's GameObject name and receives the effect
        /// materials owned by that name. SetResource hands over the existing renderer to patch.
        /// </summary>
        private MeshRendererParser _CreateMeshParserFromMeshRenderer(Renderer mr)
        {
            ParsedMeshRendererDesc mr_desc = new ParsedMeshRendererDesc(mr.gameObject.name);

            mr_desc.FindOwnedMaterials(mDesc.mEffectMaterialDescs);

            MeshRendererParser parser = new MeshRendererParser(mr_desc, mParent, mTargetBundle);
            parser.SetResource(mr);

            return parser;
        }

        private Renderer[] _FindSubObjectsEffectRenderer(GameObject obj)
        {
            List<Renderer> renderers = new List<Renderer>();
            GameObject[] sub_objs = MidCommonTools.FindAllSubObjects(obj);

            Renderer hostRenderer = _FindGameObjectEffectRenderer(obj);
            if (hostRenderer != null)
            {
                renderers.Add(hostRenderer);
            }

            foreach (GameObject sub_obj in sub_objs)
            {
                Renderer r = _FindGameObjectEffectRenderer(sub_obj);
                if (r != null)
                {
                    renderers.Add(r);
                }
            }
            return renderers.ToArray();
        }

        /// <summary>
        /// Returns at most one renderer per object, in this priority: MeshRenderer,
        /// SkinnedMeshRenderer, then the renderer beside a ParticleSystem, then the renderer beside
        /// a ParticleRenderer.
        /// </summary>
        private Renderer _FindGameObjectEffectRenderer(GameObject obj)
        {
            MeshRenderer m_r = obj.GetComponent<MeshRenderer>();
            if (m_r != null)
            {
                return m_r;
            }

            SkinnedMeshRenderer s_m_r = obj.GetComponent<SkinnedMeshRenderer>();
            if (s_m_r != null)
            {
                return s_m_r;
            }

            ParticleSystem ps = obj.GetComponent<ParticleSystem>();
            ParticleRenderer pr = obj.GetComponent<ParticleRenderer>();

            if (ps != null && ps.renderer != null)
            {
                return ps.renderer;
            }

            if (pr != null && pr.renderer != null)
            {
                return pr.renderer;
            }

            return null;
        }



    }


}
