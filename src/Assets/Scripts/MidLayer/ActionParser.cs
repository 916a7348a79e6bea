/*
 * Builds an action resource from an XML text description that names an optional root-motion clip,
 * an action-data clip and a set of exclusive names. There are three load paths: a synchronous
 * bundle load, a coroutine bundle load, and a load from the Resources folder. Each path parses the
 * text through _CreateX52ActionFileInfo and fills a two-slot clip array. It then names the result
 * after the description file with ".txt" removed.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Xml;

namespace IxteTra
{
	internal class ActionParser : ResourceParser<
	ParsedResourceDesc,
	ActionResource
	>
	{
		public ActionParser(ParsedResourceDesc desc, ResourceMaker parent) : base(desc, parent)
		{

		}

		public ActionParser(ParsedResourceDesc desc, ResourceMaker parent, AssetBundle target_bundle) : base(desc, parent, target_bundle)
		{

		}

        /// <summary>
        /// Loads the text first, because the clip names come from it. The clips are then loaded
        /// from the same bundle, and the result is both stored in mResource and returned.
        /// </summary>
        public override object MakeResourceFromBundle()
		{
			UnityEngine.Object action = mTargetBundle.Load(mDesc.mResourceName, typeof(TextAsset));
			TextAsset action_text = action as TextAsset;
			ACTFileInfoX52 act_info = _CreateX52ActionFileInfo(action_text.text);
			
			// Slot 0 holds the root-motion clip and stays null when the description lists none;
			// slot 1 holds the action-data clip.
			AnimationClip[] action_clip = new AnimationClip[2];
			if (act_info.mRootMotionInfo != null)
			{
				action_clip[0] = mTargetBundle.Load(act_info.mRootMotionInfo.mName, typeof(AnimationClip)) as AnimationClip;
			}
			action_clip[1] = mTargetBundle.Load(act_info.mActionDataInfo.mName, typeof(AnimationClip)) as AnimationClip;

			// Replace removes every ".txt" in the name, so "run.txt" becomes "run".
			string res_name = mDesc.mResourceName.Replace(".txt", string.Empty);
			ActionResourceX52 res = new ActionResourceX52(res_name, action_clip, act_info.mExculsiveNames);

			mResource = res;
			
			return mResource;
		}

		/// <summary>
		/// Yields on each asynchronous request in turn: the text, then the optional root-motion
		/// clip, then the action clip. The finished resource is only reachable through mResource
		/// once the coroutine has run to its end.
		/// </summary>
		public override System.Collections.IEnumerator CoMakeResourceFromBundle()
		{
			AssetBundleRequest bnd_req = mTargetBundle.LoadAsync(mDesc.mResourceName, typeof(TextAsset));
			yield return bnd_req;

			AnimationClip[] clips = new AnimationClip[2];
			TextAsset act_file = bnd_req.asset as TextAsset;
			ACTFileInfoX52 act_info = _CreateX52ActionFileInfo(act_file.text);
			if (act_info.mRootMotionInfo != null)
			{
				AssetBundleRequest rot_req = mTargetBundle.LoadAsync(act_info.mRootMotionInfo.mName, typeof(AnimationClip));
				yield return rot_req;
				clips[0] = rot_req.asset as AnimationClip;
			}

			AssetBundleRequest act_req = mTargetBundle.LoadAsync(act_info.mActionDataInfo.mName, typeof(AnimationClip));
			yield return act_req;
			clips[1] = act_req.asset as AnimationClip;

			string res_name = mDesc.mResourceName.Replace(".txt", string.Empty);
			ActionResourceX52 res = new ActionResourceX52(res_name, clips, act_info.mExculsiveNames);

			mResource = res;
		}

		/// <summary>
		/// Resources.Load expects paths without an extension, so ".txt" is stripped before loading
		/// the text. The clips are looked up in the description file's folder, joined with "/".
		/// This path returns the resource without assigning mResource.
		/// </summary>
		public override object MakeResourceFromResourcesFolder()
		{
			TextAsset text_asset = Resources.Load(mDesc.mResourceName.Replace(".txt", string.Empty), typeof(TextAsset)) as TextAsset;
			string res_path = ResourceMngTools.GetFilePath(mDesc.mResourceName);
			
			ACTFileInfoX52 act_info = _CreateX52ActionFileInfo(text_asset.text);

			AnimationClip[] clips = new AnimationClip[2];
			if (act_info.mRootMotionInfo != null)
			{
				clips[0] = Resources.Load(res_path+"/"+act_info.mRootMotionInfo.mName, typeof(AnimationClip)) as AnimationClip;
			}
			clips[1] = Resources.Load(res_path+"/"+act_info.mActionDataInfo.mName, typeof(AnimationClip)) as AnimationClip;

			string res_name = mDesc.mResourceName.Replace(".txt", string.Empty);
			ActionResourceX52 res = new ActionResourceX52(res_name, clips, act_info.mExculsiveNames);
			return res;
		}
		
		/// <summary>
		/// Shared by all three load paths: it turns the raw text into an XmlDocument and wraps it
		/// in ACTFileInfoX52.
		/// </summary>
		protected ACTFileInfoX52 _CreateX52ActionFileInfo(string data)
		{
			XmlDocument act_xml = ResourceMngTools.StringToXml(data);
			ACTFileInfoX52 act_info = new ACTFileInfoX52(act_xml);
			return act_info;
		}

	}

}
