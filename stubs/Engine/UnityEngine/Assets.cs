// Stand-in for Unity's assets: Texture2D (decoded and encoded for real with StbImageSharp), Sprite, AudioClip.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] rgba;
        internal bool readable = true;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored: no mip levels are made, and pixels are always kept as
        /// four bytes each whatever the format, where Unity sizes its buffer by format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            rgba = new byte[width * height * 4];
        }

        public byte[] GetRawTextureData()
        {
            CheckReadable();
            if (format == TextureFormat.RGBA32) return (byte[])rgba.Clone();
            // Any format but RGBA32 comes back as three bytes a pixel, so Alpha8 and ARGB32 differ
            // from Unity's one-byte and alpha-first layouts.
            var outp = new byte[width * height * 3];
            for (int i = 0, j = 0; i < rgba.Length; i += 4, j += 3) { outp[j] = rgba[i]; outp[j + 1] = rgba[i + 1]; outp[j + 2] = rgba[i + 2]; }
            return outp;
        }
        public void LoadRawTextureData(byte[] data)
        {
            // RGBA32 data of any length is taken as it is, where Unity throws when too little data
            // is given.
            if (format == TextureFormat.RGBA32) { rgba = (byte[])data.Clone(); return; }
            rgba = new byte[width * height * 4];
            for (int i = 0, j = 0; j + 2 < data.Length && i < rgba.Length; i += 4, j += 3) { rgba[i] = data[j]; rgba[i + 1] = data[j + 1]; rgba[i + 2] = data[j + 2]; rgba[i + 3] = 255; }
        }
        // There is no renderer: the screen read back is blank (black, opaque). As in Unity, the
        // screen can be read only when the frame is drawn (WaitForEndOfFrame).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            if (!Runtime.EndOfFrame)
            {
                Debug.LogError("ReadPixels was called to read pixels from system frame buffer, while not inside drawing frame.");
                return;
            }
            // source, destX and destY are ignored: every pixel of the texture is blanked, where
            // Unity copies only the source rectangle to the given spot.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 4;
                    rgba[i] = rgba[i + 1] = rgba[i + 2] = 0;
                    rgba[i + 3] = 255;
                }
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) readable = false; }
        internal void CheckReadable()
        {
            if (!readable) throw new UnityException("Texture '" + name + "' is not readable");
        }
        internal override Object CloneAsset()
        {
            var t = new Texture2D(width, height, format, false) { rgba = (byte[])rgba.Clone(), name = name };
            return t;
        }
    }

    public class UnityException : Exception { public UnityException(string message) : base(message) { } }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception)
            {
                // Unity shows a red-and-white "?" texture of 8x8 for data it can't decode.
                tex.width = 8; tex.height = 8; tex.rgba = new byte[8 * 8 * 4];
                return false;
            }
            // format keeps its old value, where Unity switches it to match the decoded image.
            tex.width = img.Width;
            tex.height = img.Height;
            // stb gives rows top first; Unity keeps the bottom row first.
            tex.rgba = new byte[img.Width * img.Height * 4];
            int row = img.Width * 4;
            for (int y = 0; y < img.Height; y++) Buffer.BlockCopy(img.Data, y * row, tex.rgba, (img.Height - 1 - y) * row, row);
            tex.readable = !markNonReadable;
            return true;
        }
        static byte[] TopFirst(Texture2D tex)
        {
            tex.CheckReadable();
            var data = new byte[tex.rgba.Length];
            int row = tex.width * 4;
            for (int y = 0; y < tex.height; y++) Buffer.BlockCopy(tex.rgba, y * row, data, (tex.height - 1 - y) * row, row);
            return data;
        }
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(TopFirst(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToJPG(tex, 75); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopFirst(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (!texture) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
        // Missing art: a blank placeholder.
        internal static Sprite Blank(string name)
        {
            var t = new Texture2D(4, 4) { name = name };
            var s = Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// A fixed one second unless set internally, where Unity derives the length from the clip's
        /// samples.
        /// </summary>
        public float length { get; internal set; } = 1f;
    }

    public class Font : Object { }
    public class Material : Object { }
}
