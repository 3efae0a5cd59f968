// Stand-in for the engine (UnityEngine): textures (Texture, Texture2D with a pixel array, RenderTexture) and their enums.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    // Pixels are kept bottom row first, like the engine (y = 0 is the bottom).
    public sealed class Texture2D : Texture
    {
        private Color32[] m_Pixels;
        private TextureFormat m_Format;
        private bool m_MipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Pixels = new Color32[width * height];
        }

        public TextureFormat format { get { return m_Format; } }
        public int mipmapCount { get { return m_MipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; } }
        public override int width { get { return m_Width; } set { throw new Exception("Texture2D.width can not be set: use Resize"); } }
        public override int height { get { return m_Height; } set { throw new Exception("Texture2D.height can not be set: use Resize"); } }

        private static Color32 Store(Color32 c, TextureFormat format)
        {
            // Only alpha is dropped here. Unity also rounds RGB565 and ARGB4444 colours to their
            // fewer bits per channel, and keeps only alpha for Alpha8, so pixels read back here
            // keep full 8-bit colour in every format.
            if (format == TextureFormat.RGB24 || format == TextureFormat.RGB565) c.a = 255;
            return c;
        }

        private int Wrap(int v, int size)
        {
            if (size <= 0) return 0;
            if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
            if (wrapMode == TextureWrapMode.Mirror)
            {
                int period = 2 * size;
                v %= period; if (v < 0) v += period;
                return v < size ? v : period - 1 - v;
            }
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            return m_Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color, m_Format);
        }

        public Color[] GetPixels()
        {
            Color[] result = new Color[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array is smaller than the texture");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i], m_Format);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: array is smaller than the texture");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i], m_Format);
        }

        // Nothing is uploaded anywhere: the pixel array is the texture.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Like the engine: the size changes and the contents become undefined (here: cleared).
        public bool Resize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
            return true;
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Format = format;
            m_MipChain = hasMipMap;
            return Resize(width, height);
        }

        // Copies a rectangle of the active render texture (the screen when none is active) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (int j = 0; j < h; j++)
            {
                int ty = destY + j;
                if (ty < 0 || ty >= m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int tx = destX + i;
                    if (tx < 0 || tx >= m_Width) continue;
                    Color32 c = rt != null ? rt.ReadPixel(sx + i, sy + j) : Screen.ReadPixel(sx + i, sy + j);
                    m_Pixels[ty * m_Width + tx] = Store(c, m_Format);
                }
            }
        }

        // A real PNG (8-bit RGBA), rows top first as PNG wants them.
        public byte[] EncodeToPNG()
        {
            // Always four bytes per pixel here, so the PNG always has an alpha channel; Unity
            // writes no alpha channel for RGB24 textures.
            byte[] rgba = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; y++)
            {
                int row = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    int o = row + x * 4;
                    rgba[o] = c.r; rgba[o + 1] = c.g; rgba[o + 2] = c.b; rgba[o + 3] = c.a;
                }
            }
            return Png.Encode(m_Width, m_Height, rgba);
        }

        // Reads a PNG (8-bit grey, grey+alpha, RGB, RGBA or palette; not interlaced) and takes its size.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            int w, h;
            // Only PNG is read in this stub, while Unity's LoadImage also takes JPG. The texture
            // keeps its old format here, whereas Unity switches it to match the loaded file.
            byte[] rgba = Png.Decode(data, out w, out h);
            if (rgba == null) return false;
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int o = row + x * 4;
                    m_Pixels[y * w + x] = Store(new Color32(rgba[o], rgba[o + 1], rgba[o + 2], rgba[o + 3]), m_Format);
                }
            }
            return true;
        }

        internal Color32 RawPixel(int x, int y) { return m_Pixels[y * m_Width + x]; }
    }

    public class RenderTexture : Texture
    {
        private Color32[] m_Pixels;   // allocated on first write
        private bool m_Created;
        private int m_Depth;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
        }

        public int depth { get { return m_Depth; } set { m_Depth = value; } }

        public override int width { get { return m_Width; } set { m_Width = value; m_Pixels = null; } }
        public override int height { get { return m_Height; } set { m_Height = value; m_Pixels = null; } }

        public static RenderTexture active { get; set; }

        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() { return m_Created; }
        public void Release() { m_Created = false; m_Pixels = null; }
        public void DiscardContents() { m_Pixels = null; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            // Always a new texture here; Unity's GetTemporary may hand back a pooled one released
            // earlier, whose old contents can remain.
            RenderTexture rt = new RenderTexture(width, height, depthBuffer);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            temp.Release();
            if (active == temp) active = null;
        }

        // The stand-in's own pixel access (Camera.Render, Graphics and GL draw here; Texture2D.ReadPixels reads here).
        internal Color32 ReadPixel(int x, int y)
        {
            if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return new Color32(0, 0, 0, 0);
            return m_Pixels[y * m_Width + x];
        }

        internal void WritePixel(int x, int y, Color32 c)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            if (m_Pixels == null) m_Pixels = new Color32[m_Width * m_Height];
            m_Pixels[y * m_Width + x] = c;
        }

        internal void Fill(Color32 c)
        {
            if (m_Pixels == null) m_Pixels = new Color32[m_Width * m_Height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c;
        }

        // Draws the texture over a rectangle given in pixels (nearest pixel for Point filtering, else bilinear).
        internal void Draw(Rect pixelRect, Texture2D src)
        {
            int x0 = Mathf.RoundToInt(pixelRect.xMin), x1 = Mathf.RoundToInt(pixelRect.xMax);
            int y0 = Mathf.RoundToInt(pixelRect.yMin), y1 = Mathf.RoundToInt(pixelRect.yMax);
            if (x1 <= x0 || y1 <= y0 || src.width == 0 || src.height == 0) return;
            for (int y = Math.Max(y0, 0); y < Math.Min(y1, m_Height); y++)
                for (int x = Math.Max(x0, 0); x < Math.Min(x1, m_Width); x++)
                {
                    float u = (x - x0 + 0.5f) / (x1 - x0), v = (y - y0 + 0.5f) / (y1 - y0);
                    WritePixel(x, y, Sample(src, u, v));
                }
        }

        private static Color32 Sample(Texture2D src, float u, float v)
        {
            int w = src.width, h = src.height;
            if (src.filterMode == FilterMode.Point)
                return src.RawPixel(Math.Min(w - 1, (int)(u * w)), Math.Min(h - 1, (int)(v * h)));
            float fx = Mathf.Clamp(u * w - 0.5f, 0f, w - 1), fy = Mathf.Clamp(v * h - 0.5f, 0f, h - 1);
            int ix = (int)fx, iy = (int)fy, jx = Math.Min(ix + 1, w - 1), jy = Math.Min(iy + 1, h - 1);
            float tx = fx - ix, ty = fy - iy;
            Color a = Color.Lerp(src.RawPixel(ix, iy), src.RawPixel(jx, iy), tx);
            Color b = Color.Lerp(src.RawPixel(ix, jy), src.RawPixel(jx, jy), tx);
            return Color.Lerp(a, b, ty);
        }
    }
}
