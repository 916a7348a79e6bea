/*
 * Switches the scene among exclusive modes (main room, dress room, empty scene) by activating the
 * matching object group and calling its enter or leave hooks. It also exposes the controllers that
 * the last entered mode installed. Start caches the managers and resource loader, so
 * ChangeSceneMode depends on Start having run first. ChangeSceneMode runs the three Switch methods
 * in a fixed order, and each mode that turns on overwrites the actor-present controller. The class
 * also pauses and resumes cameras, configures the main camera, adjusts lighting and enforces a
 * frame-rate cap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace x52mobile
{
    public class SceneLogicController : MonoBehaviour
    {
        public const string SCENEMODE_CHOOSEACTOR = "SCENEMODE_CHOOSEACTOR";
        public const string SCENEMODE_MAINSCENE = "SCENEMODE_MAINROOM";
        public const string SCENEMODE_DRESSROOM = "SCENEMODE_DRESSROOM";
        public const string SCENEMODE_EMPTYSCENE = "SCENEMODE_EMPTYSCENE";

        public GameObject ChooseSceneObjs;
        public GameObject MainSceneObjs;
        public GameObject DressRoomObjs;
        public GameObject EmptySceneObjs;
        public GameObject DefResLoaderObj;
        public GameObject SceneStaticObjs;

        protected ISceneActorPresentCtrl mCurrentAPCtrl;
        protected ISceneObjectCtrl mCurrentSOCtrl;
        protected DressRoomMng mDressRoomMng;
        protected MainShowRoom mMainShowRoom;
        protected EmptySceneMng mEmptyScene;
        protected IxteTra.IResourceLoader mResLoader;
        private DefaultResLoader mDefResLoader;

        public int FPSLimit = 20;

        /// <summary>
        /// "-1" matches no mode constant, so the first ChangeSceneMode call always goes through.
        /// </summary>
        protected string mCurrentSceneMode = "-1";
        protected List<Camera> mPausedCameras = new List<Camera>();

        private void Start()
        {
            X52ActorFigMng.Initialize();
            // Passing true finds the manager even while its group is inactive. Indexing [0] throws
            // if none exists.
            mDressRoomMng = DressRoomObjs.GetComponentsInChildren<DressRoomMng>(true)[0];
            // Without the includeInactive flag this finds nothing, and returns null, if
            // MainSceneObjs is inactive when Start runs.
            mMainShowRoom = MainSceneObjs.GetComponentInChildren<MainShowRoom>();
            mEmptyScene = EmptySceneObjs.GetComponentsInChildren<EmptySceneMng>(true)[0];
            mDefResLoader = DefResLoaderObj.GetComponent<DefaultResLoader>();
            mResLoader = mDefResLoader.GetResourceLoader();
        }

        private void OnDestroy()
        {
            X52ActorFigMng.ShutDown();
        }

        public MainShowRoom GetMainShowRoom()
        {
            return mMainShowRoom;
        }

        public void ChangeSceneMode(string scene_mode)
        {
            // Requesting the current mode again is a no-op, so enter and leave hooks are not
            // repeated.
            if (mCurrentSceneMode == scene_mode)
                return;

            mCurrentSceneMode = scene_mode;

            if (SceneStaticObjs != null)
            {
                // The static objects are hidden only in the empty-scene mode and shown in every
                // other mode.
                SceneStaticObjs.SetActive(scene_mode != SCENEMODE_EMPTYSCENE);
            }

            // Every mode is switched on each change, which turns the old one off and the new one
            // on. For example, moving to the empty scene gives main off, dress off, empty on, and
            // the empty scene becomes the actor-present controller.
            SwitchMainSceneMode(mCurrentSceneMode == SCENEMODE_MAINSCENE);
            SwitchDressRoomMode(mCurrentSceneMode == SCENEMODE_DRESSROOM);
            SwitchEmptySceneMode(mCurrentSceneMode == SCENEMODE_EMPTYSCENE);
        }

        public void DressRoomShowActor(string actor_name)
        {
            mDressRoomMng.InitializeDressRoom(mMainShowRoom, actor_name);
        }

        public void DressRoomSaveActorDress(string actor_name)
        {
            mDressRoomMng.SaveDressToSceneActor(actor_name);
        }

        protected void SwitchChooseMode(bool on)
        {
        }

        protected void SwitchDressRoomMode(bool on)
        {
            // Acting only when the active state differs keeps LeaveDressRoom and ReleaseDressRoom
            // from running on an already inactive room.
            if (DressRoomObjs.activeInHierarchy == on)
                return;

            if (DressRoomObjs.activeInHierarchy)
            {
                mDressRoomMng.LeaveDressRoom();
                mDressRoomMng.ReleaseDressRoom();
                DressRoomObjs.SetActive(false);
                Debug.Log("DressRoomMng Deactived");
            }
            else
            {
                // The group is activated before EnterDressRoom so its components are live when
                // entering.
                DressRoomObjs.SetActive(true);
                mCurrentAPCtrl = mDressRoomMng;
                mDressRoomMng.EnterDressRoom();
                Debug.Log("DressRoomMng Actived");
            }
        }

        protected void SwitchMainSceneMode(bool on)
        {
            // This method has no state guard, so every change to a non-main mode calls
            // LeaveMainRoom, even when the room is already inactive.
            if (on)
            {
                Debug.Log("MainShowRoom actived.");
                MainSceneObjs.SetActive(true);
                mMainShowRoom.EnterMainRoom();
                mCurrentAPCtrl = mMainShowRoom;
            }
            else
            {
                Debug.Log("MainShowRoom Deatived.");
                mMainShowRoom.LeaveMainRoom();
                MainSceneObjs.SetActive(false);
            }
        }

        protected void SwitchEmptySceneMode(bool on)
        {
            if (EmptySceneObjs.activeInHierarchy == on)
                return;

            if (EmptySceneObjs.activeInHierarchy)
            {
                mEmptyScene.LeaveEmptyScene();
                EmptySceneObjs.SetActive(false);
                // Only the empty scene supplies an object controller, so GetSceneObjCtrl returns
                // null outside that mode.
                mCurrentSOCtrl = null;
            }
            else
            {
                EmptySceneObjs.SetActive(true);
                // The loader is handed over before EnterEmptyScene runs.
                mEmptyScene.SetResourceLoader(mResLoader);
                mEmptyScene.EnterEmptyScene();
                mCurrentAPCtrl = mEmptyScene;
                mCurrentSOCtrl = mEmptyScene;
            }
        }

        public void PauseRendering()
        {
            // Camera.allCameras lists only enabled cameras, so ResumeRendering re-enables exactly
            // the cameras this call disabled.
            mPausedCameras.AddRange(Camera.allCameras);
            foreach (Camera cam in mPausedCameras)
            {
                cam.enabled = false;
            }
        }

        public void ResumeRendering()
        {
            foreach (Camera cam in mPausedCameras)
            {
                cam.enabled = true;
            }
            mPausedCameras.Clear();
        }

        public void SetCurrentCamera(Vector3 pos, Vector3 euler, float fov, float nearPlane, float farPlane, int depth)
        {
            foreach (Camera cam in Camera.allCameras)
            {
                // Only cameras tagged "MainCamera" are changed. Position is set in local space and
                // rotation in world space.
                if (string.IsNullOrEmpty(cam.tag) || cam.tag != "MainCamera")
                    continue;

                cam.transform.localPosition = pos;
                cam.transform.eulerAngles = euler;
                cam.fieldOfView = fov;
                cam.nearClipPlane = nearPlane;
                cam.farClipPlane = farPlane;
                cam.depth = depth;
            }
        }

        public void SetDirLightIntensity(float intensity)
        {
            // The lookup is by object name rather than the SceneStaticObjs field, and nothing
            // happens when no object has that name.
            GameObject staticObjs = GameObject.Find("SceneStaticObjects");
            if (staticObjs != null)
            {
                GameObject lightObj = staticObjs.transform.FindChild("Directional light").gameObject;
                Light dirLight = lightObj.GetComponent<Light>();
                dirLight.intensity = intensity;
            }
        }

        public void SetAmbientLightColor(float[] rgba)
        {
            // Expects at least four values, in the order red, green, blue, alpha.
            RenderSettings.ambientLight = new Color(rgba[0], rgba[1], rgba[2], rgba[3]);
        }

        private void Update()
        {
            // The limit is reapplied every frame, so changing FPSLimit at runtime takes effect,
            // and any other code that sets targetFrameRate is overridden.
            if (Application.targetFrameRate != FPSLimit)
            {
                Application.targetFrameRate = FPSLimit;
            }
        }

        /// <summary>
        /// Returns the controller of the most recently entered mode, or null before any mode has
        /// been entered.
        /// </summary>
        public ISceneActorPresentCtrl GetSceneActorPresentCtrl()
        {
            return mCurrentAPCtrl;
        }

        public ISceneObjectCtrl GetSceneObjCtrl()
        {
            return mCurrentSOCtrl;
        }

        public string GetCurrentSceneMode()
        {
            return mCurrentSceneMode;
        }
    }
}
