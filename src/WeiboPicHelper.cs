/*
 * Coroutine yield instructions that queue downloads on the Common channel in their constructors
 * and stop waiting once callbacks arrive. WaitDownloadWebPic waits for one URL;
 * WaitDownloadWebPics counts callbacks against the list size and records the URLs that failed.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaitDownloadWebPic : CustomYieldInstruction
{
    public bool success = false;
    protected bool wait = true;

    public WaitDownloadWebPic(string url)
    {
        MonoSingleton<WebPicDownloader>.Instance.AddTask(url, OnWebPicDownload);
    }

    /// <summary>
    /// Unity polls this each frame; false ends the wait.
    /// </summary>
    public override bool keepWaiting => wait;

    void OnWebPicDownload(WebPicDownloadTask d)
    {
        success = d.success;
        wait = false;
    }
}

public class WaitDownloadWebPics : CustomYieldInstruction
{
    int count;
    public int downloaded;
    public List<string> failed_urls;

    public bool success = false;
    protected bool wait = true;

    public WaitDownloadWebPics(List<string> urls)
    {
        // With an empty list no callback arrives, so there is nothing to wait for and none failed.
        count = urls.Count;
        wait = count > 0;
        success = count == 0;
        failed_urls = new List<string>();
        urls.ForEach(url => {
            MonoSingleton<WebPicDownloader>.Instance.AddTask(url, OnWebPicDownload);
        });
    }

    public override bool keepWaiting => wait;

    void OnWebPicDownload(WebPicDownloadTask d)
    {
        // E.g. three URLs with one failing: after the third callback downloaded is 3, wait is
        // false, success is false and failed_urls holds one URL.
        downloaded++;
        if (!d.success)
        {
            failed_urls.Add(d.url);
        }
        success = failed_urls.Count == 0;
        wait = downloaded < count;
    }
}
