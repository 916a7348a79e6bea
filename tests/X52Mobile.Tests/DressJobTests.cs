using System;
using System.Collections.Generic;
using IxteTra;
using UnityEngine;
using x52mobile;
using Xunit;

namespace X52Mobile.Tests
{
    // Jobs 3-11 and 17 of SCOPE.md: default resources, main-room actors, dressing, actions, poses, dress room.
    public class DressJobTests : PlayerTest
    {
        public DressJobTests(Xunit.Abstractions.ITestOutputHelper o)
        {
            System.IO.Directory.CreateDirectory("/tmp/dresslog");
            System.IO.StreamWriter w = new System.IO.StreamWriter("/tmp/dresslog/" + ((Xunit.Abstractions.ITest)o.GetType().GetField("test", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o)).DisplayName.Split('.')[3].Split('(')[0] + ".log");
            w.AutoFlush = true;
            Host.Out = w;
            typeof(MidLayerTools).GetField("sResLoader", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        }

        const string Head = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Head";

        static string Part(string name)
        {
            return name + ".bpt;" + Url("dress/" + name + ".bpt.assetbundle");
        }

        static string Hat(string actor, int taskId)
        {
            return actor + "," + taskId + ",6,hat01.spe," + Url("dress/hat01.spe.assetbundle");
        }

        static MainShowRoom Room
        {
            get { return GameObject.Find("SceneLogicController").GetComponent<SceneLogicController>().GetMainShowRoom(); }
        }

        static IAvatar Avatar(string actor)
        {
            return Room.FindActor(actor).GetMidActor().GetAvatar();
        }

        static IActionChannel Body(IMidActor actor)
        {
            return actor.GetActionPlayer().GetActionChannel((int)ActionChannels.Body);
        }

        // The animation state that plays the body channel's action.
        static AnimationState BodyState(IMidActor actor, GameObject fig)
        {
            return fig.animation[((ActionChannelImpl)Body(actor)).StateQueue.Tail];
        }

        static Material Mat(string renderer)
        {
            return GameObject.Find(renderer).renderer.sharedMaterial;
        }

        static string Msg(string msg, string p1, string p2 = "")
        {
            return "u3dScene.UnityMsg(\"" + msg + "\", \"" + p1 + "\", \"" + p2 + "\")";
        }

        // The main room as the native side opens it: common bundle, the default male body cached.
        void MainRoom()
        {
            Load("scene_entry");
            Send("ShowMainScene", null);
            Send("SetCommonBundlePath", "file://" + Application.dataPath + "/StreamingAssets/defaultfx.assetbundle");
            Send("CacheDefRes", "true,false,", 5);
        }

        X52Actor MainActor(string name)
        {
            Send("CreateActorMain", name + ",false,false");
            return Room.FindActor(name);
        }

        // AddSDCardResPath changes the program's one X52DefaultResInfos: put the default paths back after the test.
        static void WithDefaultPathsRestored(Action run)
        {
            Dictionary<string, List<DefaultResInf>> saved = new Dictionary<string, List<DefaultResInf>>();
            foreach (KeyValuePair<string, List<DefaultResInf>> kv in X52DefaultResInfos.sBundleToRes)
            {
                saved[kv.Key] = new List<DefaultResInf>(kv.Value);
            }
            try
            {
                run();
            }
            finally
            {
                X52DefaultResInfos.GetIns().SetSDCardResourcePath(string.Empty);
                X52DefaultResInfos.sBundleToRes.Clear();
                foreach (KeyValuePair<string, List<DefaultResInf>> kv in saved)
                {
                    X52DefaultResInfos.sBundleToRes[kv.Key] = kv.Value;
                }
            }
        }

        [Fact]
        public void Job03_CacheDefRes_CachesDefaultBody_UnCacheAllDefResReleasesIt()
        {
            Load("scene_entry");
            Send("CacheDefRes", "true,false,", 5);
            Assert.Contains(Msg("MSG_CACHE_DEFAULT_RES_DONE", "All default resources loaded"), Native);
            Assert.True(ResourceCache.IsResourceCached("104001.bpt"));
            Send("UnCacheAllDefRes", null);
            Assert.False(ResourceCache.IsResourceCached("104001.bpt"));
        }

        [Fact]
        public void Job03_AddSDCardResPath_LoadsPetDefaultsFromThatFolder()
        {
            WithDefaultPathsRestored(() =>
            {
                Load("scene_entry");
                Send("AddSDCardResPath", DataDir + "/dress/sd/");
                Send("CacheDefRes", "true,true,", 5);
                Send("CreateActorMain", "Pet,false,true");
            });
            Assert.Contains(Native, l => l.Contains("Default Resource Bundle Loaded") && l.Contains("/dress/sd/art/role/pet/male/body/304001001.bpt.assetbundle"));
            Assert.Single(Said("MSG_CACHE_DEFAULT_RES_DONE"));
            Assert.NotNull(GameObject.Find("Pet").transform.Find("304001001/304001001_sd"));
        }

        [Fact]
        public void Job04_CreateActorMain_DressedIdleActorBesidePet_MovedTurnedHiddenRemoved()
        {
            MainRoom();
            X52Actor lx = MainActor("LX");
            Assert.Contains(Msg("MSG_CREATE_ACTORFORMAIN_DONE", "CharaName: LX isFemale:False"), Native);
            GameObject fig = GameObject.Find("LX");
            Assert.NotNull(fig.transform.Find("104001/104001_body"));
            Assert.Equal("ui_stand_01_m.act", Body(lx.GetMidActor()).GetCurrentAnimName());
            Assert.Equal("ui_stand_01_m", BodyState(lx.GetMidActor(), fig).clip.name);

            Send("CacheDefRes", "true,true,", 5);
            Send("CreateActorMain", "Pet,false,true");
            Assert.Contains(Msg("MSG_CREATE_PETFORMAIN_DONE", "PetName: Pet isFemale:False"), Native);
            Assert.Equal(-0.5f, fig.transform.position.x, 4);
            Assert.Equal(0.5f, GameObject.Find("Pet").transform.position.x, 4);

            Send("SetActorLocation", "LX,1,0,2");
            Assert.Equal(new Vector3(1, 0, 2), fig.transform.position);
            Send("SetActorRotation", "LX,0,90,0");
            Assert.Equal(90f, fig.transform.eulerAngles.y, 3);
            Send("SetActorVisible", "LX,false");
            Assert.False(fig.activeSelf);
            Send("RemoveActorMain", "Pet");
            Assert.Null(GameObject.Find("Pet"));
            Assert.Null(Room.FindActor("Pet"));
        }

        [Fact]
        public void Job05_SetGroupBodyPart_LoadsPartsAndBase_SecondActorFromCache_RemoveBodyPart()
        {
            MainRoom();
            MainActor("LX");
            MainActor("LX2");
            Send("SetGroupBodyPart", "LX,3," + Part("104012") + "," + Part("103011"), 10);
            Assert.Equal(new List<string> { Msg("MSG_SETBODYPART_DONE", "104012.bpt"), Msg("MSG_SETBODYPART_DONE", "103011.bpt") }, Said("MSG_SETBODYPART_"));
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", "3"), Native);
            Assert.Contains(Native, l => l.Contains("DressTask Start Loading") && l.Contains("104012.bpt.assetbundle;" + Url("dress/104011.bpt.assetbundle")));
            Assert.True(ResourceCache.IsResourceCached("104011.bpt"));
            Assert.Equal("104012.bpt", Avatar("LX").GetBodyParts()[4].GetBPTName());
            Transform fig = GameObject.Find("LX").transform;
            Assert.NotNull(fig.Find("104012/104012_body"));
            Assert.Null(fig.Find("104001"));

            int loads = Native.FindAll(l => l.Contains("DressTask Start Loading")).Count;
            Send("SetGroupBodyPart", "LX2,4," + Part("104012") + "," + Part("103011"), 10);
            Assert.Equal(loads, Native.FindAll(l => l.Contains("DressTask Start Loading")).Count);
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", "4"), Native);
            Assert.Equal("103011.bpt", Avatar("LX2").GetBodyParts()[3].GetBPTName());

            Send("RemoveBodyPart", "LX,3");
            Assert.Null(Avatar("LX").GetBodyParts()[3]);
            Assert.Null(fig.Find("103011"));
        }

        [Fact]
        public void Job06_SetAdornment_OnHeadBone_SetSpeRing_EmptySpeRemoves()
        {
            MainRoom();
            MainActor("LX");
            Send("SetAdornment", Hat("LX", 7), 10);
            Assert.Contains(Msg("MSG_SETADORMENT_DONE", "7", "hat01.spe"), Native);
            Assert.Equal("hat01.spe", Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear].GetADOName());
            Transform fig = GameObject.Find("LX").transform;
            Assert.NotNull(fig.Find(Head + "/hat01.spe/hat_bone/hat_mesh"));

            Send("SetSpeRing", "LX,2,ring01.spe," + Url("dress/ring01.spe.assetbundle"), 10);
            Assert.Equal("ring01.spe", Avatar("LX").GetSpeRings()[2].GetSPRName());
            Assert.True(fig.Find("ring01.spe/ring_mesh").gameObject.activeInHierarchy);

            Send("SetAdornment", "LX,8,6,,");
            Assert.Contains(Msg("MSG_SETADORMENT_DONE", "8", ""), Native);
            Assert.Null(Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear]);
            Assert.Null(fig.Find(Head + "/hat01.spe"));
        }

