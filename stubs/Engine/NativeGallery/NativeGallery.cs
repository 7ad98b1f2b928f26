// Stand-in for the NativeGallery plug-in: the "picked" image is the file a public static field names.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public enum ImageOrientation { Unknown = -1, Normal = 0 }
    public delegate void MediaPickCallback(string path);

    public struct ImageProperties
    {
        public readonly int width, height;
        public readonly string mimeType;
        public readonly ImageOrientation orientation;
        public ImageProperties(int width, int height, string mimeType, ImageOrientation orientation)
        {
            this.width = width; this.height = height; this.mimeType = mimeType; this.orientation = orientation;
        }
    }

    /// <summary>The path the gallery hands back (a test writes an image and sets it); null: the user cancelled.</summary>
    public static string PickedImagePath;

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        // The callback runs before this returns and no picker is shown; the plug-in calls it after
        // the user picks or cancels.
        callback(PickedImagePath);
        return Permission.Granted;
    }

    public static ImageProperties GetImageProperties(string imagePath)
    {
        var tex = new Texture2D(2, 2);
        if (!File.Exists(imagePath) || !tex.LoadImage(File.ReadAllBytes(imagePath))) return new ImageProperties(0, 0, null, ImageOrientation.Unknown);
        string ext = Path.GetExtension(imagePath).ToLowerInvariant();
        // Any extension but .png is reported as image/jpeg, and orientation is always Normal; the
        // plug-in reads the file's real type and orientation.
        return new ImageProperties(tex.width, tex.height, ext == ".png" ? "image/png" : "image/jpeg", ImageOrientation.Normal);
    }

    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true,
        bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (!File.Exists(imagePath)) return null;
        var tex = new Texture2D(2, 2);
        if (!tex.LoadImage(File.ReadAllBytes(imagePath), markTextureNonReadable)) return null;
        if (maxSize > 0 && (tex.width > maxSize || tex.height > maxSize)) tex = Scale(tex, maxSize);
        return tex;
    }

    static Texture2D Scale(Texture2D src, int maxSize)
    {
        float k = (float)maxSize / Mathf.Max(src.width, src.height);
        int w = Mathf.Max(1, (int)(src.width * k)), h = Mathf.Max(1, (int)(src.height * k));
        var dst = new Texture2D(w, h);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                System.Buffer.BlockCopy(src.rgba, (((int)(y / k)) * src.width + (int)(x / k)) * 4, dst.rgba, (y * w + x) * 4, 4);
        dst.readable = src.readable;
        return dst;
    }
}
