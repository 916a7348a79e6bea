/*
 * Tests that feed touches, accelerometer values and GUI clicks through Host one frame at a time.
 * They check the main-room camera controller, the tilt holder of the actors, the actor switcher,
 * the resource monitor's GC button and the TestX52_NOGUI scene. Finger queues a touch for the next
 * Step, and Drag spends one frame each on the down, move and up phases. Scenes are set up through
 * SceneTest's MainRoomWithActors or direct commands. The last two tests call X52Scenes.Register
 * before Load, so that load starts with the registered options.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using x52mobile;
using Xunit;

namespace X52Mobile.Tests
{
    // Touch screen, tilt and GUI buttons, fed as the player feeds them.
    public class TouchGuiTests : SceneTest
    {
        // A touch for the next frame, as the player's `touch` line feeds it.
        void Finger(int id, TouchPhase phase, float x, float y)
        {
            // Several Finger calls before one Step put several touches into the same frame; the
            // pinch test relies on this.
            Host.Touch(id, phase, new Vector2(x, y));
        }

        // One finger down, moved, up, a frame each.
        void Drag(float x0, float y0, float x1, float y1)
        {
            Finger(0, TouchPhase.Began, x0, y0);
            Step(1);
            // Each phase gets its own frame, so the controller sees the move separately from the
            // press and the release.
            Finger(0, TouchPhase.Moved, x1, y1);
            Step(1);
            Finger(0, TouchPhase.Ended, x1, y1);
            Step(1);
        }

        [Fact]
        public void Job21_MainCameraController_DragRotatesActorsRaisesAndPinchMovesCamera()
        {
            Load("scene_entry");
            MainRoomWithActors(false);
            Transform actor = GameObject.Find("LX").transform;
            Transform cam = Camera.main.transform;
            Vector3 start = cam.position;

            // horizontal drag to the left: the actor turns
            Drag(700, 300, 600, 300);
            // A 100-pixel drag gives 100 * 0.15 / 30 / 30 * 1000 ≈ 16.67° of yaw.
            Assert.Equal(100 * 0.15f / 30 / 30 * 1000, actor.localEulerAngles.y, 2);
            // A horizontal drag turns the actor but leaves the camera where it was.
            Assert.Equal(start, cam.position);

            // vertical drags down: the camera rises, but not past its top limit (y 3)
            for (int drag = 0; drag < 2; drag++)
            {
                Drag(600, 700, 600, 100);
                // Both drags expect the same height, start.y + 600 * 0.04 / 30 = start.y + 0.8, so
                // the second drag adds nothing.
                Assert.Equal(start.y + 600 * 0.04f / 30, cam.position.y, 4);
            }

            // two fingers spreading: the camera moves forward along its view
            Vector3 before = cam.position;
            // The fingers start 200 pixels apart, then move to 220 and then 240 apart over two
            // frames.
            Finger(0, TouchPhase.Began, 500, 300);
            Finger(1, TouchPhase.Began, 700, 300);
            Step(1);
            Finger(0, TouchPhase.Moved, 490, 300);
            Finger(1, TouchPhase.Moved, 710, 300);
            Step(1);
            Finger(0, TouchPhase.Moved, 480, 300);
            Finger(1, TouchPhase.Moved, 720, 300);
            Step(1);
            // Exact equality is required: the spread moves the camera 0.2 along its forward
            // direction.
            Assert.Equal(before + cam.forward * 0.2f, cam.position);
        }

        [Fact]
        public void Job22_Tilt_TurnsTheActorsHolderWithWebCameraBackground()
        {
            Load("scene_entry");
            MainRoomWithActors(true);
            // The camera background is switched on before tilting.
            Send("SwitchBackgroundImageToCamera", "0");
            Transform holder = GameObject.Find("GyroscopeRotateObject").transform;
            // Both actors hang two levels below the tilt holder.
            Assert.Same(holder, GameObject.Find("LX").transform.parent.parent);
            Assert.Same(holder, GameObject.Find("Pet").transform.parent.parent);

            Host.SetAcceleration(new Vector3(0.5f, -0.8f, 0.2f));
            Step(1);
            // The acceleration's z of 0.2 and x of 0.5 give a target of 18° about x and 45° about
            // z.
            Quaternion target = Quaternion.Euler(0.2f * 90, 0, 0.5f * 90);
            // After one frame the holder has turned a fifth of the way from identity toward the
            // target.
            Assert.Equal(Quaternion.Slerp(Quaternion.identity, target, 0.2f).eulerAngles, holder.rotation.eulerAngles);
            Step(60);
            // After 60 more frames it has reached the target; the absolute dot product is used
            // because q and -q are the same rotation.
            Assert.InRange(Math.Abs(Quaternion.Dot(holder.rotation, target)), 0.99999f, 1.00001f);

            // with the character alone the holder still follows the tilt
            Send("RemoveActorMain", "Pet");
            Host.SetAcceleration(new Vector3(-0.5f, -0.8f, 0.2f));
            Step(60);
            // An x of -0.5 mirrors the target to -45° about z.
            Assert.InRange(Math.Abs(Quaternion.Dot(holder.rotation, Quaternion.Euler(0.2f * 90, 0, -0.5f * 90))), 0.99999f, 1.00001f);
        }

        [Fact]
        public void Job23_ChangeActorMng_SlidesActorsOnCommandAndOnDragRelease()
        {
            Load("scene_entry");
            Send("ShowActorSelect", null);
            ChangeActorMng mng = GameObject.Find("ChangeActorMng").GetComponent<ChangeActorMng>();
            Transform left = mng.ActorLeft.transform, right = mng.ActorRight.transform;
            Host.SendMessage("ChangeActorMng", "Initialize", null);
            Vector3 show = left.position, hiddenRight = right.position;
            // The shown spot is the screen point at the LocationForScreenX/Y fractions, at depth
            // 4.2 in front of the camera.
            Assert.Equal(mng.CurrentCamera.ScreenToWorldPoint(new Vector3(Screen.width * mng.LocationForScreenX, Screen.height * mng.LocationForScreenY, 4.2f)), show);
            // The right actor waits off to the side, more than 8 units to the right of the shown
            // spot.
            Assert.True(hiddenRight.x > show.x + 8);

            // the command slides the right actor in and the left one out, over the frames
            Host.SendMessage("ChangeActorMng", "ChangeNextActor", "ChangeActorSexToLeft");
            Step(30);
            // After 30 frames both actors have moved left by AutoMoveSpeed.
            Assert.Equal(hiddenRight.x - mng.AutoMoveSpeed, right.position.x, 3);
            Assert.Equal(show.x - mng.AutoMoveSpeed, left.position.x, 3);
            StepUntil(() => right.position == show, 3000);
            // The left actor ends as far left of the shown spot as the right one started to its
            // right.
            Assert.Equal(2 * show.x - hiddenRight.x, left.position.x, 3);

            // back with the other command, then a drag of the shown (left) actor past the left hit point and a release
            Host.SendMessage("ChangeActorMng", "ChangeNextActor", "ChangeActorSexToRight");
            StepUntil(() => left.position == show, 3000);
            // Touch id 3 starts at x 1000 and moves to x 300 in the next frame.
            Finger(3, TouchPhase.Began, 1000, 355);
            Step(1);
            Finger(3, TouchPhase.Moved, 300, 355);
            Step(1);
            // While the finger is held, the left actor follows the drag past the world x of a
            // quarter of the screen width, but not beyond -6.
            Assert.InRange(left.position.x, -6f, mng.CurrentCamera.ScreenToWorldPoint(new Vector3(Screen.width * 0.25f, 0, 4.2f)).x);
            float dragged = left.position.x;
            Finger(3, TouchPhase.Ended, 300, 355);
            Step(2);
            // After the release both actors keep moving left.
            Assert.True(left.position.x < dragged);
            Assert.True(right.position.x < hiddenRight.x);
        }

        /// <summary>
        /// Not inlined, so no strong reference to the loaded asset stays in the test's own frame;
        /// only the weak reference comes back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeakReference LoadUnreferencedAsset()
        {
            return new WeakReference(Resources.Load("art/role/actions/pose/pose_01", typeof(TextAsset)));
        }

        [Fact]
        public void Job24_ResourceMonitor_GcButtonUnloadsUnusedAssets()
        {
            Load("scene_entry");
            WeakReference asset = LoadUnreferencedAsset();
            Assert.True(asset.IsAlive);

            // without ForceGC there is no button
            Host.Click("GC");
            Step(1);
            GC.Collect();
            // With no button to click, even a full collection leaves the asset alive.
            Assert.True(asset.IsAlive);

            // the start's --force-gc
            X52Scenes.Register(null, true);
            // Reloaded so the scene starts with the forced-GC option set by Register.
            Load("scene_entry");
            Host.Click("GC");
            Step(1);
            // The GC button frees the asset that nothing references.
            Assert.False(asset.IsAlive);
        }

        [Fact]
        public void Job25_TestX52NoGui_ReadsIndexLoadsSceneAndItsButtonsCall()
        {
            // The scene URL is registered with a trailing slash.
            X52Scenes.Register(Url("scene") + "/");
            Load("test");
            // Steps until the entry scene has loaded and the log shows "log: 2".
            StepUntil(() => Application.loadedLevelName == "scene_entry" && Log.ToString().Contains("log: 2"));
            TestX52_NOGUI test = GameObject.Find("TestX52_NOGUI").GetComponent<TestX52_NOGUI>();
            // The private field is read by reflection; it must hold two entries.
            Array tasks = (Array)typeof(TestX52_NOGUI).GetField("mAllBpts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(test);
            Assert.Equal(2, tasks.Length);

            // The first button enters the main scene, loads the common bundle and caches the
            // default resources.
            Host.Click("切主场景");
            StepUntil(() => Said("MSG_CACHE_DEFAULT_RES_DONE").Count == 1);
            Assert.Contains(Call("UnityMsg", "MSG_SHOW_MAINSCENE_DONE", "", ""), Native);
            Assert.Contains(Call("UnityMsg", "MSG_COMMON_BUNDLE_DONE", DataBundle, ""), Native);
            // After the button, the directional light is at 0 and the ambient light is white.
            Assert.Equal(0f, GameObject.Find("Directional light").GetComponent<Light>().intensity);
            Assert.Equal(new Color(1, 1, 1, 1), RenderSettings.ambientLight);

            // The second button creates the main actor LX.
            Host.Click("创建角色");
            Step(2);
            Assert.Single(Said("MSG_CREATE_ACTORFORMAIN_DONE"));
            Assert.NotNull(GameObject.Find("LX"));

            // The third button unloads to the "empty" level and removes the actor.
            Host.Click("释放资源");
            Step(2);
            Assert.Equal("empty", Application.loadedLevelName);
            Assert.Null(GameObject.Find("LX"));

            // The fourth button reloads the entry scene, which reports FinishReloadMainScene and
            // brings back the TestX52_NOGUI object.
            Host.Click("重入scene");
            Step(2);
            Assert.Equal("scene_entry", Application.loadedLevelName);
            Assert.Contains(Call("UnityQueryBack", "", "FinishReloadMainScene", ""), Native);
            Assert.NotNull(GameObject.Find("TestX52_NOGUI"));
        }
    }
}
