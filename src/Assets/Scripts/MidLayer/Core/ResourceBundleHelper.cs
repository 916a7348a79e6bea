/*
 * Converts between an XML string and arrays of BundleItemInfo records, each describing a named,
 * typed resource with its materials, external references and user key/value data. LoadFromXML
 * reads ItemInfo elements and their MatInfo, Params, Externs and UserData children into these
 * classes. ToXMLStr writes the same element and attribute names back, so its output can be loaded
 * again. BundleDesc is a ScriptableObject that holds XML text in DescXml, and ResourceTypeTag
 * holds string constants.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace IxteTra
{
	/// <summary>
	/// Each constant's value is the same text as its name.
	/// </summary>
	public class ResourceTypeTag
	{
		public const string Resource_StaticMesh = "Resource_StaticMesh";
		public const string Resource_SkinnedMesh = "Resource_SkinnedMesh";
		public const string Resource_Animation = "Resource_Animation";
		public const string Resource_Particle_Legacy = "Resource_Particle_Legacy";
		public const string Resource_Particle_System = "Resource_Particle_System";
		public const string Resource_Prefab = "Resource_Prefab";
		public const string Resource_Material = "Resource_Material";
		public const string Resource_Shader = "Resource_Shader";
		public const string Resource_Texture = "Resource_Texture";
		public const string Resource_TxtAsset = "Resource_TxtAsset";
		public const string	Resource_Sound        = "Resource_Sound";
	}

	/// <summary>
	/// The meaning of the two strings depends on the element that filled it: texture and path for
	/// Params, path and bundle for Externs, key and value for UserData.
	/// </summary>
	public class Pair
	{
		public Pair(string Key,string Value)
		{
			mKey = Key;
			mValue = Value;
		}
		public string mKey;
		public string mValue;
	}

	public class MatInfo
	{
		public string mName = string.Empty;
		public string mMatPath = string.Empty;
		public string mOwnerName = string.Empty;
		/// <summary>
		/// Loading reads this with int.Parse, so a MatInfo element whose Index attribute is missing
		/// or not an integer makes LoadFromXML throw FormatException.
		/// </summary>
		public int mIndex;
		public Pair[] mParams;

		public string mShaderName = string.Empty;
		public string mShaderPath = string.Empty;
	}

	public class BundleItemInfo
	{
		public string mName = string.Empty;
		public string mPath = string.Empty;
		public string mType = string.Empty;
		public MatInfo[] mMats;
		public Pair[] mExterns;
		public Pair[] mUserData;
	}

	public class BundleDesc : ScriptableObject
	{
		public string DescXml = string.Empty;
		
		/// <summary>
		/// Unity ScriptableObjects must be made through CreateInstance rather than a constructor.
		/// </summary>
		public static BundleDesc Create()
		{
			BundleDesc b = BundleDesc.CreateInstance<BundleDesc>();
			return b;
		}
	}

	public class BundleDescHelper
	{
		public static BundleItemInfo[] LoadFromXML(string XmlStr)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, the parser does not fetch external resources, such as DTDs, that
			// the string refers to.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(XmlStr);

			List<BundleItemInfo> InfoList = new List<BundleItemInfo>();
			// The path is relative to the document, so only ItemInfo elements directly under a
			// root named BundleDesc are read; any other root gives an empty result array.
			XmlNodeList Items = xmlDoc.SelectNodes("BundleDesc/ItemInfo");
			foreach (XmlElement item in Items)
			{
				BundleItemInfo bundleInfo = new BundleItemInfo();
				// A missing attribute reads as an empty string, not null, so the string fields are
				// never null after loading.
				bundleInfo.mName = item.GetAttribute("Name");
				bundleInfo.mPath = item.GetAttribute("Path");
				bundleInfo.mType = item.GetAttribute("Type");

				List<MatInfo> matInfoList = new List<MatInfo>();
				// Only direct MatInfo children of this item are selected, not nested descendants.
				XmlNodeList Mats = item.SelectNodes("MatInfo");
				foreach (XmlElement mat in Mats)
				{
					MatInfo info = new MatInfo();
					info.mName = mat.GetAttribute("MatName");
					info.mMatPath = mat.GetAttribute("MatPath");
					info.mOwnerName = mat.GetAttribute("OwnerName");
					info.mIndex = int.Parse(mat.GetAttribute("Index"));
					info.mShaderName = mat.GetAttribute("ShaderName");
					info.mShaderPath = mat.GetAttribute("ShaderPath");
					//shader

					XmlNodeList Params = mat.SelectNodes("Params");
					List<Pair> paramList = new List<Pair>();
					foreach (XmlElement param in Params)
					{
						paramList.Add(new Pair(param.GetAttribute("Texture"), param.GetAttribute("Path")));
					}
					// The arrays built here are never null, even when there are no matching child
					// elements; they are empty instead.
					info.mParams = paramList.ToArray();
					matInfoList.Add(info);
				}
				bundleInfo.mMats = matInfoList.ToArray();

				List<Pair> externList = new List<Pair>();
				XmlNodeList Externs = item.SelectNodes("Externs");
				foreach (XmlElement ext in Externs)
				{
					externList.Add(new Pair(ext.GetAttribute("Path"), ext.GetAttribute("Bundle")));
				}
				bundleInfo.mExterns = externList.ToArray();

				List<Pair> userList = new List<Pair>();
				XmlNodeList UserDatas = item.SelectNodes("UserData");
				foreach (XmlElement user in UserDatas)
				{
					userList.Add(new Pair(user.GetAttribute("Key"), user.GetAttribute("Value")));
				}
				bundleInfo.mUserData = userList.ToArray();

				InfoList.Add(bundleInfo);
			}

			return InfoList.ToArray();
		}

		/// <summary>
		/// Each field is written as an attribute or a child element, using the names LoadFromXML
		/// reads back. A null BundleItems array throws.
		/// </summary>
		public static string ToXMLStr(BundleItemInfo[] BundleItems)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement rootElem = doc.CreateElement("BundleDesc");
			doc.AppendChild(rootElem);

			foreach (BundleItemInfo item in BundleItems)
			{
				XmlElement itemInfo = doc.CreateElement("ItemInfo");
				rootElem.AppendChild(itemInfo);

				itemInfo.SetAttribute("Name", item.mName);
				itemInfo.SetAttribute("Path", item.mPath);
				itemInfo.SetAttribute("Type", item.mType);

				// Null mMats, mParams, mExterns and mUserData are skipped, so after saving and
				// loading again they come back as empty arrays.
				foreach (MatInfo mat in item.mMats ?? new MatInfo[0])
				{
					XmlElement matInfo = doc.CreateElement("MatInfo");
					itemInfo.AppendChild(matInfo);

					matInfo.SetAttribute("MatName", mat.mName);
					matInfo.SetAttribute("MatPath", mat.mMatPath);
					matInfo.SetAttribute("OwnerName", mat.mOwnerName);
					matInfo.SetAttribute("Index", mat.mIndex.ToString());

					matInfo.SetAttribute("ShaderName", mat.mShaderName);
					matInfo.SetAttribute("ShaderPath", mat.mShaderPath);
					//shader


					if (mat.mParams != null)
					{
						foreach (Pair param in mat.mParams)
						{
							XmlElement paramInfo = doc.CreateElement("Params");
							matInfo.AppendChild(paramInfo);

							paramInfo.SetAttribute("Texture", param.mKey);
							paramInfo.SetAttribute("Path", param.mValue);
						}
					}
				}

				if (item.mExterns != null)
				{
					foreach (Pair ext in item.mExterns)
					{
						XmlElement extInfo = doc.CreateElement("Externs");
						itemInfo.AppendChild(extInfo);

						extInfo.SetAttribute("Path", ext.mKey);
						extInfo.SetAttribute("Bundle", ext.mValue);
					}
				}

				if (item.mUserData != null)
				{
					foreach (Pair user in item.mUserData)
					{
						XmlElement userInfo = doc.CreateElement("UserData");
						itemInfo.AppendChild(userInfo);

						userInfo.SetAttribute("Key", user.mKey);
						userInfo.SetAttribute("Value", user.mValue);
					}
				}
			}

			// No XML declaration node is added, so the returned text starts directly with the
			// BundleDesc element.
			return doc.OuterXml;
		}
	}
}//namespace
