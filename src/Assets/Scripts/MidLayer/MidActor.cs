/*
 * Wraps one scene GameObject as an actor that builds an avatar and an action player chosen by
 * enum, each initialized with that object, so Initialize must run before either Init call.
 * Per-frame late updates go only to the action player, and Release tears both down.
 */
using UnityEngine;

namespace IxteTra
{
	using IxteTra;

	public class MidActor : IMidLayerObj, IMidActor 
	{
		protected GameObject mFigInstance;

		protected AvatarImpl mAvatar;

		protected ActionPlayerImpl mActionPlayer;

		public MidActor ()
		{

		}

		public void Initialize(GameObject fig_inst)
		{
			mFigInstance = fig_inst;
		}

		public void InitAvatar(AvatarType t)
		{
			switch(t)
			{
			case AvatarType.AvatarX52:
				mAvatar = new AvatarX52();
				break;
			case AvatarType.AvatarX52Editor:
				mAvatar = new AvatarX52_Editor();
				break;
			}
			mAvatar.Initialize(mFigInstance);
		}

		public IAvatar GetAvatar()
		{
			return mAvatar;
		}

		public void InitActionPlayer(ActionType t)
		{
			switch(t)
			{
			case ActionType.ActionX52Role:
				mActionPlayer = new ActionPlayerX52Role();
				break;
			case ActionType.ActionX52Pet:
				mActionPlayer = new ActionPlayerX52Pet();
				break;
			}
			mActionPlayer.Initialize(this, mFigInstance);
		}

		public IActionPlayer GetActionPlayer()
		{
			return mActionPlayer;
		}

		public AvatarImpl Avatar
		{
			get
			{
				return mAvatar;
			}
		}

		public void Release ()
		{
			if (mAvatar != null)
			{
				mAvatar.Release();
				// Nulling the fields makes a second Release, and any later LateUpdate call, do
				// nothing.
				mAvatar = null;
			}

			if (mActionPlayer != null)
			{
				mActionPlayer.Release();
				mActionPlayer = null;
			}

		}
	
		public void LateUpdate (float delta_time)
		{
			// Until InitActionPlayer runs, or after Release, the frame update is skipped.
			if (mActionPlayer != null)
			{
				mActionPlayer.OnMidActorLateUpdate(delta_time);
			}
		}

	}

}
