/*
 * Tests that drive scene commands through Send the way the native host does, then compare the
 * recorded Native lines with answers built by Call and check the Unity objects, shaders, cameras
 * and lights that result. SceneTest adds the shared data bundle and a helper that builds the main
 * room with actors. That helper waits on the count of MSG_CACHE_DEFAULT_RES_DONE, so each
 * CacheDefRes has finished before the actor that needs it is created. Every test loads
 * "scene_entry" before sending anything. Many tests clear Native just before the step under test,
 * so that exact-sequence, index and single-entry asserts see only that step's output.
 */
using System;
using System.Globalization;
using System.IO;
using IxteTra;
using UnityEngine;
using x52mobile;
using Xunit;

namespace X52Mobile.Tests
{
    // Scene jobs driven as the native side drives them, in the scenes the player composes; data from data/scene.
    public abstract class SceneTest : PlayerTest
    {
        /// <summary>
        /// The same URL that MSG_COMMON_BUNDLE_DONE is expected to echo back as its second field.
        /// </summary>
        protected static readonly string DataBundle = Url("scene/assets/data.assetbundle");

        // The main room of the loaded scene with the defaultfx shaders, the cached default bodies and actor LX (and the pet "Pet").
        protected void MainRoomWithActors(bool pet)
        {
            Send("ShowMainScene", null);
            Send("SetCommonBundlePath", DataBundle);
            // The count is read before CacheDefRes is sent, so the wait below needs a new answer
            // and cannot be met by an earlier one.
            int cached = Said("MSG_CACHE_DEFAULT_RES_DONE").Count;
            Send("CacheDefRes", "true,false,");
            StepUntil(() => Said("MSG_CACHE_DEFAULT_RES_DONE").Count == cached + 1);
            // Sent only after the cache answer has arrived; the pet path repeats this with a
            // second CacheDefRes and waits for the count to reach cached + 2.
            Send("CreateActorMain", "LX,false,false");
            if (pet)
            {
                Send("CacheDefRes", "true,true,");
                StepUntil(() => Said("MSG_CACHE_DEFAULT_RES_DONE").Count == cached + 2);
                Send("CreateActorMain", "Pet,false,true");
            }
        }
    }

    public class SceneJobTests : SceneTest
    {
        /// <summary>
        /// Each row holds the command, its done message, the answer to QRY_CURRENT_SCENEMODE, and
        /// the manager object that exists only in that mode; the actor-select row has none, and the
        /// check loop below stops before that null.
        /// </summary>
        static readonly string[][] Modes =
        {
            new[] { "ShowEmptyScene", "MSG_SHOW_EMPTYSCENE_DONE", "SCENEMODE_EMPTYSCENE", "EmptySceneMng" },
            new[] { "ShowDressRoom", "MSG_SHOW_DRESSROOM_DONE", "SCENEMODE_DRESSROOM", "DressRoomMng" },
            new[] { "ShowMainScene", "MSG_SHOW_MAINSCENE_DONE", "SCENEMODE_MAINROOM", "MainShowRoom" },
            new[] { "ShowActorSelect", "MSG_SHOW_SELECTACTOR_DONE", "SCENEMODE_CHOOSEACTOR", null },
        };

        [Fact]
        public void Job01_SceneModes_AnswerAndSwitchInAnyOrder()
        {
            Load("scene_entry");
            // every mode after every other one
            foreach (int m in new[] { 0, 1, 0, 2, 0, 3, 1, 2, 1, 3, 2, 3, 0 })
            {
                // Cleared so that the assert below must match exactly the two lines this switch
                // produces.
                Native.Clear();
                Send(Modes[m][0], null);
                Send("QueryU3DInfo", "QRY_CURRENT_SCENEMODE");
                Assert.Equal(new[] { Call("UnityMsg", Modes[m][1], "", ""), Call("UnityQueryBack", "QRY_CURRENT_SCENEMODE", Modes[m][2], "") }, Native);
                for (int other = 0; other < 3; other++)
                {
                    // Exactly one manager exists in modes 0 to 2; in mode 3 all three must be
                    // gone.
                    Assert.Equal(other == m, GameObject.Find(Modes[other][3]) != null);
                }
                // The static scene objects exist in every mode except the empty scene.
                Assert.Equal(m != 0, GameObject.Find("SceneStaticObjects") != null);
            }
        }

