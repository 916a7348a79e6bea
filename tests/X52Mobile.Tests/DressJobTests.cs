/*
 * Exercises the dress and action commands of a running scene end to end: each test loads
 * "scene_entry", sends commands by name through Send, then checks the lines answered to the native
 * side (Native, Said) and the resulting scene objects, caches and avatar slots. The static helpers
 * build command arguments and expected answer lines, and reach scene state through the
 * SceneLogicController object, so each lookup sees whichever room is current. MainRoom and
 * MainActor put the scene into main-room mode with default resources cached before an actor is
 * created. The later theories send malformed or out-of-order input and check the error answer and
 * that nothing changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using IxteTra;
using UnityEngine;
using x52mobile;
using Xunit;

namespace X52Mobile.Tests
{
    // Jobs 3-11 and 17 of SCOPE.md: default resources, main-room actors, dressing, actions, poses, dress room.
    public class DressJobTests : PlayerTest
    {
        /// <summary>
        /// Bone path of the head under the actor's root; adornments such as the hat and glasses are
        /// found beneath it, e.g. Head + "/hat01.spe/hat_bone".
        /// </summary>
        const string Head = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Head";

        /// <summary>
        /// Builds one body-part entry "name.bpt;url"; Part("104012") gives "104012.bpt;" +
        /// Url("dress/104012.bpt.assetbundle"), and several entries are joined by commas after
        /// "actor,taskId" in SetGroupBodyPart.
        /// </summary>
        static string Part(string name)
        {
            return name + ".bpt;" + Url("dress/" + name + ".bpt.assetbundle");
        }

        /// <summary>
        /// Builds a SetAdornment argument of five comma fields: actor, task id echoed in
        /// MSG_SETADORMENT_DONE, the fixed 6 the hat tests use, spe name and bundle url; Hat("LX",
        /// 7) gives "LX,7,6,hat01.spe,&lt;url&gt;".
        /// </summary>
        static string Hat(string actor, int taskId)
        {
            return actor + "," + taskId + ",6,hat01.spe," + Url("dress/hat01.spe.assetbundle");
        }

        /// <summary>
        /// Looked up anew on each use, so it follows scene switches; if no "SceneLogicController"
        /// object exists, GetComponent is called on null and a NullReferenceException ends the
        /// test.
        /// </summary>
        static MainShowRoom Room
        {
            get { return GameObject.Find("SceneLogicController").GetComponent<SceneLogicController>().GetMainShowRoom(); }
        }

        /// <summary>
        /// Chains room lookup, mid actor and avatar; an unknown actor name makes FindActor's result
        /// null and the chain throws.
        /// </summary>
        static IAvatar Avatar(string actor)
        {
            return Room.FindActor(actor).GetMidActor().GetAvatar();
        }

        static IActionChannel Body(IMidActor actor)
        {
            // Casts the enum to the int channel index that GetActionChannel takes.
            return actor.GetActionPlayer().GetActionChannel((int)ActionChannels.Body);
        }

        // The animation state that plays the body channel's action.
        static AnimationState BodyState(IMidActor actor, GameObject fig)
        {
            // Casts to ActionChannelImpl to read StateQueue.Tail, whose name indexes the figure's
            // legacy Animation component to get the state actually playing.
            return fig.animation[((ActionChannelImpl)Body(actor)).StateQueue.Tail];
        }

        static Material Mat(string renderer)
        {
            // Reads sharedMaterial rather than material, so no per-renderer copy is made and the
            // vectors set by the commands are read where they were written.
            return GameObject.Find(renderer).renderer.sharedMaterial;
        }

        static string Msg(string msg, string p1, string p2 = "")
        {
            // Expected success line for msg, built through Call("UnityMsg", ...); p2 defaults to
            // empty for two-parameter answers.
            return Call("UnityMsg", msg, p1, p2);
        }

        static string Err(string msg, string p1, string p2 = "")
        {
            // Expected error line, built the same way through "UnityErrorMsg", compared exactly
            // against Native entries.
            return Call("UnityErrorMsg", msg, p1, p2);
        }

        // An error answered whose first parameter starts with p1.
        static bool Answered(string msg, string p1)
        {
            return Native.Exists(l => l.StartsWith("u3dScene.UnityErrorMsg(\"" + msg + "\", \"" + p1));
        }

        // An error or exception logged in the scene, as it reaches the native side.
        static bool Logged(string start, string type)
        {
            // Matches the start of the first parameter and the exact last parameter, e.g. start
            // "FormatException" with type "Exception", ignoring the middle of the line.
            return Native.Exists(l => l.StartsWith("u3dScene.UnityLogMsg(\"" + start) && l.EndsWith(", \"" + type + "\")"));
        }

        // The dress loops that run (X52ActorDressCtrl.CoProcessDressTask), as the engine keeps its coroutines.
        static int DressLoops()
        {
            // Reads the private static s_Coroutines of Host through reflection; if the field is
            // renamed GetField returns null and the call throws.
            IEnumerable running = (IEnumerable)typeof(Host).GetField("s_Coroutines", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // For each running coroutine reads its private m_Routine and counts those whose
            // iterator type name contains "CoProcessDressTask".
            return running.Cast<object>().Count(c => c.GetType().GetField("m_Routine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c).GetType().Name.Contains("CoProcessDressTask"));
        }

        // The main room as the native side opens it: common bundle, the default male body cached.
        void MainRoom()
        {
            // The scene must be loaded before any command; ShowMainScene comes before the bundle
            // path and caching so those apply in main-room mode.
            Load("scene_entry");
            Send("ShowMainScene", null);
            Send("SetCommonBundlePath", "file://" + Application.dataPath + "/StreamingAssets/defaultfx.assetbundle");
            // CacheDefRes needs exactly three comma fields, so "true,false," keeps a trailing
            // empty field; "true,false" or "true,false,,x" get a params error answer instead.
            Send("CacheDefRes", "true,false,", 5);
        }

        X52Actor MainActor(string name)
        {
            // Fields are name, a flag echoed as isFemale in the answer, and a flag that creates a
            // pet when true ("Pet,false,true" answers MSG_CREATE_PETFORMAIN_DONE).
            Send("CreateActorMain", name + ",false,false");
            return Room.FindActor(name);
        }

        [Fact]
        public void Job03_CacheDefRes_CachesDefaultBody_UnCacheAllDefResReleasesIt()
        {
            Load("scene_entry");
            // Sent twice: the done message must still be answered and the body stays cached.
            Send("CacheDefRes", "true,false,", 5);
            Send("CacheDefRes", "true,false,", 5);
            Assert.Contains(Msg("MSG_CACHE_DEFAULT_RES_DONE", "All default resources loaded"), Native);
            Assert.True(ResourceCache.IsResourceCached("104001.bpt"));
            Send("UnCacheAllDefRes", null);
            // UnCacheAllDefRes drops the default body from ResourceCache.
            Assert.False(ResourceCache.IsResourceCached("104001.bpt"));
        }

        [Fact]
        public void Job03_AddSDCardResPath_LoadsPetDefaultsFromThatFolder()
        {
            Load("scene_entry");
            Send("AddSDCardResPath", DataDir + "/dress/sd/");
            // The second true also loads the pet defaults, now from the SD folder.
            Send("CacheDefRes", "true,true,", 5);
            Send("CreateActorMain", "Pet,false,true");
            Assert.Contains(Native, l => l.Contains("Default Resource Bundle Loaded") && l.Contains("/dress/sd/art/role/pet/male/body/304001001.bpt.assetbundle"));
            // One done message despite the pet also being created.
            Assert.Single(Said("MSG_CACHE_DEFAULT_RES_DONE"));
            // The pet body node comes from the SD bundle, seen by its "_sd" child name.
            Assert.NotNull(GameObject.Find("Pet").transform.Find("304001001/304001001_sd"));
        }

        [Fact]
        public void Job04_CreateActorMain_DressedIdleActorBesidePet_MovedTurnedHiddenRemoved()
        {
            MainRoom();
            X52Actor lx = MainActor("LX");
            Assert.Contains(Msg("MSG_CREATE_ACTORFORMAIN_DONE", "CharaName: LX isFemale:False"), Native);
            GameObject fig = GameObject.Find("LX");
            // A fresh main actor is dressed in the default body 104001 and plays the idle stand
            // action.
            Assert.NotNull(fig.transform.Find("104001/104001_body"));
            Assert.Equal("art/role/actions/ui_stand_01_m.act", Body(lx.GetMidActor()).GetCurrentAnimName());
            Assert.True(fig.animation.IsPlaying(BodyState(lx.GetMidActor(), fig).name));

            Send("CacheDefRes", "true,true,", 5);
            // Pet defaults need "true,true," caching before a pet can be made.
            Send("CreateActorMain", "Pet,false,true");
            Assert.Contains(Msg("MSG_CREATE_PETFORMAIN_DONE", "PetName: Pet isFemale:False"), Native);
            // Adding a pet places actor and pet side by side, at x -0.5 and 0.5.
            Assert.Equal(-0.5f, fig.transform.position.x, 4);
            Assert.Equal(0.5f, GameObject.Find("Pet").transform.position.x, 4);

            // Location takes actor plus x,y,z: "LX,1,0,2" puts the figure at (1,0,2).
            Send("SetActorLocation", "LX,1,0,2");
            Assert.Equal(new Vector3(1, 0, 2), fig.transform.position);
            Send("SetActorRotation", "LX,0,90,0");
            Assert.Equal(90f, fig.transform.eulerAngles.y, 3);
            // Hiding deactivates the figure's GameObject.
            Send("SetActorVisible", "LX,false");
            Assert.False(fig.activeSelf);
            X52Actor pet = Room.FindActor("Pet");
            Send("RemoveActorMain", "Pet");
            Assert.Null(GameObject.Find("Pet"));
            Assert.Null(Room.FindActor("Pet"));
            // The X52Actor held from before removal loses its mid actor, so stale references no
            // longer reach the figure.
            Assert.Null(pet.GetMidActor());
        }

        [Fact]
        public void Job05_SetGroupBodyPart_LoadsPartsAndBase_SecondActorFromCache_RemoveBodyPart()
        {
            MainRoom();
            MainActor("LX");
            MainActor("LX2");
            // Group 3 holds two parts; each part answers its own done, in the order sent, and the
            // group answers once with its id.
            Send("SetGroupBodyPart", "LX,3," + Part("104012") + "," + Part("103011"), 10);
            Assert.Equal(new List<string> { Msg("MSG_SETBODYPART_DONE", "104012.bpt"), Msg("MSG_SETBODYPART_DONE", "103011.bpt") }, Said("MSG_SETBODYPART_DONE"));
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", "3"), Native);
            // 104012's bundle is loaded together with the 104011 bundle it names as base, which is
            // then left in the cache.
            Assert.Contains(Native, l => l.Contains("DressTask Start Loading") && l.Contains("104012.bpt.assetbundle;" + Url("dress/104011.bpt.assetbundle")));
            Assert.True(ResourceCache.IsResourceCached("104011.bpt"));
            // Slot 4 holds 104012 and its node replaces the default 104001 body node.
            Assert.Equal("104012.bpt", Avatar("LX").GetBodyParts()[4].GetBPTName());
            Transform fig = GameObject.Find("LX").transform;
            Assert.NotNull(fig.Find("104012/104012_body"));
            Assert.Null(fig.Find("104001"));

            // Counts bundle loads so far; the same parts for LX2 must add none, being served from
            // the cache.
            int loads = Native.FindAll(l => l.Contains("DressTask Start Loading")).Count;
            Send("SetGroupBodyPart", "LX2,4," + Part("104012") + "," + Part("103011"), 10);
            Assert.Equal(loads, Native.FindAll(l => l.Contains("DressTask Start Loading")).Count);
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", "4"), Native);
            Assert.Equal("103011.bpt", Avatar("LX2").GetBodyParts()[3].GetBPTName());

            // RemoveBodyPart "actor,slot" clears slot 3 and destroys its node.
            Send("RemoveBodyPart", "LX,3");
            Assert.Null(Avatar("LX").GetBodyParts()[3]);
            Assert.Null(fig.Find("103011"));
        }

        [Fact]
        public void Job05_SetGroupBodyPart_OtherBundlesLoadAfterIt_EachPartAnsweredOnce()
        {
            MainRoom();
            MainActor("LX");
            // The group is sent with a short wait so the hat, glasses and ring tasks are queued
            // while its bundles still load.
            Send("SetGroupBodyPart", "LX,31," + Part("104012") + "," + Part("103011"), 1);
            Send("SetAdornment", Hat("LX", 7), 1);
            Send("SetAdornment", "LX,8,7,glass01.spe," + Url("dress/glass01.spe.assetbundle"), 1);
            Send("SetSpeRing", "LX,2,ring01.spe," + Url("dress/ring01.spe.assetbundle"), 10);
            // Parts are answered once each and the group once, with no "Error" line from the
            // overlap.
            Assert.Equal(new List<string> { Msg("MSG_SETBODYPART_DONE", "104012.bpt"), Msg("MSG_SETBODYPART_DONE", "103011.bpt") }, Said("MSG_SETBODYPART_DONE"));
            Assert.Single(Native, Msg("MSG_SETBODYPART_GROUP_DONE", "31"));
            Assert.DoesNotContain(Native, l => l.EndsWith("\"Error\")"));
        }

        [Fact]
        public void Job06_SetAdornment_OnHeadBone_SetSpeRing_EmptySpeRemoves()
        {
            MainRoom();
            MainActor("LX");
            // The hat hangs under the head bone, keeping its own bone and mesh children.
            Send("SetAdornment", Hat("LX", 7), 10);
            Assert.Contains(Msg("MSG_SETADORMENT_DONE", "7", "hat01.spe"), Native);
            Assert.Equal("hat01.spe", Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear].GetADOName());
            Transform fig = GameObject.Find("LX").transform;
            Assert.NotNull(fig.Find(Head + "/hat01.spe/hat_bone/hat_mesh"));

            // SetSpeRing takes actor, slot, name and url; the ring sits directly under the figure
            // root and is active.
            Send("SetSpeRing", "LX,2,ring01.spe," + Url("dress/ring01.spe.assetbundle"), 10);
            Assert.Equal("ring01.spe", Avatar("LX").GetSpeRings()[2].GetSPRName());
            Assert.True(fig.Find("ring01.spe/ring_mesh").gameObject.activeInHierarchy);

            // Empty name and url remove the adornment; the done answer carries task 8 and an empty
            // name.
            Send("SetAdornment", "LX,8,6,,");
            Assert.Contains(Msg("MSG_SETADORMENT_DONE", "8", ""), Native);
            Assert.Null(Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear]);
            Assert.Null(fig.Find(Head + "/hat01.spe"));

            // on again from its bundle, still loaded; the next task in the queue goes on
            Send("SetAdornment", Hat("LX", 9), 1);
            // Task 9 is given a short wait, so task 10 is queued behind it and must still be
            // answered.
            Send("SetAdornment", "LX,10,7,glass01.spe," + Url("dress/glass01.spe.assetbundle"), 10);
            Assert.Contains(Msg("MSG_SETADORMENT_DONE", "9", "hat01.spe"), Native);
            Assert.Contains(Msg("MSG_SETADORMENT_DONE", "10", "glass01.spe"), Native);
            Assert.NotNull(fig.Find(Head + "/glass01.spe/glass_bone/glass_node"));
        }

        [Fact]
        public void Job07_SetSkinColor_SetDiffuseColorFactor_OnBodyPartAndAdornment()
        {
            MainRoom();
            MainActor("LX");
            Send("SetAdornment", Hat("LX", 7), 10);
            // Skin colour "actor,r,g,b,a" reaches both the body and face materials.
            Send("SetSkinColor", "LX,0.5,0.25,1,1");
            Assert.Equal(new Vector4(0.5f, 0.25f, 1, 1), Mat("104001_body").GetVector("SkinColor"));
            Assert.Equal(new Vector4(0.5f, 0.25f, 1, 1), Mat("102001_face").GetVector("SkinColor"));

            // After actor come two fields picking the target, then two RGBA colours for C0 and C1:
            // "0,4" reaches the 104001_body material while the face keeps zero.
            Send("SetDiffuseColorFactor", "LX,0,4,1,0,0,1,0,1,0,1");
            Assert.Equal(new Vector4(1, 0, 0, 1), Mat("104001_body").GetVector("DiffuseColorFactorC0"));
            Assert.Equal(new Vector4(0, 1, 0, 1), Mat("104001_body").GetVector("DiffuseColorFactorC1"));
            Assert.Equal(Vector4.zero, Mat("102001_face").GetVector("DiffuseColorFactorC0"));

            // "1,6" reaches the hat's material instead, setting (0,0,1,1) and (1,1,0,1).
            Send("SetDiffuseColorFactor", "LX,1,6,0,0,1,1,1,1,0,1");
            Assert.Equal(new Vector4(0, 0, 1, 1), Mat("hat_mesh").GetVector("DiffuseColorFactorC0"));
            Assert.Equal(new Vector4(1, 1, 0, 1), Mat("hat_mesh").GetVector("DiffuseColorFactorC1"));
        }

        [Fact]
        public void Job08_CopyActorDressMain_GivesBodyPartsAndAdornments()
        {
            MainRoom();
            MainActor("LX");
            MainActor("LX2");
            Send("SetGroupBodyPart", "LX,1," + Part("104012"), 10);
            Send("SetAdornment", Hat("LX", 7), 10);
            // a bundle that finishes loading while the copied hat waits in the queue
            Send("SetSpeRing", "LX,2,ring01.spe," + Url("dress/ring01.spe.assetbundle"), 1);
            // LX2 takes LX's body parts and adornments, the hat included while the ring load is
            // still running.
            Send("CopyActorDressMain", "LX,LX2", 10);
            Assert.Equal("104012.bpt", Avatar("LX2").GetBodyParts()[4].GetBPTName());
            Assert.Equal("hat01.spe", Avatar("LX2").GetAdorments()[(int)AdornmentType.HeadGear].GetADOName());
            Assert.NotNull(GameObject.Find("LX2").transform.Find(Head + "/hat01.spe/hat_bone"));
            // The copy answers group done with task id int.MaxValue.
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", int.MaxValue.ToString()), Native);
        }

        [Fact]
        public void Job09_SetAction_InEmptyScene_PlaysBundleAction()
        {
            Load("scene_entry");
            // SetAction is checked in the empty scene, where actors come from EmptySceneMng.
            Send("ShowEmptyScene", null);
            Send("CreateActor", "Bob,true");
            // Fields are actor, action name, bundle url, a number 0.2 and a loop flag; true gives
            // WrapMode.Loop.
            Send("SetAction", "Bob,dance01.act," + Url("dress/dance.assetbundle") + ",0.2,true", 5);
            Assert.Contains(Msg("SetActionDone", "dance01.act"), Native);
            EmptySceneMng empty = (EmptySceneMng)GameObject.Find("SceneLogicController").GetComponent<SceneLogicController>().GetSceneObjCtrl();
            IMidActor bob = empty.GetX52Actor("Bob").GetMidActor();
            Assert.Equal("dance01.act", Body(bob).GetCurrentAnimName());
            AnimationState state = BodyState(bob, GameObject.Find("Bob"));
            Assert.True(GameObject.Find("Bob").animation.IsPlaying(state.name));
            // The clip from the dance bundle is 2 seconds long.
            Assert.Equal(2f, state.length);
            Assert.Equal(WrapMode.Loop, state.wrapMode);
        }

        [Fact]
        public void Job09_PlayActionAndBackToIdle_PlaysOnce_EmptyActionStopsIt()
        {
            MainRoom();
            IMidActor lx = MainActor("LX").GetMidActor();
            // Fields are actor, a flag, folder and action name; the answered name drops the
            // "resources/" prefix, giving "art/role/actions/...".
            Send("PlayActionAndBackToIdle", "LX,false,resources/art/role/actions,cp_funk_01_dancepose_m.act");
            Assert.Equal("art/role/actions/cp_funk_01_dancepose_m.act", Body(lx).GetCurrentAnimName());
            AnimationState state = BodyState(lx, GameObject.Find("LX"));
            Assert.Equal(4f, state.length);
            // Played once, not looped, so the actor can return to idle.
            Assert.Equal(WrapMode.Once, state.wrapMode);
            // Empty folder and name clear the body channel and stop all animation.
            Send("PlayActionAndBackToIdle", "LX,false,,");
            Assert.Equal(string.Empty, Body(lx).GetCurrentAnimName());
            Assert.False(GameObject.Find("LX").animation.isPlaying);
        }

        [Fact]
        public void Job10_SetActorPose_TurnsBonesTowardPose_ClearActorPoseStops()
        {
            // a device whose locale writes a decimal comma reads the pose file's numbers the same
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            MainRoom();
            MainActor("LX");
            // The left upper arm is the bone the pose file moves.
            Transform arm = GameObject.Find("LX").transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 L UpperArm");
            // The target rotation: z -0.5 and w 0.8660254 are sin 30° and cos 30°, a 60° turn
            // about z.
            Quaternion pose = new Quaternion(0, 0, -0.5f, 0.8660254f);
            Send("SetActorPose", "LX,pose_01", 2);
            float early = Mathf.Abs(Quaternion.Dot(arm.localRotation, pose));
            // Shortly after the command the arm is not yet at the pose (|dot| under 0.999), so the
            // bone turns over frames.
            Assert.True(early < 0.999f);
            Step(10);
            // After ten more steps |dot| exceeds 0.9999, and the arm position reads -0.25 under a
            // decimal-comma locale.
            Assert.True(Mathf.Abs(Quaternion.Dot(arm.localRotation, pose)) > 0.9999f);
            Assert.Equal(-0.25f, arm.localPosition.x, 5);

            Send("ClearActorPose", "LX");
            // Reset by hand after clearing; if the pose still drove the bone it would turn away
            // from identity again.
            arm.localRotation = Quaternion.identity;
            Step(3);
            Assert.Equal(Quaternion.identity, arm.localRotation);
        }

        [Fact]
        public void Job11_ClearPendingDressTasks_DropsQueuedTasks()
        {
            MainRoom();
            MainActor("LX");
            Send("SetGroupBodyPart", "LX,1," + Part("104012"), 1);
            // The hat is queued behind the unfinished body-part task, then both are dropped before
            // either answers.
            Send("SetAdornment", Hat("LX", 7), 0);
            Send("ClearPendingDressTasks", null, 10);
            Assert.Empty(Said("MSG_SETBODYPART_DONE"));
            Assert.Empty(Said("MSG_SETADORMENT_DONE"));
            // Slot 4 keeps the default body and the hat slot stays empty.
            Assert.Equal("104001.bpt", Avatar("LX").GetBodyParts()[4].GetBPTName());
            Assert.Null(Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear]);

            // one dress loop, however often the room is left, entered and cleared
            Send("ShowEmptyScene", null);
            Send("ShowMainScene", null);
            Send("ClearPendingDressTasks", null);
            // Leaving and re-entering the main room must not start a second CoProcessDressTask.
            Assert.Equal(1, DressLoops());
        }

        [Fact]
        public void Job17_DressRoom_ShowsCopy_DressesIt_SavesAdornmentToMainActor()
        {
            MainRoom();
            MainActor("LX");
            Send("ShowDressRoom", null);
            Send("DressRoomShowActor", "LX");
            // Both ShowDressRoom and DressRoomShowActor answer MSG_SHOW_DRESSROOM_DONE.
            Assert.Equal(2, Said("MSG_SHOW_DRESSROOM_DONE").Count);
            // The copy shown in the dress room is named "DressRoomActor" and starts in LX's
            // default body.
            Transform copy = GameObject.Find("DressRoomActor").transform;
            Assert.NotNull(copy.Find("104001/104001_body"));

            // While the dress room is shown, dress commands for LX dress the copy; the main
            // actor's hat slot stays empty.
            Send("SetAdornment", Hat("LX", 7), 10);
            Assert.NotNull(copy.Find(Head + "/hat01.spe/hat_bone"));
            Assert.Null(Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear]);

            // Saving writes the copy's dress back to the main actor of that name.
            Send("DressRoomSaveActorDress", "LX", 5);
            Assert.Equal("hat01.spe", Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear].GetADOName());

            // back in the main room (and again after the empty scene) the actor's fig is there, dressed
            Send("ShowMainScene", null);
            Send("ShowEmptyScene", null);
            Send("ShowMainScene", null);
            Assert.NotNull(GameObject.Find("LX").transform.Find(Head + "/hat01.spe/hat_bone"));
            Assert.DoesNotContain(Native, l => l.EndsWith("\"Error\")"));
        }

        // Errors the jobs answer on bad input.

        [Theory]
        [InlineData("true,false")]
        [InlineData("true,false,,x")]
        public void Job03_CacheDefRes_WrongFieldCount_AnswersParamsError(string arg)
        {
            Load("scene_entry");
            Send("CacheDefRes", arg, 5);
            // The whole argument is echoed as the first parameter of the params error.
            Assert.Contains(Err("CacheDefRes() params error: ", arg), Native);
            Assert.Empty(Said("MSG_CACHE_DEFAULT_RES_DONE"));
        }

        [Fact]
        public void Job03_CacheDefRes_SDCardFolderWithoutBundles_AnswersBundleLoadingError()
        {
            Load("scene_entry");
            Send("AddSDCardResPath", DataDir + "/dress/none/");
            Send("CacheDefRes", "true,true,", 5);
            Assert.True(Answered("MSG_BUNDLE_LOADING_ERROR", "bundleName: file://" + DataDir + "/dress/none/art/role/pet/male/face/302001001.bpt.assetbundle"));
            Assert.Empty(Said("MSG_CACHE_DEFAULT_RES_DONE"));

            // then a folder that holds them
            Send("AddSDCardResPath", DataDir + "/dress/sd/");
            // A later folder with the bundles lets caching finish with one done message.
            Send("CacheDefRes", "true,true,", 5);
            Assert.Single(Said("MSG_CACHE_DEFAULT_RES_DONE"));
        }

        [Theory]
        [InlineData("LX,false,false", "Charator has the same name, create failed:LX", "MSG_CREATE_ACTORFORMAIN_DONE")]
        [InlineData("LX,false,true", "Pet has the same name, create failed:LX", "MSG_CREATE_PETFORMAIN_DONE")]
        public void Job04_CreateActorMain_SameNameAgain_AnswersError(string arg, string error, string done)
        {
            MainRoom();
            Send("CacheDefRes", "true,true,", 5);
            Send("CreateActorMain", arg);
            // The second creation with the same name is refused, answered once as an error, and
            // the first actor stays.
            Send("CreateActorMain", arg);
            Assert.Contains(Err(error, "LX"), Native);
            Assert.Single(Said(done));
            Assert.NotNull(Room.FindActor("LX"));
        }

        [Theory]
        [InlineData("SetActorVisible", "LX", "SetActorVisible() params error: ")]
        [InlineData("SetActorLocation", "LX,1,2", "SetActorLocation() param error: ")]
        [InlineData("SetActorRotation", "LX,1,2", "SetActorRotation() param error: ")]
        public void Job04_ActorCommand_WrongFieldCount_AnswersParamError(string method, string arg, string error)
        {
            MainRoom();
            MainActor("LX");
            Transform fig = GameObject.Find("LX").transform;
            Vector3 pos = fig.position;
            // Too few fields: the error echoes the argument and the figure keeps its active state,
            // position and identity rotation.
            Send(method, arg);
            Assert.Contains(Err(error, arg), Native);
            Assert.True(fig.gameObject.activeSelf);
            Assert.Equal(pos, fig.position);
            Assert.Equal(Quaternion.identity, fig.rotation);
        }

        [Theory]
        [InlineData("SetActorLocation")]
        [InlineData("SetActorRotation")]
        public void Job04_ActorCommand_NonNumbers_ReportsFormatException(string method)
        {
            MainRoom();
            MainActor("LX");
            Transform fig = GameObject.Find("LX").transform;
            Vector3 pos = fig.position;
            // A non-number field makes float parsing throw; the FormatException is logged and the
            // transform is untouched.
            Send(method, "LX,a,0,0");
            Assert.True(Logged("FormatException", "Exception"));
            Assert.Equal(pos, fig.position);
            Assert.Equal(Quaternion.identity, fig.rotation);
        }

        /// <summary>
        /// A non-number group id and an entry without ";url" give a param error echoing the
        /// argument; no parts at all fail with "bpt_tasks.Cout == 0".
        /// </summary>
        [Theory]
        [InlineData("LX,x,104012.bpt;url", "SetGroupBodyPart() param error: ", "LX,x,104012.bpt;url")]
        [InlineData("LX,1,104012.bpt", "SetGroupBodyPart() param error: ", "LX,1,104012.bpt")]
        [InlineData("LX,1", "SetBodyPartGroupToMidActor Failed!", "bpt_tasks.Cout == 0")]
        public void Job05_SetGroupBodyPart_MalformedOrEmpty_AnswersError(string arg, string error, string p1)
        {
            MainRoom();
            MainActor("LX");
            Send("SetGroupBodyPart", arg);
            Assert.True(Answered(error, p1));
            Assert.Empty(Said("MSG_SETBODYPART_GROUP_DONE"));
        }

        [Fact]
        public void Job05_SetGroupBodyPart_BaseAlreadyCached_ReleasedWithTheActor()
        {
            MainRoom();
            MainActor("LX");
            // 104011 is loaded on its own first, so it is already cached when 104012 names it as
            // base.
            Send("SetGroupBodyPart", "LX,1," + Part("104011"), 10);
            Send("SetGroupBodyPart", "LX,2," + Part("104012"), 10);
            Send("RemoveActorMain", "LX");
            // Removing the actor releases both the part and the already-cached base.
            Assert.False(ResourceCache.IsResourceCached("104012.bpt"));
            Assert.False(ResourceCache.IsResourceCached("104011.bpt"));
        }

        [Fact]
        public void Job05_SetGroupBodyPart_MissingBundle_AnswersErrorsThenGroupDone()
        {
            MainRoom();
            MainActor("LX");
            Send("SetGroupBodyPart", "LX,5," + Part("104099"), 10);
            // A missing bundle answers its loading error and a DressTask error "From Cache", yet
            // the group still answers done.
            Assert.True(Answered("Bundle Loading Error: ", Url("dress/104099.bpt.assetbundle")));
            Assert.Contains(Err("DressTask Error", "104099.bpt", "From Cache"), Native);
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", "5"), Native);
            Assert.Empty(Said("MSG_SETBODYPART_DONE"));
            // No part done is answered and slot 4 keeps the default body.
            Assert.Equal("104001.bpt", Avatar("LX").GetBodyParts()[4].GetBPTName());
        }

        [Theory]
        [InlineData("LX", "RemoveBodyPart() param error: ", "LX")]
        [InlineData("LX,x", "MSG_NATIVEAPI_ERROR", "RemoveBodyPart")]
        public void Job05_RemoveBodyPart_BadArgument_AnswersError(string arg, string error, string p1)
        {
            MainRoom();
            MainActor("LX");
            Send("RemoveBodyPart", arg);
            Assert.True(Answered(error, p1));
            // A bad argument leaves all 8 default body-part slots filled.
            Assert.Equal(8, Array.FindAll(Avatar("LX").GetBodyParts(), p => p != null).Length);
        }

        /// <summary>
        /// Before any Show...Scene command each dress call answers only MSG_NATIVEAPI_ERROR with
        /// its call name and "-1"; SetGroupBodyPart reports as "SetActorSuit".
        /// </summary>
        [Theory]
        [InlineData("SetGroupBodyPart", "LX,1,104012.bpt;x", "SetActorSuit")]
        [InlineData("SetAdornment", "LX,7,6,hat01.spe,x", "SetAdornment")]
        [InlineData("SetSpeRing", "LX,2,ring01.spe,x", "SetSpeRing")]
        [InlineData("SetSkinColor", "LX,1,1,1,1", "SetSkinColor")]
        [InlineData("SetDiffuseColorFactor", "LX,0,4,1,1,1,1,1,1,1,1", "SetDiffuseColorFactor")]
        [InlineData("SetAction", "LX,dance01.act,x,0,true", "SetAction")]
        public void Job05_06_07_09_DressCallBeforeAnySceneMode_AnswersNativeApiError(string method, string arg, string call)
        {
            Load("scene_entry");
            Send(method, arg);
            // The answer list holds exactly that one line, so no other work was reported.
            Assert.Equal(new List<string> { Err("MSG_NATIVEAPI_ERROR", call, "-1") }, Native);
        }

        [Fact]
        public void Job06_SetSpeRing_ComplexRingTakesItsBase_OtherWearerKeepsIt()
        {
            MainRoom();
            MainActor("LX");
            MainActor("LX2");
            Send("SetSpeRing", "LX2,2,ring01.spe," + Url("dress/ring01.spe.assetbundle"), 10);
            // ring02 loads with a base of its own; removing LX frees ring02 while ring01, worn by
            // LX2, stays cached.
            Send("SetSpeRing", "LX,2,ring02.spe," + Url("dress/ring02.spe.assetbundle"), 10);
            Assert.Equal("ring02.spe", Avatar("LX").GetSpeRings()[2].GetSPRName());
            Send("RemoveActorMain", "LX");
            Assert.False(ResourceCache.IsResourceCached("ring02.spe"));
            Assert.True(ResourceCache.IsResourceCached("ring01.spe"));
        }

        [Fact]
        public void Job06_SetAdornment_MissingBundle_AnswersLoadingErrorAndAttachesNothing()
        {
            MainRoom();
            MainActor("LX");
            Send("SetAdornment", Hat("LX", 6), 10);
            // The hat is on first; the missing cap bundle must not take it off.
            Send("SetAdornment", "LX,7,6,cap01.spe," + Url("dress/cap01.spe.assetbundle"), 10);
            Assert.True(Answered("Bundle Loading Error: ", Url("dress/cap01.spe.assetbundle")));
            // The failed resource load is answered with the spe name and its url.
            Assert.Contains(Err("SetAttachedSpeFromBundle.LoadDressResourceFromBundle Error: ", "cap01.spe", Url("dress/cap01.spe.assetbundle")), Native);
            // each task answered once: the hat done, the cap failed; the hat stays on
            Assert.Equal(new List<string> { Msg("MSG_SETADORMENT_DONE", "6", "hat01.spe"), Msg("MSG_SETADORMENT_DONE", "7", "error: spe_res == null") }, Said("MSG_SETADORMENT_DONE"));
            Assert.Equal("hat01.spe", Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear].GetADOName());
        }

        /// <summary>
        /// Malformed dress arguments throw inside the command; the exception name is logged and no
        /// material vector moves from zero.
        /// </summary>
        [Theory]
        [InlineData("SetAdornment", "LX,x,6,hat01.spe,url", "FormatException")]
        [InlineData("SetAdornment", "LX,7,6", "IndexOutOfRangeException")]
        [InlineData("SetSpeRing", "LX,x,ring01.spe,url", "FormatException")]
        [InlineData("SetSkinColor", "LX,a,b,c,d", "FormatException")]
        [InlineData("SetSkinColor", "LX,1,1", "IndexOutOfRangeException")]
        [InlineData("SetDiffuseColorFactor", "LX,0,4,1,1", "IndexOutOfRangeException")]
        public void Job06_07_MalformedArgument_ReportsExceptionAndChangesNothing(string method, string arg, string exception)
        {
            MainRoom();
            MainActor("LX");
            Send(method, arg, 5);
            Assert.True(Logged(exception, "Exception"));
            Assert.Empty(Said("MSG_SETADORMENT_DONE"));
            Assert.Equal(Vector4.zero, Mat("104001_body").GetVector("SkinColor"));
            Assert.Equal(Vector4.zero, Mat("104001_body").GetVector("DiffuseColorFactorC0"));
        }

        [Fact]
        public void Job08_CopyActorDressMain_AsFirstDressCall_Answers()
        {
            MainRoom();
            MainActor("LX");
            MainActor("LX2");
            // Copying with no earlier dress call on either actor still answers group done with
            // int.MaxValue.
            Send("CopyActorDressMain", "LX,LX2", 10);
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", int.MaxValue.ToString()), Native);
        }

        [Fact]
        public void Job08_CopyActorDressMain_UnknownActor_LogsError()
        {
            MainRoom();
            MainActor("LX");
            // An unknown target is logged as an error and no group done is answered.
            Send("CopyActorDressMain", "LX,Nobody");
            Assert.True(Logged("CopyMidActorDress not find actor.", "Error"));
            Assert.Empty(Said("MSG_SETBODYPART_GROUP_DONE"));
        }

        [Fact]
        public void Job09_SetAction_MissingBundle_AnswersResourceLoadingError()
        {
            Load("scene_entry");
            Send("ShowEmptyScene", null);
            Send("CreateActor", "Bob,true");
            // A missing action bundle answers MSG_RESOURCE_LOADING_ERROR naming the action and no
            // SetActionDone.
            Send("SetAction", "Bob,dance01.act," + Url("dress/none.assetbundle") + ",0,false", 5);
            Assert.True(Answered("MSG_RESOURCE_LOADING_ERROR", "dance01.act"));
            Assert.Empty(Said("SetActionDone"));
        }

        [Fact]
        public void Job09_PlayActionAndBackToIdle_BundleNotLoaded_LogsAndKeepsIdle()
        {
            MainRoom();
            IMidActor lx = MainActor("LX").GetMidActor();
            // The true flag reads the action from a bundle that was never loaded; the error only
            // reaches the log and the idle action keeps playing.
            Send("PlayActionAndBackToIdle", "LX,true," + Url("dress/dance.assetbundle") + ",dance01.act");
            Assert.Contains("log: IxteTra Error: Can not load resource form an unloaded bundle.", Log.ToString());
            Assert.Equal("art/role/actions/ui_stand_01_m.act", Body(lx).GetCurrentAnimName());
        }

        /// <summary>
        /// A single field answers "Wrong Params"; an unknown pose name logs the full pose path it
        /// looked for; in both cases the arm stays at identity.
        /// </summary>
        [Theory]
        [InlineData("LX", "u3dScene.UnityErrorMsg(\"SetActorPose With Wrong Params!\", \"\", \"\")")]
        [InlineData("LX,pose_99", "u3dScene.UnityLogMsg(\"SetFigInstancePose: poseRes == null: art/role/actions/pose/pose_99\", \"\", \"Error\")")]
        public void Job10_SetActorPose_WrongFieldsOrMissingPose_AnswersErrorAndKeepsBones(string arg, string error)
        {
            MainRoom();
            MainActor("LX");
            Transform arm = GameObject.Find("LX").transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 L UpperArm");
            Send("SetActorPose", arg, 5);
            Assert.Contains(error, Native);
            Assert.Equal(Quaternion.identity, arm.localRotation);
        }

        [Fact]
        public void Job17_DressRoomShowActor_UnknownActor_MakesNoCopy()
        {
            MainRoom();
            MainActor("LX");
            Send("ShowDressRoom", null);
            // An unknown name still answers the second done message, but no copy is created.
            Send("DressRoomShowActor", "Nobody");
            Assert.Equal(2, Said("MSG_SHOW_DRESSROOM_DONE").Count);
            Assert.Null(GameObject.Find("DressRoomActor"));
        }

        [Fact]
        public void Job17_DressRoomSaveActorDress_OtherName_LeavesMainActorUndressed()
        {
            MainRoom();
            MainActor("LX");
            MainActor("LX2");
            Send("ShowDressRoom", null);
            Send("DressRoomShowActor", "LX");
            Send("SetAdornment", Hat("LX", 7), 10);
            // Saving under another name writes to neither LX nor LX2.
            Send("DressRoomSaveActorDress", "LX2", 5);
            Assert.Null(Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear]);
            Assert.Null(Avatar("LX2").GetAdorments()[(int)AdornmentType.HeadGear]);
        }
    }
}
