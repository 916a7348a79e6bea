// Stand-in for Unity's UnityEngine.MonoBehaviour, ScriptableObject and the coroutine types (host engine, not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Live, m_Started;

        // Awake when first active in a loaded scene, then OnEnable / OnDisable as (active and enabled) changes.
        internal void Refresh()
        {
            if (m_Destroyed)
            {
                return;
            }
            if (!m_Awoken && gameObject.IsLive)
            {
                m_Awoken = true;
                Host.Invoke(this, "Awake", null, false);
            }
            bool live = m_Awoken && enabled && gameObject.IsLive;
            if (live && !m_Live)
            {
                m_Live = true;
                Host.Invoke(this, "OnEnable", null, false);
            }
            else if (!live && m_Live)
            {
                m_Live = false;
                Host.Invoke(this, "OnDisable", null, false);
            }
            if (!gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
            }
        }

        internal override void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            m_Enabled = ((MonoBehaviour)src).m_Enabled;
            CopyFields(src, this, GetType(), typeof(MonoBehaviour), map, true);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        // Only a routine started by name can be stopped by name (StopCoroutine(string)), as in Unity.
        public Coroutine StartCoroutine(string methodName)
        {
            System.Reflection.MethodInfo m = Host.FindMethod(GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine(m.Invoke(this, null) as IEnumerator, methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine, methodName);
            Host.StartCoroutine(c);
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            Host.StopCoroutines(this, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Host.StopCoroutines(this, null, routine);
        }

        public void StopAllCoroutines()
        {
            Host.StopCoroutines(this, null);
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            // This only constructs the object and calls no Awake or OnEnable, unlike Unity, where
            // CreateInstance sends both to the new ScriptableObject.
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }

    public class YieldInstruction
    {
    }

    // What a coroutine waits for other than time or another coroutine (WWW, asset requests).
    internal interface IYieldWait
    {
        bool IsWaitDone { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction, IYieldWait
    {
        internal bool m_Done = true;

        public virtual bool isDone { get { return m_Done; } }
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub, unlike Unity, which reports values in between
        /// while an operation runs.
        /// </summary>
        public virtual float progress { get { return isDone ? 1f : 0f; } }
        bool IYieldWait.IsWaitDone { get { return isDone; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_Method;
        internal bool m_Done;
        internal object m_Wait;
        internal double m_WaitUntil;
        internal int m_Frame;
        internal Coroutine m_Parent;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Method = method;
        }

        internal bool Ready
        {
            get
            {
                Coroutine child = m_Wait as Coroutine;
                if (child != null)
                {
                    return child.m_Done;
                }
                if (Time.frameCount <= m_Frame)
                {
                    return false;
                }
                if (m_Wait is WaitForSeconds)
                {
                    return Host.s_Time >= m_WaitUntil;
                }
                IYieldWait w = m_Wait as IYieldWait;
                return w == null || w.IsWaitDone;
            }
        }

        // Runs the routine to its next yield; when it ends, a parent waiting on it goes on at once.
        internal void Step()
        {
            try
            {
                if (m_Routine == null || !m_Routine.MoveNext())
                {
                    m_Done = true;
                }
                else
                {
                    m_Wait = m_Routine.Current;
                    m_Frame = Time.frameCount;
                    WaitForSeconds ws = m_Wait as WaitForSeconds;
                    if (ws != null)
                    {
                        m_WaitUntil = Host.s_Time + ws.m_Seconds;
                    }
                    Coroutine child = m_Wait as Coroutine;
                    if (child != null)
                    {
                        if (child.m_Done)
                        {
                            // a coroutine that has already ended is not waited for
                            Step();
                            return;
                        }
                        child.m_Parent = this;
                    }
                }
            }
            catch (Exception e)
            {
                m_Done = true;
                Debug.LogException(e);
            }
            if (m_Done && m_Parent != null && m_Parent.m_Wait == this && !m_Parent.m_Done && !m_Parent.m_Owner.m_Destroyed)
            {
                m_Parent.m_Wait = null;
                m_Parent.Step();
            }
        }
    }
}