        [Fact]
        public void Job02_SetCommonBundlePath_LoadsDefaultFxAndKeepsTheBundle()
        {
            Load("scene_entry");
            Send("SetCommonBundlePath", DataBundle);
            // The first load is asynchronous, so frames are stepped until the single done message
            // arrives.
            StepUntil(() => Said("MSG_COMMON_BUNDLE_DONE").Count == 1);
            Assert.Contains(Call("UnityMsg", "MSG_COMMON_BUNDLE_DONE", DataBundle, ""), Native);
            Assert.NotNull(Shader.Find("X52/Skin"));
            Assert.NotNull(Shader.Find("X52/Cloth"));
            ResourceLoader loader = (ResourceLoader)MidLayerTools.GetResLoader();
            Assert.Equal(new[] { DataBundle }, loader.GetGlobalBundle());
            // The bundle stays loaded after the shaders come out of it, so its other assets can
            // still be loaded.
            Assert.NotNull(loader.GetLoadedAssetBundle(DataBundle).Load("common_noise"));

            // the same bundle again is answered at once
            Send("SetCommonBundlePath", DataBundle, 1);
            // The count goes from 1 to 2 without any StepUntil loop.
            Assert.Equal(2, Said("MSG_COMMON_BUNDLE_DONE").Count);
        }

        [Fact]
        public void Job02_SetCommonBundlePath_MissingBundle_AnswersLoadingError()
        {
            Load("scene_entry");
            Send("SetCommonBundlePath", Url("scene/missing.assetbundle"), 10);
            Assert.Single(Said("MSG_BUNDLE_LOADING_ERROR"));
            // The error message carries the path of the bundle that failed.
            Assert.Contains("missing.assetbundle", Said("MSG_BUNDLE_LOADING_ERROR")[0]);
            Assert.Empty(Said("MSG_COMMON_BUNDLE_DONE"));

            // asked again, it is loaded again and fails again
            Send("SetCommonBundlePath", Url("scene/missing.assetbundle"), 10);
            // A second error, and still no done message: the failed load is not remembered.
            Assert.Equal(2, Said("MSG_BUNDLE_LOADING_ERROR").Count);
            Assert.Empty(Said("MSG_COMMON_BUNDLE_DONE"));
        }

        [Fact]
        public void Job12_EmptyScene_CreatesPlacesQueriesAndRemovesObjects()
        {
            // a device whose locale writes a decimal comma: the native side's numbers and the answers keep the point
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Load("scene_entry");
            Send("ShowEmptyScene", null);
            Send("CreateActor", "Bob,true");
            // Bip01 must be a child of the created actor.
            Assert.NotNull(GameObject.Find("Bob").transform.FindChild("Bip01"));
            // The argument lists the object name, the resource name inside the bundle and the
            // bundle URL.
            Send("CreateSceneObj", "box1," + "box," + Url("scene/props.assetbundle"));
            StepUntil(() => GameObject.Find("box1") != null);
            // The second object comes from the same bundle; this time the test does not wait with
            // StepUntil before using it.
            Send("CreateSceneObj", "box2," + "box," + Url("scene/props.assetbundle"), 1);
            Transform box2 = GameObject.Find("box2").transform;
            Assert.Equal("lid", box2.GetChild(0).name);

            Send("SetSceneObjPosition", "box2,1.5,2,3");
            Send("SetSceneObjRotation", "box2,0,90,0");
            Send("SetSceneObjPosition", "MainShowCamera,0,1,-5");
            Send("SetSceneObjLookatPt", "MainShowCamera,1,1,-4");
            // box2 sits at 1.5,2,3 and its lid at 1.5,3,3; that 0,1,0 offset points along y, which
            // the 90° yaw leaves unchanged.
            Assert.Equal(new Vector3(1.5f, 3, 3), box2.GetChild(0).position);
            Assert.Equal(new Vector3(0, 1, -5), Camera.main.transform.position);
            // The camera at 0,1,-5 looks toward 1,1,-4, a direction of 1,0,1, which gives a yaw of
            // atan2(1, 1) = 45°.
            Assert.Equal(45f, Camera.main.transform.eulerAngles.y, 3);
            Native.Clear();
            Send("QueryU3DInfo", "QRY_SCENEOBJ_POSITION,box2");
            Send("QueryU3DInfo", "QRY_SCENEOBJ_ROTATION,box2");
            Send("QueryU3DInfo", "QRY_CURRENT_CAMERANAME");
            // Under de-DE the answer still reads "1.5,2,3", with points and no decimal commas.
            Assert.Equal(Call("UnityQueryBack", "QRY_SCENEOBJ_POSITION", "1.5,2,3", ""), Native[0]);
            Assert.StartsWith("u3dScene.UnityQueryBack(\"QRY_SCENEOBJ_ROTATION\"", Native[1]);
            // Splitting the line on quotes puts the answer's value at index 3. The angles are
            // rounded to three places before comparing, and they are parsed with the invariant
            // culture because the current culture is de-DE.
            string[] rot = Native[1].Split('"')[3].Split(',');
            Assert.Equal(new[] { 0f, 90f, 0f }, Array.ConvertAll(rot, r => (float)Math.Round(float.Parse(r, CultureInfo.InvariantCulture), 3)));
            Assert.Equal(Call("UnityQueryBack", "QRY_CURRENT_CAMERANAME", "MainShowCamera", ""), Native[2]);

            Send("SetSceneObjActive", "box2,false");
            // GameObject.Find skips inactive objects. The transform held from before shows the
            // object still exists and has only been deactivated.
            Assert.Null(GameObject.Find("box2"));
            Assert.False(box2.gameObject.activeSelf);
            Send("RemoveSceneObj", "box1,true");
            // RemoveSceneObj also takes away the actor created with CreateActor.
            Send("RemoveSceneObj", "Bob,true");
            Assert.Null(GameObject.Find("box1"));
            Assert.Null(GameObject.Find("Bob"));
        }

