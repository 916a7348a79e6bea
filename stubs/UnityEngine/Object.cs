// Stand-in for Unity's UnityEngine.Object (host engine, not rebuilt): identity, null-once-destroyed, Instantiate (deep copy of a GameObject tree), Destroy, DontDestroyOnLoad, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    public class Object
    {
        static int s_NextId;
        int m_InstanceID = ++s_NextId;
        string m_Name = "";
        internal bool m_Destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public override bool Equals(object o)
        {
            return this == (o as Object) && (o == null || o is Object);
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.m_Destroyed, bn = ReferenceEquals(b, null) || b.m_Destroyed;
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, position, rotation);
        }

        static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The thing you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null)
            {
                Object copy = original.CloneAsset();
                copy.m_InstanceID = ++s_NextId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = go != null ? go : comp.gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CopyTree(root, null, map);
            clone.name = root.name + "(Clone)";
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation;
            }
            else
            {
                clone.transform.position = root.transform.position;
                clone.transform.rotation = root.transform.rotation;
            }
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component src = pair.Key as Component;
                if (src != null && !(src is Transform))
                {
                    ((Component)pair.Value).CopyFrom(src, map);
                }
            }
            clone.RefreshTree();
            return go != null ? clone : map[comp];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.name, true);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.hideFlags = src.hideFlags;
            dst.SetActiveSilently(src.activeSelf);
            map[src] = dst;
            Transform st = src.transform, dt = dst.transform;
            map[st] = dt;
            dt.SetParentLocal(parent);
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            foreach (Component c in src.m_Components)
            {
                if (!(c is Transform))
                {
                    map[c] = dst.AddComponentSilently(c.GetType());
                }
            }
            for (int i = 0; i < st.childCount; i++)
            {
                CopyTree(st.GetChild(i).gameObject, dt, map);
            }
            return dst;
        }

        // Copy of a non-scene object (material, mesh, texture...): fields copied, collections cloned.
        internal virtual Object CloneAsset()
        {
            return (Object)MemberwiseClone();
        }

        // Copies one serialized value: references inside the copied tree go to the copies, collections and serializable classes are copied.
        internal static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return v;
            }
            Object uo = v as Object;
            if (!ReferenceEquals(uo, null))
            {
                Object mapped;
                return map.TryGetValue(uo, out mapped) ? mapped : v;
            }
            Type t = v.GetType();
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    r.SetValue(CopyValue(a.GetValue(i), map), i);
                }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    r.Add(CopyValue(e, map));
                }
                return r;
            }
            if (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t))
            {
                object r = Activator.CreateInstance(t, true);
                CopyFields(v, r, t, typeof(object), map, true);
                return r;
            }
            return v;
        }

        // Copies the fields declared from type t up to (not including) stop; serializedOnly keeps Unity's serialization rule.
        internal static void CopyFields(object src, object dst, Type t, Type stop, Dictionary<Object, Object> map, bool serializedOnly)
        {
            for (; t != null && t != stop; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly)
                    {
                        continue;
                    }
                    if (serializedOnly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                    {
                        continue;
                    }
                    if (serializedOnly && !IsSerializable(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray)
            {
                return IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine")
                || (t.IsSerializable && t != typeof(object) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            Host.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, and any object is marked destroyed at
        /// once. Unity refuses to destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj != null)
            {
                obj.DestroyNow(true);
            }
        }

        internal virtual void DestroyNow(bool callbacks)
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (c != null)
            {
                go = c.gameObject;
            }
            if (go != null)
            {
                go.transform.root.gameObject.m_DontDestroy = true;
            }
        }

        // A component of that type on an active scene object.
        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Host.SceneObjects())
            {
                Component c = go.activeInHierarchy ? go.GetComponent(type) : null;
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }
    }
}
