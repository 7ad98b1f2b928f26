/*
 * Keeps decoded pictures keyed by integer hash, with a disk copy under
 * persistentDataPath/WebPicCache as <hash>.pic plus list.txt naming the known hashes. Init
 * rebuilds the key set from list.txt, keeping only entries whose file exists, and loads no
 * textures. CachePic decodes bytes into a texture and optionally writes them to disk; LoadTexture
 * reloads a listed picture from disk on demand, and GetSprite builds a sprite from a loaded
 * texture only when first asked. Remove and Clear destroy Unity objects and also change disk,
 * while UnLoadedAllPics frees memory but keeps every key.
 */
using System.IO;
using System.Text;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Texture and sprite stay null until the picture is loaded; the sprite is made from the texture
/// and destroyed along with it.
/// </summary>
public class WebPicCacheData
{
    public int hash_code_id;
    public Texture2D texture;
    public Sprite sprite;
}

public class WebPicCacher : MonoSingleton<WebPicCacher>
{
    static Vector2 def_sprite_pivot = new Vector2(0.5f, 0.5f);

    string root_pth;
    string list_file_pth;
    Dictionary<int, WebPicCacheData> cache;

    protected override void Awake()
    {
        base.Awake();
        Init();
    }

    void Init()
    {
        root_pth = Application.persistentDataPath + "/WebPicCache/";
        list_file_pth = root_pth + "list.txt";

        Directory.CreateDirectory(root_pth);

        cache = new Dictionary<int, WebPicCacheData>();
        if (File.Exists(list_file_pth))
        {
            var lines = File.ReadAllLines(list_file_pth, Encoding.UTF8);
            for (int i = 0; i < lines.Length; i++)
            {
                // A line is kept only if its file exists; the line text is then parsed as the key.
                if (File.Exists(FilePath(lines[i])))
                {
                    var data = new WebPicCacheData();
                    data.hash_code_id = int.Parse(lines[i]);
                    cache.Add(data.hash_code_id, data);
                }
            }
            // Rewrites the list when some files were gone, e.g. five lines but three files leave a
            // three-line list.
            if (cache.Count < lines.Length)
            {
                SaveListFile();
            }
        }
    }

    /// <summary>
    /// Both overloads produce the same path for "123" and 123.
    /// </summary>
    string FilePath(string hash_code_id)
    {
        return root_pth + hash_code_id + ".pic";
    }

    string FilePath(int hash_code_id)
    {
        return root_pth + hash_code_id + ".pic";
    }

    void SaveListFile()
    {
        // The whole list is rewritten from the current keys, in dictionary enumeration order.
        File.WriteAllLines(list_file_pth, cache.Select(kvp => kvp.Key.ToString()).ToArray(), Encoding.UTF8);
    }

    /// <summary>
    /// Decodes first, then replaces or adds the entry and returns the new texture. The list file is
    /// rewritten only when a new key is added with write_cache set; with write_cache false a new
    /// key lives in memory only until some later SaveListFile.
    /// </summary>
    public Texture2D CachePic(int hash_code_id, byte[] bytes, bool write_cache)
    {
        var pth = FilePath(hash_code_id);
        WebPicCacheData data = null;
        var tex = CreateTexture2D(bytes);
        if (cache.ContainsKey(hash_code_id))
        {
            data = cache[hash_code_id];
            // Old Unity objects are destroyed before being replaced so they are not leaked.
            if (null != data.texture)
            {
                if (null != data.sprite)
                {
                    Destroy(data.sprite);
                }
                Destroy(data.texture);
            }
            data.texture = tex;
            // Reset so GetSprite rebuilds the sprite from the new texture.
            data.sprite = null;
            if (write_cache)
            {
                File.WriteAllBytes(pth, bytes);
            }
        }
        else
        {
            data = new WebPicCacheData();

            data.hash_code_id = hash_code_id;
            data.texture = tex;
            data.sprite = null;

            cache.Add(hash_code_id, data);
            if (write_cache)
            {
                File.WriteAllBytes(pth, bytes);
                SaveListFile();
            }
        }
        return tex;
    }

