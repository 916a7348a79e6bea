/*
 * Turns string commands into calls on the scene's components and reports results through a single
 * NativeAPIHooker. Awake finds the main room, scene logic and default resource loader components
 * on assigned GameObjects and registers a Unity log callback. OnEnable and OnDisable attach and
 * detach this object's send methods on the room and loader events, and set and clear
 * ResourceCache.sLogger. Most command methods split a comma-separated parameter, call into
 * MainShowRoom, SceneLogicController or a controller it returns, and often send a done or error
 * message afterwards. Every outgoing message goes through SendMsgToNative under one of four method
 * names. UnloadResources tears all of this down and switches to the "empty" level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using IxteTra;
using x52mobile;

namespace x52mobile
{
    /// <summary>
    /// Serves as the log writer for MidLayerTools and ResourceCache, and is handed to room and
    /// scene controllers as their message sender, so their output also leaves through mNativeAPI.
    /// </summary>
    public class MsgDispatcher : MonoBehaviour,IMidLogWritter,ISendUnityMessage
    {
        /// <summary>
        /// Native method names used by SendMsgToNative: one for normal messages, one for query
        /// replies, one for errors and one for log lines; the caller picks one per message.
        /// </summary>
        protected const string UNITY_MSG_METHOD = "UnityMsg";
        protected const string UNITY_QUERY_METHOD = "UnityQueryBack";
        protected const string UNITY_ERRORMSG_METHOD = "UnityErrorMsg";
        protected const string UNITY_LOGMSG_METHOD = "UnityLogMsg";

        /// <summary>
        /// Built when the component is constructed, with the argument "u3dScene"; this one instance
        /// carries every outgoing message.
        /// </summary>
        NativeAPIHooker mNativeAPI = new AndroidAPIHooker("u3dScene");

        /// <summary>
        /// Inspector references; Awake reads components from them, and any left unassigned leaves
        /// the matching cached component null.
        /// </summary>
        public GameObject MainSceneMng;
        public GameObject MainShowObject;
        public GUIText DebugText;
        public GameObject SceneLogicObj;
        public GameObject DefaultResLoaderObj;
        protected DefaultResLoader mDefResLoader;
        MainShowRoom mMainRoom; 
        SceneLogicController mSceneLogic;

        void Awake()
        {
            // Sends every Unity log entry to HandleLog, which forwards only errors, asserts and
            // exceptions, and only outside the Windows and OSX editors.
            Application.RegisterLogCallback(new Application.LogCallback(HandleLog));

            if (MainSceneMng != null)
            {
                // Found by type name as a string; the as cast gives null if no MainShowRoom is on
                // that object.
                mMainRoom = MainSceneMng.GetComponent("MainShowRoom") as MainShowRoom;
            }

            if(SceneLogicObj != null)
            {
                mSceneLogic = SceneLogicObj.GetComponent<SceneLogicController>();
            }

            if (DefaultResLoaderObj != null)
            {
                mDefResLoader = DefaultResLoaderObj.GetComponent<DefaultResLoader>();
            }           

            // From here on, MidLayerTools log output is written through this object.
            MidLayerTools.SetMidLogWritter(this);
        }

        void OnApplicationQuit()
        {
            // Releases all ResourceCache entries when the application quits.
            ResourceCache.ReleaseAllResource();
        }

        /// <summary>
        /// Runs after Awake, so the cached components are already set; pairing this with OnDisable
        /// means turning the component off and on never leaves handlers attached twice.
        /// </summary>
        void OnEnable()
        {
            if (mMainRoom != null)
            {
                // Room events map onto native methods: OnMsg to UnityMsg, OnLog to UnityLogMsg,
                // OnErrorMsg to UnityErrorMsg. The loader below uses the same mapping.
                mMainRoom.OnMsg += SendMsg;
                mMainRoom.OnLog += SendUnityLogMessage;
                mMainRoom.OnErrorMsg += SendErrorMsg;
            }
               

            if (mDefResLoader != null)
            {
                mDefResLoader.OnMsg += SendMsg;
                mDefResLoader.OnLog += SendUnityLogMessage;
                mDefResLoader.OnErrorMsg += SendErrorMsg;

            }


            // ResourceCache logs through this object only while it is enabled; OnDisable and
            // UnloadResources set this back to null.
            ResourceCache.sLogger = this;
        }

        void OnDisable()
        {
            if (mMainRoom != null)
            {
                mMainRoom.OnMsg -= SendMsg;
                mMainRoom.OnLog -= SendUnityLogMessage;
                mMainRoom.OnErrorMsg -= SendErrorMsg;
            }

            if (mDefResLoader != null)
            {
                mDefResLoader.OnMsg -= SendMsg;
                mDefResLoader.OnLog -= SendUnityLogMessage;
                mDefResLoader.OnErrorMsg -= SendErrorMsg;
            }
            
            ResourceCache.sLogger = null; 
        }

        #region ISendUnityMessage
        /// <summary>
        /// Each ISendUnityMessage method passes its three strings through unchanged to a single
        /// native method, chosen by message category.
        /// </summary>
        public void SendUnityMessage(string msg, string param1, string param2)
        {
            SendMsgToNative(UNITY_MSG_METHOD, msg, param1, param2);
        }

        public void SendUnityErrorMessage(string msg, string param1, string param2)
        {
            SendMsgToNative(UNITY_ERRORMSG_METHOD, msg, param1, param2);
        }

        public void SendUnityLogMessage(string msg, string param1, string param2)
        {
            SendMsgToNative(UNITY_LOGMSG_METHOD, msg, param1, param2);
        }
        #endregion

        #region Real SendMsg
        /// <summary>
        /// Match the signature of the room and loader events; in effect they are the same as
        /// SendUnityMessage and SendUnityErrorMessage.
        /// </summary>
        public void SendMsg(string msg, string param1, string param2)
        {
            SendMsgToNative(UNITY_MSG_METHOD, msg, param1, param2);
        }

        public void SendErrorMsg(string msg, string param1, string param2)
        {
            SendMsgToNative(UNITY_ERRORMSG_METHOD, msg, param1, param2);
        }

        /// <summary>
        /// Packs the arguments in the fixed order msg, param1, param2, so native receivers read
        /// them by position.
        /// </summary>
        private void SendMsgToNative(string methodName, string msg, string param1, string param2)
        {
            object[] _msg = new object[] { msg, param1, param2 };
            mNativeAPI.CallMethod(methodName, _msg);           
        }
        #endregion Real SendMsg

        #region Called By Native API

        /// <summary>
        /// Both forward the given string as a UnityMsg with two empty parameters.
        /// </summary>
        public void SendSexCallback(string msg)
        {
            SendMsgToNative(UNITY_MSG_METHOD, msg, string.Empty, string.Empty);
        }

        public void SendCreateActorOnShowDoneMsg(string msg)
        {
            SendMsgToNative(UNITY_MSG_METHOD, msg, string.Empty, string.Empty);
        }

        /// <summary>
        /// Logs the path and then starts loading; this needs a DefaultResLoader to have been found
        /// in Awake and not yet released by UnloadResources.
        /// </summary>
        public void SetCommonBundlePath(string path)
        {
            SendUnityLogMessage("Set Common BundlePath: ", path, string.Empty);
            mDefResLoader.StartLoadCommonBundle(path);
        }

        /// <summary>
        /// Expects "name,bool,bool", e.g. "LX,true,false" gives CreateActor("LX", true, false). The
        /// scene switches to main room mode first. Too few fields or non-boolean text throws, and
        /// nothing here catches it.
        /// </summary>
        public void CreateActorMain(string param)
        {
            string[] param_strs = param.Split(',');
            mSceneLogic.ChangeSceneMode("SCENEMODE_MAINROOM");
            mMainRoom.CreateActor(param_strs[0], bool.Parse(param_strs[1]), bool.Parse(param_strs[2]));
        }

        /// <summary>
        /// Logs, then switches to main room mode before removing the named actor.
        /// </summary>
        public void RemoveActorMain(string param)
        {
            SendUnityLogMessage("Start Remove Actor: ", param, string.Empty);
            mSceneLogic.ChangeSceneMode("SCENEMODE_MAINROOM");
            mMainRoom.RemoveActor(param);
        }

        /// <summary>
        /// Passes two fields in order to CopyActorDress. This object is registered as the room's
        /// message sender first, so the copy can report through it.
        /// </summary>
        public void CopyActorDressMain(string param)
        {     
            string[] param_strs = param.Split(',');
            mSceneLogic.ChangeSceneMode("SCENEMODE_MAINROOM");
            SendUnityLogMessage("CopyActorDressMain: ", param_strs[0], param_strs[1]);
            mMainRoom.SetUnityMessageSender(this);
            mMainRoom.CopyActorDress(param_strs[0], param_strs[1]);
        }

        /// <summary>
        /// Pauses, then reports MSG_3DSCENE_PAUSED once PauseRendering has returned.
        /// ResumeRendering follows the same order.
        /// </summary>
        public void PauseRendering()
        {
            mSceneLogic.PauseRendering();
            SendMsgToNative(UNITY_MSG_METHOD,"MSG_3DSCENE_PAUSED",string.Empty,string.Empty);
        }

        public void ResumeRendering()
        {
            mSceneLogic.ResumeRendering();
            SendMsgToNative(UNITY_MSG_METHOD, "MSG_3DSCENE_RESUMED", string.Empty, string.Empty);
        }

        /// <summary>
        /// Each Show* command changes the scene mode and then sends its *_DONE message right after
        /// ChangeSceneMode returns.
        /// </summary>
        public void ShowMainScene()
        {
            mSceneLogic.ChangeSceneMode("SCENEMODE_MAINROOM");
            SendMsgToNative(UNITY_MSG_METHOD, "MSG_SHOW_MAINSCENE_DONE", string.Empty, string.Empty);
        }

        /// <summary>
        /// Expects exactly three fields: gender text for Helper.IsMaleToGender, a flag for
        /// Helper.StrToBool, and a path. A wrong count is reported and nothing loads. Conversion
        /// and loading failures are caught and sent with their message and stack trace.
        /// </summary>
        public void CacheDefRes(string param)
        {
            string[] param_strs = param.Split(',');
            if (param_strs.Length != 3)
            {
                SendUnityErrorMessage("CacheDefRes() params error: ",param,string.Empty);
                return;
            }

            SendUnityLogMessage("Begin CacheDefRes() ", param, string.Empty);
            try
            {
                EActorGender gender = Helper.IsMaleToGender(param_strs[0]);
                bool isPet = Helper.StrToBool(param_strs[1]);
                mDefResLoader.LoadDefResToCache(gender, isPet, param_strs[2]);
            }
            catch(Exception ex)
            {
                SendUnityErrorMessage("CacheDefRes() failed", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Only stores the path through the X52DefaultResInfos instance; no message is sent back.
        /// </summary>
        public void AddSDCardResPath(string sdcard_path)
        {
            X52DefaultResInfos.GetIns().SetSDCardResourcePath(sdcard_path);
        }

        /// <summary>
        /// Releases the loader's default resources; this fails if UnloadResources has already set
        /// mDefResLoader to null.
        /// </summary>
        public void UnCacheAllDefRes()
        {
            mDefResLoader.ReleaseDefaultRes();
        }

        public void ShowActorSelect()
        {
            mSceneLogic.ChangeSceneMode("SCENEMODE_CHOOSEACTOR");
            SendMsgToNative(UNITY_MSG_METHOD, "MSG_SHOW_SELECTACTOR_DONE", string.Empty, string.Empty);
        }

        public void ShowEmptyScene()
        {
            mSceneLogic.ChangeSceneMode("SCENEMODE_EMPTYSCENE");
            SendMsgToNative(UNITY_MSG_METHOD, "MSG_SHOW_EMPTYSCENE_DONE", string.Empty, string.Empty);
        }

        public void ShowDressRoom()
        {
            mSceneLogic.ChangeSceneMode("SCENEMODE_DRESSROOM");
            SendMsgToNative(UNITY_MSG_METHOD, "MSG_SHOW_DRESSROOM_DONE", string.Empty, string.Empty);
        }

        public void DressRoomSaveActorDress(string actor_name)
        {
            mSceneLogic.DressRoomSaveActorDress(actor_name);
        }

        /// <summary>
        /// Sends the same MSG_SHOW_DRESSROOM_DONE as ShowDressRoom once the actor call returns.
        /// </summary>
        public void DressRoomShowActor(string param)
        {
            mSceneLogic.DressRoomShowActor(param);     
            SendMsgToNative(UNITY_MSG_METHOD, "MSG_SHOW_DRESSROOM_DONE", string.Empty, string.Empty);
        }

        /// <summary>
        /// Expects "name,true|false". A wrong field count is reported. An unknown actor name is
        /// ignored without a message. A second field that is not a boolean throws from bool.Parse.
        /// </summary>
        public void SetActorVisible(string param)
        {
            string[] param_strs = param.Split(',');      
            if (param_strs.Length != 2)
            {
                SendUnityErrorMessage("SetActorVisible() params error: ", param, string.Empty);
                return;
            }

            bool isVisible = bool.Parse(param_strs[1].ToLower());
            X52Actor act = mMainRoom.FindActor(param_strs[0]);
            if (act != null)
            {
                act.SetVisible(isVisible);
            }
        }

        /// <summary>
        /// Expects "name,x,y,z" parsed with the invariant culture, so the decimal mark is always a
        /// dot, e.g. "LX,0,1.5,-2" gives (0, 1.5, -2). Only the field count is checked; a malformed
        /// number throws.
        /// </summary>
        public void SetActorLocation(string param)
        {
            string[] param_strs = param.Split(',');
            if (param_strs.Length != 4)
            {
                SendUnityErrorMessage("SetActorLocation() param error: ", param, string.Empty);
                return;
            }

            float x = float.Parse(param_strs[1], CultureInfo.InvariantCulture);
            float y = float.Parse(param_strs[2], CultureInfo.InvariantCulture);
            float z = float.Parse(param_strs[3], CultureInfo.InvariantCulture);

            X52Actor act = mMainRoom.FindActor(param_strs[0]);
            if (act != null)
            {
                // The actor is detached from the main object before the location is written and
                // attached again afterwards, so the new location is set while the actor is not
                // attached.
                mMainRoom.DetachActorFromMainObject(act);
                act.SetLocation(x, y, z);
                mMainRoom.AttachActorToMainObject(act);
            }
        }

        /// <summary>
        /// Same field format and detach, set, attach order as SetActorLocation, but the three
        /// floats go to SetActorRotation.
        /// </summary>
        public void SetActorRotation(string param)
        {            
            string[] param_strs = param.Split(',');
            if (param_strs.Length != 4)
            {
                SendUnityErrorMessage("SetActorRotation() param error: ",param, string.Empty);
                return;
            }

            float ex = float.Parse(param_strs[1], CultureInfo.InvariantCulture);
            float ey = float.Parse(param_strs[2], CultureInfo.InvariantCulture);
            float ez = float.Parse(param_strs[3], CultureInfo.InvariantCulture);    
            X52Actor act = mMainRoom.FindActor(param_strs[0]);
            if (act != null)
            {
                mMainRoom.DetachActorFromMainObject(act);
                act.SetActorRotation(ex, ey, ez);
                mMainRoom.AttachActorToMainObject(act);
            }
        }

        /// <summary>
        /// Unlike most commands here, checks for a null room, so it still works once
        /// UnloadResources has cleared mMainRoom.
        /// </summary>
        public void ClearPendingDressTasks()
        {
            if (mMainRoom != null)
            {
                mMainRoom.ClearPendingDressTasks();
            }
        }

		//Actot=name,bodyPartType,(designerActorId;bodyPartId)*            
        public void SetGroupBodyPart(string param)
        {
            // "LX,3,a;1,b;2" gives type 3 and a 2-row group [a,1],[b,2]; the row count is the
            // field count minus two. With fewer than two fields the size is negative and the array
            // constructor throws before the try block.
            string[] param_strs = param.Split(',');
            string[,] group = new string[(param_strs.Length-2),2];
            int type = -1;
            
            try
            {
                // A non-integer type, or an item without a ';', throws here and is caught; the raw
                // param is then reported as an error.
                type = int.Parse(param_strs[1]);
                for (int i = 2; i < param_strs.Length; i++)
                {
                    // Empty fields, such as one left by a trailing comma, leave their group row as
                    // two nulls.
                    if (string.IsNullOrEmpty(param_strs[i]))
                        continue;

                    string[] itms = param_strs[i].Split(';');
                    group[i - 2, 0] = itms[0]; //designerActor;
                    group[i - 2, 1] = itms[1]; //bodypatId
                }
            }
            catch (Exception ex)
            {
                SendUnityErrorMessage("SetGroupBodyPart() param error: ", param, string.Empty);
                return;
            }

            // If the scene logic returns no controller, the error carries the label "SetActorSuit"
            // and the current scene mode instead of applying anything.
            ISceneActorPresentCtrl actorCtrl = mSceneLogic.GetSceneActorPresentCtrl();
            if (actorCtrl != null)
            {
				actorCtrl.SetUnityMessageSender(this);
                if (actorCtrl != null)
                {
                    SendUnityLogMessage("Start Set Actor Suit", param_strs[0], string.Empty);
                    actorCtrl.SetBodyPartGroup(param_strs[0], type, group);
                }              
            }
            else
            {
                SendMsgToNative(UNITY_ERRORMSG_METHOD, "MSG_NATIVEAPI_ERROR", "SetActorSuit", mSceneLogic.GetCurrentSceneMode());
            }
        }

        /// <summary>
        /// Expects "name,type". A non-integer type takes the same error branch as a missing
        /// controller.
        /// </summary>
        public void RemoveBodyPart(string param)
        {
            string[] param_strs = param.Split(',');
            if (param_strs.Length != 2)
            {
                SendUnityErrorMessage("RemoveBodyPart() param error: ", param, string.Empty);
                return;
            }

            ISceneActorPresentCtrl actorCtrl = mSceneLogic.GetSceneActorPresentCtrl();
            int type = -1;
            // Checks the controller first. If it is null, TryParse never runs, and the error
            // branch is taken either way.
            if (actorCtrl != null && int.TryParse(param_strs[1],out type))
            {
				actorCtrl.SetUnityMessageSender(this);
                actorCtrl.RemoveActorBodyPart(param_strs[0], type);
            }
            else
            {
                SendMsgToNative(UNITY_ERRORMSG_METHOD, "MSG_NATIVEAPI_ERROR", "RemoveBodyPart", mSceneLogic.GetCurrentSceneMode());
            }
        }

        /// <summary>
        /// Expects five fields: name, two integers and two strings, passed in order. There is no
        /// count check, and parse errors propagate.
        /// </summary>
        public void SetAdornment(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneActorPresentCtrl actorCtrl = mSceneLogic.GetSceneActorPresentCtrl();
            if (actorCtrl != null)
            {
				actorCtrl.SetUnityMessageSender(this);
                actorCtrl.SetActorAdorment(param_strs[0],int.Parse(param_strs[1]),int.Parse(param_strs[2]),param_strs[3],param_strs[4]);
            }
            else
            {
                SendMsgToNative(UNITY_ERRORMSG_METHOD, "MSG_NATIVEAPI_ERROR", "SetAdornment", mSceneLogic.GetCurrentSceneMode());
            }
        }

        /// <summary>
        /// Expects four fields: name, one integer and two strings, passed in order.
        /// </summary>
        public void SetSpeRing(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneActorPresentCtrl actorCtrl = mSceneLogic.GetSceneActorPresentCtrl();
            if (actorCtrl != null)
            {
				actorCtrl.SetUnityMessageSender(this);
                actorCtrl.SetActorSpeRing(param_strs[0], int.Parse(param_strs[1]), param_strs[2],param_strs[3]);
            }
            else
            {
                SendMsgToNative(UNITY_ERRORMSG_METHOD, "MSG_NATIVEAPI_ERROR", "SetSpeRing", mSceneLogic.GetCurrentSceneMode());
            }
        }

        /// <summary>
        /// Expects "name,a,b,interpTime,loop". Only the exact lowercase "true" selects Loop, so
        /// "LX,a,b,0.3,True" gives StopAfterLastFrame.
        /// </summary>
        public void SetAction(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneActorPresentCtrl actorCtrl = mSceneLogic.GetSceneActorPresentCtrl();
            if (actorCtrl != null)
            {
				actorCtrl.SetUnityMessageSender(this);
                float interpTime = float.Parse(param_strs[3], CultureInfo.InvariantCulture);
                ActionPlayType apt = param_strs[4] == "true" ? ActionPlayType.Loop : ActionPlayType.StopAfterLastFrame;
                actorCtrl.SetActorAction(param_strs[0], param_strs[1], param_strs[2],interpTime,apt);
            }
            else
            {
                SendMsgToNative(UNITY_ERRORMSG_METHOD, "MSG_NATIVEAPI_ERROR", "SetAction", mSceneLogic.GetCurrentSceneMode());
            }
        }

        /// <summary>
        /// Goes straight to the room with no scene mode change. bool.Parse ignores case here,
        /// unlike the exact "true" test in SetAction.
        /// </summary>
        public void PlayActionAndBackToIdle(string param)
        {
            string[] param_strs = param.Split(',');
            string name = param_strs[0];
            bool isloop = bool.Parse(param_strs[1]);
            string bundlePath = param_strs[2];
            string actName = param_strs[3];
            mMainRoom.PlayActorActionAndBackToIdle(name,isloop,bundlePath,actName);
        }

        /// <summary>
        /// Expects "name,r,g,b,a". The four floats become the Vector4 components in that order.
        /// </summary>
        public void SetSkinColor(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneActorPresentCtrl actorCtrl = mSceneLogic.GetSceneActorPresentCtrl();
            if (actorCtrl != null)
            {
				actorCtrl.SetUnityMessageSender(this);
                Vector4 c = new Vector4(float.Parse(param_strs[1], CultureInfo.InvariantCulture),float.Parse(param_strs[2], CultureInfo.InvariantCulture),float.Parse(param_strs[3], CultureInfo.InvariantCulture),float.Parse(param_strs[4], CultureInfo.InvariantCulture));
                actorCtrl.SetActorSkinColor(param_strs[0],c);
            }
            else
            {
                SendMsgToNative(UNITY_ERRORMSG_METHOD, "MSG_NATIVEAPI_ERROR", "SetSkinColor", mSceneLogic.GetCurrentSceneMode());
            }
        }

        /// <summary>
        /// Expects eleven fields: name, integer type, integer position, four floats for c0 and four
        /// for c1.
        /// </summary>
        public void SetDiffuseColorFactor(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneActorPresentCtrl actorCtrl = mSceneLogic.GetSceneActorPresentCtrl();
            if (actorCtrl != null)
            {
				actorCtrl.SetUnityMessageSender(this);
                int type = int.Parse(param_strs[1]);
                int pos = int.Parse(param_strs[2]);
                Vector4 c0 = new Vector4(float.Parse(param_strs[3], CultureInfo.InvariantCulture), float.Parse(param_strs[4], CultureInfo.InvariantCulture), float.Parse(param_strs[5], CultureInfo.InvariantCulture), float.Parse(param_strs[6], CultureInfo.InvariantCulture));
                Vector4 c1 = new Vector4(float.Parse(param_strs[7], CultureInfo.InvariantCulture), float.Parse(param_strs[8], CultureInfo.InvariantCulture), float.Parse(param_strs[9], CultureInfo.InvariantCulture), float.Parse(param_strs[10], CultureInfo.InvariantCulture));
                actorCtrl.SetActorDiffuseFactor(param_strs[0], type, pos,c0,c1);
            }
            else
            {
                SendMsgToNative(UNITY_ERRORMSG_METHOD, "MSG_NATIVEAPI_ERROR", "SetDiffuseColorFactor", mSceneLogic.GetCurrentSceneMode());
            }
        }

        //param = actorName,gender
        public void CreateActor(string param)
        {
            // Expects "name,gender"; the actor is created with false as its third argument. No
            // message sender is registered here, and nothing is reported when there is no object
            // controller.
            string[] param_strs = param.Split(',');
            string name = param_strs[0];
            EActorGender gender = Helper.IsMaleToGender(param_strs[1]);

            ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
            if (objCtrl != null)
            {
                objCtrl.CreateX52ActorInScene(name, gender,false);
            }
        }

        /// <summary>
        /// The scene object commands below all do nothing and report nothing when the scene logic
        /// returns no object controller.
        /// </summary>
        public void CreateSceneObj(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
            if (objCtrl != null)
            {
				objCtrl.SetUnityMessageSender(this);
                // Passes the first three fields in order.
                objCtrl.CreateSceneObjInScene(param_strs[0], param_strs[1], param_strs[2]);
            }
        }

        public void RemoveSceneObj(string param)
        {
            string[] param_strs = param.Split(',');

            ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
            if (objCtrl != null)
            {
				objCtrl.SetUnityMessageSender(this);
                // Only the exact lowercase "true" destroys the object; any other text passes
                // false.
                bool destroy = param_strs[1] == "true" ? true : false;
                objCtrl.RemoveSceneObjInScene(param_strs[0],destroy);
            }
        }

        public void SetSceneObjActive(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
            if (objCtrl != null)
            {
				objCtrl.SetUnityMessageSender(this);
                bool active = param_strs[1] == "true" ? true : false;
                objCtrl.SetSceneObjActive(param_strs[0], active);
            }
        }

        /// <summary>
        /// Expects "name,x,y,z" and passes the coordinates as a Vector3. Rotation and look-at point
        /// use the same format.
        /// </summary>
        public void SetSceneObjPosition(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
            if (objCtrl != null)
            {
				objCtrl.SetUnityMessageSender(this);
                float x = float.Parse(param_strs[1], CultureInfo.InvariantCulture);
                float y = float.Parse(param_strs[2], CultureInfo.InvariantCulture);
                float z = float.Parse(param_strs[3], CultureInfo.InvariantCulture);
                objCtrl.SetSceneObjPosition(param_strs[0], new Vector3(x,y,z));
            }
        }

        public void SetSceneObjRotation(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
            if (objCtrl != null)
            {
				objCtrl.SetUnityMessageSender(this);
                float x = float.Parse(param_strs[1], CultureInfo.InvariantCulture);
                float y = float.Parse(param_strs[2], CultureInfo.InvariantCulture);
                float z = float.Parse(param_strs[3], CultureInfo.InvariantCulture);
                objCtrl.SetSceneObjRotation(param_strs[0], new Vector3(x, y, z));
            }
        }

        public void SwitchBackgroundImage(string param)
        {
            try
            {
                // Both a bad index string and a failure inside the room are caught and reported
                // with message and stack trace.
                int backgroundIndex = int.Parse(param);
                mMainRoom.SwitchBackgourndImage(backgroundIndex);
            }
            catch (Exception ex)
            {
                SendUnityErrorMessage("SwitchBackgroundImage Failed!", ex.Message, ex.StackTrace);
            }
        }

        public void SetSceneObjLookatPt(string param)
        {
            string[] param_strs = param.Split(',');
            ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
            if (objCtrl != null)
            {
				objCtrl.SetUnityMessageSender(this);
                float x = float.Parse(param_strs[1], CultureInfo.InvariantCulture);
                float y = float.Parse(param_strs[2], CultureInfo.InvariantCulture);
                float z = float.Parse(param_strs[3], CultureInfo.InvariantCulture);
                objCtrl.SetSceneObjLookatPt(param_strs[0], new Vector3(x, y, z));
            }
        }

        /// <summary>
        /// Expects ten fields: look position x,y,z, rotation x,y,z, fov, near plane, far plane and
        /// an integer depth. On failure, the original param is sent in place of a stack trace.
        /// </summary>
        public void SetSceneCamera(string param)
        {
            string[] param_strs = param.Split(',');
            try
            {
                float lookPosx = float.Parse(param_strs[0], CultureInfo.InvariantCulture);
                float lookPosy = float.Parse(param_strs[1], CultureInfo.InvariantCulture);
                float lookPosz = float.Parse(param_strs[2], CultureInfo.InvariantCulture);

                float rotx = float.Parse(param_strs[3], CultureInfo.InvariantCulture);
                float roty = float.Parse(param_strs[4], CultureInfo.InvariantCulture);
                float rotz = float.Parse(param_strs[5], CultureInfo.InvariantCulture);

                float fov = float.Parse(param_strs[6], CultureInfo.InvariantCulture);
                float nearPlane = float.Parse(param_strs[7], CultureInfo.InvariantCulture);

                float farPlane = float.Parse(param_strs[8], CultureInfo.InvariantCulture);
                int depth = int.Parse(param_strs[9]);

                mSceneLogic.SetCurrentCamera(new Vector3(lookPosx, lookPosy, lookPosz), new Vector3(rotx, roty, rotz),
                    fov, nearPlane, farPlane, depth);
            }
            catch (Exception ex)
            {
                SendUnityErrorMessage("SetSceneCamera Failed!", ex.Message, param);
            }
        }

        public void ResetMainCamera()
        {
            try
            {
                mMainRoom.ResetMainCamera();
            }
            catch (Exception ex)
            {
                SendUnityErrorMessage("ResetSceneCamera Failed!", ex.Message, ex.StackTrace);
            }
        }

        //主光源强度
        public void SetDirLightIntensity(string param)
        {
            // TryParse overwrites this initial value whether it succeeds or not. It parses with
            // the current culture's number format, while the other float parsing in this class
            // uses the invariant culture.
            float intensity = 1.11f;
            if (float.TryParse(param,out intensity))
            {
                mSceneLogic.SetDirLightIntensity(intensity);
            }
            else
            {
                SendUnityErrorMessage("SetDirLightIntensity Failed!", param, string.Empty);
            }
        }

        //str = R,G,B,A
        public void SetAmbientLightColor(string param)
        {
            // Builds a four-element array in R, G, B, A order for SetAmbientLightColor; too few
            // fields or bad numbers are caught and reported together with param.
            string[] param_strs = param.Split(',');
            try
            {
                float[] cls = new float[4];
                cls[0] = float.Parse(param_strs[0], CultureInfo.InvariantCulture);
                cls[1] = float.Parse(param_strs[1], CultureInfo.InvariantCulture);
                cls[2] = float.Parse(param_strs[2], CultureInfo.InvariantCulture);
                cls[3] = float.Parse(param_strs[3], CultureInfo.InvariantCulture);

                mSceneLogic.SetAmbientLightColor(cls);
            }
            catch (Exception ex)
            {
                SendUnityErrorMessage("SetAmbientLightColor Failed!", ex.Message, param);
            }
        }

		public void LockFrameRate(string param)
		{
			// The frame limit is read as a whole integer; bad text throws from int.Parse and
			// nothing here catches it.
			mSceneLogic.FPSLimit = int.Parse(param);
		}

		//背景图显示到主摄像机背景层
		public void SwitchBackgroundImageToCamera(string param)
        {
            // Parsing and room failures are caught and reported with message and stack trace.
            try
            {
                int backgroundIndex = int.Parse(param);
                mMainRoom.SwitchBackgroundImageToCamera(backgroundIndex);
            }
            catch (Exception ex)
            {
                SendUnityErrorMessage("SwitchBackgroundImageToCamera Failed!", ex.Message, ex.StackTrace);
            }
        }

        public void TakeAPictureAndSave(string param)
        {
            try
            {
                // Passes param to the room unchanged; any exception is caught and reported.
                mMainRoom.TakeAPictureAndSave(param);              
            }
            catch (Exception ex)
            {
                SendUnityErrorMessage("TakeAPictureAndSave Failed!", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Expects exactly two fields. The error message on a wrong count does not include the
        /// param.
        /// </summary>
        public void SetActorPose(string param)
        {
            string[] param_strs = param.Split(',');
            if (param_strs.Length != 2)
            {
                SendUnityErrorMessage("SetActorPose With Wrong Params!", string.Empty, string.Empty);
                return;
            }
            mMainRoom.SetActorPose(param_strs[0], param_strs[1]);
        }

        public void ClearActorPose(string param)
        {
            mMainRoom.ClearActorPose(param);
        }

        /// <summary>
        /// The teardown order is: detach events and clear the ResourceCache logger, clear pending
        /// dress tasks, remove actors "LX" and "Pet", release default resources, release the web
        /// camera, leave the room, and release the dress controller. After this both component
        /// references are null, so later commands that use them throw, and OnEnable and OnDisable
        /// skip them.
        /// </summary>
        public void UnloadResources()
        {
            if (mMainRoom != null)
            {
                mMainRoom.OnMsg -= SendMsg;
                mMainRoom.OnLog -= SendUnityLogMessage;
                mMainRoom.OnErrorMsg -= SendErrorMsg;
            }

            if (mDefResLoader != null)
            {
                mDefResLoader.OnMsg -= SendMsg;
                mDefResLoader.OnLog -= SendUnityLogMessage;
                mDefResLoader.OnErrorMsg -= SendErrorMsg;

            }


            ResourceCache.sLogger = null;

            ClearPendingDressTasks();
            // RemoveActorMain still logs through mNativeAPI directly, so it reports even though
            // the events were just detached.
            RemoveActorMain("LX");
            RemoveActorMain("Pet");
            UnCacheAllDefRes();
            mMainRoom.ReleaseWebCamera();
            mMainRoom.LeaveMainRoom();
            mMainRoom.ReleaseActorDressCtrl();
            // Cleared only after all the room calls above, which still need it.
            mMainRoom = null;

            mDefResLoader.Release();
            mDefResLoader = null;

            // Switches to the "empty" level, empties ResourceCache, then starts a coroutine to
            // unload unused assets.
            Application.LoadLevel("empty");
            ResourceCache.ReleaseAllResource();
            StartCoroutine(_CoUnLoad());            
        }

        IEnumerator _CoUnLoad()
        {
            // Waits for the unload operation to finish before collecting garbage, so the "done"
            // log is sent only after both have run.
            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();
            SendUnityLogMessage("UnloadRsources Done", string.Empty, string.Empty);
        }

        /// <summary>
        /// Loads "scene_entry" and calls UnloadUnusedAssets without waiting on it. It then sends a
        /// query reply with an empty key and "FinishReloadMainScene" as the value.
        /// </summary>
        public void EnterMainSceneLevel()
        {
            Application.LoadLevel("scene_entry");
         
            Resources.UnloadUnusedAssets();
            System.GC.Collect();            
            Debug.Log("change level!!");
            SendUnityLogMessage("Finish Reload MainScene", string.Empty, string.Empty);
            SendMsgToNative(UNITY_QUERY_METHOD, string.Empty, "FinishReloadMainScene", string.Empty);
        }

        /// <summary>
        /// The first field selects the query, e.g. "QRY_SCENEOBJ_POSITION,box". The reply always
        /// goes out as UnityQueryBack with the query key, the result and an empty log. Unknown
        /// keys, or a missing controller, reply with an empty result.
        /// </summary>
        public void QueryU3DInfo(string param)
        {
            string[] param_strs = param.Split(',');

            string ret = string.Empty;
            string log = string.Empty;
            switch(param_strs[0])
            {
                case "QRY_CURRENT_CAMERANAME":
                    ISceneObjectCtrl objCtrl = mSceneLogic.GetSceneObjCtrl();
                    if(objCtrl != null)
                    {
                        // Uses the name of whatever camera the object controller returns as
                        // current.
                        ret = objCtrl.GetCurrentCamera().name;
                    }
                    break;
                case "QRY_CURRENT_SCENEMODE":
                    ret = mSceneLogic.GetCurrentSceneMode();
                    break;
                case "QRY_SCENEOBJ_LOOKATPT":
                    ret = "Not Implemented";
                    break;
                case "QRY_SCENEOBJ_POSITION":
                    ISceneObjectCtrl objCtrl1 = mSceneLogic.GetSceneObjCtrl();
                    if (objCtrl1 != null)
                    {
                        Vector3 pos = objCtrl1.GetSceneObjPosition(param_strs[1]);
                        // Formatted with the invariant culture, so a position of (1, 2.5, 0)
                        // replies "1,2.5,0" with dots even on comma-decimal locales.
                        ret = pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture) + "," + pos.z.ToString(CultureInfo.InvariantCulture);
                    }
                    break;
                case "QRY_SCENEOBJ_ROTATION":
                    ISceneObjectCtrl objCtrl2 = mSceneLogic.GetSceneObjCtrl();
                    if (objCtrl2 != null)
                    {
                        Vector3 rot = objCtrl2.GetSceneObjRotation(param_strs[1]);
                        ret = rot.x.ToString(CultureInfo.InvariantCulture) + "," + rot.y.ToString(CultureInfo.InvariantCulture) + "," + rot.z.ToString(CultureInfo.InvariantCulture);
                    }
                    break;
                case "QRY_WEBCAMERA_NUM":                    
                    // The web camera count comes from the room; this throws if UnloadResources has
                    // cleared mMainRoom.
                    int cameraNum = mMainRoom.GetWebCameraNum();
                    ret = cameraNum.ToString();
                    break;
                default:
                    break;
            }                    

            SendMsgToNative(UNITY_QUERY_METHOD, param_strs[0], ret, log);
            
        }
        #endregion

        #region IMidLogWritter

        /// <summary>
        /// Registered in Awake. In the Windows and OSX editors nothing is forwarded. Elsewhere,
        /// Assert, Error and Exception entries go out as log messages, carrying the stack trace and
        /// the log type name as the two parameters.
        /// </summary>
        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            switch(Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXEditor:
                    break;
                default:
                    if (type == LogType.Assert || type == LogType.Error || type == LogType.Exception)
                    {
                        SendUnityLogMessage(logString, stackTrace, type.ToString());
                    }
                    break;
            }          
        }
        #endregion
    }

    /// <summary>
    /// Abstract outbound channel: CallMethod receives a method name and the argument array.
    /// MsgDispatcher uses an AndroidAPIHooker instance of it for all outgoing messages.
    /// </summary>
    public abstract class NativeAPIHooker
    {
        #region API Calls
        public abstract void CallMethod(string method_name, object[] _params);
        #endregion
    }
}
