// Stand-in for the Unity player loop and its host (host engine, not rebuilt): Host (scenes, frames, messages from the native side, devices), Time, Application, Debug, Screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static List<GameObject> s_Loading = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        static string s_PendingLevel;
        internal static double s_Time;
        internal static bool Composing;
        internal static bool LoadingAssets;
        internal static event Action Resetting;

        public static TextWriter Out = Console.Out;
        public static List<string> NativeCalls = new List<string>();

        public static void RegisterScene(string name, Action compose)
        {
            s_Scenes[name] = compose;
        }

        public static void LoadScene(string name)
        {
            if (!s_Scenes.ContainsKey(name))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            DestroyRoots(false);
            Application.loadedLevelName = name;
            s_Loading = new List<GameObject>();
            Composing = true;
            try
            {
                s_Scenes[name]();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Composing = false;
            }
            foreach (GameObject go in s_Loading)
            {
                go.m_Deferred = false;
            }
            foreach (GameObject go in s_Loading)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        mb.Refresh();
                    }
                }
            }
            s_Loading.Clear();
        }

        internal static void LoadLevelAtEndOfFrame(string name)
        {
            s_PendingLevel = name;
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            s_Time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour mb in live)
            {
                if (mb.m_Live && !mb.m_Started)
                {
                    mb.m_Started = true;
                    Invoke(mb, "Start", null, false);
                }
            }
            Run(live, "Update");
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Owner.m_Destroyed)
                {
                    s_Coroutines.Remove(c);
                }
                else if (!c.m_Done && s_Coroutines.Contains(c) && c.Ready)
                {
                    c.m_Wait = null;
                    c.Step();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
            Run(live, "LateUpdate");
            GUI.BeginPass();
            Run(live, "OnGUI");
            GUI.EndPass();
            foreach (KeyValuePair<Object, double> p in s_PendingDestroy.ToArray())
            {
                if (p.Value <= s_Time + 1e-6)
                {
                    s_PendingDestroy.Remove(p);
                    if (p.Key != null)
                    {
                        p.Key.DestroyNow(true);
                    }
                }
            }
            if (s_PendingLevel != null)
            {
                string level = s_PendingLevel;
                s_PendingLevel = null;
                LoadScene(level);
            }
        }

        static void Run(List<MonoBehaviour> live, string method)
        {
            foreach (MonoBehaviour mb in live)
            {
                if (mb.m_Live && mb.m_Started)
                {
                    Invoke(mb, method, null, false);
                }
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                go.DestroyNow(false);
            }
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_PendingLevel = null;
            Application.s_LogCallback = null;
            Application.loadedLevelName = "";
            Application.targetFrameRate = 30;
            s_Time = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.Reset();
            GUI.Reset();
            NativeCalls.Clear();
            Shader.ResetLoaded();
            RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
            RenderTexture.active = null;
            if (Resetting != null)
            {
                Resetting();
            }
        }

        public static void SendMessage(string objectName, string method, string argument)
        {
            GameObject go = GameObject.Find(objectName);
            if (go == null)
            {
                Debug.LogWarning("SendMessage: object " + objectName + " not found!");
                return;
            }
            go.SendMessage(method, argument);
        }

        public static void Click(string label)
        {
            GUI.s_Clicks.Add(label);
        }

        public static void Touch(int fingerId, TouchPhase phase, Vector2 position)
        {
            Input.Feed(fingerId, phase, position);
        }

        public static void SetAcceleration(Vector3 acceleration)
        {
            Input.acceleration = acceleration;
        }

        public static void Quit()
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb.m_Live)
                {
                    Invoke(mb, "OnApplicationQuit", null, false);
                }
            }
            // then the player tears the scene down: OnDisable and OnDestroy
            DestroyRoots(true);
        }

        // The behaviours of the scene that get callbacks now, in creation order.
        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects())
            {
                foreach (Component c in go.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_Live)
                    {
                        live.Add(mb);
                    }
                }
            }
            return live;
        }

        // Destroys the scene's root objects with their callbacks; those kept by DontDestroyOnLoad too when all.
        static void DestroyRoots(bool all)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!go.m_Destroyed && go.transform.parent == null && (all || !go.m_DontDestroy))
                {
                    go.DestroyNow(true);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
            if (Composing)
            {
                s_Loading.Add(go);
            }
        }

        internal static void Unregister(GameObject go)
        {
            s_Objects.Remove(go);
        }

        // Scene objects (not assets) alive now, in creation order.
        internal static List<GameObject> SceneObjects()
        {
            return s_Objects.FindAll(go => !go.m_Asset && !go.m_Destroyed);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, s_Time + delay));
        }

        internal static void StartCoroutine(Coroutine c)
        {
            c.Step();
            if (!c.m_Done)
            {
                s_Coroutines.Add(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, string method, System.Collections.IEnumerator routine = null)
        {
            s_Coroutines.RemoveAll(c => c.m_Owner == (object)owner && (routine != null ? c.m_Routine == routine : method == null || c.m_Method == method));
        }

        // A behaviour's method of that name, private and inherited ones too, with at most one parameter.
        internal static MethodInfo FindMethod(Type type, string name, int maxParams)
        {
            string key = type.FullName + ":" + name + ":" + maxParams;
            MethodInfo found;
            if (s_Methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= maxParams && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_Methods[key] = found;
            return found;
        }

        // Calls a message method; an exception is logged and the loop goes on. False when there is no such method.
        internal static bool Invoke(MonoBehaviour mb, string method, object value, bool withValue)
        {
            MethodInfo m = FindMethod(mb.GetType(), method, withValue ? 1 : 0);
            if (m == null)
            {
                return false;
            }
            try
            {
                object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
                m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get { return (float)Host.s_Time; } }
        /// <summary>
        /// This returns the same simulated clock as time, which advances only by the frame times
        /// passed to Host.Step. In Unity it is wall-clock time since startup and keeps running
        /// while a frame takes long.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)Host.s_Time; } }
        public static int frameCount { get; internal set; }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback s_LogCallback;

        // As Unity 4: one handler; registering replaces the previous one.
        public static void RegisterLogCallback(LogCallback handler)
        {
            s_LogCallback = handler;
        }

        public static void LoadLevel(string name)
        {
            Host.LoadLevelAtEndOfFrame(name);
        }

        public static string loadedLevelName { get; internal set; }
        /// <summary>
        /// This is always LinuxPlayer in this stub, whatever machine runs it, unlike Unity, which
        /// reports the actual player or editor platform.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// This can be set here and stays null until it is, unlike Unity, where it is read-only and
        /// filled in by the player.
        /// </summary>
        public static string dataPath { get; set; }
        /// <summary>
        /// The value is only stored: frame times come from the deltaTime passed to Host.Step, so it
        /// paces nothing. Unity uses it to cap the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = 30;
        /// <summary>
        /// This is always true in this stub, unlike Unity, where it is false in the editor outside
        /// play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message, ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
        public static void LogError(object message) { Write(LogType.Error, message, ""); }
        public static void LogException(Exception e)
        {
            // The script frames only: the trace stops where the player loop's call into the script begins.
            string trace = e.StackTrace ?? "";
            foreach (string loop in new string[] { "   at InvokeStub_", "   at System.Reflection.", "   at UnityEngine.Coroutine.Step" })
            {
                int cut = trace.IndexOf(loop, StringComparison.Ordinal);
                trace = cut >= 0 ? trace.Substring(0, cut) : trace;
            }
            Write(LogType.Exception, e.GetType().Name + ": " + e.Message, trace.TrimEnd());
        }


        static bool s_InCallback;

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "log" : type == LogType.Warning ? "warning" : type == LogType.Exception ? "exception" : "error";
            Host.Out.WriteLine(prefix + ": " + text);
            Application.LogCallback cb = Application.s_LogCallback;
            if (cb != null && !s_InCallback)
            {
                s_InCallback = true;
                try
                {
                    cb(text, stackTrace, type);
                }
                finally
                {
                    s_InCallback = false;
                }
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1280 by 720 in this stub, unlike Unity, which reports the current
        /// screen or window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }
}
