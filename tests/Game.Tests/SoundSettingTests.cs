/*
 * Tests the game settings dialog and the Sound object. Cancel and Close drop toggle changes, while
 * OK hides the dialog at once but applies the choices only after frames pass. The choices survive
 * EngineLoop.Reset and a reload of the first scene. The second test switches background music
 * between the local source and a web player, checks lowering and restoring its volume, and plays
 * one-off sounds.
 */
using UnityEngine;
using Xunit;

public class SoundSettingTests : GameTest
{
    [Fact]
    public void OKAppliesTheTogglesOnTheNextFrameAndKeepsThem()
    {
        EnterLBS();
        var ui = UIGameSetting.Instance;
        ui.Show();
        Assert.True(ui.back_ground_music.isOn && ui.button_click_sound.isOn && ui.random_event.isOn);
        ui.back_ground_music.isOn = false;
        ui.button_click_sound.isOn = false;
        ui.random_event.isOn = false;
        ui.OnCancelButtonClicked();
        Frames(2);
        Assert.True(GameSetting.Instance.EnableBGMusic);
        ui.Show();
        Assert.True(ui.back_ground_music.isOn);
        ui.back_ground_music.isOn = false;
        ui.OnCloseButtonClick();
        Frames(2);
        Assert.True(GameSetting.Instance.EnableBGMusic);

        ui.Show();
        ui.back_ground_music.isOn = false;
        ui.button_click_sound.isOn = false;
        ui.random_event.isOn = false;
        ui.OnOKButtonClicked();
        Assert.False(ui.gameObject.activeSelf);
        // Right after OK the music setting is still on; it changes only once frames pass.
        Assert.True(GameSetting.Instance.EnableBGMusic);
        Frames(2);
        Assert.False(GameSetting.Instance.EnableBGMusic);
        Assert.False(GameSetting.Instance.EnableRandomEvent);
        // Music off leaves def_loc_bg_music_source at volume 0. The click-sound choice is stored
        // as 0 under EnableBTClickSound, read here with 1 as the default so that a missing key
        // would fail.
        Assert.Equal(0, Sound.Instance.def_loc_bg_music_source.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("EnableBTClickSound", 1));

        // The click sound is silent now.
        var click = Object.FindObjectOfType<ButtonClickSound>();
        click.OnClick();
        Assert.False(Sound.Instance.button_click_as.isPlaying);

        // The settings are kept for the next start.
        EngineLoop.Reset();
        Program.LoadFirstScene();
        Frames(2);
        Assert.False(GameSetting.Instance.EnableBGMusic);
        // After the reload, bg_music_volume comes back at 0 from the stored setting.
        Assert.Equal(0, Sound.Instance.bg_music_volume);
    }

    [Fact]
    public void TheBackgroundMusicIsTheLocalTrackOrAWebTrack()
    {
        Frames(2);
        var s = Sound.Instance;
        Assert.True(s.def_loc_bg_music_source.isPlaying);
        // A non-empty URL stops the local source and plays the URL on web_bg_music's player.
        s.PlayBgMusic("http://music.example/track.mp3");
        Assert.False(s.def_loc_bg_music_source.isPlaying);
        Assert.True(s.is_play_web_bg_music);
        Assert.True(s.web_bg_music.player.isPlaying);
        Assert.Equal("http://music.example/track.mp3", s.web_bg_music.player.url);

        s.BgMusicVolumeDown();
        // BgMusicVolumeDown brings the web player to 0.3, compared to three decimals.
        // BgMusicVolumeResume returns it to 1.
        Assert.Equal(0.3f, s.web_bg_music.player.volume, 3);
        s.BgMusicVolumeResume();
        Assert.Equal(1f, s.web_bg_music.player.volume);

        // An empty URL stops the web player and goes back to the local track.
        s.PlayBgMusic("");
        Assert.False(s.is_play_web_bg_music);
        Assert.False(s.web_bg_music.player.isPlaying);
        Assert.True(s.def_loc_bg_music_source.isPlaying);
        s.StopBgMusic();
        Assert.False(s.def_loc_bg_music_source.isPlaying);

        s.PlaySound_OpenBox();
        Assert.True(s.open_box_as.isPlaying);
        Object.FindObjectOfType<ButtonClickSound>().OnClick();
        Assert.True(s.button_click_as.isPlaying);
    }
}
