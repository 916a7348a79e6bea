/*
 * Material descriptions and the parser that fills a Material from them. ParsedMaterialDesc reads a
 * MatInfo and the item's extern pairs into an optional shader description and one texture
 * description per parameter. Extern values are split on '-' into bundle prefix and resource name.
 * MaterialParser resolves the shader through Shader.Find first and a bundle second, rejects a
 * material left without a shader, and sets each texture under its parameter key. The blocking and
 * coroutine paths mirror each other and record failures in mLoadingError, without stopping later
 * textures.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace IxteTra
{

    //////////////////////////////////////////////////////////////////////////
    public class ParsedShaderDesc : ParsedResourceDesc
    {
        /// <summary>
        /// This name is what Shader.Find receives. The resource name and bundle path are used only
        /// if that lookup fails.
        /// </summary>
        public string mU3DShaderID;

        public ParsedShaderDesc(string _name)
            : base(_name)
        {
            mResourceType = "Shader";
        }
    }

    public class ParsedTextureDesc : ParsedResourceDesc
    {
        /// <summary>
        /// Material property name the texture is set under.
        /// </summary>
        public string mTextureUsage;

        public ParsedTextureDesc(string _name)
            : base(_name)
        {}
    }

    public class ParsedMaterialDesc : ParsedResourceDesc
    {
        public ParsedShaderDesc mShaderDesc;
        public ParsedTextureDesc[] mTextureDescs;

        public ParsedMaterialDesc(string _name)
            : base(_name)
        {
            mResourceType = "Material";
        }

        public bool LoadMaterialExternInfo(BundleDesc material_bundle)
        {

            BundleItemInfo matinfo = GetItemInfoFromName(material_bundle, mResourceName);

            // Only the first MatInfo is used. A missing item or a null MatInfo list returns false.
            if (matinfo != null && matinfo.mMats !=null)
            {
                return LoadMaterialExternInfo(matinfo.mMats[0], matinfo.mExterns);
            }
            else
            {
                return false;
            }
        }

        public bool LoadMaterialExternInfo(MatInfo material_info, Pair[] extern_info)
        {
            // Only the first two '-' parts are used. For example, "fx-Glow" gives shader Glow in
            // bundle path fx.
            string shaderInfo = ResourceMngTools.GetValueFromStringPairList(extern_info, material_info.mShaderPath);
            if (shaderInfo != null)
            {
                string[] prefixAndName = shaderInfo.Split('-');
                string shaderName = prefixAndName[1];
                string shaderPrefix = prefixAndName[0];

                mShaderDesc = new ParsedShaderDesc(shaderName);
                mShaderDesc.mU3DShaderID = material_info.mShaderName;
                mShaderDesc.mBundlePath = shaderPrefix;
            }
            else if(material_info.mShaderName!=null)//get alpha Material with local shader.
            {
                mShaderDesc = new ParsedShaderDesc(material_info.mShaderName);
                mShaderDesc.mU3DShaderID = material_info.mShaderName;
                mShaderDesc.mBundlePath = null;
            }

            // With no parameters, mTextureDescs is left as it was and the call still succeeds.
            if (material_info.mParams == null || material_info.mParams.Length == 0)
            {
                return true;
            }

            // The array runs parallel to mParams. Slots for empty values stay null, and the
            // assemble methods skip them.
            mTextureDescs = new ParsedTextureDesc[material_info.mParams.Length];

            for (int i = 0; i < material_info.mParams.Length; i++)
            {
                Pair nameValuePair = material_info.mParams[i];
                if (nameValuePair.mValue == null || nameValuePair.mValue.Length == 0)
                {
                    continue;
                }

                string textureInfo = ResourceMngTools.GetValueFromStringPairList(extern_info, nameValuePair.mValue);
                // A texture with an extern entry takes its name and bundle from the '-' parts.
                // Without one, the name comes from GetFileName and the bundle path is null, so the
                // target bundle is used.
                string resourceName = textureInfo == null ? ResourceMngTools.GetFileName(nameValuePair.mValue, false) : textureInfo.Split('-')[1];
                string bundleName = textureInfo == null ? null : textureInfo.Split('-')[0];

                ParsedTextureDesc texel_desc = new ParsedTextureDesc(resourceName);
                texel_desc.mBundlePath = bundleName;
                texel_desc.mTextureUsage = nameValuePair.mKey;

                mTextureDescs[i] = texel_desc;
            }
            return true;
        }


    } // ParsedMaterialDesc end
    
    //////////////////////////////////////////////////////////////////////////

    internal class MaterialParser : ResourceParser<ParsedMaterialDesc, Material>
    {
        public const string MATERIAL_LOADING_ERROR_NO_SHADER = "Material Loading Error: Shader is Null";
        public const string MATERIAL_LOADING_ERROR_NO_TEXTURE = "Material Loading Error: Texture is Null";

        public MaterialParser(ParsedMaterialDesc desc, ResourceMaker parent, AssetBundle target_bnd) : base(desc, parent, target_bnd)
        {}


        public MaterialParser(ParsedMaterialDesc desc, ResourceMaker parent) : base(desc, parent)
        {}

        public override object MakeResourceFromBundle()
        {
            // Assembly runs only if base setup left no error, and mResource is returned either
            // way.
            base.MakeResourceFromBundle();

            if (mLoadingError == null)
            {
                AssembleMaterial();
            }
            return mResource;
        }

        public void AssembleMaterial()
        {
            //Shader loading

            if (mDesc.mShaderDesc != null)
            {
                // A shader that Shader.Find already resolves takes priority. The shader bundle is
                // loaded only on a miss.
                Shader mat_shader = Shader.Find(mDesc.mShaderDesc.mU3DShaderID);

                if (mat_shader == null)
                {
                    AssetBundle shader_bnd = GetAssetBundleFromBundlePath(mDesc.mShaderDesc.mBundlePath);
                    UnityEngine.Object obj = shader_bnd.Load(mDesc.mShaderDesc.mResourceName);
                    mat_shader = obj as Shader;
                }
                mResource.shader = mat_shader;
            }

            // This also catches a material with no shader description whose own shader is null or
            // has an empty name.
            if (mResource.shader == null || mResource.shader.name.Length == 0)
            {
                mLoadingError = MaterialParser.MATERIAL_LOADING_ERROR_NO_SHADER + " Material: " + mDesc.mResourceName;
                return;
            }

            //Texel loading

            if (mDesc.mTextureDescs == null)
            {
                return;
            }

            foreach (ParsedTextureDesc texel_desc in mDesc.mTextureDescs)
            {
                if (texel_desc == null)
                {
                    continue;
                }
                // A texture with a bundle path comes from that bundle, and one without comes from
                // the target bundle.
                AssetBundle texel_bnd = texel_desc.mBundlePath != null
                                            ? GetAssetBundleFromBundlePath(texel_desc.mBundlePath)
                                            : mTargetBundle;

                Texture texel = texel_bnd.Load(texel_desc.mResourceName, typeof(Texture)) as Texture;

                if (texel != null)
                {
                    mResource.SetTexture(texel_desc.mTextureUsage, texel);
                }
                else
                {
                    // Each failure overwrites mLoadingError and the loop goes on, so only the last
                    // missing texture is reported.
                    mLoadingError = MaterialParser.MATERIAL_LOADING_ERROR_NO_TEXTURE + " Texture: " + texel_desc.mResourceName;
                }
            }
        }

        public override IEnumerator CoMakeResourceFromBundle()
        {
            // The base coroutine is awaited first, and assembly is skipped if it set an error.
            yield return mParent.StartCoroutine(base.CoMakeResourceFromBundle());
            if (mLoadingError != null)
            {
                yield break;
            }
            yield return mParent.StartCoroutine(CoAssembleMaterial());
        }

        public IEnumerator CoAssembleMaterial()
        {
            //Shader loading
            if (mDesc.mShaderDesc != null)
            {
                Shader mat_shader = Shader.Find(mDesc.mShaderDesc.mU3DShaderID);
                if (mat_shader == null)
                {
                    AssetBundle shader_bnd = GetAssetBundleFromBundlePath(mDesc.mShaderDesc.mBundlePath);

                    TCoBox<Shader> box = new TCoBox<Shader>();
                    yield return mParent.StartCoroutine(CoLoadObjectFormBundle(shader_bnd, mDesc.mShaderDesc.mResourceName, box));

                    mat_shader = box.mRef;
                }
                // When both an existing and a replacement shader are non-null, their instance IDs
                // are logged before the overwrite.
                if (mResource.shader != null && mat_shader != null)
                {
                    Debug.LogWarning(mResource.shader.GetInstanceID() + " --- " + mat_shader.GetInstanceID());
                }
                mResource.shader = mat_shader;
            }

            // This check tests only for null. An empty shader name passes here but not in
            // AssembleMaterial.
            if (mResource.shader == null)
            {
                mLoadingError = MaterialParser.MATERIAL_LOADING_ERROR_NO_SHADER + " Material: " + mDesc.mResourceName;
                yield break;
            }

            //Texel loading

            if (mDesc.mTextureDescs == null)
            {
                yield break;
            }

            foreach (ParsedTextureDesc texl_desc in mDesc.mTextureDescs)
            {
                if (texl_desc == null)
                {
                    continue;
                }
                AssetBundle texl_bnd = texl_desc.mBundlePath != null
                                           ? GetAssetBundleFromBundlePath(texl_desc.mBundlePath)
                                           : mTargetBundle;
                
                TCoBox<Texture> box = new TCoBox<Texture>();
                // Each load is awaited before the next texture, and the result is read from
                // box.mRef.
                yield return mParent.StartCoroutine(CoLoadObjectFormBundle(texl_bnd, texl_desc.mResourceName, box));
                
                Texture texl = box.mRef;

                if (texl != null)
                {
                    mResource.SetTexture(texl_desc.mTextureUsage, texl);
                }
                else
                {
                    mLoadingError = MaterialParser.MATERIAL_LOADING_ERROR_NO_TEXTURE + " Texture: " + texl_desc.mResourceName;
                }
            }
        } // CoAssembleMaterial() end.
    }
} // IxteTra end
