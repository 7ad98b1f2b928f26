/*
 * Fetches one picture per call as a coroutine and reports back through DownloadPicEnd. For a hash
 * in the cache list it uses the loaded texture, or reads the .pic file through UnityWebRequest and
 * decodes it without rewriting the file. Otherwise, or when that yields nothing, it downloads the
 * URL and caches the bytes to disk. A listed entry that still produces no texture is removed from
 * the cache, and the final bool reports whether a texture was obtained.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class WebPicDownloadHelper : MonoBehaviour
{

    [Header("本Helper所属下载通道类型")]
    public WPDLChannel channel;

    /// <summary>
    /// Set by the owning channel; invoked once at the end of every run.
    /// </summary>
    public Action<WebPicDownloadHelper, string, int, bool> DownloadPicEnd;

    public void StartDownLoadPics(string url, int url_hash_code)
    {
        StartCoroutine(RunDownLoadPics(url, url_hash_code));
    }

    IEnumerator RunDownLoadPics(string url, int url_hash_code)
    {
        Texture2D tex = null;
        var is_in_cache_list = MonoSingleton<WebPicCacher>.Instance.IsInCacheList(url_hash_code);
        if (is_in_cache_list)
        {
            tex = MonoSingleton<WebPicCacher>.Instance.GetTexture(url_hash_code);
            if (null == tex)
            {
                var file_url = MonoSingleton<WebPicCacher>.Instance.GetCachePath(url_hash_code);
                if (File.Exists(file_url))
                {
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        file_url = "file://" + file_url;
                    }
                    else
                    {
                        file_url = "file://" + file_url;
                    }
                    var www = UnityWebRequest.Get(file_url);
                    yield return www.SendWebRequest();

                    // An empty or null error is treated as success.
                    var error = www.WWWerror();
                    if (string.IsNullOrEmpty(error))
                    {
                        Log("加载图片成功：" + url + "，" + file_url);
                        // write_cache is false because these bytes came from disk.
                        tex = MonoSingleton<WebPicCacher>.Instance.CachePic(url_hash_code, www.downloadHandler.data, false);
                    }
                    else
                    {
                        Log("加载图片失败：" + url + "，" + file_url + "，" + error);
                    }
                    www.Dispose();
                }
                else
                {
                    Log("图片缓存丢失：" + url + "，" + file_url);
                }
            }
        }
        // Also reached when the disk copy was missing or failed, falling back to the network.
        if (null == tex)
        {
            var www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();

            var error = www.WWWerror();
            if (string.IsNullOrEmpty(error))
            {
                Log("下载图片成功：" + url);
                tex = MonoSingleton<WebPicCacher>.Instance.CachePic(url_hash_code, www.downloadHandler.data, true);
            }
            else
            {
                Log("下载图片出错：" + url + "，" + error);
            }
            www.Dispose();
        }

        // Both sources failed for a listed hash, so the stale entry and its file are dropped.
        if (null == tex && is_in_cache_list)
        {
            MonoSingleton<WebPicCacher>.Instance.Remove(url_hash_code);
        }
        DownloadPicEnd?.Invoke(this, url, url_hash_code, null != tex);
    }

    void Log(string l)
    {
        // Logging is skipped while UILog's flag is set.
        if (MonoSingleton<UILog>.Instance.no_webpicdlhlp_info)
        {
            return;
        }
        UILog.Info("WebPicDLHLP", channel, l);
    }
}
