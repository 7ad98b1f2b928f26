/*
 * Builds and drives the game's scenes outside the Unity editor. It copies the shipped streaming
 * assets into place, registers a builder for each of the three scenes, loads the menu and ticks
 * EngineLoop until Ctrl+C or a quit request. Each builder creates its objects through Add, which
 * keeps a new object inactive while a setup lambda fills the fields an Inspector would, so Awake
 * already sees them. The menu builder makes the persistent objects once, under a DontDestroyOnLoad
 * root. The LBS builder adds the screens, inactive POI prefabs from NewPrefab, and the media
 * wiring the event cards need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The program's start. Unity would load the game's scenes and call its components; this does
/// that part: it tells the SceneManager what each scene holds (one GameObject per component, its
/// Inspector values set before it wakes, as a loaded scene has them), loads the first scene and
/// runs the frame loop until the process is stopped.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        bool stop = false;
        // Setting e.Cancel keeps Ctrl+C from killing the process at once; the lambda captures
        // stop, so the loop below ends after the current tick.
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
        LoadFirstScene();
        // The loop also ends when game code asks EngineLoop to quit, for example after a refused
        // forced update.
        while (!stop && !EngineLoop.QuitRequested)
        {
            EngineLoop.Tick();
            // Sleeps one frame's share of a second, in whole milliseconds: a target of 60 gives
            // 1000 / 60 = 16 ms.
            Thread.Sleep(1000 / Application.targetFrameRate);
        }
    }

    /// <summary>Registers the scenes and loads the first one (the tests start the game here).</summary>
    public static void LoadFirstScene()
    {
        // The assets are copied before any scene is built, so components that read
        // streamingAssetsPath while waking find the files.
        InstallStreamingAssets();
        SceneManager.Register(AppController.MenuScene, BuildMenuScene);
        SceneManager.Register(AppController.LBSScene, BuildLBSScene);
        SceneManager.Register(AppController.ARScene, BuildARScene);
        // Every builder is registered before this load; the menu builder runs here and its objects
        // wake in the order they are added.
        SceneManager.LoadScene(AppController.MenuScene);
    }

    /// <summary>The files the game ships (src/StreamingAssets) go where streamingAssetsPath points, as an install puts them.</summary>
    static void InstallStreamingAssets()
    {
        string from = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        // Walks every file in every subfolder of the shipped folder. If that folder does not
        // exist, Directory.GetFiles throws and the game never starts.
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path relative to the shipped folder, so a file in a subfolder of
            // the source lands in the same subfolder of the target.
            string to = Path.Combine(Application.streamingAssetsPath, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            // Overwrites an existing copy, so each start gets the shipped version.
            File.Copy(file, to, true);
        }
    }

    /// <summary>
    /// A component on its own object, woken after setup has set its Inspector values.
    /// </summary>
    static T Add<T>(Transform parent, Action<T> setup = null) where T : Component
    {
        // The object takes the component's type name, and parent null leaves it at the scene root.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        // setup may be null, in which case the component wakes with its default field values.
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    static List<Sprite> BlankSprites(string name, int count)
    {
        var tex = new Texture2D(4, 4);
        // Range(1, count) yields count sprites; all of them share the one 4x4 texture, each
        // covering the whole texture with a centred pivot.
        return Enumerable.Range(1, count).Select(i => Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f))).ToList();
    }

    // ------------------------------------------------------------------ the menu scene
    static void BuildMenuScene()
    {
        // The persistent objects are built once; later loads of the menu find them still there.
        if (null == App.Instance)
        {
            BuildPersistentObjects();
        }
        // These have no parent under the persistent root, so they go away with the menu scene and
        // are made again on each load.
        Add<MenuController>(null);
        Add<UIMenu>(null);
    }

    static void BuildPersistentObjects()
    {
        // Marking this root DontDestroyOnLoad carries all of its children through every later
        // scene load.
        var root = new GameObject("Persistent").transform;
        UnityEngine.Object.DontDestroyOnLoad(root);

        // Everything logs through UILog, so it wakes first.
        Add<UILog>(root, l => l.search_input.onValueChanged.AddListener(l.OnFilterInputFieldValueChanged));
        Add<EventSystem>(root);
        Add<NativeApp>(root);
        Add<NativeAppIOS>(root);
        Add<WebPicCacher>(root);
        // Adds, for each WPDLChannel value, one WebPicDownloadChannel and two WebPicDownloadHelper
        // components on the downloader's own object. With three channel values that makes nine
        // extra components, and all of them wake together with the downloader.
        Add<WebPicDownloader>(root, d =>
        {
            foreach (WPDLChannel ch in Enum.GetValues(typeof(WPDLChannel)))
            {
                d.gameObject.AddComponent<WebPicDownloadChannel>().channel = ch;
                for (int i = 0; i < 2; i++)
                {
                    d.gameObject.AddComponent<WebPicDownloadHelper>().channel = ch;
                }
            }
        });
        // Gives each of the three audio sources an empty clip that carries the source's name, and
        // makes the default background music loop.
        Add<Sound>(root, s =>
        {
            s.bg_music_volume_event_down_pct = 0.3f;
            foreach (var a in new[] { s.button_click_as, s.open_box_as, s.def_loc_bg_music_source })
            {
                a.clip = new AudioClip { name = a.name };
            }
            s.def_loc_bg_music_source.loop = true;
        });
        Add<XMLYPlayer>(root);
        Add<AndroidPermissionHelper>(root);
        Add<DeviceOrientationMonitor>(root);
        // The editor simulates the location at the street where the server's boxes and shops are.
        Add<AMapLocationHelperMono>(root, a =>
        {
            // The single area point's id is the same text that editor_simulate_who names below.
            a.points = new List<AMapLocationHelperMono.AreaCenterPoint>
            {
                new AMapLocationHelperMono.AreaCenterPoint { id = "street", addr = "示例商业街", latitude_z = 31.2304, longitude_x = 121.4737 },
            };
            a.editor_simulate = true;
            a.editor_simulate_who = "street";
            // Both key lists are set empty rather than left unset.
            a.androidkeys = new List<AMapLocationHelperMono.KeyData>();
            a.iOSkeys = new List<AMapLocationHelperMono.KeyData>();
            a.max_no_data_time = 10;
        });
        Add<ScreenShot>(root);
        Add<UIAnimationMgr>(root);
        Add<UIDebug>(root);

        // The data managers.
        Add<GameSetting>(root);
        Add<APIToken>(root);
        Add<CheckVersion>(root);
        Add<Player>(root);
        Add<PlayerHeadIcon>(root);
        Add<HeadFrames>(root);
        Add<TeachData>(root);
        Add<Tenants>(root);
        Add<Boxes>(root);
        Add<LBSPois>(root);
        Add<DailyBoxPrize>(root);
        Add<PhotoFrame>(root);
        Add<ARPic>(root);
        Add<Bag>(root);
        Add<BagItemTypeGrouping>(root);
        Add<BagFormula>(root);
        Add<Exchange>(root);
        Add<InviteCode>(root);
        Add<MiniProg>(root);
        Add<Announcement>(root);
        Add<Message>(root);
        Add<FeedBack>(root);
        Add<Events>(root);
        Add<Tasks>(root);
        Add<CurTask>(root);
        Add<CurActivityEvent>(root);

        // App comes after the data managers whose calls its Start makes. BuildMenuScene's
        // App.Instance check is what keeps this whole method from running a second time.
        Add<App>(root);
        Add<AppController>(root);

        // The popups, the privacy page, the debug console and its tools, which the start and the menu use too.
        Add<UIPop>(root);
        Add<UIPopPrize>(root);
        Add<UIPopText>(root);
        Add<UIPopInput>(root);
        Add<UIPopCopy>(root);
        Add<UIPopPrivacy>(root);
        Add<UILog_Debug>(root);
        // Every media URL is built on Constants.api_server, so the test video and both audio URLs
        // follow the GAME_API_SERVER setting.
        Add<UIVideoTest>(root, v =>
        {
            v.mpc.m_strFileName = Constants.api_server + "video/test.mp4";
            // audio_stream_base is copied from audio_stream before the screen wakes.
            v.audio_stream_base = v.audio_stream;
            v.toggle_url1.text = Constants.api_server + "audio/test1.mp3";
            v.toggle_url2.text = Constants.api_server + "audio/test2.mp3";
        });
        Add<UIDownloadSlider>(root);
        Add<UIUpdateLoadTarget>(root);
        Add<InputFieldBugSolver>(root);
        Add<ButtonClickSound>(root);
        Add<ImagePictureHolder>(root);
        // The two test picture paths are also built on the game server.
        Add<WebPicTest>(root, t => t.pics = new List<string> { Constants.api_server + "pic/test1_32x32.png", Constants.api_server + "pic/test2_48x24.png" });
    }

    /// <summary>The text grows to the height its content needs, as a ContentSizeFitter makes it.</summary>
    static void FitHeight(Text text)
    {
        // Only the vertical size is fitted; the text keeps its width.
        text.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    static Image NewImage(Transform parent)
    {
        // Unlike Add, this object starts active; inside a setup lambda its parent is still
        // inactive, so the image wakes when the parent does.
        var go = new GameObject("Image");
        go.transform.SetParent(parent, false);
        return go.AddComponent<Image>();
    }

    // ------------------------------------------------------------------ the LBS scene
    static void BuildLBSScene()
    {
        // The MainCamera tag lets Camera.main find this camera, and EasyARManager is added as its
        // child.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        Add<EasyARManager>(cam.transform);
        Add<LBSEffectPlayer>(null);
        Add<LBSPoiManager>(null);
        // The four POI prefabs are children of the cacher and stay inactive, because NewPrefab
        // never activates them.
        Add<LBSPoiUICacher>(null, c => c.poi_ui_prefabs = new List<LBSPoiUI>
        {
            NewPrefab<LBSPoiTenant>(c.transform),
            NewPrefab<LBSPoiStall>(c.transform),
            NewPrefab<LBSPoiNavPoint>(c.transform),
            NewPrefab<LBSPoiBox>(c.transform),
        });
        Add<StepCounter>(null);
        Add<Security>(null);
        Add<UIHUD>(null);
        Add<UIHudEvent>(null);
        Add<UIHudMission>(null);
        Add<UIHudUserInfo>(null);
        Add<UIMessage>(null);
        Add<UIMiniProg>(null);
        Add<UIReturnLogin>(null);
        Add<MelnoNexDebug>(null);
        // The screens that only the LBS game opens.
        Add<UIDiceAnimator>(null, d =>
        {
            // Six animation frames and six result faces, each a blank sprite.
            d.anim_spr = BlankSprites("dice_anim", 6);
            d.result_spr = BlankSprites("dice", 6);
        });
        Add<UIStore>(null);
        Add<UIGameSetting>(null);
        Add<UIAnnouncement>(null);
        Add<UIBag>(null, b => FitHeight(b.detail_intro.text));
        Add<UIBagItemDetail>(null);
        Add<UIBagItemSell>(null);
        Add<UIBagItemUse>(null);
        Add<UIBagItemCombin>(null);
        Add<UIExchange>(null);
        Add<UIPlayerSetting>(null);
        Add<UIPlayerFeedBack>(null);
        Add<UIMission>(null, m =>
        {
            // Only the first mission item is given three tag images, a minimum intro height of 40
            // and a self-fitting intro text.
            m.items[0].tags = new Image[] { NewImage(m.items[0].transform), NewImage(m.items[0].transform), NewImage(m.items[0].transform) };
            m.items[0].intro_txt_layout.minHeight = 40;
            FitHeight(m.items[0].intro_txt_auto_height);
        });
        Add<UIMissionChapter>(null);
        Add<UIEventTrigger>(null, t => t.timeout = 3);
        Add<UIEventStory>(null, s =>
        {
            s.timeout = 20;
            s.prize.speed = 60;
            // Creates four option buttons; ToList runs the creation before the next line reparents
            // them.
            s.opt_bts = Enumerable.Range(0, 4).Select(i => new GameObject("opt_bt").AddComponent<Button>()).ToList();
            // Each button moves under the choice panel and gets a Text on the same object, so
            // opt_txts[i] belongs to opt_bts[i].
            s.opt_txts = s.opt_bts.Select(b => { b.transform.SetParent(s.choce.transform, false); return b.gameObject.AddComponent<Text>(); }).ToList();
            // The scene wires the media ends to the card's helpers, and the time slider to the card's player.
            s.video_helper.easy_movie.OnPlayEnd.AddListener(s.video_helper.OnVideoPlayEnd);
            s.video_helper.slider.media_player = s.video_helper.easy_movie.media_player;
            // The full-screen video container starts hidden.
            s.video_helper.full_screen_container.gameObject.SetActive(false);
            s.audio_helper.xmla.OnPlayEnd.AddListener(s.audio_helper.OnAudioPlayEnd);
        });
        Add<UIEventActivity>(null, a => a.timeout = 15);
        Add<UIEventDiceThrow>(null, d => d.timeout = 15);
        Add<UIEventFingerGuess>(null, f => f.timeout = 15);
        Add<UIEventGuessSize>(null, g => g.timeout = 15);
        Add<UIScreenShot>(null);
        Add<UIScreenShotShare>(null);
        Add<UIPlayerSettingFrameList>(null);
        Add<UIPlayerSettingIconList>(null);
        Add<LBSGame>(null);
    }

    /// <summary>
    /// Builds a POI prefab the same way Add does but never activates it, so it stays inactive, and
    /// returns it as the base type.
    /// </summary>
    static LBSPoiUI NewPrefab<T>(Transform parent) where T : LBSPoiUI
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        T ui = go.AddComponent<T>();
        // A tenant gets an AR icon, two side icons, three extra icons, a logo, four digit images
        // and ten digit sprites. A stall gets one icon and three extra icons. Every other POI type
        // gets no sub-objects.
        if (ui is LBSPoiTenant t)
        {
            t.ARIcon = NewMask(go.transform);
            t.SideIcons = Enumerable.Range(0, 2).Select(i => NewMask(go.transform)).ToList();
            t.exIcons = Enumerable.Range(0, 3).Select(i => NewMask(go.transform)).ToList();
            t.logo = NewMask(go.transform);
            t.imageNums = Enumerable.Range(0, 4).Select(i => NewImage(go.transform)).ToList();
            t.spriteNums = BlankSprites("num", 10);
        }
        if (ui is LBSPoiStall s)
        {
            s.arStallIcon = NewMask(go.transform);
            s.exARStallIcons = Enumerable.Range(0, 3).Select(i => NewMask(go.transform)).ToList();
        }
        return ui;
    }

    static MaskImage NewMask(Transform parent)
    {
        var root = new GameObject("MaskImage");
        root.transform.SetParent(parent, false);
        // The picture component sits on the mask's root object, so hiding root hides the picture.
        return new MaskImage { root = root, pic = root.AddComponent<WebPic>() };
    }

    // ------------------------------------------------------------------ the AR scene
    static void BuildARScene()
    {
        // The AR scene holds only its controller.
        Add<ARGameController>(null);
    }
}
