/*
 * Turns a body-part prefab stored in an asset bundle into a BodyPartResImpl. ParsedBptDesc reads
 * the bundle's XML item list, picks the item named after the resource and keeps its extern FBX
 * mapping. The parser instantiates the prefab and reads BPT XML from the Content of an ExternInfo
 * component. For each entry it builds a BodyPartEntry: either a SockingEntry for type "7", or
 * per-FBX skin objects with their bone lists. The temporary instance is destroyed afterwards. The
 * Resources-folder path is delegated to BodyPartParserLocal.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Xml;

namespace IxteTra
{
	//-----------------------------------------------------------------
	internal class ParsedBptDesc : ParsedResourceDesc
	{
		public ParsedBptDesc(string _name) : base(_name)
		{
		}

		/// <summary>
		/// Marks the type as "BodyPart" and loads every item info from the bundle description's
		/// XML. It then keeps the item whose name matches this resource, along with that item's
		/// extern FBX pairs.
		/// </summary>
		public ParsedBptDesc(string _name, string bundle_path, BundleDesc bnd_desc) : base(_name)
		{
			mResourceType = "BodyPart";
			
			mBundlePath = bundle_path;
			mItemInfos = BundleDescHelper.LoadFromXML(bnd_desc.DescXml);
			mBptItemInfo = GetItemInfoFromName(mItemInfos, mResourceName);
			mExternFBXs = mBptItemInfo.mExterns;
			mBundleDesc = bnd_desc;
		}

		/// <summary>
		/// Linear search that returns the value of the first pair whose key equals fbxpath exactly.
		/// It returns null when there are no pairs or no match; the value is later split on '-' in
		/// GetFBXResDescs.
		/// </summary>
		public string GetExternFBXBundlePath(string fbxpath)
		{
			if (mExternFBXs == null)
				return null;

			foreach(Pair p in mExternFBXs)
			{
				if (p.mKey == fbxpath)
					return p.mValue;
			}

			return null;
		}

		/// <summary>
		/// True when the bundle's item list holds an item with this name.
		/// </summary>
		public bool ContainsItemInfo(string name)
		{
			return (GetItemInfoFromName(mItemInfos, name) != null);
		}
		
		public BundleDesc mBundleDesc;
		public BundleItemInfo mBptItemInfo;
		public Pair[] mExternFBXs;
		public BundleItemInfo[] mItemInfos;
	}

	internal class BodyPartParser : 
	ResourceParser<ParsedBptDesc,
	BodyPartRes
	>
	{
		private BodyPartParserLocal mParser = new BodyPartParserLocal();
		
		public BodyPartParser(ParsedBptDesc desc, ResourceMaker parent, AssetBundle target_bundle) : base(desc, parent, target_bundle)
		{

		}

		public override object MakeResourceFromResourcesFolder()
		{
			mResource = mParser.LoadBPTFromPath(mDesc.mResourceName);
			return mResource;
		}
		
		public override object MakeResourceFromBundle()
		{
			//声明变量
			GameObject bptdata = (GameObject)mTargetBundle.Load(mDesc.mResourceName, typeof(GameObject));
			// Works on a copy, so renderers can be reparented and materials replaced without
			// touching the bundle asset. The copy takes the source name, dropping the "(Clone)"
			// suffix that Unity adds.
			GameObject NewObj = (GameObject)(GameObject.Instantiate(bptdata));
			NewObj.name = bptdata.name;
			ExternInfo info = NewObj.GetComponentInChildren<ExternInfo>();

			XmlDocument bpt_xml = ResourceMngTools.StringToXml(info.Content);

			BPTFileInfo bptinfo = new BPTFileInfo(bpt_xml);
			BodyPartResImpl bpt_res = new BodyPartResImpl(mDesc.mResourceName, mDesc.mBundlePath, mParent.GetResourceLoader().BundleLoader, bptinfo.type, bptinfo.height);

			// Assigned before the entries are added, so mResource is the very object that gets
			// filled.
			mResource = bpt_res;

			//遍历所有骨架肌肉
			for (int i = 0; i < bptinfo.entrys.Length; i++)
			{
				//取得骨架肌肉信息
				BPTFileInfo.EntryInfo entry_info = bptinfo.entrys[i];
				BodyPartEntry entry = _CreateBodyPartEntry(NewObj, entry_info);

				bpt_res.Org.AddBodyPareEntry(entry);
			}

			// The skin renderers were moved under their own new roots by GetSkinObj, so destroying
			// the copy leaves them alive.
			GameObject.Destroy(NewObj);

			return mResource;
		}


		/// <summary>
        /// 获取皮肤
		/// </summary>
		private GameObject GetSkinObj(GameObject Obj, string SkinName)
		{
			// A renderer matches when its name starts with SkinName. Because && binds tighter than
			// ||, any "cm"-prefixed renderer also matches a "cm" SkinName, so "cm_body" also takes
			// "cm_hand". The new root starts inactive.
			GameObject Skin = new GameObject(SkinName);
			SkinnedMeshRenderer[] RenderList = Obj.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer Ren in RenderList)
			{
				if (Ren.name.StartsWith(SkinName) || SkinName.StartsWith("cm") && Ren.name.StartsWith("cm"))
				{
					Ren.gameObject.transform.parent = Skin.transform;
				}
			}
			Skin.SetActive(false);
			return Skin;
		}

		/// <summary>
		/// 设置Material的Shader
		/// </summary>
		private void SetMaterialShader(GameObject Obj)
		{
			// Builds a map from material name to shader name out of externs shaped like
			// "Shader:<material>:<shader>". When a material is listed more than once, the first
			// entry wins.
			ExternInfo Info = Obj.GetComponentInChildren<ExternInfo>();
			if (Info != null)
			{
				Dictionary<string, string> ShaderInfo = new Dictionary<string, string>();
				foreach (string SInfo in Info.Externs)
				{
					string[] InfoSp = SInfo.Split(':');
					if (InfoSp[0] != "Shader")
						continue;

					if (ShaderInfo.ContainsKey(InfoSp[1]) == false)
					{
						ShaderInfo.Add(InfoSp[1], InfoSp[2]);
					}
				}
				Renderer[] rends = Obj.GetComponentsInChildren<Renderer>();
				foreach (Renderer rend in rends)
				{
					if (rend.sharedMaterial == null)
						continue;

					string material_name = rend.sharedMaterial.name;
					if (ShaderInfo.ContainsKey(material_name) == false)
						continue;

					// The name is read before rend.material creates the per-renderer copy, so the
					// copy keeps the original name instead of Unity's "(Instance)" suffix.
					string new_name = rend.sharedMaterial.name;
					rend.material.name = new_name;

					rend.material.shader = mParent.FindShader(ShaderInfo[material_name]);
				}
			}
		}


		/// <summary>
        /// 获取皮肤对应的骨架
		/// </summary>
		private SkinnedMeshInfo[] GetSkinBones(GameObject Obj, string SkinName)
		{
			//找出该骨架对应所有的SkinName列表
			List<string> SkinList = new List<string>();
			// Uses the same prefix rule as GetSkinObj. This must run before GetSkinObj, which
			// moves the matching renderers out of Obj.
			SkinnedMeshRenderer[] RenderList = Obj.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer Ren in RenderList)
			{
				if (Ren.name.StartsWith(SkinName) || SkinName.StartsWith("cm") && Ren.name.StartsWith("cm"))
				{
					SkinList.Add(Ren.name);
				}
			}

			ExternInfo externInfo = Obj.GetComponentInChildren<ExternInfo>();
			List<SkinnedMeshInfo> Infos = new List<SkinnedMeshInfo>();
			foreach (string Skin in SkinList)
			{
				SkinnedMeshInfo SMInfo = new SkinnedMeshInfo();
				List<string> BoneArray = new List<string>();
				string rootBoneName = string.Empty;
				// "Bone:<skin>:<b1>:<b2>..." externs supply the bone names, skipping empty items
				// such as one left by a trailing colon. "RootBone:<skin>:<root>" supplies the
				// root; a skin without one gets an empty string.
				foreach (string Ex in externInfo.Externs)
				{
					string[] ExArray = Ex.Split(':');
					if (ExArray[1] == Skin)
					{
						if (ExArray[0] == "Bone")
						{
							for (int i = 2; i < ExArray.Length; i++)
							{
								if (string.IsNullOrEmpty(ExArray[i]) == false)
								{
									BoneArray.Add(ExArray[i]);
								}
							}
						}
						else if (ExArray[0] == "RootBone")
						{
							rootBoneName = ExArray[2];
						}
					}
				}
				SMInfo.mBoneNames = BoneArray.ToArray();
				SMInfo.mRootBoneName = rootBoneName;
				Infos.Add(SMInfo);
			}
			return Infos.ToArray();
		}

		/// <summary>
		/// Per-skin load data: the FBX object name, the bundle path when one is known from the
		/// extern mapping, and the material infos.
		/// </summary>
		private class FBXResDesc
		{
			public string mFBXName;
			public string mFBXPath;
			public BPTFileInfo.BPTMatInfo[] mMats;
		}

		/// <summary>
		/// Type "7" entries yield a SockingEntry whose material comes from the root MeshRenderer,
		/// or a new Diffuse material if there is none. Other entries yield one BodyPartChr per FBX
		/// name. side, len and fat are parsed with int.Parse, which throws on non-numeric text.
		/// </summary>
		private BodyPartEntry _CreateBodyPartEntry(GameObject Fbx, BPTFileInfo.EntryInfo entry_info)
		{

			List<BodyPartChr> ChrData = new List<BodyPartChr>();
			FBXResDesc[] res_descs = null;
			FBXResDesc[] material_for_mats = null;

			GetFBXResDescs(entry_info, out res_descs, out material_for_mats);

            // Runs before the skins are split off, so they carry the replaced shaders. It is
            // repeated on every entry call.
            SetMaterialShader(Fbx);

			// Non-empty only for type "7" entries that have at least one skin. A type "7" entry
			// with no skins falls through and produces a BodyPartEntry with no parts.
			if (material_for_mats.Length > 0)
			{
				Material mat = null;
				MeshRenderer render = Fbx.GetComponent<MeshRenderer>();
				if(render != null)
				{
					mat = render.sharedMaterial;
				}

				if (mat == null)
				{
					mat = new Material(Shader.Find("Diffuse"));
				}
				SockingEntry entry = new SockingEntry(mat);
				return entry;
			}



			for (int i = 0; i < res_descs.Length; ++i)
			{
				SkinnedMeshInfo[] skins = GetSkinBones(Fbx, res_descs[i].mFBXName);

				GameObject skin = GetSkinObj(Fbx, res_descs[i].mFBXName);
				BodyPartChr Chr = new BodyPartChr();
				Chr.mGameObj = skin;
				Chr.mSkins = skins;
				
				/*add hide flag*/
				Chr.mGameObj.hideFlags |= HideFlags.HideInHierarchy;

				ChrData.Add(Chr);
			}

			BodyPartEntry newEntry = new BodyPartEntry(ChrData, int.Parse(entry_info.side), int.Parse(entry_info.len), int.Parse(entry_info.fat));
			return newEntry;
		}

		/// <summary>
		/// Coroutine variant of MakeResourceFromBundle that waits for the asynchronous prefab load.
		/// It names the resource by bpt_name from the XML rather than by the description's resource
		/// name.
		/// </summary>
		public override System.Collections.IEnumerator CoMakeResourceFromBundle()
		{
			AssetBundleRequest bnd_req = mTargetBundle.LoadAsync(mDesc.mResourceName, typeof(GameObject));
			yield return bnd_req;

			GameObject Obj = bnd_req.asset as GameObject;
			GameObject NewObj = (GameObject)(GameObject.Instantiate(Obj));
			NewObj.name = Obj.name;
			ExternInfo Info = NewObj.GetComponentInChildren<ExternInfo>();
			
			XmlDocument bpt_xml = ResourceMngTools.StringToXml(Info.Content);
			BPTFileInfo bpt_info = new BPTFileInfo(bpt_xml);
			BodyPartResImpl bpt_res = new BodyPartResImpl(bpt_info.bpt_name, mDesc.mBundlePath, mParent.GetResourceLoader().BundleLoader, bpt_info.type, bpt_info.height);
			mResource = bpt_res;

			//遍历所有骨架肌肉
			for (int i = 0; i < bpt_info.entrys.Length; i++)
			{
				//取得骨架肌肉信息
				BPTFileInfo.EntryInfo ei = bpt_info.entrys[i];
				BodyPartEntry entry = _CreateBodyPartEntry(NewObj, ei);
				
				bpt_res.Org.AddBodyPareEntry(entry);
			}
			
			GameObject.Destroy(NewObj);
		}

		/// <summary>
		/// For type "7", each skin contributes only its material list. Otherwise, skins with an
		/// empty mesh filename are skipped. A mapped value such as "chars/body-cm_body01" splits
		/// into path "chars/body" and name "cm_body01"; an unmapped skin takes its name from the
		/// mesh filename.
		/// </summary>
		private void GetFBXResDescs(BPTFileInfo.EntryInfo ei, out FBXResDesc[] local_bpt, out FBXResDesc[] mat_stock)
		{
			List<FBXResDesc> bpt_list = new List<FBXResDesc>();
			List<FBXResDesc> mat_list = new List<FBXResDesc>();

			for (int i = 0; i < ei.mSkins.Length; ++i)
			{
				BPTFileInfo.BPTSkinInfo si = ei.mSkins[i];
				FBXResDesc bprd = new FBXResDesc();

				if (ei.type == "7")
				{
					bprd.mMats = si.mMatInfos;
					mat_list.Add(bprd);
				}
				else
				{
					if (si.mMeshFilename.Length == 0)
						continue;
					
					string full_name = mDesc.GetExternFBXBundlePath(si.mMeshFilename);
					if (full_name != null)
					{
						bprd.mFBXName = full_name.Split('-')[1];
						bprd.mFBXPath = full_name.Split('-')[0];
						bprd.mMats = si.mMatInfos;
					}
					else
					{
						bprd.mFBXName = ResourceMngTools.GetFileName(si.mMeshFilename, false);
					}
					bpt_list.Add(bprd);
				}
			}

			local_bpt = bpt_list.ToArray();
			mat_stock = mat_list.ToArray();
		}

		/// <summary>
		/// Creates a MaterialParser for one material, loading its extern info from the same bundle
		/// description and target bundle.
		/// </summary>
		private MaterialParser _CreateMaterialParserLocal(BPTFileInfo.BPTMatInfo mi)
		{
			ParsedMaterialDesc mat_desc = new ParsedMaterialDesc(mi.mat_name);
			mat_desc.LoadMaterialExternInfo(mDesc.mBundleDesc);
			MaterialParser mat_parser = new MaterialParser(mat_desc, mParent, mTargetBundle);
			return mat_parser;
		}

		/// <summary>
		/// Creates an FBXParser for one FBX name, with extern info taken from the same bundle
		/// description.
		/// </summary>
		private FBXParser _CreateFBXParserLocal(FBXResDesc bprd)
		{
			ParsedFBXDesc fbx_desc = new ParsedFBXDesc(bprd.mFBXName);
			fbx_desc.LoadFBXExternInfo(mDesc.mBundleDesc);
			FBXParser fbx_parser = new FBXParser(fbx_desc, mParent, mTargetBundle);

			return fbx_parser;
		}

		/// <summary>
		/// Searches only descendants of chr, not chr itself, then gives the first match's
		/// SkinnedMeshRenderer a single material.
		/// </summary>
		private void _SetChrMaterial(GameObject chr, Material mat, string submesh_name)
		{
			Material[] sharedMats = new Material[1];
			sharedMats[0] = mat;
			
			GameObject subobj = MidCommonTools.FindFirstSubObjectByName(chr, submesh_name);
			SkinnedMeshRenderer comp = subobj.GetComponent<SkinnedMeshRenderer>();
			comp.sharedMaterial = mat;
			comp.sharedMaterials = sharedMats;
		}

	}

}
