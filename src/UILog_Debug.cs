/*
 * Debug panel whose public methods are button handlers, each firing one test action in another
 * singleton: screenshots and sharing, data refreshes, clearing saved flags, login test codes,
 * spawning test map content, tasks and events, and audio playback. It starts hidden. Most map and
 * task actions do nothing unless the LBS mode is running, and the platform-specific ones do
 * nothing outside Android and iOS.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using DG.Tweening;

public class UILog_Debug : MonoSingleton<UILog_Debug>
{
    public RectMask2D mask;
    // Start is called before the first frame update
    void Start()
    {
        // RectMask2D clips the panel's content to its rect.
        mask.enabled = true;
        gameObject.SetActive(false);
    }

    public void TestMiniPorg()
    {
        MiniProg.Instance.DebugTestMiniProg();
    }
    /// <summary>
    /// Android saves through NativeApp and iOS through NativeAppIOS, both from the path of the last
    /// screenshot; other platforms, the editor included, do nothing.
    /// </summary>
    public void ScreenShotTest()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            ScreenShot.Instance.take_screen_shot();
            NativeApp.Instance.saveImageToPhotoAlbum(ScreenShot.Instance.last_screenshot_filepath);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ScreenShot.Instance.take_screen_shot();
            NativeAppIOS.Instance.saveImageToPhotoAlbum(ScreenShot.Instance.last_screenshot_filepath);
        }
    }

    /// <summary>
    /// Both platform branches make the same call; this and WXShareFriendsTest differ only in the
    /// flag passed to wx_share.
    /// </summary>
    public void WXShareTest()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            ScreenShot.Instance.wx_share(false);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ScreenShot.Instance.wx_share(false);
        }
    }
    public void WXShareFriendsTest()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            ScreenShot.Instance.wx_share(true);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ScreenShot.Instance.wx_share(true);
        }
    }

    public void UpdatePlayerData()
    {
        // Refreshes run only while the LBS or AR mode is running.
        if (App.IsRunLBS() || App.IsRunAR())
        {
            Player.Instance.UpdatePlayerData();
        }
    }
    public void RefreshBag()
    {
        if (App.IsRunLBS() || App.IsRunAR())
        {
            MonoSingleton<Bag>.Instance.RefreshBag(false);
        }
    }
    public void ClearTeachFlag()
    {
        TeachData.Instance.ClearTeachFlag();
    }

    public void ClearAnnouncementFlag()
    {
        // Resetting these flags lets the announcement and the privacy prompt pop up again.
        Announcement.Instance.DontPopAnnouncementToday = false;
    }

    public void ClearHadPopPrivacyOnceFlag()
    {
        MonoSingleton<App>.Instance.HadPopPrivacyOnce = false;
    }

    public void ReturnToLogin()
    {
        // Returns through the controller of whichever mode is running; with neither running
        // nothing happens.
        if (App.IsRunLBS())
        {
            LBSGame.Instance.OnReturnToLogin();
        }
        else if (App.IsRunAR())
        {
            ARGameController.Instance.OnReturnToLogin();
        }
    }
    public void CloseApp()
    {
        NativeApp.Instance.CloseApp();
    }

    public void UnLoadedAllPic()
    {
        WebPicCacher.Instance.UnLoadedAllPics();
    }
    public void UnloadUnusedAssets()
    {
        // Unloads assets that nothing references; with GC.Collect below these serve as manual
        // memory tests.
        Resources.UnloadUnusedAssets();
    }
    public void DoGCCollect()
    {
        GC.Collect();
    }
    public void MenuEnterAR()
    {
        if (null != UIMenu.Instance)
        {
            UIMenu.Instance.LoadAR();
        }
    }
    public void TestWebPicDownloader()
    {
        WebPicDownloader.Instance.AddTask("https://img.media-host.example/20201124/05d88b0a-2743-4bd7-bf09-98c4b3dfdd71.png", null);
    }

    public void SetDefaultLoginTestCode()
    {
        // Stores a fixed login test code under the shared PlayerPrefs key; each setter overwrites
        // the one before.
        PlayerPrefs.SetString(Constants.login_test_code_save_key, "LOGIN_TEST_CODE_1");
    }
    public void SetDefaultLoginTestCode2()
    {
        PlayerPrefs.SetString(Constants.login_test_code_save_key, "LOGIN_TEST_CODE_2");
    }

    public void SetRandomLoginTestCode()
    {
        // Format "N" gives 32 hex digits with no hyphens, so each press stores a new unique code.
        string testcode = Guid.NewGuid().ToString("N");
        PlayerPrefs.SetString(Constants.login_test_code_save_key, testcode);
    }

    public void DebugMoveAllPoiToNearby(int radius)
    {
        if (!App.IsRunLBS())
        {
            return;
        }

        LBSPois.Instance.DebugMoveAllPoiToNearby(radius);
    }

    /// <summary>
    /// This and the tenant spawner return at once outside LBS mode and pass a fixed 100f along with
    /// the count.
    /// </summary>
    public void CreRandomBox(int count)
    {
        if (!App.IsRunLBS())
        {
            return;
        }

        Boxes.Instance.CreRandomBox(count, 100f);
    }

    public void CreRandomTenant(int count)
    {
        if (!App.IsRunLBS())
        {
            return;
        }

        Tenants.Instance.CreRandomTenant(count, 100f);
    }
    public void CrePreDefTenant(int area)
    {
        if (!App.IsRunLBS())
        {
            return;
        }
        Tenants.Instance.CrePreDefTenant(area);
    }

    public void CreAMapPoi(int radius)
    {
        if (!App.IsRunLBS())
        {
            return;
        }
        Tenants.Instance.CreAMapPoi(radius);
    }

    public void DebugTestBagItem()
    {
        MonoSingleton<Bag>.Instance.DebugTestBagItem();
    }

    public void DebugCreTestTasks()
    {
        if (!App.IsRunLBS())
        {
            return;
        }

        Tasks.Instance.DebugCreTestTasks();
    }

    public void FinishCurSubTask()
    {
        if (!App.IsRunLBS())
        {
            return;
        }

        CurTask.Instance.DebugFinishCurSubTask();
    }

    public void TriggerEventChoice()
    {
        if (!App.IsRunLBS())
        {
            return;
        }

        Events.Instance.DebugTriggerNewEvent(EventKind.Choice);
    }

    public void DebugTestFeedBack()
    {
        MonoSingleton<FeedBack>.Instance.DebugTestFeedBack();
    }

    public void TestBT()
    {
        UIVideoTest.Instance.ShowHide();
    }

    public void XimalayaTest(int act)
    {
        // Act -1 plays one id and, since the next check is a separate if, then falls through with
        // no further match; 0 and 1 play comma-separated id lists, 2 pauses, 3 resumes, 4 stops,
        // other values do nothing.
        if (act == -1)
        {
            NativeApp.Instance.XMLY_Play("47687914");
        }

        if (act == 0)
        {
            NativeApp.Instance.XMLY_Play("47687914,338002778");
        }
        else if (act == 1)
        {
            NativeApp.Instance.XMLY_Play("308340727,302332250,296992246");
        }
        else if (act == 2)
        {
            NativeApp.Instance.XMLY_Pause();
        }
        else if (act == 3)
        {
            NativeApp.Instance.XMLY_Resume();
        }
        else if (act == 4)
        {
            NativeApp.Instance.XMLY_Stop();
        }
    }
    public void BgMusicTest(int act)
    {
        // -1 stops the music, 0 plays an empty path, 1 to 3 remote files, 4 a bundled file, and 5
        // and 6 switch the player's use_legacy flag without playing anything.
        if (act == -1)
        {
            Sound.Instance.StopBgMusic();
        }
        else if (act == 0)
        {
            Sound.Instance.PlayBgMusic(string.Empty);
        }
        else if (act == 1)
        {
            Sound.Instance.PlayBgMusic("http://music.163.com/song/media/outer/url?id=523035276.mp3");
        }
        else if (act == 2)
        {
            Sound.Instance.PlayBgMusic("https://img.media-host.example/20201019/1e297fc7-d4dd-4b77-8f05-b49f2065ad45.mp3");
        }
        else if (act == 3)
        {
            Sound.Instance.PlayBgMusic("https://img.media-host.example/20201022/8b3d40e3-3a64-43d4-9d1a-1cc19d5b2459.mp3");
        }
        else if (act == 4) //播放本地音频
        {
            string sFilePath = System.IO.Path.Combine(Application.streamingAssetsPath, "AudioStream\\electronic-senses-shibuya.mp3");
            // Both slash kinds are normalised to the platform separator, so the backslash in the
            // relative part becomes '/' on Android and iOS.
            sFilePath = sFilePath.Replace('/', System.IO.Path.DirectorySeparatorChar).Replace('\\', System.IO.Path.DirectorySeparatorChar);
            Sound.Instance.PlayBgMusic(sFilePath);
        }
        else if (act == 5)
        {
            Sound.Instance.web_bg_music.player.use_legacy = true;
        }
        else if (act == 6)
        {
            Sound.Instance.web_bg_music.player.use_legacy = false;
        }
    }
}