    /// <summary>
    /// Drops the Unity objects, the file and the list entry; an unknown key does nothing.
    /// </summary>
    public void Remove(int hash_code_id)
    {
        if (cache.ContainsKey(hash_code_id))
        {
            var data = cache[hash_code_id];
            if (null != data.sprite) Destroy(data.sprite);
            if (null != data.texture) Destroy(data.texture);
            cache.Remove(hash_code_id);
            var pth = FilePath(hash_code_id);
            File.Delete(pth);
            SaveListFile();
        }
    }

    /// <summary>
    /// Deletes the directory including list.txt, recreates it, destroys loaded objects before the
    /// map is cleared (their references would otherwise be lost), then writes an empty list.
    /// </summary>
    public void Clear()
    {
        Directory.Delete(root_pth, true);
        Directory.CreateDirectory(root_pth);
        UnLoadedAllPics();
        cache.Clear();
        SaveListFile();
    }

    /// <summary>
    /// Keys remain, so entries can be reloaded from disk later by LoadTexture or a download helper.
    /// </summary>
    public void UnLoadedAllPics()
    {
        cache.ForEach(kvp =>
        {
            if (null != kvp.Value.sprite)
            {
                Destroy(kvp.Value.sprite);
                kvp.Value.sprite = null;
            }
            if (null != kvp.Value.texture)
            {
                Destroy(kvp.Value.texture);
                kvp.Value.texture = null;
            }
        });
    }

    /// <summary>
    /// Being listed means a disk copy is expected; the texture may still be unloaded.
    /// </summary>
    public bool IsInCacheList(int hash_code_id)
    {
        return cache.ContainsKey(hash_code_id);
    }

    /// <summary>
    /// Never touches disk; returns null for unknown or unloaded entries.
    /// </summary>
    public Texture2D GetTexture(int hash_code_id)
    {
        if (cache.ContainsKey(hash_code_id))
        {
            return cache[hash_code_id].texture;
        }
        return null;
    }

    /// <summary>
    /// Reads synchronously; if the listed file is gone, the entry is removed entirely and null
    /// returned.
    /// </summary>
    public Texture2D LoadTexture(int hash_code_id)
    {
        if (!cache.ContainsKey(hash_code_id))
        {
            return null;
        }
        // Unity's object truth test treats a destroyed texture as absent, so it is reloaded.
        if (cache[hash_code_id].texture)
        {
            return cache[hash_code_id].texture;
        }
        var pth = FilePath(hash_code_id);
        if (File.Exists(pth))
        {
            var bytes = File.ReadAllBytes(pth);
            var tmp_tex = CreateTexture2D(bytes);
            cache[hash_code_id].texture = tmp_tex;
            return tmp_tex;
        }
        Remove(hash_code_id);
        return null;
    }

    public static Texture2D CreateTexture2D(byte[] bytes)
    {
        // The 2x2 size is replaced by the image's own size when LoadImage decodes; the texture is
        // linear without mipmaps, and markNonReadable drops the CPU-side copy.
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false, true);
        tex.LoadImage(bytes, true);
        return tex;
    }

    public Sprite GetSprite(int hash_code_id)
    {
        if (cache.ContainsKey(hash_code_id))
        {
            var data = cache[hash_code_id];
            if (data.texture)
            {
                if (null == data.sprite)
                {
                    // The sprite covers the full texture with a centred pivot.
                    data.sprite = Sprite.Create(data.texture, new Rect(0, 0, data.texture.width, data.texture.height), def_sprite_pivot);
                }
                return data.sprite;
            }
        }
        return null;
    }

    public string GetCachePath(int hash_code_id)
    {
        return FilePath(hash_code_id);
    }
}