        [Fact]
        public void Job07_SetSkinColor_SetDiffuseColorFactor_OnBodyPartAndAdornment()
        {
            MainRoom();
            MainActor("LX");
            Send("SetAdornment", Hat("LX", 7), 10);
            Send("SetSkinColor", "LX,0.5,0.25,1,1");
            Assert.Equal(new Vector4(0.5f, 0.25f, 1, 1), Mat("104001_body").GetVector("SkinColor"));
            Assert.Equal(new Vector4(0.5f, 0.25f, 1, 1), Mat("102001_face").GetVector("SkinColor"));

            Send("SetDiffuseColorFactor", "LX,0,4,1,0,0,1,0,1,0,1");
            Assert.Equal(new Vector4(1, 0, 0, 1), Mat("104001_body").GetVector("DiffuseColorFactorC0"));
            Assert.Equal(new Vector4(0, 1, 0, 1), Mat("104001_body").GetVector("DiffuseColorFactorC1"));
            Assert.Equal(Vector4.zero, Mat("102001_face").GetVector("DiffuseColorFactorC0"));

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
            Send("CopyActorDressMain", "LX,LX2", 10);
            Assert.Equal("104012.bpt", Avatar("LX2").GetBodyParts()[4].GetBPTName());
            Assert.Equal("hat01.spe", Avatar("LX2").GetAdorments()[(int)AdornmentType.HeadGear].GetADOName());
            Assert.NotNull(GameObject.Find("LX2").transform.Find(Head + "/hat01.spe/hat_bone"));
            Assert.Contains(Msg("MSG_SETBODYPART_GROUP_DONE", int.MaxValue.ToString()), Native);
        }

