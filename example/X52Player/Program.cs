// The start: what the Unity player and the Android app do around the project's scenes.
// Sets the data path, loads the first scene and runs frames in real time; each line of standard
// input is one native call or device event, applied before the next frame.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// Main parses its options, registers and loads the first scene, then runs one fixed step per
/// frame, taking at most one input line per frame. It returns 0 after "quit", or once standard
/// input has ended and any pending wait has passed.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "scene_entry";
        string resUrl = null;
        // The flag is looked for anywhere in args, apart from the option loop below.
        bool forceGC = Array.IndexOf(args, "--force-gc") >= 0;
        // The bound i + 1 < args.Length means an option given as the last argument, with no value
        // after it, is ignored. The ++i in the body consumes the value: for { "--scene", "test" },
        // i becomes 1 there and the loop then ends at 2.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--scene")
            {
                scene = args[++i];
            }
            else if (args[i] == "--res-url")
            {
                resUrl = args[++i];
            }
        }

        Application.dataPath = X52Scenes.FindDataPath();
        X52Scenes.Register(resUrl, forceGC);
        Host.LoadScene(scene);

        // Console.ReadLine blocks, so a background thread reads the lines and queues them, and
        // frames keep running while no input comes. CompleteAdding at end of input makes
        // IsCompleted true once the queue is drained. IsBackground lets the process exit after the
        // loop breaks even if the reader is still blocked.
        BlockingCollection<string> input = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                input.Add(line);
            }
            input.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double gameTime = 0;
        double waitUntil = 0;
        while (true)
        {
            // The step is read again each frame, so a change to targetFrameRate takes effect on
            // the next frame. A rate of zero or less gives 30, so the step is 1/30 s; a rate of 60
            // gives about 0.0167 s.
            float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
            string level = Application.loadedLevelName;
            Host.Step(dt);
            gameTime += dt;
            // Sleeps until wall-clock time reaches game time. At 30 fps, after three frames
            // gameTime is 0.1, so the sleep is 100 ms minus the time already elapsed. When frames
            // run late, the sleep is skipped and no steps are dropped to catch up.
            int sleep = (int)(gameTime * 1000 - clock.ElapsedMilliseconds);
            if (sleep > 0)
            {
                Thread.Sleep(sleep);
            }

            // a level loaded at the end of this frame starts in the next one before the native side goes on
            string line;
            // A line is held back while a wait is pending, so frames keep running until game time
            // reaches waitUntil.
            if (level != Application.loadedLevelName || gameTime < waitUntil || !input.TryTake(out line))
            {
                // The loop ends only when no wait is pending and the queue is both closed and
                // empty.
                if (gameTime >= waitUntil && input.IsCompleted)
                {
                    break;
                }
                continue;
            }
            // At most three parts: the command, its first argument, and the untouched rest. "touch
            // 0 began 10,20" gives "touch", "0" and "began 10,20".
            string[] parts = line.Trim().Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                continue;
            }
            if (parts[0] == "quit")
            {
                break;
            }
            try
            {
                if (parts[0] == "wait")
                {
                    // The wait is in seconds of game time: "wait 1.5" at a game time of 2 holds
                    // later lines until 3.5.
                    waitUntil = gameTime + double.Parse(parts[1], CultureInfo.InvariantCulture);
                }
                else if (parts[0] == "click")
                {
                    // The whole text after "click " is taken, so a name with spaces is kept. A
                    // bare "click" makes Substring throw ArgumentOutOfRangeException, an
                    // ArgumentException, which is reported below.
                    Host.Click(line.Trim().Substring(6).Trim());
                }
                else if (parts[0] == "touch")
                {
                    string[] rest = parts[2].Split(' ');
                    TouchPhase phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), rest[0], true);
                    float[] p = Numbers(rest[1]);
                    Host.Touch(int.Parse(parts[1]), phase, new Vector2(p[0], p[1]));
                }
                else if (parts[0] == "accel")
                {
                    float[] a = Numbers(parts[1]);
                    Host.SetAcceleration(new Vector3(a[0], a[1], a[2]));
                }
                else if (parts.Length >= 2)
                {
                    // Any other line of two or more words goes to SendMessage as a target, a
                    // method and an optional argument, which is empty when missing.
                    Host.SendMessage(parts[0], parts[1], parts.Length > 2 ? parts[2] : "");
                }
                else
                {
                    Console.Error.WriteLine("bad line: " + line);
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.Error.WriteLine("bad line: " + line);
            }
        }
        Host.Quit();
        return 0;
    }

    /// <summary>
    /// Parses comma-separated floats with the invariant culture: "1.5,2" gives [1.5, 2]. The count
    /// is not checked, so too few values make the caller's indexing throw IndexOutOfRangeException,
    /// which is caught as a bad line.
    /// </summary>
    static float[] Numbers(string csv)
    {
        string[] s = csv.Split(',');
        float[] f = new float[s.Length];
        for (int i = 0; i < s.Length; i++)
        {
            f[i] = float.Parse(s[i], CultureInfo.InvariantCulture);
        }
        return f;
    }
}
