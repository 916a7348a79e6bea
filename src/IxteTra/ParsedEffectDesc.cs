/*
 * Describes a special-effect resource: its type is fixed to "SpecialEffect", and
 * LoadEffectExternInfo fills per-renderer material descriptions, succeeding when the result is
 * non-null.
 */
namespace IxteTra
{
    class ParsedEffectDesc:ParsedResourceDesc
    {
        public ParsedRendererMaterialDesc[] mEffectMaterialDescs;
        public ParsedEffectDesc(string _name,string _bundlepath) : base(_name)
        {
            mResourceType = "SpecialEffect";
            mBundlePath = _bundlepath;
        }

        public bool LoadEffectExternInfo(BundleItemInfo effect_info)
        {
            mEffectMaterialDescs = ResourceMngTools.CreateParsedRendererMaterialDescList(effect_info);


            return (mEffectMaterialDescs != null);
        }
    }
    
}
