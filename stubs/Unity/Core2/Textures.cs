// Stand-in for the engine's textures, materials and shaders: keeps pixels and material properties that the
// app writes and reads back; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader that carries that name, whereas Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        Dictionary<string, object> props = new Dictionary<string, object> { ["_Color"] = Color.white, ["_MainTex"] = null };
        HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
        public Material(Material source)
        {
            shader = source.shader; renderQueue = source.renderQueue; name = source.name;
            props = new Dictionary<string, object>(source.props);
            keywords = new HashSet<string>(source.keywords);
        }

        T Get<T>(string n) => props.TryGetValue(n, out object v) && v is T t ? t : default;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// True only for properties set on this material, plus the _Color and _MainTex it starts
        /// with. Unity answers from the properties the shader declares.
        /// </summary>
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetColor(string n, Color v) => props[n] = v;
        public Color GetColor(string n) => Get<Color>(n);
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => Get<float>(n);
        public void SetInt(string n, int v) => props[n] = (float)v;
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n);
        public void EnableKeyword(string k) => keywords.Add(k);
        public void DisableKeyword(string k) => keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        /// <summary>
        /// Does nothing and always reports success, whereas Unity sets the pass up for drawing.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    // Pixels are kept as raw bytes in the texture's format, mip levels after the base level.
    public class Texture2D : Texture
    {
        TextureFormat format;
        bool mipChain;
        byte[] raw;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.mipChain = mipChain;
            Resize(width, height, textureFormat);
        }

        void Resize(int w, int h, TextureFormat f)
        {
            this.width = w; this.height = h; format = f;
            int size = 0;
            for (int i = 0; i < mipmapCount; i++) size += Math.Max(1, w >> i) * Math.Max(1, h >> i) * Bpp;
            raw = new byte[size];
        }

        int Bpp => format == TextureFormat.RGB24 ? 3 : 4;
        public int mipmapCount
        {
            get { int n = 1; if (mipChain) for (int s = Math.Max(width, height); s > 1; s >>= 1) n++; return n; }
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge. Unity clamps or repeats
            // them according to the texture's wrap mode, which is Repeat by default.
            x = Math.Clamp(x, 0, width - 1); y = Math.Clamp(y, 0, height - 1);
            int i = (y * width + x) * Bpp;
            byte[] c = new byte[4] { 0, 0, 0, 255 };
            if (format == TextureFormat.ARGB32) { c[3] = raw[i]; c[0] = raw[i + 1]; c[1] = raw[i + 2]; c[2] = raw[i + 3]; }
            else for (int k = 0; k < Bpp; k++) c[k] = raw[i + k];
            return new Color(c[0] / 255f, c[1] / 255f, c[2] / 255f, c[3] / 255f);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            int i = (y * width + x) * Bpp;
            byte[] c = { B(color.r), B(color.g), B(color.b), B(color.a) };
            if (format == TextureFormat.ARGB32) { raw[i] = c[3]; raw[i + 1] = c[0]; raw[i + 2] = c[1]; raw[i + 3] = c[2]; }
            else for (int k = 0; k < Bpp; k++) raw[i + k] = c[k];
        }

        static byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);

        // Reads from the active render target, which the stand-in never draws into: the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Lower mip levels are not rebuilt from the base level, as Unity's Apply does by default,
        /// so they keep whatever bytes they had (zeros after a resize).
        /// </summary>
        public void Apply() { }

        public byte[] GetRawTextureData() => (byte[])raw.Clone();
        /// <summary>
        /// Data of the wrong size is copied as far as it fits, and too little leaves the rest as it
        /// was, whereas Unity throws when too little data is given.
        /// </summary>
        public void LoadRawTextureData(byte[] data) => Array.Copy(data, raw, Math.Min(data.Length, raw.Length));

        // Takes the size from the PNG or JPEG header; the image's pixels are not decoded (nothing draws them).
        public bool LoadImage(byte[] data)
        {
            int w = 0, h = 0;
            if (data.Length > 24 && data[0] == 0x89 && data[1] == (byte)'P')
            {
                w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = data[i + 5] << 8 | data[i + 6]; w = data[i + 7] << 8 | data[i + 8]; break; }
                    i += 2 + (data[i + 2] << 8 | data[i + 3]);
                }
            }
            if (w <= 0 || h <= 0) return false;
            Resize(w, h, data[0] == 0xFF ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            return true;
        }

        // PNG of the base level, stored deflate blocks; a JPEG encoder is not at hand, so EncodeToJPG gives the same
        // PNG bytes, which image readers tell by their signature.
        public byte[] EncodeToPNG()
        {
            MemoryStream rows = new MemoryStream();
            using (ZLibStream z = new ZLibStream(rows, CompressionLevel.Fastest, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++) { Color c = GetPixel(x, y); z.WriteByte(B(c.r)); z.WriteByte(B(c.g)); z.WriteByte(B(c.b)); z.WriteByte(B(c.a)); }
                }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            byte[] ihdr = new byte[13];
            BE(ihdr, 0, width); BE(ihdr, 4, height); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", rows.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        public byte[] EncodeToJPG() => EncodeToPNG();

        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            void Add(byte x) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            for (int i = 4; i < 8; i++) Add(head[i]);
            foreach (byte x in data) Add(x);
            byte[] tail = new byte[4];
            BE(tail, 0, (int)~crc);
            s.Write(head); s.Write(data); s.Write(tail);
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public bool sRGB { get; set; }
        public int volumeDepth { get; set; }
        public bool bindMS { get; set; }
        public TextureDimension dimension { get; set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public RenderTexture(RenderTextureDescriptor desc) { width = desc.width; height = desc.height; antiAliasing = Math.Max(1, desc.msaaSamples); }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect, pivot and pixels-per-unit are dropped, so the sprite keeps only its texture,
        /// while Unity's sprite keeps all of them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { texture = texture };
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    // No camera device here: no devices, and a texture that stays blank.
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => new WebCamDevice[0];
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) { }
        public void Play() { }
        public Color[] GetPixels() => new Color[width * height];
    }
}
