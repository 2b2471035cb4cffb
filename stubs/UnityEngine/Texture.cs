// Stand-in for the engine's Texture, Texture2D and TextAsset (UnityEngine). Texture2D holds real
// pixels, rows bottom-up as in the engine; LoadImage decodes PNG or JPEG through SkiaSharp.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
        PVRTC_RGB2 = 30,
        PVRTC_RGBA2 = 31,
        PVRTC_RGB4 = 32,
        PVRTC_RGBA4 = 33,
        ETC_RGB4 = 34
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public class Texture : Object
    {
        protected int m_width;
        protected int m_height;

        public virtual int width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public virtual int height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;

        public TextureFormat format { get; private set; }
        public int mipmapCount { get { return 1; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_width = width;
            m_height = height;
            this.format = format;
            m_pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped here, whatever wrapMode says, whereas
            // Unity repeats them when wrapMode is Repeat.
            x = Math.Clamp(x, 0, m_width - 1);
            y = Math.Clamp(y, 0, m_height - 1);
            return m_pixels[y * m_width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height)
            {
                m_pixels[y * m_width + x] = color;
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])m_pixels.Clone();
        }

        /// Mip levels are not kept: every level reads the full image.
        public Color[] GetPixels(int miplevel)
        {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    block[j * blockWidth + i] = GetPixel(x + i, y + j);
                }
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length));
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            SetPixels(colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        /// The colour at normalized coordinates (u, v), bilinearly filtered between pixel centres.
        public Color GetPixelBilinear(float u, float v)
        {
            // Neighbours outside the image go through GetPixel and are clamped even under Repeat,
            // where Unity wraps them around; with width 4 and u = 0, x = -0.5 gives x0 = -1 and fx
            // = 0.5, and both samples land on column 0.
            float x = u * m_width - 0.5f;
            float y = v * m_height - 0.5f;
            int x0 = (int)Math.Floor(x);
            int y0 = (int)Math.Floor(y);
            float fx = x - x0;
            float fy = y - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(a, b, fy);
        }

        /// <summary>
        /// Does nothing here, because the pixels live only in m_pixels; Unity's Apply uploads the
        /// changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public bool Resize(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color[width * height];
            return true;
        }

        /// Decodes PNG or JPEG bytes into this texture, which takes the image's size.
        public bool LoadImage(byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            using (SKBitmap bitmap = SKBitmap.Decode(data))
            {
                if (bitmap == null)
                {
                    return false;
                }
                Resize(bitmap.Width, bitmap.Height);
                for (int y = 0; y < m_height; y++)
                {
                    for (int x = 0; x < m_width; x++)
                    {
                        SKColor c = bitmap.GetPixel(x, m_height - 1 - y);
                        m_pixels[y * m_width + x] = new Color(c.Red / 255f, c.Green / 255f, c.Blue / 255f, c.Alpha / 255f);
                    }
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (SKBitmap bitmap = new SKBitmap(m_width, m_height, SKColorType.Rgba8888, SKAlphaType.Unpremul))
            {
                for (int y = 0; y < m_height; y++)
                {
                    for (int x = 0; x < m_width; x++)
                    {
                        Color c = m_pixels[y * m_width + x];
                        bitmap.SetPixel(x, m_height - 1 - y, new SKColor(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a)));
                    }
                }
                using (SKData png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return png.ToArray();
                }
            }
        }

        static byte ToByte(float f)
        {
            return (byte)Math.Clamp((int)Math.Round(f * 255f), 0, 255);
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        internal TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public byte[] bytes
        {
            get { return m_bytes; }
        }

        public string text
        {
            get
            {
                int bom = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(m_bytes, bom, m_bytes.Length - bom);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
