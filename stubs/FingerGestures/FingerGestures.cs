// Stand-in for the FingerGestures plugin (third-party, not rebuilt): turns UnityEngine.Input's touches into finger and pinch gesture events.
using System.Collections.Generic;
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
    public delegate void FingerDownEventHandler(int fingerIndex, Vector2 fingerPos);
    public delegate void FingerUpEventHandler(int fingerIndex, Vector2 fingerPos, float timeHeldDown);
    public delegate void FingerMoveEventHandler(int fingerIndex, Vector2 fingerPos);
    public delegate void PinchEventHandler(Vector2 fingerPos1, Vector2 fingerPos2);
    public delegate void PinchMoveEventHandler(Vector2 fingerPos1, Vector2 fingerPos2, float delta);

    // Distance change (pixels) of two fingers down before a pinch begins.
    const float MinPinchDistance = 5f;

    public class Finger
    {
        public int Index { get; internal set; }
        public Vector2 Position { get; internal set; }
        public Vector2 StartPosition { get; internal set; }
        public Vector2 PreviousPosition { get; internal set; }
        public float StartTime { get; internal set; }
        public bool IsMoving { get; internal set; }
    }

    public interface IFingerList : IEnumerable<Finger>
    {
        Finger this[int index] { get; }
        int Count { get; }
    }

    class FingerList : List<Finger>, IFingerList
    {
    }

    static FingerDownEventHandler s_Down;
    static FingerUpEventHandler s_Up;
    static FingerMoveEventHandler s_MoveBegin, s_Move, s_MoveEnd;
    static PinchEventHandler s_PinchBegin, s_PinchEnd;
    static PinchMoveEventHandler s_PinchMove;
    static readonly FingerList s_Fingers = new FingerList();
    static FingerGestures s_Instance;
    static bool s_Pinching;
    static float s_PinchStartDistance;

    static FingerGestures()
    {
        Host.Resetting += Clear;
    }

    public static event FingerDownEventHandler OnFingerDown { add { s_Down += value; Ensure(); } remove { s_Down -= value; } }
    public static event FingerUpEventHandler OnFingerUp { add { s_Up += value; Ensure(); } remove { s_Up -= value; } }
    public static event FingerMoveEventHandler OnFingerMoveBegin { add { s_MoveBegin += value; Ensure(); } remove { s_MoveBegin -= value; } }
    public static event FingerMoveEventHandler OnFingerMove { add { s_Move += value; Ensure(); } remove { s_Move -= value; } }
    public static event FingerMoveEventHandler OnFingerMoveEnd { add { s_MoveEnd += value; Ensure(); } remove { s_MoveEnd -= value; } }
    public static event PinchEventHandler OnPinchBegin { add { s_PinchBegin += value; Ensure(); } remove { s_PinchBegin -= value; } }
    public static event PinchMoveEventHandler OnPinchMove { add { s_PinchMove += value; Ensure(); } remove { s_PinchMove -= value; } }
    public static event PinchEventHandler OnPinchEnd { add { s_PinchEnd += value; Ensure(); } remove { s_PinchEnd -= value; } }

    // The fingers touching the screen now.
    public static IFingerList Touches
    {
        get { return s_Fingers; }
    }

    // Like the plugin's singleton: one hidden object that outlives level loads.
    static void Ensure()
    {
        if (s_Instance == null)
        {
            GameObject go = new GameObject("FingerGestures");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            s_Instance = go.AddComponent<FingerGestures>();
        }
    }

    static void Clear()
    {
        s_Down = null;
        s_Up = null;
        s_MoveBegin = s_Move = s_MoveEnd = null;
        s_PinchBegin = s_PinchEnd = null;
        s_PinchMove = null;
        s_Fingers.Clear();
        s_Pinching = false;
        s_Instance = null;
    }

    void Update()
    {
        foreach (Touch t in Input.touches)
        {
            Finger f = s_Fingers.Find(x => x.Index == t.fingerId);
            if (f == null)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    continue;
                }
                f = new Finger { Index = t.fingerId, Position = t.position, StartPosition = t.position, PreviousPosition = t.position, StartTime = Time.time };
                s_Fingers.Add(f);
                if (s_Fingers.Count == 2)
                {
                    s_PinchStartDistance = Vector2.Distance(s_Fingers[0].Position, s_Fingers[1].Position);
                }
                if (s_Down != null)
                {
                    s_Down(f.Index, f.Position);
                }
                if (t.phase == TouchPhase.Began)
                {
                    continue;
                }
            }
            f.PreviousPosition = f.Position;
            f.Position = t.position;
            if (t.phase == TouchPhase.Moved)
            {
                if (!f.IsMoving)
                {
                    f.IsMoving = true;
                    if (s_MoveBegin != null)
                    {
                        s_MoveBegin(f.Index, f.PreviousPosition);
                    }
                }
                if (s_Move != null)
                {
                    s_Move(f.Index, f.Position);
                }
                continue;
            }
            if (f.IsMoving)
            {
                f.IsMoving = false;
                if (s_MoveEnd != null)
                {
                    s_MoveEnd(f.Index, f.Position);
                }
            }
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                int i = s_Fingers.IndexOf(f);
                if (s_Pinching && i < 2)
                {
                    s_Pinching = false;
                    if (s_PinchEnd != null)
                    {
                        s_PinchEnd(s_Fingers[0].Position, s_Fingers[1].Position);
                    }
                }
                s_Fingers.Remove(f);
                if (s_Up != null)
                {
                    s_Up(f.Index, f.Position, Time.time - f.StartTime);
                }
            }
        }
        UpdatePinch();
    }

    // Two fingers down: a pinch begins once their distance changed enough, then each change is a pinch move.
    static void UpdatePinch()
    {
        if (s_Fingers.Count < 2)
        {
            return;
        }
        Finger a = s_Fingers[0], b = s_Fingers[1];
        float dist = Vector2.Distance(a.Position, b.Position);
        if (!s_Pinching)
        {
            if (Mathf.Abs(dist - s_PinchStartDistance) >= MinPinchDistance)
            {
                s_Pinching = true;
                if (s_PinchBegin != null)
                {
                    s_PinchBegin(a.Position, b.Position);
                }
            }
            return;
        }
        float delta = dist - Vector2.Distance(a.PreviousPosition, b.PreviousPosition);
        if (delta != 0f && s_PinchMove != null)
        {
            s_PinchMove(a.Position, b.Position, delta);
        }
    }
}
