/*
 * Checks single rules, each in isolation. Dress rules cover task group states, base dress names,
 * which worn dress a new one replaces and default bundle path prefixes. Avatar rules cover the
 * up/down rules that decide which body part entries show, sock materials and heel lift, and the
 * body part index read from a name. Parsing rules cover bundle descriptions and action files. The
 * remaining tests cover action channel state naming, the resource cache's use counts and bundle
 * security chosen by flag. Body parts and actors are built in code through Part and LibTest's
 * NewActor rather than loaded, so each theory row sets up exactly the parts it needs. Shown reads
 * back which entries stay active after the avatar applies its rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using IxteTra;
using UnityEngine;
using x52mobile;
using Xunit;

namespace X52Mobile.Tests
{
    // The rules that the library and dress jobs rest on.
    public class RuleTests : LibTest
    {
        // ---- dress tasks

        [Theory]
        [InlineData("pending,pending", "pending")]
        [InlineData("loaded,pending", "loading")]
        [InlineData("done,loading", "loading")]
        [InlineData("loaded,done", "loaded")]
        [InlineData("done,done", "done")]
        public void DressTaskGroupStateFollowsItsTasks(string states, string expected)
        {
            X52DressTaskGroup group = new X52DressTaskGroup();
            // Only the tasks' states feed the group state.
            group.mTasks = states.Split(',').Select(s => new X52DressTask { mTaskState = s }).ToArray();
            // In these rows, all pending gives pending, all done gives done, loaded with done
            // gives loaded, and any mix with pending or loading gives loading.
            Assert.Equal(expected, group.GetTaskGroupState());
        }

        [Theory]
        [InlineData("ST060202.bpt", "file:///r/dress/ST060202.bpt.assetbundle", ".bpt", "ST060201.bpt", "file:///r/dress/ST060201.bpt.assetbundle")]
        [InlineData("ST060209.bpt", "file:///r/dress/ST060209.bpt.assetbundle", ".bpt", "ST060201.bpt", "file:///r/dress/ST060201.bpt.assetbundle")]
        [InlineData("ST060201.bpt", "file:///r/dress/ST060201.bpt.assetbundle", ".bpt", "", "")]
        [InlineData("ST060200.bpt", "file:///r/dress/ST060200.bpt.assetbundle", ".bpt", "", "")]
        [InlineData("SP01013.spe", "file:///r/suit/5003/SP01013.spe.assetbundle", ".spe", "SP01011.spe", "file:///r/suit/5001/SP01011.spe.assetbundle")]
        public void DressTaskBaseResourceIsDigitOneBeforeSuffix(string name, string bundle, string type, string baseName, string baseBundle)
        {
            X52DressTask task = new X52DressTask { mDressName = name, mBundlePath = bundle, mDressType = type };
            // The base swaps the digit before the suffix for 1 and keeps the folder, e.g.
            // ST060202.bpt becomes ST060201.bpt. A name already ending in 1 or 0 gets empty base
            // fields. In the .spe row the suit folder changes as well, from 5003 to 5001, along
            // with SP01013 becoming SP01011.
            X52DressTaskHelper.CkeckDressTaskBaseResource(task);
            Assert.Equal(baseName, task.mBaseDressName);
            Assert.Equal(baseBundle, task.mBaseBundlePath);
        }

        [Theory]
        [InlineData(".bpt", -1, false, "102005.bpt", "102001.bpt")]
        [InlineData(".bpt", -1, false, "102001.bpt", "")]
        [InlineData(".bpt", -1, false, "103001.bpt", "")]
        [InlineData(".bpt", -1, false, "HRInf03201", "")]
        [InlineData(".spe", 5, false, "SP_back_02.spe", "SP_back_01.spe")]
        [InlineData(".spe", 6, false, "SP_head_01.spe", "")]
        [InlineData(".spe", 3, true, "RG_02.spe", "RG_01.spe")]
        [InlineData(".spe", 4, true, "RG_02.spe", "")]
        public void DressTaskRemovesOtherDressAtItsPlace(string type, int pos, bool ring, string name, string removed)
        {
            IMidActor actor = NewActor(Spawn("fig_male"), AvatarType.AvatarX52, ActionType.ActionX52Role);
            // The actor wears 100001 and 102001, a back adornment SP_back_01 and ring slot 3; each
            // row names the dress a new one would replace, or empty.
            actor.GetAvatar().SetBodyPart(Part("0", "100001.bpt", "0.0.0"));
            actor.GetAvatar().SetBodyPart(Part("2", "102001.bpt", "0.0.0"));
            actor.GetAvatar().SetAdorment(AdornmentType.Back, new EffectResX52("SP_back_01.spe", "", new GameObject("back"), null, false, null));
            actor.GetAvatar().SetSpeRing(3, new EffectResX52("RG_01.spe", "", new GameObject("ring"), null, false, null));

            X52DressTask task = new X52DressTask { mActor = actor, mDressType = type, mAttachedPos = pos, mIsRing = ring, mDressName = name };
            // 102005 replaces 102001 in the same slot; 103001 finds nothing in slot 3; a name
            // without the digit pattern finds nothing. For .spe, position 5 finds the back
            // adornment and 6 finds none, and ring slot 3 finds RG_01 while slot 4 finds none.
            Assert.Equal(removed, task.GetMidActorRemovedDressName());
        }

        [Fact]
        public void DefaultBundlePathGetsStreamingAssetsPrefix()
        {
            X52DressTask task = new X52DressTask { mBundlePath = "default/art/a.assetbundle" };
            X52DressTaskHelper.FixDefaultResourceBundlePath(X52DefaultResInfos.GetIns(), task);
            Assert.Equal("file:///" + Application.dataPath + "/StreamingAssets/default/art/a.assetbundle", task.mBundlePath);

            task.mBundlePath = "file:///sd/art/a.assetbundle";
            X52DressTaskHelper.FixDefaultResourceBundlePath(X52DefaultResInfos.GetIns(), task);
            // A path that is already a file URL is left as it was.
            Assert.Equal("file:///sd/art/a.assetbundle", task.mBundlePath);
        }

        // Parts worn in order, "type:side.length.fatness ..." (0 skin, 4 body, 5 hand, 6 butt, 8 shoe, a arms, b legs),
        // and the entries shown. Up: body and hand share length 2 on a side, the outer one (fatness) wins, bare arms fill
        // in; down: butt and shoe share length 4 likewise, bare legs fill the gap between them.
        [Theory]
        [InlineData("0:0.0.0 0.1.0", "0:0.0 0.1")]
        [InlineData("4:0.0.0 1.1.0 2.1.0|a:1.0.0 1.1.0 2.0.0 2.1.0", "4:0.0 1.1 2.1|a:1.0 1.1 2.0 2.1")]
        [InlineData("a:1.0.0 1.1.0 2.0.0 2.1.0|4:0.0.0 1.2.0 2.2.0", "4:0.0 1.2 2.2|a:")]
        [InlineData("4:0.0.0 1.1.0 2.1.0|5:1.1.0 1.2.0 2.1.0 2.2.0|a:1.0.0 1.1.0", "4:0.0 1.1 2.1|5:1.1 2.1|a:")]
        [InlineData("4:0.0.0 1.1.0 1.2.0 2.1.0 2.2.0|5:1.1.1 2.1.1", "4:0.0 1.1 2.1|5:1.1 2.1")]
        [InlineData("6:0.0.0 1.2.0 2.2.0|8:0.0.0 1.1.0 2.1.0|b:1.0.0 1.1.0 1.2.0 1.3.0 2.1.0 2.2.0", "6:0.0 1.2 2.2|8:0.0 1.1 2.1|b:1.1 1.2 2.1 2.2")]
        [InlineData("6:0.0.0 1.3.0 2.3.0|8:0.0.0 1.1.0 1.2.0 2.1.0 2.2.0|b:1.0.0 1.1.0", "6:0.0 1.3 2.3|8:0.0 1.1 2.1|b:")]
        [InlineData("6:0.0.0 1.2.0 1.3.0 2.2.0 2.3.0|8:0.0.0 1.1.1 1.2.1 2.1.1 2.2.1", "6:0.0 1.2 2.2|8:0.0 1.2 2.2")]
        [InlineData("8:0.0.0 1.1.0 2.1.0|b:1.0.0 1.1.0 1.2.0 1.3.0", "8:0.0 1.1 2.1|b:1.0 1.1 1.2")]
        [InlineData("b:1.0.0 1.1.0|6:0.0.0 1.4.0 2.4.0", "6:0.0 1.4 2.4|b:")]
        [InlineData("4:0.0.0 1.2.0 2.2.0|5:1.1.0 2.1.0 2.2.0", "4:0.0 1.2 2.2|5:1.1 2.2")]
        public void AvatarShowsEntriesByUpAndDownLogic(string parts, string shown)
        {
            IMidActor actor = NewActor(Spawn("fig_male"), AvatarType.AvatarX52, ActionType.ActionX52Role);
            foreach (string p in parts.Split('|'))
            {
                string[] kv = p.Split(':');
                // Each part is named 10<type>001.bpt, so its slot follows from the type character.
                // Parts are worn in the listed order, so the result depends on order: arms worn
                // before a length-2 body end with none of their entries showing.
                actor.GetAvatar().SetBodyPart(Part(kv[0], "10" + kv[0] + "001.bpt", kv[1]));
            }
            // the entries whose meshes show, "side.length", of each type that the expectation names
            IBodyPart[] worn = actor.GetAvatar().GetBodyParts();
            // A type's position in "012345678ab" is its slot in GetBodyParts: digits map to
            // themselves, a to 9 and b to 10, the same indices getBodyPartIndexByName gives.
            string actual = string.Join("|", shown.Split('|').Select(s => s.Split(':')[0]).Select(t => t + ":" + Shown(worn["012345678ab".IndexOf(t)])));
            Assert.Equal(shown, actual);
        }

        static string Shown(IBodyPart part)
        {
            // Lists "side.length" for each entry whose first character's object is active, in
            // entry order; gives an empty string when none show.
            return string.Join(" ", ((BodyPartImpl)part).AllEntries.Where(e => e.Chrs[0].mGameObj.activeSelf).Select(e => e.side + "." + e.length));
        }

        [Fact]
        public void RandomStringsDifferWithinOneSecond()
        {
            // Two 16-character strings from back-to-back calls must differ.
            Assert.NotEqual(ResourceMngTools.RandomString(16), ResourceMngTools.RandomString(16));
        }

        [Fact]
        public void SockReplacesStockingMaterialsAndShoeHeelLiftsActor()
        {
            GameObject fig = Spawn("fig_male");
            IMidActor actor = NewActor(fig, AvatarType.AvatarX52, ActionType.ActionX52Role);
            BodyPartResImpl legs = Part("b", "10b001.bpt", "1.0.0");
            // The legs' single entry gets three child meshes, each with a material named after it.
            GameObject chr = legs.Org.AllEntries[0].Chrs[0].mGameObj;
            foreach (string mat in new[] { "leg_stocking_a", "bb7001_mat", "leg_skin" })
            {
                GameObject mesh = new GameObject(mat);
                mesh.transform.parent = chr.transform;
                mesh.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse")) { name = mat };
            }
            BodyPartResImpl sock = new BodyPartResImpl("107001.bpt", "", null, "7", 0);
            // The sock part sits in slot 7 and carries one SockingEntry with its own material.
            sock.Org.AddBodyPareEntry(new SockingEntry(new Material(Shader.Find("Diffuse")) { name = "sock" }));

            actor.GetAvatar().SetBodyPart(legs);
            // The shoe is built with 3 as its last argument, which the lift check below multiplies
            // by 0.07.
            actor.GetAvatar().SetBodyPart(new BodyPartResImpl("108001.bpt", "", null, "8", 3));
            actor.GetAvatar().SetBodyPart(sock);

            Material worn = ((SockingEntry)((BodyPartImpl)actor.GetAvatar().GetBodyParts()[7]).AllEntries[0]).StockMaterial;
            SkinnedMeshRenderer[] smrs = BodyPartMngTools.FindAllChrsRenderer((BodyPartImpl)actor.GetAvatar().GetBodyParts()[10], false);
            // The sock's material replaces the first two of the legs' materials, while leg_skin
            // keeps its own.
            Assert.Equal(new[] { worn, worn }, smrs.Take(2).Select(r => r.sharedMaterial));
            Assert.Equal("leg_skin", smrs[2].sharedMaterial.name);

            actor.LateUpdate(1f / 30);
            // After LateUpdate the figure is raised by 3 × 0.07 = 0.21.
            Assert.Equal(3 * 0.07f, fig.transform.position.y, 4);
        }

        // A body part made in code: entries "side.length.fatness", each with one mesh object.
        static BodyPartResImpl Part(string type, string name, string entries)
        {
            // The part is empty until entries are added; name gives its slot, and type is the type
            // character.
            BodyPartResImpl res = new BodyPartResImpl(name, "", null, type, 0);
            foreach (string e in entries.Split(' '))
            {
                // "side.length.fatness" parses to three ints in that order, e.g. "1.2.0" is side
                // 1, length 2, fatness 0; a non-number throws from int.Parse.
                int[] v = e.Split('.').Select(int.Parse).ToArray();
                // Each entry gets one fresh object, named after the part and the entry, and no
                // skins, so Shown can read its active state.
                BodyPartChr chr = new BodyPartChr { mGameObj = new GameObject(name + "_" + e), mSkins = new SkinnedMeshInfo[0] };
                res.Org.AddBodyPareEntry(new BodyPartEntry(new List<BodyPartChr> { chr }, v[0], v[1], v[2]));
            }
            return res;
        }

        [Theory]
        [InlineData("102001.bpt", 2)]
        [InlineData("10a001.bpt", 9)]
        [InlineData("11b001.bpt", 10)]
        [InlineData("109701.bpt", 7)]
        [InlineData("109a01.bpt", 9)]
        [InlineData("HRInf03201", -1)]
        [InlineData("", -1)]
        public void BodyPartIndexComesFromNameDigit(string name, int index)
        {
            // In these rows the slot comes from the third character, or from the fourth when the
            // third is 9, with a as 9 and b as 10; e.g. 109701 gives 7 and 109a01 gives 9. Names
            // without the pattern, including the empty name, give -1.
            Assert.Equal(index, MidLayerTools.getBodyPartIndexByName(name));
        }

        // ---- bundle item infos, materials, action files

        const string Desc = "<BundleDesc>"
            + "<ItemInfo Name='m_ext' Path='Assets/m_ext.mat' Type='Resource_Material'>"
            + "<MatInfo MatName='m_ext' MatPath='Assets/m_ext.mat' OwnerName='' Index='0' ShaderName='X52/Skin' ShaderPath='Assets/s/skin.shader'>"
            + "<Params Texture='_MainTex' Path='Assets/t/skin_d.png'/><Params Texture='_Mask' Path=''/><Params Texture='_Bump' Path='Assets/t/local_n.tga'/></MatInfo>"
            + "<Externs Path='Assets/s/skin.shader' Bundle='shaders.assetbundle-skin'/><Externs Path='Assets/t/skin_d.png' Bundle='tex.assetbundle-skin_d'/></ItemInfo>"
            + "<ItemInfo Name='m_loc' Path='Assets/m_loc.mat' Type='Resource_Material'>"
            + "<MatInfo MatName='m_loc' MatPath='Assets/m_loc.mat' OwnerName='' Index='0' ShaderName='X52/Cloth' ShaderPath='Assets/s/cloth.shader'/></ItemInfo>"
            + "<ItemInfo Name='mesh' Path='Assets/mesh.fbx' Type='Resource_SkinnedMesh'>"
            + "<MatInfo MatName='m_b' MatPath='Assets/m_b.mat' OwnerName='body' Index='1' ShaderName='X52/Skin' ShaderPath=''/>"
            + "<MatInfo MatName='m_a' MatPath='Assets/m_a.mat' OwnerName='body' Index='0' ShaderName='X52/Skin' ShaderPath=''/>"
            + "<Externs Path='Assets/m_b.mat' Bundle='mats.assetbundle-m_b'/>"
            + "<UserData Key='Bone-body-body' Value='Bip01 Spine'/><UserData Key='Bone-body-body' Value='Bip01 Head'/>"
            + "<UserData Key='RootBone-body' Value='Bip01 Spine'/></ItemInfo>"
            + "</BundleDesc>";

        [Theory]
        [InlineData("m_ext", true, "skin|X52/Skin|shaders.assetbundle", "_MainTex=skin_d@tex.assetbundle;-;_Bump=local_n@")]
        [InlineData("m_loc", true, "X52/Cloth|X52/Cloth|", "")]
        [InlineData("m_none", false, "", "")]
        public void MaterialDescTakesShaderAndTexturesFromExterns(string name, bool found, string shader, string textures)
        {
            BundleDesc desc = BundleDesc.Create();
            desc.DescXml = Desc;
            ParsedMaterialDesc mat = new ParsedMaterialDesc(name);
            // m_none is not in the description, so loading fails and leaves no shader or texture
            // descs.
            Assert.Equal(found, mat.LoadMaterialExternInfo(desc));
            ParsedShaderDesc s = mat.mShaderDesc;
            // m_ext's shader extern "shaders.assetbundle-skin" splits into the bundle,
            // shaders.assetbundle, and the resource, skin; m_loc has no extern, so its ShaderName
            // serves as the resource name and the bundle stays empty.
            Assert.Equal(shader, s == null ? "" : s.mResourceName + "|" + s.mU3DShaderID + "|" + s.mBundlePath);
            // _MainTex takes its bundle from the externs; _Mask, with an empty path, leaves a null
            // slot shown as "-"; _Bump, with no extern, keeps an empty bundle. m_loc has no
            // texture params, so its list reads empty.
            Assert.Equal(textures, mat.mTextureDescs == null ? "" : string.Join(";",
                mat.mTextureDescs.Select(t => t == null ? "-" : t.mTextureUsage + "=" + t.mResourceName + "@" + t.mBundlePath)));
        }

        [Fact]
        public void MeshItemInfoSortsMaterialsAndMarksRootBone()
        {
            ParsedFBXDesc fbx = new ParsedFBXDesc("mesh");
            // Item 2 of the parsed description is the mesh item.
            Assert.True(fbx.LoadFBXExternInfo(BundleDescHelper.LoadFromXML(Desc)[2]));
            // Materials come back sorted by Index, so m_a at 0 comes before m_b at 1 although it
            // is listed after. m_a has no extern and is marked local; m_b takes the bundle part of
            // its extern.
            Assert.Equal(new[] { "0 m_a local ", "1 m_b mats.assetbundle" },
                fbx.mMeshMaterialDescs.Select(m => m.mIndex + " " + m.mMatDesc.mResourceName + " " + (m.mLocal ? "local " : m.mMatDesc.mBundlePath)));
            // Each Bone-body-body value becomes a bone of the skinned mesh body, in file order,
            // and the one named by RootBone-body is flagged as root.
            Assert.Equal(new[] { "body Bip01 Spine root", "body Bip01 Head " },
                fbx.mBoneDescs.Select(b => b.mSkinnedMeshName + " " + b.mBoneName + " " + (b.mRoot ? "root" : "")));
        }

        [Theory]
        [InlineData("<X52ActionResource><Action Name='dance_ROOT' Path='a/dance_root.anim'/><Action Name='dance' Path='a/dance.anim'/>"
            + "<ExclusiveRootBone Name='Bip01 Spine1'/><ExclusiveRootBone Name='Bip01 Neck'/></X52ActionResource>", "dance", "dance_ROOT", "Bip01 Spine1,Bip01 Neck")]
        [InlineData("<X52ActionResource><Action Name='pet_idle' Path='a/pet_idle.anim'/></X52ActionResource>", "pet_idle", null, null)]
        public void ActionFileSplitsRootMotionAndExclusiveBones(string xml, string action, string root, string exclusive)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The action named with _ROOT becomes the root motion and the other becomes the action
            // data; exclusive bones keep their file order. A file with one action and no exclusive
            // bones leaves both null.
            ACTFileInfoX52 info = new ACTFileInfoX52(doc);
            Assert.Equal(action, info.mActionDataInfo.mName);
            Assert.Equal(root, info.mRootMotionInfo == null ? null : info.mRootMotionInfo.mName);
            Assert.Equal(exclusive, info.mExculsiveNames == null ? null : string.Join(",", info.mExculsiveNames));
        }

        [Fact]
        public void ChannelKeepsTwoNamedStatesAndActionsStayReplayable()
        {
            GameObject fig = Spawn("fig_male");
            IActionChannel channel = NewActor(fig, AvatarType.AvatarX52, ActionType.ActionX52Role).GetActionPlayer().GetActionChannel(1);
            // Each action holds a null clip first and a clip of length i + 1 second, so the
            // lengths run from 1 to 4.
            ActionResourceX52[] acts = Enumerable.Range(0, 4).Select(i => new ActionResourceX52("act" + i,
                new[] { null, new AnimationClip { name = "clip" + i, length = i + 1 } }, null)).ToArray();
            foreach (ActionResourceX52 a in acts)
            {
                channel.SetAction(a, ActionPlayType.Loop);
            }
            Step(1);
            // state names cycle channel_1_0, _1, _2; the oldest of three is removed
            Assert.Null(fig.animation["channel_1_1"]);
            // The third action's state stays, with its length of 3.
            Assert.Equal(3f, fig.animation["channel_1_2"].length);
            Assert.True(fig.animation.IsPlaying("channel_1_0"));
            // The fourth action plays in the reused channel_1_0 state.
            Assert.Equal(4f, channel.GetCurrentAnimLength());

            // An action used earlier can be set again and plays with its own name and length.
            channel.SetAction(acts[0], ActionPlayType.Loop);
            Step(1);
            Assert.Equal("act0", channel.GetCurrentAnimName());
            Assert.Equal(1f, channel.GetCurrentAnimLength());
        }

        // ---- resource cache

        class Res : IMidLayerObj
        {
            /// <summary>
            /// Counts Release calls, so tests see when and how often the cache frees an object.
            /// </summary>
            public int Released;

            public void Release()
            {
                Released++;
            }
        }

        [Fact]
        public void CacheReleasesOnLastUse()
        {
            Res res = new Res();
            // Keys differ from those of other tests because the cache is reached only through
            // static calls.
            ResourceCache.AddResource("rule_a", res, ResourceCache.ADDCACHE_OP.ADD_AND_USE);
            // A second add under the same key keeps the first object.
            ResourceCache.AddResource("rule_a", new Res(), ResourceCache.ADDCACHE_OP.ADD_AND_USE);
            Assert.Same(res, ResourceCache.UseCachedResource("rule_a").GetResourceObj<Res>());
            Assert.Equal(ResourceCache.UNUSED_RESULT.STILL_USED, ResourceCache.UnUseCachedResource("rule_a", true));
            Assert.Equal(ResourceCache.UNUSED_RESULT.STILL_USED, ResourceCache.UnUseCachedResource("rule_a", true));
            Assert.Equal(0, res.Released);
            // Three uses in all come from the two ADD_AND_USE adds and the Use, so only the third
            // UnUse returns DEL_RES and releases the object, exactly once.
            Assert.Equal(ResourceCache.UNUSED_RESULT.DEL_RES, ResourceCache.UnUseCachedResource("rule_a", true));
            Assert.Equal(1, res.Released);
            Assert.False(ResourceCache.IsResourceCached("rule_a"));
            // Once deleted, the key is gone and UnUse reports NOT_CACHED.
            Assert.Equal(ResourceCache.UNUSED_RESULT.NOT_CACHED, ResourceCache.UnUseCachedResource("rule_a", true));
        }

        [Fact]
        public void CacheOnlyAddAndFindKeepNoUseUntilReleaseAll()
        {
            Res res = new Res();
            Res other = new Res();
            ResourceCache.AddResource("rule_b", res, ResourceCache.ADDCACHE_OP.ONLY_ADD_TO_CACHE);
            ResourceCache.AddResource("rule_c", other, ResourceCache.ADDCACHE_OP.ADD_AND_USE);
            Assert.Same(res, ResourceCache.FindCachedObj<Res>("rule_b"));
            Assert.Null(ResourceCache.FindCachedObj<Res>("rule_none"));
            // ONLY_ADD_TO_CACHE adds without a use, so UnUse with false returns UNUSED and leaves
            // the entry cached.
            Assert.Equal(ResourceCache.UNUSED_RESULT.UNUSED, ResourceCache.UnUseCachedResource("rule_b", false));
            Assert.True(ResourceCache.IsResourceCached("rule_b"));

            ResourceCache.ReleaseAllResource();
            // ReleaseAllResource releases every entry once, whether it was in use or not.
            Assert.Equal(new[] { 1, 1 }, new[] { res.Released, other.Released });
            Assert.False(ResourceCache.IsResourceCached("rule_c"));
        }

        // ---- bundle security

        [Fact]
        public void SecurityRoundTripPicksStrategyByFlag()
        {
            BundleSecurityManager mgr = BundleSecurityManager.Instance();
            mgr.Register(new XorSecurity());
            byte[] data = { 1, 2, 3, 4, 5 };
            // Flag 77 selects the XorSecurity strategy registered above.
            byte[] sealedBytes = mgr.Encryptiion(data, 77);
            Assert.Equal(77, BitConverter.ToInt32(sealedBytes, 0));
            Assert.NotEqual(data, sealedBytes.Skip(4));
            // The flag reads back from the first four bytes, the rest differ from the data, and
            // Decryption picks the strategy by that flag to restore the data.
            Assert.Equal(data, mgr.Decryption(sealedBytes));

            // An unregistered flag returns the very same array unchanged and logs a not-found
            // error naming the flag.
            Assert.Same(data, mgr.Encryptiion(data, 12345));
            Assert.Contains("error: Security Flag#12345 Not Found", Log.ToString());
        }
    }
}
