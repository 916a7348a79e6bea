using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace X52Mobile.Tests
{
    // The scenes as example/X52Player composes them; frames are stepped without waiting.
    public abstract class PlayerTest : IDisposable
    {
        /// <summary>
        /// Built from X52Scenes.FindDataPath, so the test data is found whatever the working
        /// directory.
        /// </summary>
        protected static readonly string DataDir = Path.GetFullPath(Path.Combine(X52Scenes.FindDataPath(), "../../tests/X52Mobile.Tests/data"));
        protected readonly StringWriter Log = new StringWriter();
        /// <summary>
        /// Culture is captured at construction and put back in Dispose, so a test that changes it
        /// cannot affect later ones.
        /// </summary>
        readonly CultureInfo mCulture = CultureInfo.CurrentCulture;

        protected PlayerTest()
        {
            // a test starts as a new run of the program: its static loader and default resource table anew
            typeof(IxteTra.MidLayerTools).GetField("sResLoader", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(x52mobile.X52DefaultResInfos).GetField("sIns", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // A static dictionary of its own; clearing sIns leaves it filled, so it is cleared
            // here.
            x52mobile.X52DefaultResInfos.sBundleToRes.Clear();
            Host.Reset();
            // Host output goes to Log, which tests search with Log.ToString().
            Host.Out = Log;
            // Set for every test because LoadLocalBodyPart changes it for a moment.
            Application.dataPath = X52Scenes.FindDataPath();
            X52Scenes.Register("file://" + DataDir + "/");
        }

        public void Dispose()
        {
            Host.Quit();
            Host.Reset();
            Host.Out = Console.Out;
            CultureInfo.CurrentCulture = mCulture;
        }

        protected static string Url(string file)
        {
            return "file://" + Path.Combine(DataDir, file);
        }

        protected void Load(string scene)
        {
            Host.LoadScene(scene);
            Step(1);
        }

        protected void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Host.Step(1f / 30);
            }
        }

        // A native call as UnitySendMessage makes it, then a few frames.
        protected void Send(string method, string argument, int frames = 3)
        {
            Host.SendMessage("MsgDispatcher", method, argument);
            Step(frames);
        }

        protected static List<string> Native
        {
            get { return Host.NativeCalls; }
        }

        protected void StepUntil(Func<bool> done, int frames = 300)
        {
            // done is checked before each frame and once more after the loop, so a condition
            // already true steps no frame.
            for (int i = 0; i < frames && !done(); i++)
            {
                Step(1);
            }
            Assert.True(done());
        }

        // One native call line, as the Android stand-in keeps it.
        protected static string Call(string method, string msg, string p1, string p2)
        {
            // Call("m", "a", "b", "c") gives u3dScene.m("a", "b", "c").
            return "u3dScene." + method + "(\"" + msg + "\", \"" + p1 + "\", \"" + p2 + "\")";
        }

        // The native calls whose first argument is msg.
        protected static List<string> Said(string msg)
        {
            // A prefix match: Said("ab") also finds calls whose first argument is "abc".
            return Native.FindAll(l => l.Contains("(\"" + msg));
        }
    }
}
