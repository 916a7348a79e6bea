/*
 * Keeps the character and pet actors shown in a viewing room, holds them on two pivot GameObjects,
 * and forwards dressing, pose and action requests to them by name. EnterMainRoom gets the resource
 * loader, activates the dress controller and creates the pivots, so it must run before
 * CreateActor, whose placement step uses those pivots. FingerRotateObject is parented under
 * GyroscopeRotateObject: each Update tilts the outer pivot from the accelerometer, and
 * RotateActor, reached by the camera controller's "RotateActor" message, turns the inner one.
 * Background and webcam calls go to a BackGroundAlignView found under "SceneStaticObjects".
 * Outcomes are reported through the OnMsg, OnLog and OnErrorMsg events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IxteTra;

namespace x52mobile
{
    public class MainShowRoom : MonoBehaviour, ISceneActorPresentCtrl
    {
        /// <summary>
        /// Null until EnterMainRoom succeeds; LeaveMainRoom checks it before deactivating anything.
        /// </summary>
        private IResourceLoader mResourceLoader = null;

        public DefaultResLoader DefResLoader;

        /// <summary>
        /// Actors are kept in creation order; placement and pivot height use only the first entry
        /// of each list.
        /// </summary>
        private List<X52Actor> mChars = new List<X52Actor>();
        private List<X52Actor> mPets = new List<X52Actor>();
        private X52ActorDressCtrl mDressCtrl = new X52ActorDressCtrl();

        /// <summary>
        /// Guards EnterMainRoom and LeaveMainRoom, so repeated calls do nothing.
        /// </summary>
        protected bool mIsEnterRoom = false;

        /// <summary>
        /// Outer pivot, turned by accelerometer tilt.
        /// </summary>
        private GameObject mGyroscopeRotateObject = null;

        /// <summary>
        /// Inner pivot, a child of the gyroscope pivot, turned by finger drags; actors attach to
        /// this one.
        /// </summary>
        private GameObject mFingerRotateObject = null;

        public delegate void MsgCallback(string msg, string param1, string param2);
        public event MsgCallback OnMsg;
        public event MsgCallback OnLog;
        public event MsgCallback OnErrorMsg;

        /// <summary>
        /// Raising an event with no subscribers would throw a NullReferenceException, hence the
        /// null check in each of the three trigger methods.
        /// </summary>
        protected void TriggerErrMsg(string mainMsg, string para1, string para2)
        {
            if (OnErrorMsg != null)
            {
                OnErrorMsg(mainMsg, para1, para2);
            }
        }

        protected void TriggerMsg(string mainMsg, string para1, string para2)
        {
            if (OnMsg != null)
            {
                OnMsg(mainMsg, para1, para2);
            }
        }

        protected void TriggerLog(string mainMsg, string para1, string para2)
        {
            if (OnLog != null)
            {
                OnLog(mainMsg, para1, para2);
            }
        }

        public void SetResourceLoader(IResourceLoader loader)
        {
            mResourceLoader = loader;
        }

        /// <summary>
        /// Lays out only the first character and the first pet. Alone, either one sits at the
        /// origin; together, the character goes to x = -0.5 and the pet to x = 0.5. Both pivots go
        /// to x 0, z 0 at the height of the character's centre, or of the pet's centre when there
        /// is no character, so drags spin the pair around the point between them. With neither,
        /// only the NoPlayersShowed message is sent.
        /// </summary>
        private void _PlaceActorToDefaultPos()
        {
            bool hasChar = (mChars.Count > 0);
            bool hasPet = (mPets.Count > 0);

            //放角色
            if (hasChar && (!hasPet))
            {
                // The actor is detached before it is moved and reattached afterwards, so its
                // location is set while it is not under the pivots.
                DetachActorFromMainObject(mChars[0]);
                mChars[0].SetLocation(0, 0, 0);
                mGyroscopeRotateObject.transform.position = new Vector3(0, mChars[0].GetCenterPosition().y, 0);
                mFingerRotateObject.transform.position = new Vector3(0, mChars[0].GetCenterPosition().y, 0);

                mChars[0].AttachToMainObject(mFingerRotateObject);
                // Assigning the parent keeps the finger pivot's world position, so it stays where
                // it was just placed.
                mFingerRotateObject.transform.parent = mGyroscopeRotateObject.transform;
            }
            //放宠物
            else if ((!hasChar) && hasPet)
            {
                DetachActorFromMainObject(mPets[0]);
                //放宠物
                mPets[0].SetLocation(0, 0, 0);
                mGyroscopeRotateObject.transform.position = new Vector3(0, mPets[0].GetCenterPosition().y, 0);
                mFingerRotateObject.transform.position = new Vector3(0, mPets[0].GetCenterPosition().y, 0);

                mPets[0].AttachToMainObject(mFingerRotateObject);
                mFingerRotateObject.transform.parent = mGyroscopeRotateObject.transform;
            }
            else if (hasChar && hasPet)
            {
                DetachActorFromMainObject(mPets[0]);
                DetachActorFromMainObject(mChars[0]);

                mChars[0].SetLocation(-0.5f, 0, 0);
                mPets[0].SetLocation(0.5f, 0, 0);
                mGyroscopeRotateObject.transform.position = new Vector3(0, mChars[0].GetCenterPosition().y, 0);
                mFingerRotateObject.transform.position = new Vector3(0, mChars[0].GetCenterPosition().y, 0);

                mChars[0].AttachToMainObject(mFingerRotateObject);
                mPets[0].AttachToMainObject(mFingerRotateObject);
                mFingerRotateObject.transform.parent = mGyroscopeRotateObject.transform;
            }
            else
            {
                TriggerMsg("NoPlayersShowed", "Both Actor and pet are not showed!", string.Empty);
            }
        }

        /// <summary>
        /// mIsEnterRoom is set first and cleared again if no loader is available, so a later call
        /// can try again.
        /// </summary>
        public void EnterMainRoom()
        {
            if (!mIsEnterRoom)
            {
                mIsEnterRoom = true;

                SetResourceLoader(DefResLoader.GetResourceLoader());
                if (mResourceLoader == null)
                {
                    mIsEnterRoom = false;
                    return;
                }

                mDressCtrl.SetActive(true, mResourceLoader, this);

                // The pivots are created once and only deactivated on leave, so re-entering reuses
                // them.
                if (mGyroscopeRotateObject == null)
                {
                    mGyroscopeRotateObject = new GameObject("GyroscopeRotateObject");
                }
                if (mFingerRotateObject == null)
                {
                    mFingerRotateObject = new GameObject("FingerRotateObject");
                }
                mGyroscopeRotateObject.SetActive(true);
                mFingerRotateObject.SetActive(true);
            }
        }

        public void LeaveMainRoom()
        {
            if (mIsEnterRoom)
            {
                // The flag is cleared even when the loader is null, and in that case the pivots
                // stay active.
                mIsEnterRoom = false;

                if (mResourceLoader == null)
                {
                    return;
                }

                if (mDressCtrl != null)
                {
                    mDressCtrl.SetActive(false, mResourceLoader, this);
                }
                if (mGyroscopeRotateObject != null)
                {
                    mGyroscopeRotateObject.SetActive(false);
                }
                if (mFingerRotateObject != null)
                {
                    mFingerRotateObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Moves the pivots to the centre height of the first active character, or else of the
        /// first pet, then attaches the given actor to the finger pivot. When neither list has a
        /// candidate, the pivots keep their position.
        /// </summary>
        public void AttachActorToMainObject(X52Actor actor)
        {
            if (actor == null)
            {
                return;
            }

            mGyroscopeRotateObject.transform.rotation = new Quaternion();
            mFingerRotateObject.transform.rotation = new Quaternion();
           
            bool hasChar = (mChars.Count > 0);
            bool hasPet = (mPets.Count > 0);

            if (hasChar && mChars[0].IsActive())
            {
                // The finger pivot is unparented while both pivots are moved, so its position is
                // set in world space, and is then parented under the gyroscope pivot again.
                mFingerRotateObject.transform.parent = null;
                mGyroscopeRotateObject.transform.position = new Vector3(0, mChars[0].GetCenterPosition().y, 0);
                mFingerRotateObject.transform.position = new Vector3(0, mChars[0].GetCenterPosition().y, 0);

                mFingerRotateObject.transform.parent = mGyroscopeRotateObject.transform;
            }
            else if (hasPet && (!hasChar || !mChars[0].IsActive()))
            {
                mFingerRotateObject.transform.parent = null;
                mGyroscopeRotateObject.transform.position = new Vector3(0, mPets[0].GetCenterPosition().y, 0);
                mFingerRotateObject.transform.position = new Vector3(0, mPets[0].GetCenterPosition().y, 0);

                mFingerRotateObject.transform.parent = mGyroscopeRotateObject.transform;
            }

            actor.AttachToMainObject(mFingerRotateObject);
        }

        public void DetachActorFromMainObject(X52Actor actor)
        {
            if (actor == null)
            {
                return;
            }

            actor.DetachFromMainObject();
        }

        /// <summary>
        /// In camera-background mode the whole group turns on the finger pivot around world up by
        /// Time.deltaTime × 100 × distance degrees; otherwise each actor turns itself with the raw
        /// value. Example: a distance of -0.024 in a 0.016 s frame turns the pivot about -0.038
        /// degrees.
        /// </summary>
        public void RotateActor(float distance)
        {

            if (IsInCameraStudio())
            {
                if (mFingerRotateObject != null)
                {
                    mFingerRotateObject.transform.Rotate(Vector3.up, Time.deltaTime * 100f * distance);
                }
            }
            else
            {
                foreach (X52Actor c in mChars)
                {
                    c.RotateActor(distance);
                }
                foreach (X52Actor p in mPets)
                {
                    p.RotateActor(distance);
                }
            }
        }

        /// <summary>
        /// Searches the scene by name on every call, and Update reaches it each frame through
        /// RotateActorByAcceleration.
        /// </summary>
        public bool IsInCameraStudio()
        {
            GameObject staticObjs = GameObject.Find("SceneStaticObjects");
            if (staticObjs != null)
            {
                BackGroundAlignView bgView = staticObjs.GetComponentInChildren<BackGroundAlignView>();
                if (bgView != null)
                {
                    if (bgView.IsCameraBackground)
                    {
                        return true;
                    }
                }
            }
            // Missing scene objects or a missing view count as not being in camera mode.
            return false;
        }

        public void ReleaseWebCamera()
        {
            GameObject staticObjs = GameObject.Find("SceneStaticObjects");
            if (staticObjs != null)
            {
                BackGroundAlignView bgView = staticObjs.GetComponentInChildren<BackGroundAlignView>();
                if (bgView != null)
                {
                    bgView.ReleaseWebCamera();
                }
            }
        }

        /// <summary>
        /// Renders the background camera and then the main camera into one screen-sized
        /// RenderTexture, so the main camera's image lands over the background. The pixels are then
        /// read back, the cameras restored, and the result written as a PNG. An empty savePath
        /// writes Screenshot.png under Application.dataPath.
        /// </summary>
        public void TakeAPictureAndSave(string savePath)
        {

            Camera mainCamera = GameObject.Find("MainShowCamera").camera;
            Camera bgCamera = GameObject.Find("Camera").camera;
            if (mainCamera == null || bgCamera == null)
            {
                Debug.Log("无法获得主Camera或背景Camera！");
                return;
            }

            RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 32);
            bgCamera.targetTexture = rt;
            bgCamera.Render();//主动将摄像机视野渲染到我新建的RenderTexture上

            mainCamera.targetTexture = rt;
            mainCamera.Render();

            // ReadPixels reads from the active RenderTexture, so this must be set before reading
            // and cleared afterwards.
            RenderTexture.active = rt;
            Texture2D shotTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);//新建一个Texture2D，然后将pixels从RenderTexture中读到这个2D贴图中
            shotTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            shotTexture.Apply();

            //还原主摄像机
            mainCamera.targetTexture = null;
            // Both targets are cleared before the texture is destroyed, so neither camera is left
            // rendering into it.
            bgCamera.targetTexture = null;
            RenderTexture.active = null;
            GameObject.Destroy(rt);

            //将2D贴图编码成png，并保存到硬盘
            byte[] imgBytes = shotTexture.EncodeToPNG();
            // Destroyed only after EncodeToPNG above has taken its bytes.
            GameObject.Destroy(shotTexture);
            string imgPath = Application.dataPath + "/Screenshot.png";
            if(savePath != string.Empty)
            {
                imgPath = savePath;
            }
            System.IO.File.WriteAllBytes(imgPath, imgBytes);
            Debug.Log(string.Format("截屏了一张照片: {0}", imgPath));
        }

        /// <summary>
        /// Turns accelerometer tilt into Euler angles for the gyroscope pivot. It acts only in
        /// camera-background mode, and the rotation is applied only when some actor exists.
        /// </summary>
        private void RotateActorByAcceleration()
        {
            if (!IsInCameraStudio())
            {
                return;
            }

            // Each axis value is scaled by 90 into degrees. When y ≤ 0, the z angle is x × 90 and
            // the x angle is z × 90; for example, acceleration (0.5, -0.8, 0.2) gives z 45° and x
            // 18°. When y is positive the device counts as upside down, so the z angle is mirrored
            // around 180 and the x angle negated; for example, x 0.5 then gives 135°.
            Vector3 acceleVec = new Vector3(0, 0, 0);          

            //转为绕z轴顺时针旋转
            if (Input.acceleration.y <= 0)
            {
                //绕z轴旋转
                acceleVec.z = Input.acceleration.x * 90;
                //绕x轴旋转
                acceleVec.x = Input.acceleration.z * 90;
            }
            //上下颠倒，转为绕x剪切旋转
            else
            {
                //绕z轴旋转
                acceleVec.z = 180 - Input.acceleration.x * 90;
                //绕x轴旋转
                acceleVec.x = -Input.acceleration.z * 90;
            }

            //将欧拉角度定义的旋转转为四元数                        
            Quaternion acceleQua = Quaternion.Euler(acceleVec);

            //将四元数定义的旋转应用于物体
            if (mGyroscopeRotateObject != null && (mChars.Count > 0 || mPets.Count > 0))
            {
                // Slerp with 0.2 covers a fifth of the remaining rotation each frame, which
                // smooths sensor noise instead of snapping to each reading.
                mGyroscopeRotateObject.transform.rotation = Quaternion.Slerp(mGyroscopeRotateObject.transform.rotation, acceleQua, 0.2f);
            }
        }

        public void Update() 
        {
            RotateActorByAcceleration();
        }

        /// <summary>
        /// Linear search returning the first name match, or null.
        /// </summary>
        public X52Actor FindChar(string actorName)
        {
            foreach (X52Actor c in mChars)
            {
                if (c.GetName() == (actorName))
                {
                    return c;
                }
            }
            return null;
        }

        public X52Actor FindPet(string petName)
        {
            foreach (X52Actor p in mPets)
            {
                if (p.GetName() == (petName))
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Characters are searched before pets, so a name used by both resolves to the character.
        /// </summary>
        public X52Actor FindActor(string name)
        {
            X52Actor c = FindChar(name);
            if (c != null)
            {
                return c;
            }
            return FindPet(name);
        }

        /// <summary>
        /// Returns right after Remove. That limits removal to the first match and leaves the
        /// foreach before the changed list is enumerated again, which would throw.
        /// </summary>
        protected void DelActorFromList(string name, List<X52Actor> l)
        {
            foreach (X52Actor a in l)
            {
                if (a.GetName() == name)
                {
                    l.Remove(a);
                    return;
                }
            }
        }

        /// <summary>
        /// A character and a pet that share the name are both removed. Each is undressed, released
        /// and then taken out of its list, and the layout is not redone.
        /// </summary>
        public void RemoveActor(string actorName)
        {
            X52Actor c = FindChar(actorName);
            if (c != null)
            {
                mDressCtrl.UnDressMidActor(c.GetMidActor(), AvatarUnDressType.ALL);
                c.Release();
                DelActorFromList(actorName, mChars);
            }
            X52Actor p = FindPet(actorName);
            if (p != null)
            {
                mDressCtrl.UnDressMidActor(p.GetMidActor(), AvatarUnDressType.ALL);
                p.Release();
                DelActorFromList(actorName, mPets);
            }
        }

        /// <summary>
        /// Releases every actor and empties both lists; the pivots stay as they are.
        /// </summary>
        public void RemoveAllActor()
        {
            foreach (X52Actor p in mPets)
            {
                mDressCtrl.UnDressMidActor(p.GetMidActor(), AvatarUnDressType.ALL);
                p.Release();
            }
            mPets.Clear();

            foreach (X52Actor c in mChars)
            {
                mDressCtrl.UnDressMidActor(c.GetMidActor(), AvatarUnDressType.ALL);
                c.Release();
            }
            mChars.Clear();
        }

        /// <summary>
        /// The layout is recomputed after every create, including one that stopped on a duplicate
        /// name.
        /// </summary>
        public void CreateActor(string actorName, bool isFemale, bool isPet)
        {
            if (isPet)
            {
                _CreatePet(actorName, isFemale);
            }
            else
            {
                _CreateChar(actorName, isFemale);
            }
            _PlaceActorToDefaultPos();
        }

        protected X52Actor _CreatePet(string petName, bool isFemale)
        {
            // A duplicate name reports an error and returns the existing pet unchanged.
            X52Actor p = FindPet(petName);
            if (p != null)
            {
                TriggerErrMsg("Pet has the same name, create failed:" + petName, petName, String.Empty);
                return p;
            }
            p = new X52Actor();
            p.Initialize(petName, Helper.IsMaleToGender(!isFemale), true);
            Dictionary<string, DefaultResInf> dic = X52DefaultResInfos.GetIns().GetDefRes_PetAction(Helper.IsMaleToResSex(!isFemale));
            // Indexing throws KeyNotFoundException if the default action table has no "pet_idle"
            // entry.
            DefaultResInf res = dic["pet_idle"];
            p.SetIdleAction(res.mBundlePath, res.mResName);
            mPets.Add(p);           
            TriggerMsg("MSG_CREATE_PETFORMAIN_DONE", "PetName: " + petName +" isFemale:"+isFemale.ToString(), String.Empty);
            return p;
        }

        protected X52Actor _CreateChar(string charName, bool isFemale)
        {
            // A duplicate name reports an error and returns the existing character unchanged.
            X52Actor c = FindChar(charName);
            if (c != null)
            {
                TriggerErrMsg("Charator has the same name, create failed:" + charName, charName, String.Empty);
                return c;
            }
            c = new X52Actor();
            c.Initialize(charName, Helper.IsMaleToGender(!isFemale), false);
            Dictionary<string, DefaultResInf> dic = X52DefaultResInfos.GetIns().GetDefRes_Action(Helper.IsMaleToResSex(!isFemale));
            // Indexing throws KeyNotFoundException if the table has no "dress_stand_01" entry.
            DefaultResInf res = dic["dress_stand_01"];
            c.SetIdleAction(res.mBundlePath, res.mResName);
            mChars.Add(c);    
            TriggerMsg("MSG_CREATE_ACTORFORMAIN_DONE", "CharaName: " + charName + " isFemale:" + isFemale.ToString() , String.Empty);
            return c;
        }
        #region ISceneActorPresentCtrl

        public bool IsActorPresentInScene(string name)
        {
            return FindActor(name) != null;
        }

        public void SetUnityMessageSender(ISendUnityMessage sender)
        {
            if (mDressCtrl != null)
            {
                mDressCtrl.SetUnityMessageSender(sender);
            }
        }

        /// <summary>
        /// A name that matches no actor is ignored here and in the other forwarding setters.
        /// </summary>
        public void SetBodyPartGroup(string actor_name, int group_id, string[,] bpt_bundles)
        {
            X52Actor a = FindActor(actor_name);
            if (a != null)
            {
                mDressCtrl.SetBodyPartGroupToMidActor(group_id, bpt_bundles, a.GetMidActor());
            }
        }

        public void SetActorAdorment(string actor_name, int task_id, int pos, string spe_name, string bundle_path)
        {
            X52Actor a = FindActor(actor_name);
            if (a != null)
            {
                mDressCtrl.SetAdromentToMidActor(bundle_path, spe_name, task_id, pos, a.GetMidActor());
            }
        }

        public void SetActorSpeRing(string actor_name, int pos, string spe_name, string bundle_path)
        {
            X52Actor a = FindActor(actor_name);
            if (a != null)
            {
                mDressCtrl.SetSpeRingToMidActor(bundle_path, spe_name, pos, a.GetMidActor());
            }
        }

        public void ClearPendingDressTasks()
        {
            if (mDressCtrl != null)
            {
                mDressCtrl.ClearPendingDressTasks();
            }
        }

        public void SetActorAction(string actor_name, string act_name, string bundle_path, float tm, IxteTra.ActionPlayType pt)
        {
        }

        public void SetActorPose(string actorName, string posePath)
        {
            X52Actor actor = FindActor(actorName);
            if (actor == null)
            {
                return;
            }
            actor.SetPose(posePath);
        }

        public void ClearActorPose(string actorName)
        {
            X52Actor actor = FindActor(actorName);
            if (actor == null)
            {
                return;
            }
            actor.ClearPose();
        }

        //需要播放的角色和播放的动作路径
        public void PlayActorActionAndBackToIdle(string actor_name, bool loop, string bundle_path, string act_name)
        {
            X52Actor actor = FindActor(actor_name);
            if (actor == null)
            {
                return;
            }

            // Only the body channel is checked and driven.
            IActionChannel actionChannel = actor.GetMidActor().GetActionPlayer().GetActionChannel((int)(ActionChannels.Body));

            // A named animation with a non-zero current time counts as still playing, and the
            // request is dropped rather than queued.
            string curtAnimName = actionChannel.GetCurrentAnimName();
            //上一次有动作在播放同时该动作还没有放完，就返回，等播放完后再播放其他动作
            if (!string.IsNullOrEmpty(curtAnimName) && (actionChannel.GetCurrentAnimTime() != 0))
            {
                return;
            }

            //播放的动作路径等于空动作回IDLE动作，播放1次空动作（动作时间为0）相当于播放idle动作
            if (bundle_path == string.Empty && act_name == string.Empty)
            {
                // Both strings must be empty; if only one is empty, the request goes on to the
                // loader.
                actionChannel.SetAction(null, ActionPlayType.StopAfterLastFrame);
                return;
            }

            //播放下一个动作
            string strDebugInfo = string.Empty;
            // Any text in strDebugInfo counts as failure, even when a resource came back.
            ActionResource r = MidLayerTools.GetResLoader().LoadResourceFromLocal(bundle_path, act_name, ResType.ACTION_RES, false, out strDebugInfo) as ActionResource;
            if (!(string.IsNullOrEmpty(strDebugInfo)) || r == null)
            {
                Debug.Log(strDebugInfo);
                return;
            }

            actionChannel.SetTransitionMode(ActionTransitionMode.CrossFade);

            ActionPlayType playType;
            if (loop)
            {
                playType = ActionPlayType.Loop;
            }
            else
            {
                playType = ActionPlayType.StopAfterLastFrame;
            }

            actionChannel.SetAction(r, playType);
        }

        public void SetActorSkinColor(string actor_name, Vector4 color)
        {
            X52Actor a = FindActor(actor_name);
            if (a != null)
            {
                mDressCtrl.SetSkinColorToMidActor(a.GetMidActor(), color);
            }
        }

        public void SetActorDiffuseFactor(string actor_name, int type, int pos, Vector4 fc0, Vector4 fc1)
        {
            X52Actor a = FindActor(actor_name);
            if (a != null)
            {
                mDressCtrl.SetDiffuseColorToMidActor(a.GetMidActor(), type, pos, fc0, fc1);
            }
        }

        /// <summary>
        /// Only hides the actors; they stay in the lists and stay attached.
        /// </summary>
        public void HideAllActor()
        {
            foreach (X52Actor c in mChars)
            {
                c.SetVisible(false);
            }
            foreach (X52Actor p in mPets)
            {
                p.SetVisible(false);
            }
        }

        public void CopyActorDress(string fromActorName, string toActorName)
        {
            X52Actor fromActor = FindActor(fromActorName);
            X52Actor toActor = FindActor(toActorName);

            // Both names must resolve to an actor, or nothing is copied.
            if (fromActor == null || toActor == null)
            {
                Debug.LogError("CopyMidActorDress not find actor.");
                return;
            }

            CopyMidActorDresses(fromActor.GetMidActor(), toActor.GetMidActor());
        }

        public void RemoveActorBodyPart(string actor_name, int pos)
        {
            IX52Actor a = FindActor(actor_name);
            if (a != null)
            {
                mDressCtrl.RemoveBodyPartFromMidActor(pos, a.GetMidActor());
            }
        }
        #endregion

        #region Background Operation

        /// <summary>
        /// Does nothing when the scene objects or the background view are missing.
        /// </summary>
        public void SwitchBackgourndImage(int imageId)
        {
            GameObject staticObjs = GameObject.Find("SceneStaticObjects");

            if (staticObjs == null)
            {
                return;
            }

            BackGroundAlignView bgView = staticObjs.GetComponentInChildren<BackGroundAlignView>();

            if (bgView == null)
            {
                return;
            }

            bgView.SwitchBackgroundImage(imageId);
        }

        /// <summary>
        /// Does nothing when the scene objects or the background view are missing.
        /// </summary>
        public void SwitchBackgroundImageToCamera(int cameraIndex)
        {
            GameObject staticObjs = GameObject.Find("SceneStaticObjects");

            if (staticObjs == null)
            {
                return;
            }

            BackGroundAlignView bgView = staticObjs.GetComponentInChildren<BackGroundAlignView>();

            if (bgView == null)
            {
                return;
            }

            bgView.SwitchBackgroundImageToCamera(cameraIndex);
        }

        /// <summary>
        /// Returns -1 when the scene objects or the background view are missing, which callers can
        /// tell apart from a real count.
        /// </summary>
        public int GetWebCameraNum()
        {
            GameObject staticObjs = GameObject.Find("SceneStaticObjects");

            if (staticObjs == null)
            {
                return -1;
            }

            BackGroundAlignView bgView = staticObjs.GetComponentInChildren<BackGroundAlignView>();

            if (bgView == null)
            {
                return -1;
            }

            return bgView.GetWebCameraNum();
        }

        #endregion

        #region MainCamera Operation

        /// <summary>
        /// Looks for the controller on this same GameObject, which is also where its "RotateActor"
        /// messages arrive.
        /// </summary>
        public void ResetMainCamera()
        {
            MainCameraController camera = this.gameObject.GetComponent<MainCameraController>();
            if (camera != null)
            {
                camera.ResetCamera();
            }
        }

        #endregion

        #region Tools Functions

        /// <summary>
        /// Rebuilds the source actor's dress on the target by name only. Each body part slot
        /// becomes one row holding its BPT name and an empty bundle path, and each source adornment
        /// is set at its own position. Int32.MaxValue is passed as the group id and the task id,
        /// and a null slot leaves both columns of its row null.
        /// </summary>
        protected void CopyMidActorDresses(IMidActor from_actor, IMidActor to_actor) 
        {
            Debug.Log("start CopyMidActorDresses");

            //Body Part
            IBodyPart[] bps = from_actor.GetAvatar().GetBodyParts();
            string[,] bpt_bundles = new string[bps.Length, 2];
            for (int i = 0; i < bps.Length; ++i) 
            {
                IBodyPart bp = bps[i];
                if (bp == null)
                {
                    continue;
                }
                string bptName = bp.GetBPTName();

                bpt_bundles[i, 0] = bptName;
                bpt_bundles[i, 1] = string.Empty;
            }
            mDressCtrl.SetBodyPartGroupToMidActor(Int32.MaxValue, bpt_bundles, to_actor);

            //Adorment Part
            IAdorment[] ado = from_actor.GetAvatar().GetAdorments();
            foreach (IAdorment a in ado) 
            {
                if (a == null)
                {
                    continue;
                }
                string adoName = a.GetADOName();
                int pos = a.GetAdormentPos();
                mDressCtrl.SetAdromentToMidActor(string.Empty, adoName, Int32.MaxValue, pos, to_actor);
            }
        }

        //可选功能，界面无法调用
        public void ReleaseActorDressCtrl()
        {
            // After this, LeaveMainRoom, SetUnityMessageSender and ClearPendingDressTasks skip
            // their dress-controller step.
            mDressCtrl = null;
        }
        #endregion
    }
}
