/*
 * Defines the task record shared by channels and callers, and a singleton that persists across
 * scenes and routes AddTask and DelTask to the WebPicDownloadChannel component whose channel
 * matches, collected from the same GameObject in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;


public class WebPicDownloadTask
{
    public WPDLChannel channel;
    public string url;
    public int url_hash_code;
    public OnWebPicDownload receiver;
    /// <summary>
    /// Set just before the receiver is invoked.
    /// </summary>
    public bool success;
}

public class WebPicDownloader : MonoSingleton<WebPicDownloader>
{
    Dictionary<WPDLChannel, WebPicDownloadChannel> channels;
    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);

        var all_channels = GetComponents<WebPicDownloadChannel>().ToList();
        // Two components with the same channel make ToDictionary throw; a channel with no
        // component makes lookups below throw.
        channels = all_channels.ToDictionary(chn => chn.channel);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public WebPicDownloadTask AddTask(string url, OnWebPicDownload receiver)
    {
        return AddTask(url, url.GetHashCode(), receiver, WPDLChannel.Common);
    }

    public WebPicDownloadTask AddTask(string url, int url_hash_code, OnWebPicDownload receiver, WPDLChannel channel)
    {
        return channels[channel].AddTask(url, url_hash_code, receiver);
    }

    public void DelTask(WebPicDownloadTask task)
    {
        // Routed by the channel recorded in the task when it was created.
        channels[task.channel].DelTask(task);
    }
}
