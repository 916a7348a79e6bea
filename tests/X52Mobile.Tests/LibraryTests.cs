/*
 * Tests the resource loader from MidLayerTools.GetResourceLoader against the lib bundle and
 * Resources folder under the test data directory. They also cover the default resource tables,
 * BundleSecurityManager, the bundle description XML and X52ActorDecorator. LibTest adds helpers on
 * top of PlayerTest: NewLoader roots a loader at the lib data URL, LoadBundle steps frames until
 * the bundle is ready, and Spawn and NewActor build figures and actors. Asynchronous loads report
 * through OnResourceLoaded and OnResourceLoading, which Collect gathers into a dictionary and an
 * error list. Tests then step frames with StepUntil until the expected results arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxteTra;
using UnityEngine;
using x52mobile;
using Xunit;

namespace X52Mobile.Tests
{
    // Library tests: the resource loader of MidLayerTools on a MidLayerComponent, its bundles from data/lib.
    public abstract class LibTest : PlayerTest
    {
        /// <summary>
        /// The bundle file name, relative to the loader's root URL; every bundle-backed test in
        /// these classes loads resources under this one name.
        /// </summary>
        protected const string Bundle = "lib.assetbundle";
        /// <summary>
        /// A path under the Resources folder, not a bundle; DefaultDataLoadsFromItsUrlsAndParses
        /// skips bundle loading for paths starting with resources/.
        /// </summary>
        protected const string ActionsPath = "resources/art/role/actions";

        protected static ResourceLoader NewLoader()
        {
            // Each call hosts its loader on a fresh GameObject; the root is the lib data URL with
            // a trailing slash added.
            MidLayerComponent comp = new GameObject("MidLayer").AddComponent<MidLayerComponent>();
            // The cast gives tests the concrete members, such as GetLoadedAssetBundle and
            // StopLoadingResource.
            return (ResourceLoader)MidLayerTools.GetResourceLoader(comp, Url("lib") + "/");
        }

        protected ResourceLoader LoadBundle()
        {
            ResourceLoader loader = NewLoader();
            // Bundle loading is asynchronous; StepUntil advances frames until the bundle is
            // returned and fails the test after its frame limit, 300 by default.
            loader.StartLoadingAssetBundle(Bundle);
            StepUntil(() => loader.GetLoadedAssetBundle(Bundle) != null);
            return loader;
        }

        protected static GameObject Spawn(string fig)
        {
            // Loads the prefab from Resources/art/role/actions and clones it.
            GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("art/role/actions/" + fig, typeof(GameObject)));
            // Renamed so name lookups such as GameObject.Find see the plain name rather than
            // Unity's "(Clone)" suffix.
            go.name = fig;
            return go;
        }

        protected static IMidActor NewActor(GameObject fig, AvatarType avatar, ActionType actions)
        {
            // The actor wraps the figure, and the avatar and action player are initialised on it;
            // tests reach them through GetAvatar and GetActionPlayer.
            IMidActor actor = MidLayerTools.newActor(fig);
            actor.InitAvatar(avatar);
            actor.InitActionPlayer(actions);
            return actor;
        }
    }

    public class LibraryTests : LibTest
    {
        /// <summary>
        /// Receives the out error of each LoadResourceFromLocal call; every load overwrites it, so
        /// a test reads it right after the call it checks.
        /// </summary>
        string mError;

        // The resources that OnResourceLoaded raises, by name, and the errors that OnResourceLoading raises.
        static Dictionary<string, object> Collect(IResourceLoader loader, List<string> errors)
        {
            Dictionary<string, object> got = new Dictionary<string, object>();
            // A later raise for the same name overwrites the earlier entry, so got.Count counts
            // distinct names.
            loader.OnResourceLoaded += (bundle, name, type, res) => got[name] = res;
            // Every raise is recorded whatever its percent, so Assert.Empty(errors) after
            // successful loads means this event was not raised for them.
            loader.OnResourceLoading += (bundle, name, percent, error) => errors.Add(name + ": " + error);
            return got;
        }

        // The body part of data/lib/Assets/Resources, through the loader's resources/ path.
        BodyPartRes LoadLocalBodyPart(IResourceLoader loader)
        {
            string dataPath = Application.dataPath;
            // Points dataPath at the lib project's Assets for this call only, so the resources/
            // path reads that project's Resources folder.
            Application.dataPath = DataDir + "/lib/Assets";
            try
            {
                // A synchronous load (false); its error lands in mError.
                return (BodyPartRes)loader.LoadResourceFromLocal("resources/lib", "lib_body.bpt", typeof(BodyPartRes), false, out mError);
            }
            finally
            {
                // Restores the path PlayerTest set even when the load throws, so later loads in
                // the same test are unaffected.
                Application.dataPath = dataPath;
            }
        }

        [Fact]
        public void Job30_AsyncLoadRaisesParsedBodyPartActionMaterialMesh()
        {
            ResourceLoader loader = LoadBundle();
            List<string> errors = new List<string>();
            Dictionary<string, object> got = Collect(loader, errors);
            loader.LoadResourceFromLocal(Bundle, "lib_body.bpt", typeof(BodyPartRes), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_act.act", typeof(ActionResource), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_mat", typeof(Material), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_mesh", typeof(GameObject), true, out mError);
            // Nothing is raised during the four calls themselves; results only arrive as frames
            // are stepped.
            Assert.Empty(got);
            StepUntil(() => got.Count == 4);
            Assert.Empty(errors);

            // Org is the parsed body part. Its first character's first skin carries the bone
            // names, and its renderers use the Lib/Time shader, the same shader the material and
            // mesh checks expect.
            BodyPartImpl body = ((BodyPartResImpl)got["lib_body.bpt"]).Org;
            Assert.Equal("2", body.BptType());
            Assert.Equal(new[] { "Bip01 Head" }, body.AllEntries[0].Chrs[0].mSkins[0].mBoneNames);
            Assert.Equal("Lib/Time", BodyPartMngTools.FindAllChrsRenderer(body, false)[0].sharedMaterial.shader.name);

            ActionResourceX52 act = (ActionResourceX52)got["lib_act.act"];
            Assert.Equal("lib_act_root", act.RootMotion.name);
            Assert.Equal("lib_act", act.ActionData.name);

            Material mat = (Material)got["lib_mat"];
            Assert.Equal("Lib/Time", mat.shader.name);
            Assert.Equal("lib_tex", mat.GetTexture("_MainTex").name);

            GameObject mesh = (GameObject)got["lib_mesh"];
            // The mesh prefab is raised inactive.
            Assert.False(mesh.activeSelf);
            // its bone root, a child without a renderer, is passed over
            Assert.Equal("Lib/Time", mesh.transform.FindChild("lib_mesh_skin").GetComponent<SkinnedMeshRenderer>().sharedMaterial.shader.name);
        }

        [Fact]
        public void Job30_AsyncLoadRaisesEffectPrefabTextureText()
        {
            ResourceLoader loader = LoadBundle();
            List<string> errors = new List<string>();
            Dictionary<string, object> got = Collect(loader, errors);
            loader.LoadResourceFromLocal(Bundle, "lib_fx", typeof(EffectRes), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_prefab", typeof(GameObject), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_tex", typeof(Texture), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_note.txt", typeof(TextAsset), true, out mError);
            // The four loads have different types; StepUntil waits until each name has been raised
            // once.
            StepUntil(() => got.Count == 4);
            Assert.Empty(errors);

            GameObject fx = ((EffectResX52)got["lib_fx"]).EffectResObj();
            Assert.Equal("lib_fx", fx.name);
            Assert.False(fx.activeSelf);
            // each skinned mesh takes its own bone lines
            SkinnedMeshInfo[] skins = ((EffectResX52)got["lib_fx"]).GetBoneInfos();
            // Each skin is written as "bones|root" and skins are joined by ';'. The first skin has
            // bones Bip01 and Bip01 Spine rooted at Bip01; the second has Bip01 Head rooted at
            // itself.
            Assert.Equal("Bip01,Bip01 Spine|Bip01;Bip01 Head|Bip01 Head", string.Join(";", skins.Select(s => string.Join(",", s.mBoneNames) + "|" + s.mRootBoneName)));
            Assert.Equal(0.5f, ((GameObject)got["lib_prefab"]).GetComponent<Light>().intensity);
            Assert.Equal(8, ((Texture)got["lib_tex"]).width);
            Assert.Equal("hello lib", ((TextAsset)got["lib_note.txt"]).text);
        }

        [Fact]
        public void Job30_StopLoadingResourceCancelsLoadingAndQueuedOnes()
        {
            ResourceLoader loader = LoadBundle();
            List<string> errors = new List<string>();
            Dictionary<string, object> got = Collect(loader, errors);
            loader.LoadResourceFromLocal(Bundle, "lib_tex", typeof(Texture), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_note.txt", typeof(TextAsset), true, out mError);
            loader.LoadResourceFromLocal(Bundle, "lib_act.act", typeof(ActionResource), true, out mError);
            // Stops the first and the last of the three queued loads before any frame runs,
            // matching each by bundle, name and type.
            loader.StopLoadingResource(Bundle, "lib_tex", typeof(Texture));
            loader.StopLoadingResource(Bundle, "lib_act.act", typeof(ActionResource));
            // Once no load is pending, only the middle load has been raised; the stopped ones
            // raise neither a result nor an error.
            StepUntil(() => loader.GetOnLoadingResourcesNum() == 0);
            Assert.Equal(new[] { "lib_note.txt" }, got.Keys.ToArray());
            Assert.Empty(errors);
            // a load asked for right after still runs
            loader.LoadResourceFromLocal(Bundle, "lib_mat", typeof(Material), true, out mError);
            // The loader stays usable after the stops.
            StepUntil(() => got.ContainsKey("lib_mat"));
        }

        [Fact]
        public void Job30_ResourcesPathParsesBodyPartFromResourcesFolder()
        {
            // No bundle is loaded here; LoadLocalBodyPart reads the body part straight from the
            // lib project's Resources folder.
            BodyPartImpl body = ((BodyPartResImpl)LoadLocalBodyPart(NewLoader())).Org;
            Assert.Null(mError);
            Assert.Equal("lib_local.bpt", body.GetBPTName());
            BodyPartChr chr = body.AllEntries[0].Chrs[0];
            Assert.Equal("lib_local_face", chr.mGameObj.name);
            Assert.False(chr.mGameObj.activeSelf);
            Assert.Equal(new[] { "Bip01 Head" }, chr.mSkins[0].mBoneNames);
            Assert.Equal("Bip01 Head", chr.mSkins[0].mRootBoneName);
            Assert.Equal("lib_local_mat", BodyPartMngTools.FindAllChrsRenderer(body, false)[0].sharedMaterial.name);
            // the material by its asset path outside Resources; a mesh that is not there is left out
            Assert.DoesNotContain("No material asset found", Log.ToString());
            // The character whose fbx is absent is dropped rather than kept empty, and the
            // loader's error reaches Log because PlayerTest routes Host output there.
            Assert.Single(body.AllEntries[0].Chrs);
            Assert.Contains("Error! No fbx asset found: lib/lib_none.fbx", Log.ToString());

            // an action named with its text file's extension
            ActionResourceX52 act = (ActionResourceX52)NewLoader().LoadResourceFromLocal(ActionsPath, "ui_stand_01_m.act.txt", typeof(ActionResource), false, out mError);
            // The .txt suffix is not part of the clip name.
            Assert.Equal("ui_stand_01_m", act.ActionData.name);
        }

        [Fact]
        public void Job30_BundleNotLoadedGivesItsError()
        {
            ResourceLoader loader = NewLoader();
            List<string> errors = new List<string>();
            Dictionary<string, object> got = Collect(loader, errors);
            // The bundle was never started on this loader, so the asynchronous load has nothing to
            // read from.
            loader.LoadResourceFromLocal(Bundle, "lib_note.txt", typeof(TextAsset), true, out mError);
            Step(3);
            Assert.Empty(got);
            // The failure comes through OnResourceLoading within three frames, as a single "name:
            // error" line.
            Assert.Equal(new[] { "lib_note.txt: " + ResourceMngTools.ERROR_LOAD_RESOURCE_FORM_UNLOAD_BUNDLE }, errors);
            // The synchronous form fails the same way: it returns null and puts the same error in
            // mError.
            Assert.Null(loader.LoadResourceFromLocal(Bundle, "lib_note.txt", typeof(TextAsset), false, out mError));
            Assert.Equal(ResourceMngTools.ERROR_LOAD_RESOURCE_FORM_UNLOAD_BUNDLE, mError);

            // a global bundle not loaded is passed over when a shader falls back to the global bundles
            loader.AddGlobalBundle(Bundle);
            // mResourceMaker is private, so reflection fetches it to call FindShader directly.
            ResourceMaker maker = (ResourceMaker)typeof(ResourceLoader).GetField("mResourceMaker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loader);
            // Lib/None is in no loaded bundle; with the only global bundle unloaded, the lookup
            // returns null rather than throwing.
            Assert.Null(maker.FindShader("Lib/None"));
        }

        [Fact]
        public void Job30_DefaultDataLoadsFromItsUrlsAndParses()
        {
            // The empty root URL suits these resources, because each default resource info carries
            // its own bundle path.
            IResourceLoader loader = MidLayerTools.GetResourceLoader(new GameObject("MidLayer").AddComponent<MidLayerComponent>(), string.Empty);
            X52DefaultResInfos infos = X52DefaultResInfos.GetIns();
            List<DefaultResInf> all = new List<DefaultResInf>();
            foreach (ResSex sex in new[] { ResSex.FEMALE, ResSex.MALE })
            {
                // Gathers the stripped-dress, pet-dress, action and pet-action defaults of both
                // sexes; the count check below fixes the total at 28.
                all.AddRange(infos.GetDefRes_Stripped(sex).Values);
                all.AddRange(infos.GetDefRes_PetDress(sex).Values);
                all.AddRange(infos.GetDefRes_Action(sex).Values);
                all.AddRange(infos.GetDefRes_PetAction(sex).Values);
            }
            foreach (DefaultResInf inf in all)
            {
                // A path under resources/ loads straight from the Resources folder; any other path
                // names a bundle, which is loaded first, one frame loop per entry.
                if (!inf.mBundlePath.StartsWith("resources/"))
                {
                    loader.StartLoadingAssetBundle(inf.mBundlePath);
                    StepUntil(() => ((ResourceLoader)loader).GetLoadedAssetBundle(inf.mBundlePath) != null);
                }
                object res = loader.LoadResourceFromLocal(inf.mBundlePath, inf.mResName, inf.mType, false, out mError);
                BodyPartResImpl bpt = res as BodyPartResImpl;
                // Each default must be either a body part with at least one entry or an action
                // with clip data. The resource name is the assertion message, so a failing entry
                // is named; any other type fails the cast.
                Assert.True(bpt != null ? bpt.Org.AllEntries.Count > 0 : ((ActionResourceX52)res).ActionData != null, inf.mResName);
            }
            Assert.Equal(28, all.Count);

            // Initialize runs before SpawnFigInstance; the role figure and the pet figure must
            // both have a Bip01 child.
            X52ActorFigMng.Initialize();
            foreach (bool pet in new[] { false, true })
            {
                Assert.NotNull(X52ActorFigMng.SpawnFigInstance("fig", EActorGender.Male, pet).transform.Find("Bip01"));
            }
        }

        [Fact]
        public void Job31_SecurityManagerRegistersStrategiesAndNoneFlagGoesInFront()
        {
            // Instance returns a shared manager, and the none strategy is present without being
            // registered here.
            BundleSecurityManager mgr = BundleSecurityManager.Instance();
            mgr.Register(new XorSecurity());
            // Registering a second strategy with the same name keeps one entry, as Assert.Single
            // checks.
            mgr.Register(new XorSecurity());
            string[] names = mgr.GetSecurityStrategyNames();
            Assert.Contains("None_Bundle_Security", names);
            Assert.Single(names, n => n == "Xor_Test");

            byte[] data = { 5, 6, 7 };
            // Flag 0 puts four zero bytes in front and leaves the data as it was, so {5,6,7}
            // becomes {0,0,0,0,5,6,7}. Decryption returns the original bytes from that.
            byte[] sealedBytes = mgr.Encryptiion(data, 0);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 5, 6, 7 }, sealedBytes);
            Assert.Equal(data, mgr.Decryption(sealedBytes));
        }

        [Fact]
        public void Job32_BundleDescHelperCarriesItemInfosBothWays()
        {
            BundleItemInfo mat = new BundleItemInfo { mName = "m", mPath = "Assets/m.mat", mType = ResourceTypeTag.Resource_Material };
            mat.mMats = new[] { new MatInfo { mName = "m", mMatPath = "Assets/m.mat", mOwnerName = "o", mIndex = 2, mShaderName = "X52/Skin",
                mShaderPath = "Assets/s.shader", mParams = new[] { new Pair("_MainTex", "Assets/t.png") } } };
            mat.mExterns = new[] { new Pair("Assets/s.shader", "shaders.assetbundle-skin") };
            mat.mUserData = new[] { new Pair("RootBone-o", "Bip01") };
            BundleItemInfo text = new BundleItemInfo { mName = "t.txt", mPath = "Assets/t.txt", mType = ResourceTypeTag.Resource_TxtAsset };

            // Round trip: one material item with params, externs and user data, and one text item
            // with none of these.
            string xml = BundleDescHelper.ToXMLStr(new[] { mat, text });
            BundleItemInfo[] back = BundleDescHelper.LoadFromXML(xml);

            Assert.Equal(new[] { "m", "t.txt" }, back.Select(i => i.mName));
            Assert.Equal(ResourceTypeTag.Resource_TxtAsset, back[1].mType);
            // An item written without materials comes back with an empty array, not null.
            Assert.Empty(back[1].mMats);
            MatInfo m = back[0].mMats.Single();
            Assert.Equal("o|2|X52/Skin|Assets/s.shader", m.mOwnerName + "|" + m.mIndex + "|" + m.mShaderName + "|" + m.mShaderPath);
            Assert.Equal("_MainTex=Assets/t.png", m.mParams.Single().mKey + "=" + m.mParams.Single().mValue);
            // Externs and user data come back as key/value pairs that can be looked up by key.
            Assert.Equal("shaders.assetbundle-skin", ResourceMngTools.GetValueFromStringPairList(back[0].mExterns, "Assets/s.shader"));
            Assert.Equal("Bip01", ResourceMngTools.GetValueFromStringPairList(back[0].mUserData, "RootBone-o"));
            // Writing the parsed items must give the same XML exactly, so every field and its
            // order survive the round trip.
            Assert.Equal(xml, BundleDescHelper.ToXMLStr(back));
        }

        [Fact]
        public void Job33_DecoratorSpawnsFigWithActionAndIdle_CharactorReleasesIt()
        {
            Dictionary<string, DefaultResInf> actions = X52DefaultResInfos.GetIns().GetDefRes_Action(ResSex.MALE);
            // Builds the figure named LX from the Resources path and loads the action and the idle
            // by key from the male default action table.
            X52ActorDecorator deco = new X52ActorDecorator("LX", "art/role/actions/fig_male", "role", "cp_funk_01_dancepose_m", "dress_stand_01", actions, NewLoader());
            GameObject fig = deco.GetFigure();
            Assert.Same(fig, GameObject.Find("LX"));
            ActionResourceX52 action = (ActionResourceX52)deco.mAction;
            // The dance action comes with its own _root clip as root motion.
            Assert.Equal("cp_funk_01_dancepose_m|cp_funk_01_dancepose_m_root", action.ActionData.name + "|" + action.RootMotion.name);
            Assert.Equal("ui_stand_01_m", ((ActionResourceX52)deco.mIdle).ActionData.name);

            IActionChannel channel = deco.GetActor().GetActionPlayer().GetActionChannel(1);
            channel.SetAction(deco.mIdle, ActionPlayType.Loop);
            // The idle plays on channel 1 and its clip is 3 seconds long.
            Assert.Equal(3f, channel.GetCurrentAnimLength());
            Assert.True(fig.animation.isPlaying);

            // an action without root motion turns the root channel off; it still pauses and resumes where it was
            ActionResource noRoot = (ActionResource)NewLoader().LoadResourceFromLocal(ActionsPath, "pet_idle.act", typeof(ActionResource), false, out mError);
            channel.SetAction(noRoot, ActionPlayType.Loop);
            channel.SetCurrentAnimTime(0.5f);
            channel.SetActionPaused(true);
            channel.SetActionPaused(false);
            // Pausing and then resuming keeps the time set before the pause.
            Assert.Equal(0.5f, channel.GetCurrentAnimTime());
            Assert.True(fig.animation.isPlaying);

            AnimationClip idleClip = ((ActionResourceX52)deco.mIdle).ActionData;
            List<DefaultResInf> dress = X52DefaultResInfos.GetIns().GetDefRes_Stripped(ResSex.MALE).Values.ToList();
            // Release destroys the figure and clears the dress list passed to Charactor.
            new Charactor("LX", deco, fig, dress).Release();
            Step(1);
            // Unity's Destroy takes effect at the end of the frame, so the figure compares equal
            // to null only after a step.
            Assert.True(fig == null);
            Assert.Empty(dress);

            // a decorator whose action did not load still releases its actor and fig
            actions = new Dictionary<string, DefaultResInf>(actions) { { "none", new DefaultResInf("none.act", Bundle, typeof(ActionResource)) } };
            X52ActorDecorator partial = new X52ActorDecorator("LX3", "art/role/actions/fig_male", "role", "none", "dress_stand_01", actions, NewLoader());
            Assert.Null(partial.mAction);
            partial.Release();
            Step(1);
            // Release still removes the figure even though mAction is null.
            Assert.Null(GameObject.Find("LX3"));

            // the default action tables of every sex and the pets are searched by key
            Assert.Equal("cp_sweet_03_dancepose_f.act", X52DefaultResInfos.GetIns().GetDefResInf("cp_sweet_03_dancepose_f").mResName);
            // The key pet_room_hello has no sex suffix, yet it finds a resource named with _m.
            Assert.Equal("pet_room_hello_m.act", X52DefaultResInfos.GetIns().GetDefResInf("pet_room_hello").mResName);
            // The idle clip the decorator holds is a different object from the copy that
            // Resources.Load returns.
            Assert.NotSame(idleClip, Resources.Load("art/role/actions/ui_stand_01_m", typeof(AnimationClip)));
        }

        [Fact]
        public void Job34_EditorAvatarRebindsBodyPartBonesByName()
        {
            BodyPartRes res = LoadLocalBodyPart(NewLoader());
            GameObject fig = Spawn("fig_male");
            // The editor avatar type is the one that rebinds bones by name.
            IMidActor actor = NewActor(fig, AvatarType.AvatarX52Editor, ActionType.ActionX52Role);
            actor.GetAvatar().SetBodyPart(res);

            // Body part slot 2 holds the loaded part; its first skinned renderer must end up bound
            // to the figure's own Bip01 Head under Bip01.
            SkinnedMeshRenderer smr = BodyPartMngTools.FindAllChrsRendererRec((BodyPartImpl)actor.GetAvatar().GetBodyParts()[2], false)[0];
            GameObject head = MidCommonTools.FindFirstSubObjectByName(fig.transform.FindChild("Bip01").gameObject, "Bip01 Head");
            Assert.Same(head.transform, smr.bones.Single());
            Assert.Same(head.transform, smr.rootBone);
        }

        [Theory]
        [InlineData("ui_stand_01_m.act", 0.701334f)]
        [InlineData("pet_idle.act", 1.712247f)]
        public void Job34_PetPlayerScalesRoleRootMotion(string action, float rootY)
        {
            ResourceLoader loader = NewLoader();
            // A pet figure playing role actions.
            GameObject fig = Spawn("fig_pet");
            IMidActor pet = NewActor(fig, AvatarType.AvatarX52, ActionType.ActionX52Pet);
            ActionResource res = (ActionResource)loader.LoadResourceFromLocal(ActionsPath, action, typeof(ActionResource), false, out mError);
            // the root bone as a role's animation places it
            Transform root = fig.transform.FindChild("Bip01");
            // Places the root bone where a role's animation would put it, at y 1.712247.
            root.localPosition = new Vector3(0.2f, 1.712247f, 0.4f);
            pet.GetActionPlayer().GetActionChannel(1).SetAction(res, ActionPlayType.Loop);

            pet.LateUpdate(1f / 30);
            // The root's y becomes rootY, and its z scales by rootY / 1.712247. For ui_stand_01_m
            // that is 0.4 × 0.701334 / 1.712247 ≈ 0.1638; for pet_idle the ratio is 1 and z stays
            // 0.4.
            Assert.Equal(rootY, root.localPosition.y, 4);
            Assert.Equal(0.4f * rootY / 1.712247f, root.localPosition.z, 4);
            // the root bone's offset at SetAction moves the fig once, not every frame
            pet.LateUpdate(1f / 30);
            // After the second frame the figure itself sits at z 0.4, the root bone's z when
            // SetAction ran.
            Assert.Equal(0.4f, fig.transform.position.z, 4);
        }
    }

    // A strategy of a bundle tool: its flag in front, the bytes xor-ed.
    public class XorSecurity : BundleSecurityStrategy
    {
        public int SecurityFlag()
        {
            // The flag that Encryptiion writes in front and that the manager tests use to pick
            // this strategy.
            return 77;
        }

        public string SecurityStrategyName()
        {
            return "Xor_Test";
        }

        public byte[] Encryptiion(byte[] bytes)
        {
            // The flag goes in front as the four bytes BitConverter gives for 77 in machine byte
            // order, followed by each data byte xor-ed with one fixed byte.
            return BitConverter.GetBytes(77).Concat(bytes.Select(b => (byte)(b ^ 0x5a))).ToArray();
        }

        public byte[] Decryption(byte[] bytes)
        {
            // Skips the four flag bytes and xors again with the same byte, which undoes the xor.
            return bytes.Skip(4).Select(b => (byte)(b ^ 0x5a)).ToArray();
        }
    }
}
