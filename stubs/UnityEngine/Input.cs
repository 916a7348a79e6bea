// Stand-in for Unity's UnityEngine.Input and Touch (host device, not rebuilt): the touch screen and accelerometer as the host feeds them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    /// <summary>
    /// This Touch has only fingerId, position, deltaPosition and phase, unlike Unity's Touch, which
    /// also has deltaTime and tapCount.
    /// </summary>
    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public static class Input
    {
        static readonly List<Touch> s_Touches = new List<Touch>();
        static readonly List<Touch> s_Fed = new List<Touch>();

        public static Vector3 acceleration { get; internal set; }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }

        internal static void Feed(int fingerId, TouchPhase phase, Vector2 position)
        {
            s_Fed.Add(new Touch { fingerId = fingerId, phase = phase, position = position });
        }

        // The touches of the new frame: fingers fed since the last frame, the others that stay down are Stationary.
        internal static void BeginFrame()
        {
            s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < s_Touches.Count; i++)
            {
                Touch t = s_Touches[i];
                t.phase = TouchPhase.Stationary;
                t.deltaPosition = Vector2.zero;
                s_Touches[i] = t;
            }
            foreach (Touch f in s_Fed)
            {
                int i = s_Touches.FindIndex(t => t.fingerId == f.fingerId);
                Touch t = f;
                if (i < 0)
                {
                    s_Touches.Add(t);
                }
                else
                {
                    t.deltaPosition = f.position - s_Touches[i].position;
                    s_Touches[i] = t;
                }
            }
            s_Fed.Clear();
        }

        internal static void Reset()
        {
            s_Touches.Clear();
            s_Fed.Clear();
            acceleration = Vector3.zero;
        }
    }
}
