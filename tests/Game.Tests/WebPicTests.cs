/*
 * Tests loading web pictures: a WebPic asks WebPicCacher for a URL, and the image is downloaded,
 * saved under the data folder and listed in list.txt by the hash code of the URL. The tests use
 * Server.Hits to show that later shows, after textures are unloaded or the engine restarts, read
 * the disk copy without a new request. They also run the WebPicTest scene component and the
 * WaitDownloadWebPic and WaitDownloadWebPics yield instructions.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class WebPicTests : GameTest
{
    /// <summary>
    /// The file names carry the pixel size the tests expect back, for example 40x20.
    /// </summary>
    static string Pic(string name) { return Server.BaseUrl + "pic/" + name; }

    [Fact]
    public void APictureIsDownloadedCachedOnDiskAndShownAtItsSize()
    {
        EnterLBS();
        WebPic pic = UIPlayerSetting.Instance.head_pic;
        pic.SetPicUrl(Pic("shown_40x20.png"));
        WaitFor(() => pic.img.overrideSprite != null);
        Assert.Equal(new Rect(0, 0, 40, 20), pic.img.overrideSprite.rect);
        // Cache entries are keyed by the URL's GetHashCode, both for the file path and in
        // list.txt.
        string cached = WebPicCacher.Instance.GetCachePath(Pic("shown_40x20.png").GetHashCode());
        Assert.True(File.Exists(cached));
        Assert.StartsWith(Path.Combine(DataDir, "WebPicCache"), Path.GetFullPath(cached));
        Assert.Contains(Pic("shown_40x20.png").GetHashCode().ToString(), File.ReadAllText(Path.Combine(DataDir, "WebPicCache", "list.txt")));
        // A blank URL, like null below, clears the shown sprite.
        pic.SetPicUrl(" ");
        Assert.Null(pic.img.overrideSprite);
        pic.SetPicUrl(Pic("shown_40x20.png"));
        // Null right after a URL clears the sprite at once, without waiting for the pending load.
        pic.SetPicUrl(null);
        Assert.Null(pic.img.overrideSprite);
    }

    [Fact]
    public void AShownPictureComesFromTheDiskCacheWithoutARequest()
    {
        string url = Pic("again_16x16.png");
        EnterLBS();
        WebPic pic = UIPlayerSetting.Instance.head_pic;
        pic.SetPicUrl(url);
        WaitFor(() => pic.img.overrideSprite != null);
        // One request so far; the checks below show that it stays one.
        Assert.Equal(1, Server.Hits["pic/again_16x16.png"]);

        // Textures unloaded: the next show reads the file.
        WebPicCacher.Instance.UnLoadedAllPics();
        Assert.Null(WebPicCacher.Instance.GetTexture(url.GetHashCode()));
        UIPlayerSetting.Instance.head_frame.SetPicUrl(url);
        WaitFor(() => UIPlayerSetting.Instance.head_frame.img.overrideSprite != null);

        // A new start with the same data: the cache list on disk is read again.
        EngineLoop.Reset();
        Program.LoadFirstScene();
        EnterLBS();
        pic = UIPlayerSetting.Instance.head_pic;
        pic.SetPicUrl(url);
        WaitFor(() => pic.img.overrideSprite != null);
        Assert.Equal(16, pic.img.overrideSprite.texture.width);
        Assert.Equal(1, Server.Hits["pic/again_16x16.png"]);
    }

    [Fact]
    public void WebPicTestShowsItsFirstPictureAndQueuesTheRest()
    {
        WebPicTest test = Object.FindObjectOfType<WebPicTest>();
        WebPic pic = test.pic;
        // The first picture is shown, and the second is downloaded into the cache list in the
        // background.
        WaitFor(() => pic.img.overrideSprite != null && WebPicCacher.Instance.IsInCacheList(test.pics[1].GetHashCode()));
        Assert.Equal(32, pic.img.overrideSprite.texture.width);
        // The WebPicTest object removes itself once started.
        Assert.Null(Object.FindObjectOfType<WebPicTest>());
    }

    [Fact]
    public void WaitingForPicturesEndsWhenAllAreInAndNamesTheFailedOnes()
    {
        var missing = Server.BaseUrl + "nopic/gone.png";
        var wait = new WaitDownloadWebPics(new List<string> { Pic("a_8x8.png"), missing, Pic("b_8x8.png") });
        bool done = false;
        App.Instance.StartCoroutine(Wait(wait, () => done = true));
        WaitFor(() => done);
        // A single failed URL makes the whole wait fail, and only that URL is listed in
        // failed_urls.
        Assert.False(wait.success);
        Assert.Equal(new List<string> { missing }, wait.failed_urls);
        // A failure does not stop the pictures after it from being cached.
        Assert.True(WebPicCacher.Instance.IsInCacheList(Pic("b_8x8.png").GetHashCode()));

        var one = new WaitDownloadWebPic(Pic("a_8x8.png"));
        done = false;
        App.Instance.StartCoroutine(Wait(one, () => done = true));
        WaitFor(() => done);
        Assert.True(one.success);

        var none = new WaitDownloadWebPics(new List<string>());
        // An empty list needs no waiting and counts as success.
        Assert.False(none.keepWaiting);
        Assert.True(none.success);
    }

    static IEnumerator Wait(CustomYieldInstruction w, System.Action then)
    {
        // The coroutine resumes only after keepWaiting turns false, so the callback marks the real
        // end.
        yield return w;
        then();
    }
}