        [Fact]
        public void Job09_SetAction_InEmptyScene_PlaysBundleAction()
        {
            Load("scene_entry");
            Send("ShowEmptyScene", null);
            Send("CreateActor", "Bob,true");
            Send("SetAction", "Bob,dance01.act," + Url("dress/dance.assetbundle") + ",0.2,true", 5);
            Assert.Contains(Msg("SetActionDone", "dance01.act"), Native);
            EmptySceneMng empty = (EmptySceneMng)GameObject.Find("SceneLogicController").GetComponent<SceneLogicController>().GetSceneObjCtrl();
            IMidActor bob = empty.GetX52Actor("Bob").GetMidActor();
            Assert.Equal("dance01.act", Body(bob).GetCurrentAnimName());
            AnimationState state = BodyState(bob, GameObject.Find("Bob"));
            Assert.Equal("dance01", state.clip.name);
            Assert.Equal(WrapMode.Loop, state.wrapMode);
        }

        [Fact]
        public void Job09_PlayActionAndBackToIdle_PlaysOnce_EmptyActionStopsIt()
        {
            MainRoom();
            IMidActor lx = MainActor("LX").GetMidActor();
            Send("PlayActionAndBackToIdle", "LX,false,resources/art/role/actions,cp_funk_01_dancepose_m.act");
            Assert.Equal("cp_funk_01_dancepose_m.act", Body(lx).GetCurrentAnimName());
            AnimationState state = BodyState(lx, GameObject.Find("LX"));
            Assert.Equal("cp_funk_01_dancepose_m", state.clip.name);
            Assert.Equal(WrapMode.Once, state.wrapMode);
            Send("PlayActionAndBackToIdle", "LX,false,,");
            Assert.Equal(string.Empty, Body(lx).GetCurrentAnimName());
            Assert.False(GameObject.Find("LX").animation.isPlaying);
        }

        [Fact]
        public void Job10_SetActorPose_TurnsBonesTowardPose_ClearActorPoseStops()
        {
            MainRoom();
            MainActor("LX");
            Transform arm = GameObject.Find("LX").transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 L UpperArm");
            Quaternion pose = new Quaternion(0, 0, -0.5f, 0.8660254f);
            Send("SetActorPose", "LX,pose_01", 2);
            float early = Mathf.Abs(Quaternion.Dot(arm.localRotation, pose));
            Assert.True(early < 0.999f);
            Step(10);
            Assert.True(Mathf.Abs(Quaternion.Dot(arm.localRotation, pose)) > 0.9999f);

            Send("ClearActorPose", "LX");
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
            Send("SetAdornment", Hat("LX", 7), 0);
            Send("ClearPendingDressTasks", null, 10);
            Assert.Empty(Said("MSG_SETBODYPART_"));
            Assert.Empty(Said("MSG_SETADORMENT_DONE"));
            Assert.Equal("104001.bpt", Avatar("LX").GetBodyParts()[4].GetBPTName());
            Assert.Null(Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear]);
        }

        [Fact]
        public void Job17_DressRoom_ShowsCopy_DressesIt_SavesAdornmentToMainActor()
        {
            MainRoom();
            MainActor("LX");
            Send("ShowDressRoom", null);
            Send("DressRoomShowActor", "LX");
            Assert.Equal(2, Said("MSG_SHOW_DRESSROOM_DONE").Count);
            Transform copy = GameObject.Find("DressRoomActor").transform;
            Assert.NotNull(copy.Find("104001/104001_body"));

            Send("SetAdornment", Hat("LX", 7), 10);
            Assert.NotNull(copy.Find(Head + "/hat01.spe/hat_bone"));
            Assert.Null(Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear]);

            Send("DressRoomSaveActorDress", "LX", 5);
            Assert.Equal("hat01.spe", Avatar("LX").GetAdorments()[(int)AdornmentType.HeadGear].GetADOName());
        }
    }
}
