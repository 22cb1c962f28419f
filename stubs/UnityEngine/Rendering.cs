// Stand-in for the Unity engine (UnityEngine): renderers, materials, meshes, textures, sprites, lights, cameras (inert; values kept).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();
        internal readonly bool m_IsInstance;

        /// <summary>A material asset: a renderer's `material` read gives the renderer its own copy of it.</summary>
        public Material() { name = "Material"; }

        /// <summary>A runtime copy (an instance): renderers use it as it is.</summary>
        public Material(Material source)
        {
            m_IsInstance = true;
            name = source.name;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : Color.white;
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }
        public void SetTextureScale(string name, Vector2 value) { m_Scales[name] = value; }
        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
    }

    public class Mesh : Object
    {
        [SerializeField] private List<string> m_BlendShapeNames = new List<string>();

        public Mesh() { name = "Mesh"; }

        public int blendShapeCount => m_BlendShapeNames.Count;
        public string GetBlendShapeName(int shapeIndex) => m_BlendShapeNames[shapeIndex];
        public int GetBlendShapeIndex(string blendShapeName) => m_BlendShapeNames.IndexOf(blendShapeName);

        /// <summary>
        /// Only the shape name is kept; the frame weight and deltas are ignored, unlike Unity,
        /// which stores them as a frame.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!m_BlendShapeNames.Contains(shapeName))
            {
                m_BlendShapeNames.Add(shapeName);
            }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        /// <summary>
        /// A zero-size box at the transform, unlike Unity, whose bounds cover the rendered
        /// geometry.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { SetFirst(value); }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // As in Unity: a read replaces material assets with copies of them (instances); instances
        // (materials made with new Material(source)) are used as they are.
        // Stand-in: a renderer without any material gets a blank one.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null)
                {
                    SetFirst(new Material());
                }
                Instance();
                return m_Materials[0];
            }
            set => SetFirst(value);
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set => sharedMaterials = value;
        }

        private void SetFirst(Material value)
        {
            if (m_Materials.Length == 0)
            {
                m_Materials = new Material[1];
            }
            m_Materials[0] = value;
        }

        private void Instance()
        {
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] != null && !m_Materials[i].m_IsInstance)
                {
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private List<float> m_BlendShapeWeights = new List<float>();

        // Stand-in: a renderer without a mesh gets an empty one (no blend shapes).
        public Mesh sharedMesh
        {
            get => m_Mesh == null ? (m_Mesh = new Mesh()) : m_Mesh;
            set => m_Mesh = value;
        }

        public float GetBlendShapeWeight(int index) => index >= 0 && index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0)
            {
                return;
            }
            while (m_BlendShapeWeights.Count <= index)
            {
                m_BlendShapeWeights.Add(0f);
            }
            m_BlendShapeWeights[index] = value;
        }
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                while (m_Positions.Count < value) { m_Positions.Add(Vector3.zero); }
                if (m_Positions.Count > value) { m_Positions.RemoveRange(value, m_Positions.Count - value); }
            }
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++)
            {
                m_Positions[i] = positions[i];
            }
        }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
    }

    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Does nothing, since the texture holds no pixels; Unity copies pixels from the active
        /// render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        // A PNG of the texture's size; the stand-in has no pixels, so it is blank (black, opaque).
        public byte[] EncodeToPNG() => Png.Encode(width, height);

        // Takes the size from a PNG's header.
        public bool LoadImage(byte[] data)
        {
            if (!Png.TryReadSize(data, out int w, out int h))
            {
                return false;
            }
            width = w;
            height = h;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }
        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "Sprite" };
        }
    }

    public class Light : Behaviour
    {
        [SerializeField] private float m_Intensity = 1f;

        public float intensity { get => m_Intensity; set => m_Intensity = value; }
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private RenderTexture m_TargetTexture;

        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.InstanceID);
                Camera any = null;
                foreach (Camera c in cameras)
                {
                    if (!c.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                    any ??= c;
                }
                // Unity gives null here when no enabled camera is tagged MainCamera.
                return any;
            }
        }

        /// <summary>
        /// Does nothing here; Unity renders the camera's view into its target.
        /// </summary>
        public void Render() { }

        // Camera-space direction (z = 1 plane) of a screen point.
        private Vector3 ViewDirection(Vector3 screen)
        {
            float ndcX = pixelWidth > 0 ? screen.x / pixelWidth * 2f - 1f : 0f;
            float ndcY = pixelHeight > 0 ? screen.y / pixelHeight * 2f - 1f : 0f;
            float tan = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(ndcX * tan * aspect, ndcY * tan, 1f);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            if (m_Orthographic)
            {
                return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, m_NearClipPlane)), transform.forward);
            }
            return new Ray(transform.position, (transform.rotation * ViewDirection(pos)).normalized);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 local;
            if (m_Orthographic)
            {
                float ndcX = pixelWidth > 0 ? position.x / pixelWidth * 2f - 1f : 0f;
                float ndcY = pixelHeight > 0 ? position.y / pixelHeight * 2f - 1f : 0f;
                local = new Vector3(ndcX * m_OrthographicSize * aspect, ndcY * m_OrthographicSize, position.z);
            }
            else
            {
                local = ViewDirection(position) * position.z;
            }
            return transform.position + transform.rotation * local;
        }
    }

    public static class DynamicGI
    {
        /// <summary>
        /// Ignored here; Unity updates the renderer's emissive lighting.
        /// </summary>
        public static void SetEmissive(Renderer renderer, Color color) { }
    }

    // Minimal PNG writer/reader for the stand-in textures.
    internal static class Png
    {
        private static uint[] s_Crc;

        internal static byte[] Encode(int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            var raw = new MemoryStream();
            var row = new byte[1 + width * 3];
            for (int y = 0; y < height; y++)
            {
                raw.Write(row, 0, row.Length);
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, (uint)width);
            WriteBigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8;
            ihdr[9] = 2;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        internal static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 80 || data[12] != (byte)'I' || data[13] != (byte)'H')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var header = new byte[8];
            WriteBigEndian(header, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
            {
                header[4 + i] = (byte)type[i];
            }
            s.Write(header, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(header, 4, 4, 0xFFFFFFFFu);
            crc = Crc(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBigEndian(tail, 0, crc);
            s.Write(tail, 0, 4);
        }

        private static uint Crc(byte[] data, int offset, int count, uint crc)
        {
            if (s_Crc == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_Crc = table;
            }
            for (int i = offset; i < offset + count; i++)
            {
                crc = s_Crc[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        private static void WriteBigEndian(byte[] b, int offset, uint v)
        {
            b[offset] = (byte)(v >> 24);
            b[offset + 1] = (byte)(v >> 16);
            b[offset + 2] = (byte)(v >> 8);
            b[offset + 3] = (byte)v;
        }
    }
}
