/*
 * Controls the event video. Init either loads and plays a URL, lowering background music and
 * showing the pause button, or clears the player and hides all controls when the URL is empty. The
 * control bar appears on taps and button clicks, and Update hides it after 3 seconds, holding the
 * timer while the time slider is being touched. Play and pause swap the two buttons and lower or
 * restore music volume; the video-end callback does the same as a pause. Full screen moves the
 * video container between two parent rects, and Stop leaves full screen before stopping the player
 * and restoring music.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 事件视频播放控制
/// </summary>
public class UIEventVideoHelper : MonoBehaviour
{
    public EasyMoviePlayer easy_movie;

    [Header("画面容器")]
    public RectTransform normal_container;
    public RectTransform full_screen_container;

    [Header("播放控制")]
    public GameObject play_control_panel;
    public RectTransform play_control_bar;
    public Button play_video_bt;
    public Button pause_video_bt;
    public UIEventVideoTimeSlider slider;
    public Button full_screen_bt;

    [Header("其它")]
    public Button exit_full_screen_bt;

    [Header("运行时")]
    public string video_url;
    /// <summary>
    /// Seconds left before the bar hides, with 0 meaning no timer is running. ShowPlayControlBar
    /// sets it to 3 and HidePlayControlBar sets it to 0.
    /// </summary>
    public float play_control_bar_hide_counter;

    private void Start()
    {
        // A manual seek restarts the 3 s hide timer.
        this.slider.OnManualSeeked.AddListener(OnSliderManualSeeked);
    }
    private void Update()
    {
        if (this.play_control_bar_hide_counter > 0)
        {
            // While the pointer is over, pressed on or dragging the slider, the timer is frozen so
            // the bar stays up under the finger.
            if (slider.IsManualOperating())
            {
                return;
            }
            this.play_control_bar_hide_counter -= Time.deltaTime;
            // The check comes after subtracting, so the frame that takes the counter from 0.01 to
            // below zero hides the bar.
            if (this.play_control_bar_hide_counter < 0)
            {
                HidePlayControlBar();
            }
        }
    }
    public void Init(string video_url)
    {
        this.video_url = video_url;
        if (string.IsNullOrEmpty(this.video_url))
        {
            this.easy_movie.Init(string.Empty);
            this.easy_movie.raw_image.gameObject.SetActive(false);
            this.play_control_panel.SetActive(false);
            this.HidePlayControlBar();
            this.exit_full_screen_bt.gameObject.SetActive(false);
        }
        else
        {
            this.easy_movie.Init(this.video_url);
            this.easy_movie.raw_image.gameObject.SetActive(true);
            this.easy_movie.Play();
            // Music is lowered only in this branch; the empty-URL branch leaves the volume as it
            // is.
            BgMusicVolumeDown(true);

            this.play_control_panel.SetActive(true);
            // The bar starts hidden even while the video plays.
            this.HidePlayControlBar();
            this.play_video_bt.gameObject.SetActive(false);
            this.pause_video_bt.gameObject.SetActive(true);
            this.slider.ReSet();

            this.full_screen_bt.gameObject.SetActive(true);
            exit_full_screen_bt.gameObject.SetActive(false);
        }
    }
    void BgMusicVolumeDown(bool volume_down)
    {
        if (volume_down)
        {
            MonoSingleton<Sound>.Instance.BgMusicVolumeDown();
        }
        else
        {
            MonoSingleton<Sound>.Instance.BgMusicVolumeResume();
        }
    }
    public void Stop()
    {
        // Full screen is detected from the container's parent. It is undone before stopping so the
        // next Init starts in the normal container.
        if (this.easy_movie.video_container.parent == this.full_screen_container)
        {
            SwitchFullScreen(false);
        }
        this.easy_movie.Stop();
        BgMusicVolumeDown(false);
    }
    void SwitchFullScreen(bool full_screen)
    {
        if (full_screen)
        {
            // In full screen the control bar is raised 40 units.
            play_control_bar.anchoredPosition = Vector2.up * 40;
            this.exit_full_screen_bt.gameObject.SetActive(true);
            this.full_screen_container.gameObject.SetActive(true);
            this.easy_movie.video_container.SetParent(full_screen_container, false);
            // SetParent with false keeps local values, so the size is reset on both paths and
            // ResizeAspect refits the picture afterwards.
            this.easy_movie.video_container.sizeDelta = Vector2.zero;
            this.normal_container.gameObject.SetActive(false);
        }
        else
        {
            play_control_bar.anchoredPosition = Vector2.zero;
            this.exit_full_screen_bt.gameObject.SetActive(false);
            this.normal_container.gameObject.SetActive(true);
            this.easy_movie.video_container.SetParent(normal_container, false);
            this.easy_movie.video_container.sizeDelta = Vector2.zero;
            this.full_screen_container.gameObject.SetActive(false);
        }
        this.easy_movie.ResizeAspect();
    }

    public bool IsPlaying()
    {
        return this.easy_movie.IsPlaying();
    }

    public void OnPlayControlPanelClicked()
    {
        UILog.Log(new object[] { "OnPlayControlPanelClicked", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), this.easy_movie.media_player.GetCurrentState()), this.video_url });
        // Playback toggles only if the bar is already showing, so the first tap on a hidden bar
        // just reveals it.
        if (this.play_control_bar.gameObject.activeSelf)
        {
            if (this.play_video_bt.gameObject.activeSelf)
            {
                DoPlay();
            }
            else if (this.pause_video_bt.gameObject.activeSelf)
            {
                DoPause();
            }
        }
        ShowPlayControlBar();
    }
    private void ShowPlayControlBar()
    {
        this.play_control_bar.gameObject.SetActive(true);
        this.play_control_bar_hide_counter = 3f;
    }
    private void HidePlayControlBar()
    {
        this.play_control_bar.gameObject.SetActive(false);
        this.play_control_bar_hide_counter = 0;
    }
    public void OnPlayVideoBTClicked()
    {
        UILog.Log(new object[] { "OnPlayVideoBTClicked", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), this.easy_movie.media_player.GetCurrentState()), this.video_url });
        DoPlay();
        ShowPlayControlBar();
    }
    private void DoPlay()
    {
        this.play_video_bt.gameObject.SetActive(false);
        this.pause_video_bt.gameObject.SetActive(true);
        this.easy_movie.Play(); 
        BgMusicVolumeDown(true);
    }
    public void OnPauseVideoBTClicked()
    {
        UILog.Log(new object[] { "OnPauseVideoBTClicked", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), this.easy_movie.media_player.GetCurrentState()), this.video_url });
        DoPause();
        ShowPlayControlBar();
    }
    private void DoPause()
    {
        this.play_video_bt.gameObject.SetActive(true);
        this.pause_video_bt.gameObject.SetActive(false);
        this.easy_movie.Pause();
        BgMusicVolumeDown(false);
    }
    public void OnSliderManualSeeked()
    {
        ShowPlayControlBar();
    }
    public void OnFullScreenBTClicked()
    {
        UILog.Log(new object[] { "OnFullScreenBTClicked", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), this.easy_movie.media_player.GetCurrentState()), this.video_url });
        ShowPlayControlBar();
        // Toggles according to whether the full-screen container is currently active.
        SwitchFullScreen(!this.full_screen_container.gameObject.activeSelf);
    }
    public void OnExitFullScreenBTClicked()
    {
        UILog.Log(new object[] { "OnExitFullScreenBTClicked", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), this.easy_movie.media_player.GetCurrentState()), this.video_url });
        SwitchFullScreen(false);
    }
    public void OnVideoPlayEnd(EasyMoviePlayer player)
    {
        UILog.Log(new object[] { "OnVideoPlayEnd", Enum.GetName(typeof(MediaPlayerCtrl.MEDIAPLAYER_STATE), this.easy_movie.media_player.GetCurrentState()), this.video_url });
        // Resets to the play state and restores music, the same as a pause.
        this.play_video_bt.gameObject.SetActive(true);
        this.pause_video_bt.gameObject.SetActive(false);
        BgMusicVolumeDown(false);
    }
}
