// Stand-in for UnityEngine.Texture, Texture2D, TextureFormat, RenderTexture, Sprite, ImageConversion, Graphics and ScreenCapture:
// sizes and pixels as plain data; nothing is drawn, so reading the screen leaves pixels as they were and encoding gives no bytes.
using System;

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
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20
    }

    public class Texture : Object
    {
        private int mWidth;
        private int mHeight;

        public int width
        {
            get { return mWidth; }
        }

        public int height
        {
            get { return mHeight; }
        }

        internal void SetSize(int width, int height)
        {
            mWidth = Math.Max(0, width);
            mHeight = Math.Max(0, height);
        }
    }

    public sealed class Texture2D : Texture
    {
        private TextureFormat mFormat = TextureFormat.RGBA32;
        private int mMipmapCount = 1;
        private Color[] mPixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            SetSize(width, height);
            mFormat = textureFormat;
            mMipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain)
        {
        }

        public TextureFormat format
        {
            get { return mFormat; }
        }

        public int mipmapCount
        {
            get { return mMipmapCount; }
        }

        public bool isReadable
        {
            // Always true here, even after Apply with makeNoLongerReadable or LoadImage with
            // markNonReadable, where Unity would report false.
            get { return true; }
        }

        /// <summary>
        /// Does nothing, because SetPixel and SetPixels write straight into the pixel array,
        /// whereas in Unity Apply is what uploads pending changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>
        /// Both arguments are ignored, so no mipmaps are rebuilt and the pixels stay readable,
        /// unlike in Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        public bool Reinitialize(int width, int height)
        {
            SetSize(width, height);
            mPixels = null;
            return true;
        }

        public bool Resize(int width, int height)
        {
            return Reinitialize(width, height);
        }

        public Color GetPixel(int x, int y)
        {
            if (mPixels == null || width == 0 || height == 0)
            {
                return Color.clear;
            }
            // Out-of-range coordinates are always clamped to the edge here, whereas Unity clamps
            // or repeats them by the texture's wrap mode, which defaults to repeat.
            x = Math.Clamp(x, 0, width - 1);
            y = Math.Clamp(y, 0, height - 1);
            return mPixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return;
            }
            mPixels ??= new Color[width * height];
            mPixels[y * width + x] = color;
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (mPixels == null || width == 0 || height == 0)
            {
                return Color.clear;
            }
            float fx = u * width - 0.5f;
            float fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0);
        }

        public Color[] GetPixels(int miplevel)
        {
            // The mip level is ignored and the full-size pixels come back for every level, whereas
            // Unity returns the smaller array of the requested level.
            return mPixels != null ? (Color[])mPixels.Clone() : new Color[width * height];
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(colors, 0);
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            // Writes to any mip level other than 0 are dropped here, whereas Unity writes the
            // given level.
            if (colors == null || miplevel != 0)
            {
                return;
            }
            mPixels ??= new Color[width * height];
            Array.Copy(colors, mPixels, Math.Min(colors.Length, mPixels.Length));
        }

        internal void CopyPixelsFrom(Texture2D source)
        {
            if (source.width == width && source.height == height)
            {
                mPixels = source.mPixels != null ? (Color[])source.mPixels.Clone() : null;
            }
        }

        // Reads from the active render target; nothing is rendered headless, so the pixels stay as they were.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        public byte[] EncodeToPNG()
        {
            return new byte[0];
        }

        public byte[] EncodeToJPG()
        {
            return new byte[0];
        }

        public byte[] EncodeToJPG(int quality)
        {
            return new byte[0];
        }

        // Accepts PNG and JPEG data, taking the size from a PNG header; the pixels themselves are not decoded.
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        /// <summary>
        /// markNonReadable is ignored here, whereas Unity frees the CPU copy and leaves the texture
        /// unreadable.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 4)
            {
                return false;
            }
            bool png = data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpeg = data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpeg)
            {
                return false;
            }
            // A JPEG, or a PNG shorter than its header, keeps the texture's previous size here,
            // whereas Unity resizes the texture to the loaded image.
            if (png && data.Length >= 24)
            {
                int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                SetSize(w, h);
            }
            mPixels = null;
            mFormat = TextureFormat.RGBA32;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        private int mDepth;
        private bool mCreated;

        public RenderTexture(int width, int height, int depth)
        {
            SetSize(width, height);
            mDepth = depth;
        }

        public static RenderTexture active { get; set; }

        public int depth
        {
            get { return mDepth; }
            set { mDepth = value; }
        }

        public bool Create()
        {
            mCreated = true;
            return true;
        }

        public void Release()
        {
            mCreated = false;
        }

        public bool IsCreated()
        {
            return mCreated;
        }
    }

    public sealed class Sprite : Object
    {
        private Texture2D mTexture;
        private Rect mRect;
        private Vector2 mPivot;
        private float mPixelsPerUnit = 100f;

        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        // Unity gives the pivot in 0..1 of the rect; the sprite keeps it in pixels, as Sprite.pivot reports it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite sprite = new Sprite();
            sprite.mTexture = texture;
            sprite.mRect = rect;
            sprite.mPivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.mPixelsPerUnit = pixelsPerUnit;
            return sprite;
        }

        public Texture2D texture
        {
            get { return mTexture; }
        }

        public Rect rect
        {
            get { return mRect; }
        }

        public Rect textureRect
        {
            get { return mRect; }
        }

        public Vector2 pivot
        {
            get { return mPivot; }
        }

        public float pixelsPerUnit
        {
            get { return mPixelsPerUnit; }
        }

        public Bounds bounds
        {
            get
            {
                float ppu = mPixelsPerUnit != 0f ? mPixelsPerUnit : 1f;
                Vector3 size = new Vector3(mRect.width / ppu, mRect.height / ppu, 0f);
                Vector3 center = new Vector3((mRect.width * 0.5f - mPivot.x) / ppu, (mRect.height * 0.5f - mPivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            return tex != null && tex.LoadImage(data);
        }

        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            return tex != null && tex.LoadImage(data, markNonReadable);
        }

        public static byte[] EncodeToPNG(Texture2D tex)
        {
            return new byte[0];
        }

        public static byte[] EncodeToJPG(Texture2D tex)
        {
            return new byte[0];
        }
    }

    public static class Graphics
    {
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src is Texture2D s && dst is Texture2D d && src != null && dst != null)
            {
                d.CopyPixelsFrom(s);
            }
        }

        /// <summary>
        /// Copies nothing here, whereas Unity draws the source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Writes no file here, whereas Unity saves the rendered frame under the given name.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
        }

        /// <summary>
        /// Gives a blank screen-sized texture with no pixels set, so GetPixel on it returns
        /// Color.clear.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture()
        {
            return new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
        }
    }
}
