/*
 * Shows a separate copy of a scene actor for dressing and forwards dress changes to it through an
 * X52ActorDressCtrl. InitializeDressRoom builds that copy from an actor found in a MainShowRoom,
 * gives it a default idle action and copies the scene actor's adornments onto it.
 * SaveDressToSceneActor copies adornments back the other way. EnterDressRoom and LeaveDressRoom
 * switch the dress controller on and off, using the loader held by a DefaultResLoader on
 * ResourceLoaderObj.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IxteTra;



namespace x52mobile
{
    public class DressRoomMng : MonoBehaviour, ISceneActorPresentCtrl
    {
        public GameObject ResourceLoaderObj = null;
        public Camera CurrentCamera = null;
        /// <summary>
        /// Guards against activating or deactivating the dress controller twice.
        /// </summary>
        protected bool mIsEnterRoom = false;
        protected MainShowRoom mMainScene = null;

        protected X52Actor mActor = null;
        protected ActionResource mIdleAction = null;
        protected string mActorName = string.Empty;
        protected X52ActorDressCtrl mDressCtrl = new X52ActorDressCtrl();


        private void OnDestroy()
        {
            ReleaseDressRoom();
        }


        /// <summary>
        /// If the DefaultResLoader component or its loader is missing, the flag is reset so a later
        /// call can try again.
        /// </summary>
        public void EnterDressRoom()
        {
            if (!mIsEnterRoom)
            {
                mIsEnterRoom = true;

                DefaultResLoader defRscLoader = ResourceLoaderObj.GetComponent<DefaultResLoader>();
                if (defRscLoader == null)
                {
                    mIsEnterRoom = false;
                    return;
                }

                IResourceLoader rscLoader = defRscLoader.GetResourceLoader();
                if (rscLoader == null)
                {
                    mIsEnterRoom = false;
                    return;
                }

                mDressCtrl.SetActive(true, rscLoader, this);
            }
        }

        public void LeaveDressRoom()
        {
            if (mIsEnterRoom)
            {
                mIsEnterRoom = false;

                // Assumes the DefaultResLoader component that was found on entry is still present.
                mDressCtrl.SetActive(false, ResourceLoaderObj.GetComponent<DefaultResLoader>().GetResourceLoader(), this);
            }
        }



        // 进入换装场景的初始化接口
        public void InitializeDressRoom(MainShowRoom main_scene, string actor_name)
        {
            // Releases any previous copy first, so calling this again replaces the actor. If the
            // named actor is not found, no copy exists afterwards, but mActorName still holds the
            // name.
            ReleaseDressRoom();

            mMainScene = main_scene;
            mActorName = actor_name;

            X52Actor sceneActor = mMainScene.FindActor(mActorName);
            if (sceneActor == null)
            {
                return;
            }
  
            mActor = new X52Actor();
            EActorGender gender = sceneActor.GetGender();
            mActor.Initialize("DressRoomActor", sceneActor.GetGender(), sceneActor.IsPet());
            mActor.SetLocation(0, 0, 0);
            Dictionary<string, DefaultResInf> idle_info = null;
            DefaultResInf aimInfo = null;

            if (sceneActor.IsPet())
            {
                idle_info = X52DefaultResInfos.GetIns().GetDefRes_PetAction(Helper.GenderToSex(gender));
                // The dictionary indexer throws if the action table lacks this key.
                aimInfo = idle_info["pet_idle"];
            }
            else
            {
                idle_info = X52DefaultResInfos.GetIns().GetDefRes_Action(Helper.GenderToSex(gender));
                aimInfo = idle_info["dress_stand_01"];
            }
            mActor.SetIdleAction(aimInfo.mBundlePath, aimInfo.mResName);

            CopyMidActorDresses(sceneActor.GetMidActor(), mActor.GetMidActor());

        }

        /// <summary>
        /// Undresses every part before releasing the actor, then forces a garbage collection. It
        /// also runs from OnDestroy.
        /// </summary>
        public void ReleaseDressRoom()
        {
            if (mActor != null)
            {
                mDressCtrl.UnDressMidActor(mActor.GetMidActor(), AvatarUnDressType.ALL);
                mActor.Release();
                mActor = null;
            }

            if (mIdleAction != null)
            {
                mIdleAction.Release();
                mIdleAction = null;
            }

            System.GC.Collect();
        }


        // implement from ISceneActorPresentCtrl
        // 换装接口

        public void SetUnityMessageSender(ISendUnityMessage sender)
        {
            if (mDressCtrl != null)
            {
                mDressCtrl.SetUnityMessageSender(sender);
            }
        }


        public void SetBodyPartGroup(string actor_name, int group_id, string[,] bpt_bundles)
        {
        }

        /// <summary>
        /// Matches the name given to InitializeDressRoom, even if no actor was created for it.
        /// </summary>
        public bool IsActorPresentInScene(string name)
        {
            return (mActorName == name);
        }

        /// <summary>
        /// actor_name is not consulted; these calls always act on mActor, which InitializeDressRoom
        /// must have created.
        /// </summary>
        public void SetActorAdorment(string actor_name, int task_id, int pos, string spe_name, string bundle_name)
        {
            mDressCtrl.SetAdromentToMidActor(bundle_name, spe_name, task_id, pos, mActor.GetMidActor());
        }

        public void SetActorSpeRing(string actor_name, int pos, string spe_name, string bundle_path)
        {
            mDressCtrl.SetSpeRingToMidActor(bundle_path, spe_name, pos, mActor.GetMidActor());
        }

        public void SetActorAction(string actor_name, string act_name, string bundle_path, float tm, ActionPlayType pt)
        {
        }

        public void RemoveActorBodyPart(string actor_name, int pos)
        {
            mDressCtrl.RemoveBodyPartFromMidActor(pos, mActor.GetMidActor());
        }

        /// <summary>
        /// Writes only when the name matches the actor in the dress room and that actor still
        /// exists in the main scene.
        /// </summary>
        public void SaveDressToSceneActor(string actor_name)
        {
            if (actor_name != mActorName)
            {
                return;
            }

            X52Actor sceneActor = mMainScene.FindActor(mActorName);
            if (sceneActor == null)
            {
                return;
            }

            CopyMidActorDresses(mActor.GetMidActor(), sceneActor.GetMidActor());
        }


        /// <summary>
        /// Only adornments are transferred. Each is set by name and position, with an empty bundle
        /// name and int.MaxValue as the task id.
        /// </summary>
        protected void CopyMidActorDresses(IMidActor from_actor, IMidActor to_actor)
        {
            foreach (IBodyPart part in from_actor.GetAvatar().GetBodyParts())
            {
                if (part == null)
                {
                    continue;
                }
            }

            foreach (IAdorment ado in from_actor.GetAvatar().GetAdorments())
            {
                if (ado == null)
                {
                    continue;
                }

                string name = ado.GetADOName();
                int pos = ado.GetAdormentPos();
                mDressCtrl.SetAdromentToMidActor(string.Empty, name, int.MaxValue, pos, to_actor);
            }
        }

        public void RotateActor(float distance)
        {
            if (mActor != null)
            {
                mActor.RotateActor(distance);
            }
        }

        public void SetActorSkinColor(string actor_name, Vector4 color)
        {
            mDressCtrl.SetSkinColorToMidActor(mActor.GetMidActor(), color);
        }

        public void SetActorDiffuseFactor(string actor_name, int type, int bpt_pos, Vector4 fc0, Vector4 fc1)
        {
            mDressCtrl.SetDiffuseColorToMidActor(mActor.GetMidActor(), type, bpt_pos, fc0, fc1);
        }

    }
}
