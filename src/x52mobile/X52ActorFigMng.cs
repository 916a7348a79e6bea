using System;
using UnityEngine;
using IxteTra;

namespace x52mobile
{
	/// <summary>
	/// Actor fig resource management tools.
	/// </summary>
	public class X52ActorFigMng
	{
		/// <summary>
		/// Fig resources loaded by Initialize.
		/// </summary>
		protected static GameObject sFemaleFigRes = null;
		protected static GameObject sMaleFigRes;
		protected static GameObject sPetFigRes;
		
		/// <summary>
		/// load the femal.male.pet fig resources from folder
		/// </summary>
		public static void Initialize()
		{
			// Each load yields null if the asset is missing or is not a GameObject.
			// SpawnFigInstance then returns null for that kind of actor instead of throwing.
			sFemaleFigRes = Resources.Load("art/role/actions/fig_female") as GameObject;
			sMaleFigRes = Resources.Load("art/role/actions/fig_male") as GameObject;
			sPetFigRes = Resources.Load("art/role/actions/fig_pet") as GameObject;
			
			Debug.Log("FigResources is loaded !");
		}
		
		/// <summary>
		/// only reports that the loaded fig resources are not released.
		/// </summary>
		public static void ShutDown()
		{
			Debug.LogWarning("FigResources is not released !");
		}
		
		/// <summary>
		/// create a fig actor instance from resources. This must be called after Initialize.
		/// the instance name will be renamed to inst_name
		/// </summary>
		/// <param name='inst_name'>
		/// the name controlled by game logic code
		/// </param>
		/// <param name='gender'>
		/// the actor gender
		/// </param>
		/// <param name='isPet'>
		/// is this actor a pet ?
		/// </param>
		public static GameObject SpawnFigInstance(string inst_name, EActorGender gender, bool isPet)
		{
			GameObject fig_inst = null;
			// Pets ignore gender, so every pet spawns from the same fig resource.
			if (isPet == true)
			{
				if (sPetFigRes != null)
				{
					fig_inst = GameObject.Instantiate(sPetFigRes) as GameObject;
				}
			}
			else
			{
				switch (gender)
				{
				case EActorGender.Female:
					if (sFemaleFigRes != null)
					{
						fig_inst = GameObject.Instantiate(sFemaleFigRes) as GameObject;
					}
					break;
				case EActorGender.Male:
					if (sMaleFigRes != null)
					{
						fig_inst = GameObject.Instantiate(sMaleFigRes) as GameObject;
					}
					break;
				// Any other gender logs an exception without throwing, and the caller gets null.
				default :
					Debug.LogException(new Exception("SpawnFigInstance Gender Error: " + inst_name + " " + gender));
					break;
				}
			}
			
			// Only a real instance is renamed. A null return means either no resource or an
			// unsupported gender.
			if (fig_inst != null)
			{
				fig_inst.name = inst_name;
			}

			return fig_inst;
		}
		
	}
}