        [Fact]
        public void Job12_CreateSceneObj_ResourceNotInBundle_ReachesNativeAsError()
        {
            Load("scene_entry");
            Send("ShowEmptyScene", null);
            Send("CreateSceneObj", "chair1,chair," + Url("scene/props.assetbundle"), 10);
            Assert.Null(GameObject.Find("chair1"));
            // The missing resource produces exactly one UnityLogMsg line of type "Error", and no
            // object is created.
            Assert.Single(Native.FindAll(l => l.StartsWith("u3dScene.UnityLogMsg(\"CreateStaticObjectFromBundle failed: chair") && l.EndsWith("\"Error\")")));
        }

        // a wrong field count or a non-number throws in the dispatcher: logged as an exception, which reaches the native side
        [Theory]
        [InlineData("CreateActor", "Bob", "IndexOutOfRangeException")]
        [InlineData("CreateSceneObj", "box1,box", "IndexOutOfRangeException")]
        [InlineData("SetSceneObjPosition", "box1,1,2", "IndexOutOfRangeException")]
        [InlineData("SetSceneObjRotation", "box1,a,b,c", "FormatException")]
        [InlineData("SetSceneObjLookatPt", "MainShowCamera,0,up,0", "FormatException")]
        [InlineData("SetSceneObjActive", "box1", "IndexOutOfRangeException")]
        [InlineData("RemoveSceneObj", "box1", "IndexOutOfRangeException")]
        [InlineData("QueryU3DInfo", "QRY_SCENEOBJ_POSITION", "IndexOutOfRangeException")]
        public void Job12_EmptySceneCalls_MalformedArgument_ReachNativeAsException(string method, string arg, string exception)
        {
            Load("scene_entry");
            Send("ShowEmptyScene", null);
            Native.Clear();
            Send(method, arg);
            // Native was cleared after ShowEmptyScene, so the exception log has to be the only
            // line.
            Assert.Single(Native);
            Assert.StartsWith("u3dScene.UnityLogMsg(\"" + exception, Native[0]);
            Assert.EndsWith("\"Exception\")", Native[0]);
        }

        [Fact]
        public void Job13_PauseAndResumeRendering_SwitchEveryCamera()
        {
            Load("scene_entry");
            Send("ShowMainScene", null);
            // The number of cameras is saved before pausing, to compare against after resuming.
            int cameras = Camera.allCameras.Length;
            Send("PauseRendering", null);
            // Pausing twice and resuming once must still bring back every camera.
            Send("PauseRendering", null);
            Assert.Empty(Camera.allCameras);
            Assert.Null(Camera.main);
            Send("ResumeRendering", null);
            Assert.Equal(cameras, Camera.allCameras.Length);
            Assert.Equal("MainShowCamera", Camera.main.name);
            // Only the last two lines are checked: a pause message, then a resume message.
            Assert.Equal(new[] { Call("UnityMsg", "MSG_3DSCENE_PAUSED", "", ""), Call("UnityMsg", "MSG_3DSCENE_RESUMED", "", "") }, Native.GetRange(Native.Count - 2, 2));
        }

