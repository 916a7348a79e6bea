// Stand-in for Unity's rendering classes (host engine, not rebuilt; nothing is drawn): Camera, Light, RenderSettings, renderers, Mesh, Material, Shader, textures, web cameras, particles, Rigidbody.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }

        // Enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                {
                    if (c.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // The camera rendering now: nothing renders in the stand-in.
        public static Camera current
        {
            get { return null; }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> found = new List<Camera>();
                foreach (GameObject go in Host.SceneObjects())
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled && go.activeInHierarchy)
                    {
                        found.Add(c);
                    }
                }
                return found.ToArray();
            }
        }

        public float pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public float pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : pixelWidth / pixelHeight; }
            set { m_Aspect = value; }
        }

        /// <summary>
        /// Empty body: nothing is drawn and targetTexture is never written. Unity renders the
        /// camera's view here.
        /// </summary>
        public void Render()
        {
        }

        // Half extents of the view at distance z.
        Vector2 HalfView(float z)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
            return new Vector2(h * aspect, h);
        }

        // p.z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector2 half = HalfView(p.z);
            Vector3 local = new Vector3((p.x / pixelWidth * 2f - 1f) * half.x, (p.y / pixelHeight * 2f - 1f) * half.y, p.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, dir);
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        [NonSerialized]
        HashSet<Material> m_Own = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        // Seen by a camera in the last frame: nothing is drawn.
        public bool isVisible { get { return false; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The renderer's own copy of its first material, made once.
        public Material material
        {
            get { return m_Materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; m_Own.Add(value); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    Own(i);
                }
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
                m_Own.UnionWith(m_Materials);
            }
        }

        Material Own(int i)
        {
            Material m = m_Materials[i];
            if (m != null && !m_Own.Contains(m))
            {
                m = new Material(m);
                m.name = m_Materials[i].name + " (Instance)";
                m_Materials[i] = m;
                m_Own.Add(m);
            }
            return m;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
    }

    public class ParticleRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        [NonSerialized]
        Mesh m_Own;

        // The filter's own copy of its mesh, made once.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && sharedMesh != m_Own)
                {
                    m_Own = (Mesh)Object.Instantiate(sharedMesh);
                    m_Own.name = sharedMesh.name + " Instance";
                    sharedMesh = m_Own;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                m_Own = value;
            }
        }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// The getter hands back the stored array itself, so editing the returned array changes the
        /// mesh. Unity's vertices getter returns a copy; this holds for the other array properties
        /// too.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// The setter keeps any indices as given. Unity's setter rejects triangles that reference
        /// vertices out of range.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];

        public Mesh()
        {
        }

        internal override Object CloneAsset()
        {
            Mesh m = (Mesh)base.CloneAsset();
            m.vertices = (Vector3[])vertices.Clone();
            m.normals = (Vector3[])normals.Clone();
            m.tangents = (Vector4[])tangents.Clone();
            m.uv = (Vector2[])uv.Clone();
            m.triangles = (int[])triangles.Clone();
            return m;
        }
    }

    public sealed class Shader : Object
    {
        static readonly List<Shader> s_Loaded = new List<Shader>();
        static readonly Shader s_Diffuse = new Shader("Diffuse", new string[] { "_Color", "_MainTex" }, false);
        internal readonly string[] m_Properties;

        internal Shader(string name, string[] properties) : this(name, properties, true)
        {
        }

        Shader(string name, string[] properties, bool register)
        {
            this.name = name;
            m_Properties = properties ?? new string[0];
            if (register)
            {
                s_Loaded.Add(this);
            }
        }

        public static Shader Find(string name)
        {
            for (int i = s_Loaded.Count - 1; i >= 0; i--)
            {
                if (s_Loaded[i] != null && s_Loaded[i].name == name)
                {
                    return s_Loaded[i];
                }
            }
            return name == "Diffuse" ? s_Diffuse : null;
        }

        internal static void ResetLoaded()
        {
            s_Loaded.Clear();
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyProperties(source);
        }

        public Shader shader { get; set; }

        public bool HasProperty(string propertyName)
        {
            return shader != null && Array.IndexOf(shader.m_Properties, propertyName) >= 0;
        }

        public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }
        public float GetFloat(string propertyName) { float v; return m_Floats.TryGetValue(propertyName, out v) ? v : 0f; }
        public void SetVector(string propertyName, Vector4 value) { m_Vectors[propertyName] = value; }
        public Vector4 GetVector(string propertyName) { Vector4 v; return m_Vectors.TryGetValue(propertyName, out v) ? v : Vector4.zero; }
        public void SetColor(string propertyName, Color value) { m_Vectors[propertyName] = value; }
        public Color GetColor(string propertyName) { return GetVector(propertyName); }
        public void SetTexture(string propertyName, Texture value) { m_Textures[propertyName] = value; }
        public Texture GetTexture(string propertyName) { Texture t; return m_Textures.TryGetValue(propertyName, out t) ? t : null; }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        void CopyProperties(Material source)
        {
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
        }

        internal override Object CloneAsset()
        {
            Material m = (Material)base.CloneAsset();
            m.CopyProperties(this);
            return m;
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        readonly TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// mipmap is ignored: the stub keeps only one full-size pixel array. Unity builds a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            base.width = width;
            base.height = height;
            m_Format = format;
            m_Pixels = new Color[width * height];
        }

        public TextureFormat format { get { return m_Format; } }

        /// <summary>
        /// Empty body: pixels are only held in memory. Unity uploads pixel changes to the GPU here.
        /// </summary>
        public void Apply()
        {
        }

        // Copies pixels of the active render texture (or the screen, whose pixels are black) into this texture.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx >= 0 && dy >= 0 && dx < width && dy < height)
                    {
                        m_Pixels[dy * width + dx] = rt != null ? rt.Pixel(sx, sy) : Color.black;
                    }
                }
            }
        }

        internal override Object CloneAsset()
        {
            Texture2D t = (Texture2D)base.CloneAsset();
            t.m_Pixels = (Color[])m_Pixels.Clone();
            return t;
        }

        // A real PNG: 8-bit RGB or RGBA, rows from the top, zlib-compressed.
        public byte[] EncodeToPNG()
        {
            bool alpha = m_Format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * channels];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = m_Pixels[y * width + x];
                        int o = 1 + x * channels;
                        row[o] = ToByte(c.r);
                        row[o + 1] = ToByte(c.g);
                        row[o + 2] = ToByte(c.b);
                        if (alpha)
                        {
                            row[o + 3] = ToByte(c.a);
                        }
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            PutInt(ihdr, 0, width);
            PutInt(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte ToByte(float f)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
        }

        static void PutInt(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            byte[] tail = new byte[4];
            PutInt(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    public sealed class Texture3D : Texture
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public class RenderTexture : Texture
    {
        Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            base.width = width;
            base.height = height;
            m_Pixels = new Color[width * height];
        }

        public static RenderTexture active { get; set; }

        internal Color Pixel(int x, int y)
        {
            return x >= 0 && y >= 0 && x < width && y < height ? m_Pixels[y * width + x] : Color.clear;
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    // The stand-in device has two cameras.
    public sealed class WebCamTexture : Texture
    {
        /// <summary>
        /// Width and height are fixed at 640 by 480 from construction. Unity reports a small
        /// placeholder size until the device delivers its first frame.
        /// </summary>
        public WebCamTexture(string deviceName)
        {
            this.deviceName = deviceName;
            width = 640;
            height = 480;
        }

        public static WebCamDevice[] devices
        {
            get
            {
                return new WebCamDevice[]
                {
                    new WebCamDevice { name = "Camera 0" },
                    new WebCamDevice { name = "Camera 1" }
                };
            }
        }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Only the flag changes: no device is opened and no frames arrive. Unity starts capturing
        /// from the named device.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public sealed class ParticleSystem : Component
    {
        Particle[] m_Particles = new Particle[0];

        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        public int particleCount { get { return m_Particles.Length; } }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_Particles.Length);
            Array.Copy(m_Particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            m_Particles = new Particle[Math.Min(size, particles.Length)];
            Array.Copy(particles, m_Particles, m_Particles.Length);
        }
    }

    public sealed class Rigidbody : Component
    {
        public bool freezeRotation { get; set; }
    }
}
