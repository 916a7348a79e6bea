// Stand-in for Unity's UnityEngine.GameObject (host engine, not rebuilt): components, activation (Awake/OnEnable/OnDisable), Find, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Deferred;
        internal bool m_Asset;
        internal bool m_DontDestroy;
        bool m_ActiveSelf = true;
        Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool unused)
        {
            this.name = name;
            tag = "Untagged";
            m_Asset = Host.LoadingAssets;
            m_Deferred = Host.Composing;
            m_Transform = (Transform)AddComponentSilently(typeof(Transform));
            Host.Register(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is stored here, unlike Unity, which reports an error for a tag not defined in
        /// its tag manager.
        /// </summary>
        public string tag { get; set; }
        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and reports an
        /// error otherwise.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return !m_Asset && ActiveChain; }
        }

        // Active through the parents, assets included.
        internal bool ActiveChain
        {
            get { return m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.ActiveChain); }
        }

        // Active in a loaded scene: behaviours get their callbacks.
        internal bool IsLive
        {
            get { return !m_Destroyed && !m_Deferred && activeInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            RefreshTree();
        }

        internal void SetActiveSilently(bool value)
        {
            m_ActiveSelf = value;
        }

        // Runs Awake / OnEnable / OnDisable for the behaviours of this object and its children, as their state requires.
        internal void RefreshTree()
        {
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    mb.Refresh();
                }
            }
            if (m_Destroyed)
            {
                return;
            }
            foreach (Transform child in m_Transform)
            {
                child.gameObject.RefreshTree();
            }
        }

        public Component AddComponent(Type type)
        {
            Component c = AddComponentSilently(type);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.Refresh();
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponentSilently(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) && m_Transform != null)
            {
                return m_Transform;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            m_Components.Add(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                if (c.GetType().Name == type)
                {
                    return c;
                }
            }
            return null;
        }

        // As Unity 4: only on active objects (an asset's activeSelf chain counts).
        public Component GetComponentInChildren(Type type)
        {
            if (!ActiveChain)
            {
                return null;
            }
            Component c = GetComponent(type);
            if (c != null)
            {
                return c;
            }
            foreach (Transform child in m_Transform)
            {
                c = child.gameObject.GetComponentInChildren(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return (T)GetComponentInChildren(typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
        {
            return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !ActiveChain)
            {
                return;
            }
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    found.Add(c);
                }
            }
            foreach (Transform child in m_Transform)
            {
                child.gameObject.CollectInChildren(type, includeInactive, found);
            }
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        // As Unity: every behaviour's method of that name (private too) gets the call; inactive objects get nothing.
        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed)
                {
                    received |= Host.Invoke(mb, methodName, value, true);
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new char[] { '/' }, 2);
                foreach (GameObject go in Host.SceneObjects())
                {
                    if (go.m_Transform.parent == null && go.name == parts[0] && go.activeInHierarchy)
                    {
                        Transform t = go.m_Transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in Host.SceneObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        internal override void DestroyNow(bool callbacks)
        {
            if (m_Destroyed)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            Collect(tree);
            if (callbacks)
            {
                foreach (GameObject go in tree)
                {
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.m_Live)
                        {
                            mb.m_Live = false;
                            Host.Invoke(mb, "OnDisable", null, false);
                        }
                    }
                }
                foreach (GameObject go in tree)
                {
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.m_Awoken)
                        {
                            Host.Invoke(mb, "OnDestroy", null, false);
                        }
                    }
                }
            }
            m_Transform.SetParentLocal(null);
            foreach (GameObject go in tree)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
                Host.Unregister(go);
            }
        }

        void Collect(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in m_Transform)
            {
                child.gameObject.Collect(tree);
            }
        }
    }
}
