/*
 * Play and pause buttons for one audio clip played through xmla, with the background music lowered
 * while it plays. Only the button for the opposite action is shown, and an empty url hides both.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEventAudioHelper : MonoBehaviour
{
    [Header("喜马拉雅音频")]
    public Button play_audio_bt;
    public Button pause_audio_bt;
    public XMLYPlayerHelper xmla;

    [Header("运行时")]
    public string audio_url;

    public void Init(string audio_url)
    {
        this.audio_url = audio_url;

        // Even with no url the player is still initialised, with an empty string.
        if (string.IsNullOrEmpty(this.audio_url))
        {
            this.xmla.Init(string.Empty);
            this.play_audio_bt.gameObject.SetActive(false);
            this.pause_audio_bt.gameObject.SetActive(false);
        }
        else
        {
            // A non-empty url plays at once, so the pause button is the one shown first.
            this.xmla.Init(this.audio_url);
            this.xmla.Play();
            this.BgMusicVolumeDown(true);
            this.play_audio_bt.gameObject.SetActive(false);
            this.pause_audio_bt.gameObject.SetActive(true);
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

    /// <summary>
    /// Leaves the buttons as they are; it only halts playback and restores the music volume.
    /// </summary>
    public void Stop()
    {
        this.xmla.Stop();
        this.BgMusicVolumeDown(false);
    }

    public bool IsPlaying()
    {
        return this.xmla.IsPlaying();
    }

    public void OnPlayAudioBTClicked()
    {
        UILog.Log("UIEventAudioHelper.OnPlayAudioBTClicked", this.audio_url);
        this.play_audio_bt.gameObject.SetActive(false);
        this.pause_audio_bt.gameObject.SetActive(true);
        this.xmla.Play();
        this.BgMusicVolumeDown(true);
    }

    public void OnPauseAudioBTClicked()
    {
        UILog.Log("UIEventAudioHelper.OnPauseAudioBTClicked", this.audio_url);
        this.play_audio_bt.gameObject.SetActive(true);
        this.pause_audio_bt.gameObject.SetActive(false);
        this.xmla.Pause();
        this.BgMusicVolumeDown(false);
    }

    /// <summary>
    /// Puts the buttons back to play and restores the music volume; xmla itself is not called here.
    /// </summary>
    public void OnAudioPlayEnd()
    {
        UILog.Log("UIEventAudioHelper.OnAudioPlayEnd", this.audio_url);
        this.play_audio_bt.gameObject.SetActive(true);
        this.pause_audio_bt.gameObject.SetActive(false);
        this.BgMusicVolumeDown(false);
    }
}
