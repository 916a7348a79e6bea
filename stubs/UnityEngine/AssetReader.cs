// Stand-in for Unity's serialized asset data (host engine, not rebuilt): reads the stand-in's XML asset format
// (bundles and Resources files) into assets; see the README for the format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace UnityEngine
{
    internal class AssetReader
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<string, Type> sTypes = new Dictionary<string, Type>();
        private readonly List<Object> mAssets = new List<Object>();
        private readonly List<Action> mDeferred = new List<Action>();

        public static string Text(byte[] data)
        {
            string s = Encoding.UTF8.GetString(data);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        public static XmlElement Parse(byte[] data)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Text(data));
            return doc.DocumentElement;
        }

        public static List<XmlElement> Children(XmlElement e)
        {
            return e.ChildNodes.OfType<XmlElement>().ToList();
        }

        // Makes the assets of these elements (shaders first, so that materials find them), then resolves references.
        public static Object[] Read(List<XmlElement> elements, string defaultName)
        {
            AssetReader reader = new AssetReader();
            Object[] made = new Object[elements.Count];
            bool loading = Host.LoadingAssets;
            Host.LoadingAssets = true;
            try
            {
                for (int pass = 0; pass < 2; ++pass)
                {
                    for (int i = 0; i < elements.Count; ++i)
                    {
                        if ((elements[i].Name == "Shader") == (pass == 0))
                        {
                            made[i] = reader.ReadAsset(elements[i], defaultName);
                        }
                    }
                }
                foreach (Action a in reader.mDeferred)
                {
                    a();
                }
            }
            finally
            {
                Host.LoadingAssets = loading;
            }
            return made;
        }

        private Object ReadAsset(XmlElement e, string defaultName)
        {
            string name = e.HasAttribute("name") ? e.GetAttribute("name") : defaultName;
            Object o;
            string[] skip = { "name" };
            switch (e.Name)
            {
                case "TextAsset":
                    o = new TextAsset(e.InnerText);
                    mAssets.Add(o);
                    o.name = name;
                    return o;
                case "Shader":
                    o = new Shader(name, Split(e.GetAttribute("properties")));
                    skip = new string[] { "name", "properties" };
                    break;
                case "Material":
                    Shader shader = e.HasAttribute("shader") ? (Shader)Resolve(typeof(Shader), e.GetAttribute("shader"), null) : Shader.Find("Diffuse");
                    o = ReadMaterial(new Material(shader), e);
                    skip = new string[] { "name", "shader" };
                    break;
                case "Texture2D":
                    o = new Texture2D(int.Parse(e.GetAttribute("width")), int.Parse(e.GetAttribute("height")));
                    skip = new string[] { "name", "width", "height" };
                    break;
                case "GameObject":
                    o = ReadGameObject(e, null, null);
                    o.name = name;
                    mAssets.Add(o);
                    return o;
                default:
                    Type t = FindType(e.Name);
                    if (typeof(ScriptableObject).IsAssignableFrom(t))
                    {
                        o = ScriptableObject.CreateInstance(t);
                    }
                    else if (!typeof(Component).IsAssignableFrom(t))
                    {
                        o = (Object)Activator.CreateInstance(t);
                    }
                    else
                    {
                        throw new FormatException("A component is not an asset: <" + e.Name + ">");
                    }
                    break;
            }
            o.name = name;
            mAssets.Add(o);
            SetMembers(o, e, null, skip, e.Name == "Material");
            return o;
        }

        // Material property values as child elements: <Texture name="_MainTex">t</Texture>, <Float ...>1</Float>,
        // <Color ...>r,g,b,a</Color>, <Vector ...>x,y,z,w</Vector>.
        private Material ReadMaterial(Material m, XmlElement e)
        {
            foreach (XmlElement c in Children(e))
            {
                string prop = c.GetAttribute("name");
                string text = c.InnerText;
                switch (c.Name)
                {
                    case "Texture":
                        mDeferred.Add(() => m.SetTexture(prop, (Texture)Resolve(typeof(Texture), text.Trim(), null)));
                        break;
                    case "Float":
                        m.SetFloat(prop, (float)Value(typeof(float), text));
                        break;
                    case "Color":
                        m.SetColor(prop, (Color)Value(typeof(Color), text));
                        break;
                    case "Vector":
                        m.SetVector(prop, (Vector4)Value(typeof(Vector4), text));
                        break;
                    default:
                        SetMember(m, c.Name, text, c, null);
                        break;
                }
            }
            return m;
        }

        private GameObject ReadGameObject(XmlElement e, Transform parent, GameObject root)
        {
            GameObject go = new GameObject(e.GetAttribute("name"));
            Transform t = go.transform;
            if (root == null)
            {
                root = go;
            }
            else
            {
                t.SetParentLocal(parent);
            }
            if (e.HasAttribute("position"))
            {
                t.localPosition = (Vector3)Value(typeof(Vector3), e.GetAttribute("position"));
            }
            if (e.HasAttribute("rotation"))
            {
                t.localRotation = (Quaternion)Value(typeof(Quaternion), e.GetAttribute("rotation"));
            }
            if (e.HasAttribute("scale"))
            {
                t.localScale = (Vector3)Value(typeof(Vector3), e.GetAttribute("scale"));
            }
            foreach (XmlElement c in Children(e))
            {
                if (c.Name == "GameObject")
                {
                    ReadGameObject(c, t, root);
                    continue;
                }
                Type ct = FindType(c.Name);
                Component comp = ct == typeof(Transform) ? t : go.AddComponent(ct);
                SetMembers(comp, c, root, new string[] { "clips" }, false);
                if (comp is Animation && c.HasAttribute("clips"))
                {
                    Animation anim = (Animation)comp;
                    string[] clips = Split(c.GetAttribute("clips"));
                    mDeferred.Add(() =>
                    {
                        foreach (string n in clips)
                        {
                            AnimationClip clip = (AnimationClip)Resolve(typeof(AnimationClip), n, root);
                            anim.AddClip(clip, clip.name);
                        }
                    });
                }
            }
            SetMembers(go, e, root, new string[] { "name", "active", "position", "rotation", "scale" }, true);
            if (e.HasAttribute("active") && !(bool)Value(typeof(bool), e.GetAttribute("active")))
            {
                go.SetActive(false);
            }
            return go;
        }

        private void SetMembers(object target, XmlElement e, GameObject root, string[] skip, bool attributesOnly)
        {
            foreach (XmlAttribute a in e.Attributes)
            {
                if (Array.IndexOf(skip, a.Name) < 0)
                {
                    SetMember(target, a.Name, a.Value, null, root);
                }
            }
            if (!attributesOnly)
            {
                foreach (XmlElement c in Children(e))
                {
                    SetMember(target, c.Name, c.InnerText, c, root);
                }
            }
        }

        // A field (any, as serialized) or else a property with a setter, of the target's class or its bases.
        private void SetMember(object target, string member, string text, XmlElement el, GameObject root)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo f = type.GetField(member, Members);
                if (f != null)
                {
                    Assign(f.FieldType, text, el, root, v => f.SetValue(target, v));
                    return;
                }
                PropertyInfo p = type.GetProperty(member, Members);
                if (p != null && p.CanWrite)
                {
                    Assign(p.PropertyType, text, el, root, v => p.SetValue(target, v));
                    return;
                }
            }
            throw new FormatException("No field or property '" + member + "' in " + target.GetType().Name);
        }

        private void Assign(Type t, string text, XmlElement el, GameObject root, Action<object> set)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                mDeferred.Add(() => set(Resolve(t, text.Trim(), root)));
            }
            else if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                List<XmlElement> items = el != null ? el.SelectNodes("item").Cast<XmlElement>().ToList() : new List<XmlElement>();
                string[] texts = items.Count > 0 ? null : Split(text);
                int n = texts != null ? texts.Length : items.Count;
                object[] values = new object[n];
                for (int i = 0; i < n; ++i)
                {
                    int k = i;
                    Assign(et, texts != null ? texts[i] : items[i].InnerText, texts != null ? null : items[i], root, v => values[k] = v);
                }
                mDeferred.Add(() =>
                {
                    Array array = Array.CreateInstance(et, n);
                    Array.Copy(values, array, n);
                    set(t.IsArray ? array : Activator.CreateInstance(t, array));
                });
            }
            else if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(Vector2) || t == typeof(Vector3)
                || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color))
            {
                set(Value(t, text));
            }
            else
            {
                object o = Activator.CreateInstance(t);
                if (el != null)
                {
                    SetMembers(o, el, root, new string[0], false);
                }
                set(o);
            }
        }

        private static object Value(Type t, string text)
        {
            if (t == typeof(string))
            {
                return text;
            }
            text = text.Trim();
            if (t.IsEnum)
            {
                return Enum.Parse(t, text, true);
            }
            if (t == typeof(bool))
            {
                return bool.Parse(text);
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
            }
            string[] parts = Split(text);
            float[] n = new float[parts.Length];
            for (int i = 0; i < n.Length; ++i)
            {
                n[i] = float.Parse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Vector2))
            {
                return new Vector2(n[0], n[1]);
            }
            if (t == typeof(Vector3))
            {
                return new Vector3(n[0], n[1], n[2]);
            }
            if (t == typeof(Vector4))
            {
                return new Vector4(n[0], n[1], n[2], n[3]);
            }
            if (t == typeof(Quaternion))
            {
                return new Quaternion(n[0], n[1], n[2], n[3]);
            }
            return n.Length > 3 ? new Color(n[0], n[1], n[2], n[3]) : new Color(n[0], n[1], n[2]);
        }

        // A GameObject or component: an object of the same tree by name; else an asset of the same file;
        // else for a shader Shader.Find (null when not loaded, as Unity's error shader); else for a mesh a blank one.
        private object Resolve(Type t, string name, GameObject root)
        {
            if (name.Length == 0)
            {
                return null;
            }
            bool sceneType = t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
            Transform found = sceneType && root != null ? FindInTree(root.transform, name) : null;
            GameObject go = found != null ? found.gameObject : null;
            foreach (Object a in mAssets)
            {
                if (go == null && a.name == name)
                {
                    if (t.IsInstanceOfType(a))
                    {
                        return a;
                    }
                    go = sceneType ? a as GameObject : null;
                }
            }
            if (go != null)
            {
                object r = t == typeof(GameObject) ? go : (object)go.GetComponent(t);
                if (r != null)
                {
                    return r;
                }
            }
            if (t == typeof(Shader))
            {
                return Shader.Find(name);
            }
            if (t == typeof(Mesh))
            {
                // a model's mesh not written out in the file: blank, with its name, as the model importer makes it
                return new Mesh { name = name };
            }
            throw new FormatException("No " + t.Name + " named '" + name + "'");
        }

        private static Transform FindInTree(Transform t, string name)
        {
            if (t.name == name)
            {
                return t;
            }
            for (int i = 0; i < t.childCount; ++i)
            {
                Transform r = FindInTree(t.GetChild(i), name);
                if (r != null)
                {
                    return r;
                }
            }
            return null;
        }

        // A class deriving from UnityEngine.Object by its name (or full name), in the engine or any assembly using it.
        private static Type FindType(string name)
        {
            Type found;
            if (sTypes.TryGetValue(name, out found))
            {
                return found;
            }
            Assembly engine = typeof(Object).Assembly;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a != engine))
            {
                if (asm != engine && !asm.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine"))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                foreach (Type c in types)
                {
                    if (c != null && (c.Name == name || c.FullName == name) && typeof(Object).IsAssignableFrom(c))
                    {
                        sTypes[name] = c;
                        return c;
                    }
                }
            }
            throw new FormatException("No class named " + name);
        }

        private static string[] Split(string s)
        {
            return s.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        }
    }
}
