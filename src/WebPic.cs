/*
 * Binds a UI Image to a picture URL. SetPicUrl keys everything by the URL's string hash: a sprite
 * already in WebPicCacher is shown at once, otherwise the image is cleared and a download task is
 * queued on the chosen channel. When that task's callback arrives, the sprite is read back from
 * the cache and applied through SetSprite, which also raises OnSpriteChanged. The pending task is
 * the shared state: it is cancelled when the URL changes or the component is destroyed, and
 * callbacks from any other task are ignored.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class WebPic : MonoBehaviour
{
    [Header("图片使用的下载通道")]
    public WPDLChannel channel;

    [Header("Image目标")]
    public Image img;

    [Header("设置Image.overrideSprite属性")]
    [Tooltip("设置Image.overrideSprite而非直接设置Image.sprite属性")]
    public bool overrideSprite = true;

    public Action<WebPic> OnSpriteChanged;

    [Header("运行时")]
    public string pic_url;
    public int hash_code;
    public Sprite sprite;
    /// <summary>
    /// Pending download for the current URL; null when nothing is queued or the callback has
    /// already arrived.
    /// </summary>
    WebPicDownloadTask task;

    private void Awake()
    {
        if (null == img)
        {
            img = GetComponent<Image>();
        }
    }

    private void OnDestroy()
    {
        // The downloader singleton may already be gone during teardown, so the task is only
        // cancelled while it exists.
        if (task != null && null != MonoSingleton<WebPicDownloader>.Instance)
        {
            MonoSingleton<WebPicDownloader>.Instance.DelTask(task);
        }
    }

    public void SetPicUrl(string pic_url)
    {
        // A null or single-space URL is treated as empty: the image is cleared and no task is
        // queued.
        if (pic_url == null || " " == pic_url)
        {
            pic_url = string.Empty;
        }
        if (this.pic_url == pic_url)
        {
            if (task != null)
            {
                // A pending task for the same hash is kept and waited on; only the image is
                // cleared meanwhile.
                if (task.url_hash_code == hash_code)
                {
                    SetSprite(null);
                    return;
                }
                // Cancelling before dropping the reference keeps the channel from calling back for
                // a URL that is no longer shown.
                MonoSingleton<WebPicDownloader>.Instance.DelTask(task);
                task = null;
            }
        }
        else
        {
            this.pic_url = pic_url;
            // Cache and task lookups use this hash, not the URL text.
            hash_code = this.pic_url.GetHashCode();
            if (task != null)
            {
                if (task.url_hash_code == hash_code)
                {
                    SetSprite(null);
                    return;
                }
                MonoSingleton<WebPicDownloader>.Instance.DelTask(task);
                task = null;
            }
        }
        // GetSprite also returns null for an entry that is listed but not loaded, so such a
        // picture still goes through a task, whose helper reads it from disk.
        Sprite tmp_sprite = MonoSingleton<WebPicCacher>.Instance.GetSprite(hash_code);
        if (null == tmp_sprite)
        {
            SetSprite(null);
            // An empty URL leaves the image cleared with no task.
            if (string.Empty != this.pic_url)
            {
                task = MonoSingleton<WebPicDownloader>.Instance.AddTask(this.pic_url, hash_code, OnWebPicDownloaded, channel);
            }
        }
        else
        {
            SetSprite(tmp_sprite);
        }
    }

    /// <summary>
    /// With overrideSprite, Image.sprite stays as the fallback that Unity shows whenever the
    /// override is null.
    /// </summary>
    void SetSprite(Sprite new_sprite)
    {
        sprite = new_sprite;
        if (overrideSprite)
        {
            img.overrideSprite = sprite;
        }
        else
        {
            img.sprite = sprite;
        }
        OnSpriteChanged?.Invoke(this);
    }

    /// <summary>
    /// Tints the image by how far the sprite's pixel area exceeds the rect area: a 200x200 sprite
    /// in a 100x100 rect gives 40000 against 10000, at least 2.25x but under 5x, so yellow.
    /// Preferred-size fitters are skipped because the rect then follows the sprite.
    /// </summary>
    void DebugCheckSizeOnce()
    {
        img.color = Color.white;
        var scale_fitter = img.GetComponent<ContentSizeFitter>();
        if (scale_fitter)
        {
            if (scale_fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize ||
                scale_fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
            {
                return;
            }
        }
        if (null != sprite)
        {
            var r = img.rectTransform.rect;
            if (sprite.rect.width * sprite.rect.height >= r.width * r.height * 10)
            {
                img.color = Color.magenta;
                return;
            }
            if (sprite.rect.width * sprite.rect.height >= r.width * r.height * 5)
            {
                img.color = Color.red;
                return;
            }
            if (sprite.rect.width * sprite.rect.height >= r.width * r.height * 2.25f)
            {
                img.color = Color.yellow;
            }
        }
    }

    void OnWebPicDownloaded(WebPicDownloadTask t)
    {
        // Only the current task's callback is applied, so a result for a task that was replaced
        // meanwhile cannot overwrite the newer picture.
        if (task == t)
        {
            task = null;
            if (t.success)
            {
                // On success the texture is already cached; the sprite is built there on first
                // request.
                var tmp_sprite = MonoSingleton<WebPicCacher>.Instance.GetSprite(t.url_hash_code);
                SetSprite(tmp_sprite);
            }
            else
            {
                SetSprite(null);
            }
        }
    }
}
