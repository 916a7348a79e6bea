/*
 * Carries the parameters for adding one resource to a character: the target Charactor, the
 * resource, bundle and base bundle names, and the expected type, plus an adornment type, action
 * channel and play type. Every constructor goes through Init for the shared fields, then overrides
 * only the extras it takes.
 */
using UnityEngine;
using IxteTra;

namespace x52mobile
{
    public class ActorAddResLink
    {
        public Charactor mChara = null;
        public string mResName = "";
        public string mBundleName = "";
        public System.Type mType = null;
        /// <summary>
        /// These defaults hold unless a constructor overrides them: the adornment constructor sets
        /// mEffType, and the channel constructor sets mActionChannel and mAPType.
        /// </summary>
        public AdornmentType mEffType = AdornmentType.ACTOR_ADORNMENT_OVER;
        public int mActionChannel = (int)ActionChannels.Body;
        public ActionPlayType mAPType = ActionPlayType.EndToLastFrame;
        public string mBaseBundleName = "";

        public ActorAddResLink(Charactor _chara, string resName, string bundleName, string baseBundleName, System.Type type)
        {
            Init(_chara, resName, bundleName, baseBundleName, type);
        }
        public ActorAddResLink(Charactor _chara, string resName, string bundleName, string baseBundleName, System.Type type, AdornmentType effType)
        {
            Init(_chara, resName, bundleName, baseBundleName, type);
            mEffType = effType;
        }
        public ActorAddResLink(Charactor _chara, string resName, string bundleName, string baseBundleName, System.Type type, int channelIdx, ActionPlayType apType)
        {
            Init(_chara, resName, bundleName, baseBundleName, type);
            mActionChannel = channelIdx;
            mAPType = apType;
        }
        /// <summary>
        /// Init sets only the five shared fields, so calling it again leaves the adornment type,
        /// channel and play type as they were.
        /// </summary>
        public void Init(Charactor _chara, string resName, string bundleName, string baseBundleName, System.Type type)
        {
            mChara = _chara;
            mResName = resName;
            mBundleName = bundleName;
            mBaseBundleName = baseBundleName;
            mType = type;
        }
    }
}
