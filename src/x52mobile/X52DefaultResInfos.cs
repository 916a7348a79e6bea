/*
 * Keeps one shared catalogue of default character resources: stripped body parts and pet outfits
 * loaded from asset bundles, and default action files, each kept per sex in its own dictionary.
 * GetIns creates the instance on first use, and its constructor fills the dictionaries. Bundle
 * paths are built from the platform's streaming-assets location, or from a storage path once
 * SetSDCardResourcePath is called, and that call refills the entries. Callers look entries up by
 * name, read whole dictionaries by sex, or collect the distinct bundle paths to load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxteTra;

namespace x52mobile
{
	public class X52DefaultResInfos
	{
		private X52DefaultResInfos()
		{
			// Field initializers run before this body. The dictionaries therefore already exist,
			// and mSDCardPath is still empty, so the first fill uses streaming-assets paths.
			InitDefaultResourcePath();
		}
		private static X52DefaultResInfos sIns = null;
		/// <summary>
		/// Created lazily on the first call; later calls return the same object, so a path set
		/// through SetSDCardResourcePath applies to every caller.
		/// </summary>
		public static X52DefaultResInfos GetIns()
		{
			if (sIns == null)
			{
				sIns = new X52DefaultResInfos();
			}
			return sIns;
		}
		/**
		 * 动作数据、身体、材质数据、特效数据是已一bundle为单位给出.
		 * 需要根据bundle搜索到对应的资源信息.
		 **/
		public static Dictionary<string, List<DefaultResInf>> sBundleToRes = new Dictionary<string, List<DefaultResInf>>();
		
		private void InitDefaultResourcePath()
		{
			string femaleBodyAssetBundlePath = GetFemaleStrippedBodyAssetBundlePath();
			string maleBodyAssetBundlePath = GetMaleStrippedBodyAssetBundlePath();

			// Every male stripped part shares one bundle path, so GetDefBundle_Stripped returns a
			// single path for it. Indexer assignment overwrites existing keys, which lets this
			// method run again without duplicate-key errors.
			mStrippedBody_Male["10a001.bpt"] = new DefaultResInf("10a001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStrippedBody_Male["102001.bpt"] = new DefaultResInf("102001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStrippedBody_Male["103001.bpt"] = new DefaultResInf("103001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStrippedBody_Male["104001.bpt"] = new DefaultResInf("104001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStrippedBody_Male["105001.bpt"] = new DefaultResInf("105001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStrippedBody_Male["106001.bpt"] = new DefaultResInf("106001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStrippedBody_Male["107001.bpt"] = new DefaultResInf("107001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStrippedBody_Male["108001.bpt"] = new DefaultResInf("108001.bpt", maleBodyAssetBundlePath, ResType.BODY_PART_RES);

			mStripped_Female["11a001.bpt"] = new DefaultResInf("11a001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStripped_Female["112001.bpt"] = new DefaultResInf("112001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStripped_Female["113001.bpt"] = new DefaultResInf("113001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStripped_Female["114001.bpt"] = new DefaultResInf("114001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStripped_Female["115001.bpt"] = new DefaultResInf("115001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStripped_Female["116001.bpt"] = new DefaultResInf("116001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStripped_Female["117001.bpt"] = new DefaultResInf("117001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);
			mStripped_Female["118001.bpt"] = new DefaultResInf("118001.bpt", femaleBodyAssetBundlePath, ResType.BODY_PART_RES);

			mDefDress_PetFemale["312001001.bpt"] = new DefaultResInf("312001001.bpt", ConvertToStreamAssetBundlePath("art/role/pet/female/face/312001001.bpt.assetbundle"), ResType.BODY_PART_RES);
			mDefDress_PetFemale["314001001.bpt"] = new DefaultResInf("314001001.bpt", ConvertToStreamAssetBundlePath("art/role/pet/female/body/314001001.bpt.assetbundle"), ResType.BODY_PART_RES);

			mDefDress_PetMale["302001001.bpt"] = new DefaultResInf("302001001.bpt", ConvertToStreamAssetBundlePath("art/role/pet/male/face/302001001.bpt.assetbundle"), ResType.BODY_PART_RES);
			mDefDress_PetMale["304001001.bpt"] = new DefaultResInf("304001001.bpt", ConvertToStreamAssetBundlePath("art/role/pet/male/body/304001001.bpt.assetbundle"), ResType.BODY_PART_RES);


			// Action keys are the names callers ask for, not always the file name: dress_stand_01
			// maps to ui_stand_01_f.act here and to ui_stand_01_m.act for male. Action paths are
			// fixed and do not change with the storage path.
			mDefAct_Female["cp_sweet_03_dancepose_f"] = new DefaultResInf("cp_sweet_03_dancepose_f.act", "resources/art/role/actions", ResType.ACTION_RES);
			mDefAct_Female["dress_stand_01"] = new DefaultResInf("ui_stand_01_f.act", "resources/art/role/actions", ResType.ACTION_RES);

			mDefAct_Male["cp_funk_01_dancepose_m"] = new DefaultResInf("cp_funk_01_dancepose_m.act", "resources/art/role/actions", ResType.ACTION_RES);
			mDefAct_Male["dress_stand_01"] = new DefaultResInf("ui_stand_01_m.act", "resources/art/role/actions", ResType.ACTION_RES);


			mDefAct_PetFemale["pet_room_hello"] = new DefaultResInf("pet_room_hello_f.act", "resources/art/role/actions", ResType.ACTION_RES);
			mDefAct_PetFemale["pet_idle"] = new DefaultResInf("pet_idle.act", "resources/art/role/actions", ResType.ACTION_RES);

			mDefAct_PetMale["pet_room_hello"] = new DefaultResInf("pet_room_hello_m.act", "resources/art/role/actions", ResType.ACTION_RES);
			mDefAct_PetMale["pet_idle"] = new DefaultResInf("pet_idle.act", "resources/art/role/actions", ResType.ACTION_RES);
		}
		
		private string ConvertToStreamAssetBundlePath(string resource_path)
		{
			if(string.IsNullOrEmpty(mSDCardPath))
			{
				return GetUrlPrefix() + Application.dataPath + GetStreamingAssetsPrefix() + resource_path;
			}
			else
			{
				return "file://"+ mSDCardPath +resource_path;
			}			
		}		
		
		private string mSDCardPath = string.Empty;
		public void SetSDCardResourcePath(string path)
		{
			// Passing null or empty returns to streaming-assets paths. Entries handed out earlier
			// keep their old paths, because the refill stores new DefaultResInf objects.
			mSDCardPath = path;
			InitDefaultResourcePath();
		}
		
		public string GetUrlPrefix()
		{
			switch(Application.platform)
			{
				case RuntimePlatform.Android:
					return "jar:file://";	
				case RuntimePlatform.IPhonePlayer:
					return string.Empty;	
				default:
					return "file:///";
			}
		}
		public string GetStreamingAssetsPrefix()
		{
			switch(Application.platform)
			{
				case RuntimePlatform.Android:
					return "!/assets/";	
				case RuntimePlatform.IPhonePlayer:
					return "/Raw/";	
				default:
					return "/StreamingAssets/";
			}
		}
		
		public DefaultResInf GetDefResInf(string res_name)
		{
			// Search order settles shared keys. dress_stand_01 is found in the male actions before
			// the female ones. pet_room_hello and pet_idle are found in the male pet actions
			// first. So the female entries for these keys are never returned here. A null name
			// makes ContainsKey throw.
			if(mDefAct_Male.ContainsKey(res_name) == true)
			{
				return mDefAct_Male[res_name];
			}
			if(mDefAct_Female.ContainsKey(res_name) == true)
			{
				return mDefAct_Female[res_name];
			}
			if(mDefAct_PetMale.ContainsKey(res_name) == true)
			{
				return mDefAct_PetMale[res_name];
			}
			if(mDefAct_PetFemale.ContainsKey(res_name) == true)
			{
				return mDefAct_PetFemale[res_name];
			}
			if(mStripped_Female.ContainsKey(res_name) == true)
			{
				return mStripped_Female[res_name];
			}
			if(mStrippedBody_Male.ContainsKey(res_name) == true)
			{
				return mStrippedBody_Male[res_name];
			}
			if(mDefDress_PetFemale.ContainsKey(res_name) == true)
			{
				return mDefDress_PetFemale[res_name];
			}
			if(mDefDress_PetMale.ContainsKey(res_name) == true)
			{
				return mDefDress_PetMale[res_name];
			}
			// The single entries below match on mResName, not on a key. "cp_funk_01_dancepose_m"
			// hits the male action dictionary above, while "cp_funk_01_dancepose_m.act" falls
			// through to mAct_Male_ForChoose. Unmatched names give null.
			if(mFig_Male.mResName == res_name)
			{
				return mFig_Male;
			}
			if(mFig_Female.mResName == res_name)
			{
				return mFig_Female;
			}
			if(mFig_Pet.mResName == res_name)
			{
				return mFig_Pet;
			}
			if(mAct_Male_ForChoose.mResName == res_name)
			{
				return mAct_Male_ForChoose;
			}
			if(mAct_Female_ForChoose.mResName == res_name)
			{
				return mAct_Female_ForChoose;
			}
			return null;
		}
		
		private string GetFemaleStrippedBodyAssetBundlePath()
		{
			return ConvertToStreamAssetBundlePath("art/role/bodypart/female/strippedbody.assetbundle");
		}
		private string GetMaleStrippedBodyAssetBundlePath()
		{
			return ConvertToStreamAssetBundlePath("art/role/bodypart/male/strippedbody.assetbundle");
		}
		/// <summary>
		/// These three entries sit in no dictionary, so only GetDefResInf finds them and the
		/// bundle-list methods never include them.
		/// </summary>
		protected DefaultResInf mFig_Male = new DefaultResInf("fig_male", "art/role/actions/fig_male", null);
		protected DefaultResInf mFig_Female = new DefaultResInf("fig_female", "art/role/actions/fig_female", null);
		protected DefaultResInf mFig_Pet = new DefaultResInf("fig_pet", "art/role/actions/fig_pet", null);
		
		public List<string> GetDefBundle_Stripped(ResSex sex)
		{
			List<string> outList = new List<string>();
			// Any sex other than FEMALE selects the male set; the same holds for every method
			// below that takes ResSex.
			if (sex == ResSex.FEMALE) GetBundlesFromResInf(mStripped_Female, outList);
			else GetBundlesFromResInf(mStrippedBody_Male, outList);
			return outList;
		}
		public List<string> GetDefBundle_PetDress(ResSex sex)
		{
			List<string> outList = new List<string>();
			// The two pet outfit entries for each sex have different bundles, so this returns two
			// paths.
			if (sex == ResSex.FEMALE) GetBundlesFromResInf(mDefDress_PetFemale, outList);
			else GetBundlesFromResInf(mDefDress_PetMale, outList);
			return outList;
		}
		
		public Dictionary<string, DefaultResInf> GetDefRes_Stripped(ResSex sex)
		{
			// Returns the stored dictionary itself, so changes a caller makes show up in
			// GetDefResInf and in later bundle lists.
			if (sex == ResSex.FEMALE) return mStripped_Female;
			else return mStrippedBody_Male;
		}
		public Dictionary<string, DefaultResInf> GetDefRes_Action(ResSex sex)
		{
			if (sex == ResSex.FEMALE) return mDefAct_Female;
			else return mDefAct_Male;
		}
		public Dictionary<string, DefaultResInf> GetDefRes_PetAction(ResSex sex)
		{
			if (sex == ResSex.FEMALE) return mDefAct_PetFemale;
			else return mDefAct_PetMale;
		}
		public Dictionary<string, DefaultResInf> GetDefRes_PetDress(ResSex sex)
		{
			if (sex == ResSex.FEMALE) return mDefDress_PetFemale;
			else return mDefDress_PetMale;
		}
					
		private string mDataBundlePath;

		public string GetDefaultFXBundlePath()
		{
			// With mDataBundlePath empty, the FX bundle path follows the same storage rules as the
			// other bundles.
			if(string.IsNullOrEmpty(mDataBundlePath))
			{
				return ConvertToStreamAssetBundlePath("defaultfx.assetbundle");
			}
			else
			{
				return mDataBundlePath;
			}
		}
		
		public Dictionary<string, DefaultResInf> mStripped_Female = new Dictionary<string, DefaultResInf>();
		public Dictionary<string, DefaultResInf> mStrippedBody_Male = new Dictionary<string, DefaultResInf>();

		public DefaultResInf mAct_Male_ForChoose = new DefaultResInf("cp_funk_01_dancepose_m.act", "resources/art/role/actions", ResType.ACTION_RES);
		public DefaultResInf mAct_Female_ForChoose = new DefaultResInf("cp_sweet_03_dancepose_f.act", "resources/art/role/actions", ResType.ACTION_RES);

		public Dictionary<string, DefaultResInf> mDefAct_Female = new Dictionary<string, DefaultResInf>();
		public Dictionary<string, DefaultResInf> mDefAct_Male = new Dictionary<string, DefaultResInf>();

		public Dictionary<string, DefaultResInf> mDefAct_PetFemale = new Dictionary<string, DefaultResInf>();
		public Dictionary<string, DefaultResInf> mDefAct_PetMale = new Dictionary<string, DefaultResInf>();

		public Dictionary<string, DefaultResInf> mDefDress_PetFemale = new Dictionary<string, DefaultResInf>();
		public Dictionary<string, DefaultResInf> mDefDress_PetMale = new Dictionary<string, DefaultResInf>();

		protected void GetBundlesFromResInf(Dictionary<string, DefaultResInf> infos, List<string> outList)
		{
			foreach (DefaultResInf inf in infos.Values)
			{
				// Entries with an empty bundle path or name are skipped. Contains keeps each path
				// once, in order of first appearance, and also skips paths already in outList from
				// an earlier call.
				if (inf.mBundlePath.Length == 0 || inf.mResName.Length == 0) continue;
				if (!outList.Contains(inf.mBundlePath))
				{
					outList.Add(inf.mBundlePath);
				}

			}
		}
	}
}
