/*
 * Wraps a common actor with display controls: default body parts chosen by pet or role, pose
 * blending routed to the pet or role poser, placement and rotation of the figure, and a looping
 * idle action. Most methods do nothing when the figure instance is null. Release frees the idle
 * action before handing off to the base release.
 */
using UnityEngine;
using IxteTra;

namespace x52mobile
{
	public class X52Actor : X52CommonActor
	{
		private ActionResource mIdleAction = null;
	
		public X52Actor() : base()
		{
		}
		
		/// <summary>
		/// After base setup, pets get the default pet dress and roles get the stripped body parts,
		/// both taken only from resources already in ResourceCache.
		/// </summary>
		public override void Initialize(string actorName, EActorGender gender, bool isPet)
		{
			base.Initialize(actorName, gender, isPet);

			if (isPet)
				LoadDefDressFromCache();
			else
				LoadStrippedFromCache();
		}
		
		public void SetVisible(bool b)
		{
			if (mMidActor == null)
				return;
			mMidActor.GetAvatar().SetVisible(b);
		}

		/// <summary>
		/// Pets and roles keep separate static pose state, so a pet pose and a role pose can blend
		/// at once without overwriting each other.
		/// </summary>
		public void SetPose(string posePath)
		{
			if (mIsPet)
				SetActorPosePet.SetFigInstancePose(mFigInstance, posePath);
			else
				SetActorPoseRole.SetFigInstancePose(mFigInstance, posePath);
		}

		public void ClearPose()
		{
			if (mIsPet)
				SetActorPosePet.ClearPose();
			else
				SetActorPoseRole.ClearPose();
		}
		
		public void AttachToMainObject(GameObject mainObject)
		{
			if (mFigInstance != null)
				mFigInstance.transform.parent = mainObject.transform;
		}
		
		public void DetachFromMainObject()
		{
			if (mFigInstance != null)
				mFigInstance.transform.parent = null;
		}
		
		/// <summary>
		/// Returns the world position of the first object named Bip01 under the figure, or the zero
		/// vector if there is no figure or no such object.
		/// </summary>
		public Vector3 GetCenterPosition()
		{
			if (mFigInstance == null)
				return Vector3.zero;
			
			GameObject bip01 = MidCommonTools.FindFirstSubObjectByName(mFigInstance, "Bip01");
			if (bip01 != null)
				return bip01.transform.position;
			
			return Vector3.zero;
		}
		
		public void SetLocation(float x, float y, float z)
		{
			if (mFigInstance == null)
				return ;
			
			mFigInstance.transform.localPosition = new Vector3(x, y, z);
		}
		
		public void SetLocation(Vector3 v3)
		{
			if (mFigInstance == null)
				return ;
			
			mFigInstance.transform.localPosition = v3;
		}
		
		/// <summary>
		/// Spins around world up by distance × frame time × 1000 degrees; for example, distance
		/// 0.01 at 0.02 s per frame turns 0.2° that frame.
		/// </summary>
		public void RotateActor(float distance)
		{
			if (mFigInstance == null)
				return ;
			
			mFigInstance.transform.Rotate(Vector3.up, distance * Time.deltaTime * 1000f);
		}
		
		public void SetActorRotation(float xAngle, float yAngle, float zAngle)
		{
			if (mFigInstance == null)
				return;
			
			// Sets an absolute world rotation from Euler angles, replacing any earlier RotateActor
			// turns.
			mFigInstance.transform.rotation = Quaternion.Euler(xAngle, yAngle, zAngle);
		}
		
		public void SetIdleAction(string bundle_pathname, string resName) 
		{
			string errMsg = string.Empty;
			// Loads from local storage; a non-empty error message stops the method before any
			// channel is set.
			mIdleAction = MidLayerTools.GetResLoader().LoadResourceFromLocal(bundle_pathname, resName, ResType.ACTION_RES, false, out errMsg) as ActionResource;
			if (!string.IsNullOrEmpty(errMsg))
			{
				Debug.Log(errMsg);
				return;
			}

			if (mIdleAction != null)
			{
				IActionChannel channel = mMidActor.GetActionPlayer().GetActionChannel((int)ActionChannels.Body);
			   	// Plays the idle action on the Body channel in a loop, replacing whatever that
			   	// channel held.
			   	channel.SetAction(mIdleAction, ActionPlayType.Loop);
			}
		}
		
		protected void LoadStrippedFromCache()
		{
			ResSex resSex = Helper.GenderToSex(mGender);
			System.Collections.Generic.Dictionary<string, DefaultResInf> defRes = X52DefaultResInfos.GetIns().GetDefRes_Stripped(resSex);
			foreach (DefaultResInf inf in defRes.Values)
			{
				// Only parts already cached are applied, and each use is counted with
				// UseCachedResource; parts not in the cache are skipped silently.
				BodyPartRes midRes = ResourceCache.FindCachedObj<BodyPartRes>(inf.mResName);
				if (midRes != null)
				{
					ResourceCache.UseCachedResource(inf.mResName);
					mMidActor.GetAvatar().SetBodyPart(midRes);
				}
			}
		}
		
		protected void LoadDefDressFromCache()
		{
			ResSex resSex = Helper.GenderToSex(mGender);
			System.Collections.Generic.Dictionary<string, DefaultResInf> defRes = X52DefaultResInfos.GetIns().GetDefRes_PetDress(resSex);
			foreach (DefaultResInf inf in defRes.Values)
			{
				BodyPartRes midRes = ResourceCache.FindCachedObj<BodyPartRes>(inf.mResName);
				if (midRes != null)
				{
					ResourceCache.UseCachedResource(inf.mResName);
					mMidActor.GetAvatar().SetBodyPart(midRes);
				}
			}
		}
		
		/// <summary>
		/// Matches LoadStrippedFromCache by releasing one cache use for each stripped part that is
		/// still cached.
		/// </summary>
		protected void ReleaseStrippedRes()
		{
			ResSex resSex = Helper.GenderToSex(mGender);
			System.Collections.Generic.Dictionary<string, DefaultResInf> defRes = X52DefaultResInfos.GetIns().GetDefRes_Stripped(resSex);
			foreach (DefaultResInf inf in defRes.Values)
			{
				BodyPartRes midRes = ResourceCache.FindCachedObj<BodyPartRes>(inf.mResName);
				if (midRes != null)
				{
					ResourceCache.UnUseCachedResource(inf.mResName, true);
				}
			}
		}
		
		protected void ReleaseActionRes()
		{
			if (mIdleAction == null)
				return;
			// A cached action gives up one use by name; an action not in the cache is released
			// directly. Either way the reference is cleared, so a second call returns at once.
			ActionResource actionRes = ResourceCache.FindCachedObj<ActionResource>(mIdleAction.Name());
			if (actionRes != null)
			{
				ResourceCache.UnUseCachedResource(mIdleAction.Name(), true);
			}
			else
			{
				mIdleAction.Release();
			}
			mIdleAction = null;
		}
		
		public void Release()
		{
			// The idle action is released first, before the base release runs.
			ReleaseActionRes();
			Release(true);
		}
	}
}
