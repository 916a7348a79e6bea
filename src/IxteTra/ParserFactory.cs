/*
 * Builds the IResourceParser that turns one named asset request into a loaded object, choosing the
 * parser class from the requested System.Type. Both methods map the type to a string with
 * ResourceMngTools.ResourceTypeToString and switch on that string. A string with no case leaves
 * the result null, which ResourceMaker reports as ERROR_UNKNOWN_RESOURCE_TYPE.
 * CreateResourceParser builds parsers without a bundle. CreateResourceParserFromBundle passes the
 * open AssetBundle and, for materials, meshes, effects and body parts, reads extra settings from
 * the bundle's BundleDesc.
 */
using System;
using UnityEngine;

namespace IxteTra {
public class ParserFactory {
    /// <summary>
    /// Handed to every parser created here; ResourceMaker exposes GetLoadedAssetBundle,
    /// GetResourceLoader and StartCoroutine for them.
    /// </summary>
    protected ResourceMaker mResourceMaker;
    
    public ParserFactory(ResourceMaker res_maker) {
        mResourceMaker = res_maker;
    }

    // used by: 1. resources folder; 2. directly from filesystem; 3. sync from bundle
    public IResourceParser CreateResourceParser(Type type, string name, out string error) {
        // Serves the Resources-folder path. error is set to null and never changed, so callers
        // must treat a null return as the failure signal. Matching is on exact types: Texture2D,
        // Texture3D, MeshRenderer and SkinnedMeshRenderer map to strings with no case here and
        // return null. EffectRes maps to the GameObject string and gets a plain GameObject parser.
        error = null;
        IResourceParser parser = null;

        switch(ResourceMngTools.ResourceTypeToString(type)) {
        case ResourceMngTools.RESOURCE_TYPE_TEXTASSET:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, TextAsset>(parsed_res_desc, mResourceMaker);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_TEXTURE:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, Texture>(parsed_res_desc, mResourceMaker);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_ANIMATIONCLIP:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, AnimationClip>(parsed_res_desc, mResourceMaker);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_AUDIOCLIP:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, AudioClip>(parsed_res_desc, mResourceMaker);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_SHADER:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, Shader>(parsed_res_desc, mResourceMaker);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_MATERIAL:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, Material>(parsed_res_desc, mResourceMaker);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_GAMEOBJECT:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, GameObject>(parsed_res_desc, mResourceMaker);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_BODYPART:
            {
                // The third argument is the bundle, and it is null here because nothing is read
                // from one.
                ParsedBptDesc parsed_desc = new ParsedBptDesc(name);
                parser = new BodyPartParser(parsed_desc, mResourceMaker, null);
            }
            break;
        
        case ResourceMngTools.RESOURCE_TYPE_ACTION:
            {
                ParsedResourceDesc parsed_desc = new ParsedResourceDesc(name);
                parser = new ActionParser(parsed_desc, mResourceMaker);    
            }
            break;
        }
        return parser;
    }

    // used by: 1. async from bundles; 2. syncload from bundles
    public IResourceParser CreateResourceParserFromBundle(
        BundleDesc bnd_desc, AssetBundle bnd, 
        Type type, string name, string bundle_path, out string error) {
        // The bundle counterpart of CreateResourceParser. bnd goes to each parser, and bnd_desc,
        // the bundle's BundleDesc asset, supplies per-item settings. bundle_path reaches only the
        // effect and body-part descriptors. error is again always null on return.
        error = null;
        IResourceParser parser = null;

        switch(ResourceMngTools.ResourceTypeToString(type)) {
        case ResourceMngTools.RESOURCE_TYPE_TEXTASSET:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, TextAsset>(parsed_res_desc, mResourceMaker, bnd);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_TEXTURE:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, Texture>(parsed_res_desc, mResourceMaker, bnd);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_ANIMATIONCLIP:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, AnimationClip>(parsed_res_desc, mResourceMaker, bnd);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_AUDIOCLIP:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, AudioClip>(parsed_res_desc, mResourceMaker, bnd);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_SHADER:
            {
                ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                parser = new ResourceParser<ParsedResourceDesc, Shader>(parsed_res_desc, mResourceMaker, bnd);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_MATERIAL:
            {
                // Extra material settings from bnd_desc are loaded into the descriptor before it
                // is handed to MaterialParser.
                ParsedMaterialDesc parsed_mat_desc = new ParsedMaterialDesc(name);
                parsed_mat_desc.LoadMaterialExternInfo(bnd_desc);
                parser = new MaterialParser(parsed_mat_desc, mResourceMaker, bnd);
            }
            break;
            
        case ResourceMngTools.RESOURCE_TYPE_GAMEOBJECT:
            {
                // A GameObject request is resolved through the bundle's item list: the entry whose
                // mName equals name decides, by its mType, which parser is used.
                BundleItemInfo item_info = ParsedResourceDesc.GetItemInfoFromName(bnd_desc, name);
                // This break leaves the outer type switch. A name missing from the descriptor
                // therefore returns null, and so does any mType other than the five matched below.
                if(item_info == null) {
                    break;
                }
                switch(item_info.mType) {
                // Skinned and static meshes share FBXParser, and the item's settings are copied
                // into the descriptor first.
                case "Resource_SkinnedMesh":
                case "Resource_StaticMesh":
                    {
                        ParsedFBXDesc parsed_desc = new ParsedFBXDesc(name);
                        parsed_desc.LoadFBXExternInfo(item_info);
                        parser = new FBXParser(parsed_desc, mResourceMaker, bnd);
                    }
                    break;
                case "Resource_Particle_Legacy":
                case "Resource_Particle_System":
                    {
                        ParsedEffectDesc parsed_desc = new ParsedEffectDesc(name, bundle_path);
                        parsed_desc.LoadEffectExternInfo(item_info);
                        parser = new EffectParser(parsed_desc, mResourceMaker, bnd);
                    }
                    break;
                case "Resource_Prefab":
                    {
                        ParsedResourceDesc parsed_res_desc = new ParsedResourceDesc(name);
                        parser = new ResourceParser<ParsedResourceDesc, GameObject>(parsed_res_desc, mResourceMaker, bnd);
                    }
                    break;
                }
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_BODYPART:
            {
                // Unlike the non-bundle case, the body-part descriptor gets the bundle path and
                // descriptor, and the real bundle is passed on.
                ParsedBptDesc parsed_desc = new ParsedBptDesc(name, bundle_path, bnd_desc);
                parser = new BodyPartParser(parsed_desc, mResourceMaker, bnd);
            }
            break;
        case ResourceMngTools.RESOURCE_TYPE_ACTION:
            {
                ParsedResourceDesc parsed_desc = new ParsedResourceDesc(name);
                parser = new ActionParser(parsed_desc, mResourceMaker, bnd);    
            }
            break;
        }
        return parser;
    }
}

} // namespace IxteTra