        [Fact]
        public void Job13_LockFrameRate_SetsTheFrameRate()
        {
            Load("scene_entry");
            Send("LockFrameRate", "45");
            // The text "45" ends up as Application.targetFrameRate.
            Assert.Equal(45, Application.targetFrameRate);
        }

        [Fact]
        public void Job14_CameraAndLights_SetTheMainCameraAndTheLights()
        {
            Load("scene_entry");
            Send("ShowMainScene", null);
            // position, euler angles, then (as SceneLogicController.SetCurrentCamera takes them) field of view, near, far, depth
            Send("SetSceneCamera", "0,1.5,-6,10,20,0,35,0.5,200,2");
            Camera cam = Camera.main;
            // The position is checked in local space; the angles are checked as world euler
            // angles.
            Assert.Equal(new Vector3(0, 1.5f, -6), cam.transform.localPosition);
            Assert.Equal(10f, cam.transform.eulerAngles.x, 3);
            Assert.Equal(20f, cam.transform.eulerAngles.y, 3);
            Assert.Equal(new[] { 35f, 0.5f, 200f, 2f }, new[] { cam.fieldOfView, cam.nearClipPlane, cam.farClipPlane, cam.depth });
            Send("ResetMainCamera", null);
            Send("SetDirLightIntensity", "0.25");
            Send("SetAmbientLightColor", "0.1,0.2,0.3,1");
            Assert.Equal(0.25f, GameObject.Find("Directional light").GetComponent<Light>().intensity);
            // The four fields are r, g, b and a, in that order.
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), RenderSettings.ambientLight);
            // None of these calls may answer with an error.
            Assert.Empty(Native.FindAll(l => l.StartsWith("u3dScene.UnityErrorMsg")));
        }

        [Theory]
        [InlineData("SetSceneCamera", "0,1.5,-6,10,20,0,35,0.5,200", "SetSceneCamera Failed!")]
        [InlineData("SetSceneCamera", "0,1.5,-6,10,20,0,wide,0.5,200,2", "SetSceneCamera Failed!")]
        [InlineData("SetDirLightIntensity", "bright", "SetDirLightIntensity Failed!")]
        [InlineData("SetAmbientLightColor", "0.1,0.2,0.3", "SetAmbientLightColor Failed!")]
        [InlineData("SetAmbientLightColor", "red,0.2,0.3,1", "SetAmbientLightColor Failed!")]
        public void Job14_CameraAndLights_BadNumbers_AnswerFailed(string method, string arg, string error)
        {
            Load("scene_entry");
            Send("ShowMainScene", null);
            // Saved so the test can show that a failed call leaves the camera where it was.
            Vector3 camPos = Camera.main.transform.position;
            Native.Clear();
            Send(method, arg);
            Assert.Single(Native);
            Assert.StartsWith("u3dScene.UnityErrorMsg(\"" + error + "\"", Native[0]);
            Assert.Equal(camPos, Camera.main.transform.position);
            // The directional light also keeps an intensity of 1 after any of these failures.
            Assert.Equal(1f, GameObject.Find("Directional light").GetComponent<Light>().intensity);
        }

        [Fact]
        public void Job15_Background_ShowsImagesAndWebCameras()
        {
            Load("scene_entry");
            Send("ShowMainScene", null);
            BackGroundAlignView bg = GameObject.Find("Background").GetComponent<BackGroundAlignView>();
            Material mat = bg.GetComponent<MeshRenderer>().material;
            Send("SwitchBackgroundImage", "1");
            // Index 1 selects BackImage1 as the material's texture.
            Assert.Same(bg.BackImage1, mat.mainTexture);
            Send("SwitchBackgroundImageToCamera", "1");
            // Switching to a camera puts a playing WebCamTexture on the same material.
            WebCamTexture cam = Assert.IsType<WebCamTexture>(mat.mainTexture);
            Assert.True(cam.isPlaying);
            Assert.True(bg.IsCameraBackground);
            Send("SwitchBackgroundImage", "0");
            Assert.Same(bg.BackImage0, mat.mainTexture);
            // Going back to an image stops the web camera that was playing.
            Assert.False(cam.isPlaying);
            Assert.False(bg.IsCameraBackground);
            Send("QueryU3DInfo", "QRY_WEBCAMERA_NUM");
            // The answer to this query is the last line in Native.
            Assert.Equal(Call("UnityQueryBack", "QRY_WEBCAMERA_NUM", "2", ""), Native[Native.Count - 1]);
        }

        [Theory]
        [InlineData("SwitchBackgroundImage", "first", "SwitchBackgroundImage Failed!")]
        [InlineData("SwitchBackgroundImageToCamera", "front", "SwitchBackgroundImageToCamera Failed!")]
        public void Job15_Background_NonNumber_AnswersFailed(string method, string arg, string error)
        {
            Load("scene_entry");
            Send("ShowMainScene", null);
            Native.Clear();
            Send(method, arg);
            Assert.Single(Native);
            Assert.StartsWith("u3dScene.UnityErrorMsg(\"" + error + "\"", Native[0]);
        }

        [Fact]
        public void Job16_TakeAPictureAndSave_WritesAPngOfTheScreen()
        {
            string path = Path.Combine(Path.GetTempPath(), "scenetests_shot.png");
            // Deleted first so a file left by an earlier run cannot satisfy the checks.
            File.Delete(path);
            Load("scene_entry");
            Send("ShowMainScene", null);
            Send("TakeAPictureAndSave", path);
            // After the capture the camera renders to the screen again, with no target texture.
            Assert.Null(GameObject.Find("Camera").camera.targetTexture);
            byte[] png = File.ReadAllBytes(path);
            File.Delete(path);
            // These are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[0..4]);
            // The IHDR width starts at byte 16 (8 signature bytes, then a 4-byte length and a
            // 4-byte chunk type) and is stored big-endian; the height follows at byte 20.
            Assert.Equal(Screen.width, (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19]);
            Assert.Equal(Screen.height, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        }

        [Fact]
        public void Job16_TakeAPictureAndSave_UnwritablePath_AnswersError()
        {
            Load("scene_entry");
            Send("ShowMainScene", null);
            Native.Clear();
            Send("TakeAPictureAndSave", Path.Combine(Path.GetTempPath(), "scenetests_no_dir", "shot.png"));
            Assert.Single(Native);
            // The directory does not exist. The error gives the method's failure text first, then
            // the exception's message.
            Assert.StartsWith("u3dScene.UnityErrorMsg(\"TakeAPictureAndSave Failed!\", \"Could not find a part of the path", Native[0]);
        }

        [Fact]
        public void Job18_UnloadResourcesAndEnterMainSceneLevel_ReleaseAndReload()
        {
            Load("scene_entry");
            MainRoomWithActors(false);
            Send("UnloadResources", null);
            // Unloading switches to the "empty" level, and the actor and the cached resource go
            // with it.
            Assert.Equal("empty", Application.loadedLevelName);
            Assert.Null(GameObject.Find("LX"));
            Assert.False(ResourceCache.IsResourceCached("104001.bpt"));
            // The message text is matched exactly as it is spelled here.
            Assert.Single(Said("UnloadRsources Done"));

            Send("EnterMainSceneLevel", null);
            Assert.Equal("scene_entry", Application.loadedLevelName);
            // The reload is reported as a UnityQueryBack whose first field is empty.
            Assert.Contains(Call("UnityQueryBack", "", "FinishReloadMainScene", ""), Native);

            // the reloaded scene takes the calls again
            Native.Clear();
            MainRoomWithActors(false);
            Assert.Single(Said("MSG_CREATE_ACTORFORMAIN_DONE"));
            // No line of any kind may mention an error after the reload.
            Assert.Empty(Native.FindAll(l => l.Contains("Error")));
            Assert.NotNull(GameObject.Find("LX"));
        }

        [Theory]
        [InlineData("SendSexCallback")]
        [InlineData("SendCreateActorOnShowDoneMsg")]
        public void Job19_Callbacks_PassTheirMessage(string method)
        {
            Load("scene_entry");
            Send(method, "MSG_SEX_FEMALE");
            // Both callbacks forward their argument unchanged as a UnityMsg with empty extra
            // fields.
            Assert.Equal(new[] { Call("UnityMsg", "MSG_SEX_FEMALE", "", "") }, Native);
        }

        [Theory]
        [InlineData("CopyActorDressMain", "LX,Pet", "CopyMidActorDress not find actor.", "Error")]
        [InlineData("LockFrameRate", "fast", "FormatException", "Exception")]
        public void Job20_ErrorsAndExceptions_ReachNativeAsLogMsg(string method, string arg, string log, string type)
        {
            Load("scene_entry");
            Send(method, arg);
            string line = Native.Find(l => l.StartsWith("u3dScene.UnityLogMsg(\"" + log));
            Assert.NotNull(line);
            Assert.EndsWith("\"" + type + "\")", line);
        }
    }
}
