// Stand-in for Unity's UnityEngine.Component and Behaviour (host engine, not rebuilt): the component's object, shortcuts, enabled with OnEnable/OnDisable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject m_GameObject;

        internal void Attach(GameObject go)
        {
            m_GameObject = go;
        }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
        public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
        public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() where T : Component { return m_GameObject.GetComponentInChildren<T>(); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        // Instantiate: an engine component copies its own state (references into the copied tree remapped).
        internal virtual void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            CopyFields(src, this, GetType(), typeof(Component), map, false);
        }

        internal override void DestroyNow(bool callbacks)
        {
            if (m_Destroyed)
            {
                return;
            }
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            MonoBehaviour mb = this as MonoBehaviour;
            if (mb != null && callbacks)
            {
                if (mb.m_Live)
                {
                    mb.m_Live = false;
                    Host.Invoke(mb, "OnDisable", null, false);
                }
                if (mb.m_Awoken)
                {
                    Host.Invoke(mb, "OnDestroy", null, false);
                }
            }
            m_Destroyed = true;
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            // Only a MonoBehaviour reacts to the change here. For any other behaviour, such as a
            // Camera, the flag is only stored. In Unity, disabling one stops that component's
            // engine work, such as a camera's rendering.
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null)
                {
                    mb.Refresh();
                }
            }
        }
    }
}
