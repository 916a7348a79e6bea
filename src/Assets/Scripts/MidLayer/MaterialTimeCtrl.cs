/*
 * Animates the shader property "SCS_TIME" on renderers whose shader declares it. At Start it
 * collects the target materials once; each frame it adds deltaTime to a counter that starts at 1
 * and writes the negated value. In play mode the targets are per-renderer copies, which are
 * destroyed with the component; in edit mode they are the shared materials.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace IxteTra
{
	[AddComponentMenu("ZALROVIA/材质节点/材质时间控制器")]
	[Serializable()]
	public class MaterialTimeCtrl : MonoBehaviour
	{
		protected const string SHADER_PROP_TIME = "SCS_TIME";

		public string ExternInfo = string.Empty;

		/// <summary>
		/// Starts at 1, so after two seconds of frames the shader sees -3.
		/// </summary>
		protected float mPassedTime = 1.0f;

		protected Material[] mTargetMats = new Material[0];

		// Use this for initialization
		void Start () 
		{
			// Collected once, so renderers added later are not driven.
			mTargetMats = GetTargetMaterialFromGameObject(gameObject);	
		}
		
		// Update is called once per frame
		void Update () 
		{
			mPassedTime += Time.deltaTime;

			for (int i = 0; i < mTargetMats.Length; ++i)
			{
				mTargetMats[i].SetFloat(SHADER_PROP_TIME, -1 * mPassedTime);
			}
		}

		/// <summary>
		/// In edit mode the list holds shared material assets, which must not be destroyed.
		/// </summary>
		void OnDestroy()
		{
			// 运行时的材质是 rend.material 的拷贝，随组件一起销毁
			if (!Application.isPlaying)
				return;

			for (int i = 0; i < mTargetMats.Length; ++i)
			{
				Destroy(mTargetMats[i]);
			}
		}

		/// <summary>
		/// Searches obj and all its descendants, testing only each renderer's first material. In
		/// play mode rend.material clones that material per renderer, so the time change does not
		/// reach other objects that use the asset.
		/// </summary>
		public static Material[] GetTargetMaterialFromGameObject(GameObject obj)
		{
			List<Material> mat_list = new List<Material>();

			List<Renderer> renders = new List<Renderer>();
			MidCommonTools.FindAllComponentsRec<Renderer>(obj, renders);

			foreach(Renderer rend in renders)
			{
				if (rend == null || rend.sharedMaterial == null)
					continue;

				if (rend.sharedMaterial.HasProperty(SHADER_PROP_TIME) == true)
				{
					if (Application.isPlaying)
					{
						mat_list.Add(rend.material);
					}
					else
					{
						mat_list.Add(rend.sharedMaterial);
					}
					
				}
			}

			return mat_list.ToArray();
		}
	}

}
