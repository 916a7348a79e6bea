/*
 * Checks the effect components of an adornment by wearing the effect on a spawned figure and
 * advancing frames. WearEffect loads the lib_fx effect resource from the bundle and spawns a
 * figure at (3, 0, 1). It makes the figure an actor, sets the effect as its back adornment and
 * returns the effect object found as the figure's child. It keeps the figure in mFig so a test can
 * turn it afterwards. Each test picks named parts with Part, runs frames with Step and checks
 * transforms, material values, particles or animation state, using Near for vectors within a
 * distance of 0.001.
 */
using IxteTra;
using UnityEngine;
using Xunit;

namespace X52Mobile.Tests
{
    // The effect components, in the effect lib_fx of data/lib/lib.assetbundle worn as an adornment:
    // loaded by the resource loader, instantiated and attached to the actor by AvatarX52.SetAdorment.
    public class ComponentTests : LibTest
    {
        /// <summary>
        /// This is one frame's length in seconds, used only to build expected values. The
        /// assertions take it that every stepped frame lasts Dt, so three frames make 0.1 seconds.
        /// </summary>
        const float Dt = 1f / 30;

        GameObject mFig;

        GameObject WearEffect()
        {
            string error;
            EffectRes res = (EffectRes)LoadBundle().LoadResourceFromLocal(Bundle, "lib_fx", typeof(EffectRes), false, out error);
            mFig = Spawn("fig_male");
            mFig.transform.position = new Vector3(3, 0, 1);
            NewActor(mFig, AvatarType.AvatarX52, ActionType.ActionX52Role).GetAvatar().SetAdorment(AdornmentType.Back, res);
            // The effect is looked up as a direct child of the figure, so SetAdorment must parent
            // it there. An inactive effect fails at this point, before any component check.
            GameObject fx = mFig.transform.FindChild("lib_fx").gameObject;
            Assert.True(fx.activeInHierarchy);
            return fx;
        }

        static GameObject Part(GameObject fx, string name)
        {
            // FindChild gives null for a missing part, so such a test fails with a null reference
            // rather than with an assertion message.
            return fx.transform.FindChild(name).gameObject;
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void Job26_QuadsTurnToCameraAndAnimateNodeColor()
        {
            GameObject camObj = new GameObject("cam");
            camObj.tag = "MainCamera";
            camObj.AddComponent<Camera>();
            camObj.transform.rotation = Quaternion.Euler(20, 40, 0);
            GameObject fx = WearEffect();
            Transform single = Part(fx, "quad_single").transform;
            Transform axis = Part(fx, "quad_axis").transform;
            Transform decal = Part(fx, "quad_decal").transform;
            // The figure is turned 90 degrees about y only after the effect is worn and its parts
            // are found. A quad that merely kept its parent's rotation would therefore fail the
            // camera and ground checks below.
            mFig.transform.rotation = Quaternion.Euler(0, 90, 0);
            Step(5);

            // BB_SINGLE: faces along the camera, at its place over the effect
            Assert.Null(single.parent);
            Near(camObj.transform.forward, single.forward);
            Near(camObj.transform.up, single.up);
            Near(fx.transform.position + new Vector3(0, 2, 0), single.position);
            // BB_AXIS: turns about its up axis until its face is square to the camera
            Assert.Equal(0f, Vector3.Dot(axis.right, camObj.transform.forward), 3);
            Near(Vector3.up, axis.up);
            // BB_DECAL: lies unrotated on the ground
            Near(Vector3.zero, decal.rotation.eulerAngles);
            Assert.Equal(0f, decal.position.y);

            SpeNodeQuad quad = single.GetComponent<SpeNodeQuad>();
            // The quad's material starts with the node color (1, 0.5, 0.25, 1). After NodeColor is
            // set, one frame must be enough for the component to copy the new value into the
            // material.
            Assert.Equal(new Vector4(1, 0.5f, 0.25f, 1), single.renderer.material.GetVector(SpeTreeNode.NODECOLOR_SHADERPROPERTY_NAME));
            quad.NodeColor = new Vector4(0, 1, 0, 0.5f);
            Step(1);
            Assert.Equal(quad.NodeColor, single.renderer.material.GetVector(SpeTreeNode.NODECOLOR_SHADERPROPERTY_NAME));
        }

        [Fact]
        public void Job27_MaterialTimeCtrlAdvancesScsTimeEachFrame()
        {
            GameObject glow = Part(WearEffect(), "glow");
            Step(3);
            Material timed = glow.renderer.material;
            // SCS_TIME starts from -1 and falls by Dt each frame, compared to 4 decimals. After 3
            // frames it is -(1 + 0.1) = -1.1, and after 5 it is about -1.1667. The material read
            // before the last two frames must still be the one being advanced.
            Assert.Equal(-(1 + 3 * Dt), timed.GetFloat("SCS_TIME"), 4);
            Step(2);
            Assert.Equal(-(1 + 5 * Dt), timed.GetFloat("SCS_TIME"), 4);
            // The plain child's shared material keeps SCS_TIME at 0, so only the timed renderer's
            // own material is advanced.
            Assert.Equal(0f, Part(glow, "glow_plain").renderer.sharedMaterial.GetFloat("SCS_TIME"));
        }

        [Fact]
        public void Job28_TwistAffectorTurnsParticlesAroundTwistAxis()
        {
            ParticleSystem ps = Part(WearEffect(), "twist").particleSystem;
            ParticleSystem.Particle p = new ParticleSystem.Particle();
            // The particle sits 0.5 above the xz plane at x = 2, so its distance from the centre
            // is the square root of 4.25, about 2.0616.
            p.position = new Vector3(2, 0.5f, 0);
            ps.SetParticles(new[] { p }, 1);
            Step(1);

            ParticleSystem.Particle[] now = new ParticleSystem.Particle[1];
            ps.GetParticles(now);
            // 3 radians a second over the distance from the centre, about the y axis; height and radius kept
            float a = 3 * Dt / new Vector3(2, 0.5f, 0).magnitude;
            // Worked: a = 0.1 / 2.0616, about 0.0485 radians, which gives roughly (1.9976, 0.5,
            // -0.0970). The negative z shows the turn runs from +x toward -z. The 3D distance, not
            // the horizontal radius 2, divides the rate.
            Near(new Vector3(2 * Mathf.Cos(a), 0.5f, -2 * Mathf.Sin(a)), now[0].position);
        }

        [Fact]
        public void Job29_AniDelayStartsAnimationAtDelayTime()
        {
            Animation anim = Part(WearEffect(), "wing").animation;
            Step(1);
            Assert.True(anim.IsPlaying("chibang_anm"));
            // One frame after wearing, the clip is already playing and its time reads exactly 0.4,
            // an exact float comparison with no tolerance.
            Assert.Equal(0.4f, anim["chibang_anm"].time);
        }
    }
}
