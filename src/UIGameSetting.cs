/*
 * Settings dialog whose three toggles are loaded from GameSetting in Show. OK writes them back one
 * frame after the dialog hides. Close and cancel only hide it, so toggle changes are dropped and
 * the next Show reloads the saved values.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏页面设置
/// </summary>
public class UIGameSetting : MonoSingleton<UIGameSetting>
{
    public Toggle back_ground_music;
    public Toggle button_click_sound;
    public Toggle random_event;
    private void Start()
    {
        this.gameObject.SetActive(false);
    }
    public void Show()
    {
        back_ground_music.isOn = MonoSingleton<GameSetting>.Instance.EnableBGMusic;
        button_click_sound.isOn = MonoSingleton<GameSetting>.Instance.EnableBTClickSound;
        random_event.isOn = MonoSingleton<GameSetting>.Instance.EnableRandomEvent;
        this.gameObject.SetActive(true);
    }
    public void OnCloseButtonClick()
    {
        Exit(false);
    }
    private void Exit(bool ok)
    {
        this.gameObject.SetActive(false);
        if (ok)
        {
            // The toggles are read when the callback runs one frame later, after the dialog is
            // already inactive.
            MonoSingleton<App>.Instance.CallNextFrame(() =>
            {
                MonoSingleton<GameSetting>.Instance.SetBGMusic(back_ground_music.isOn);
                MonoSingleton<GameSetting>.Instance.SetBTClickSound(button_click_sound.isOn);
                MonoSingleton<GameSetting>.Instance.SetRandomEvent(random_event.isOn);
            });
        }
    }
    public void OnOKButtonClicked()
    {
        Exit(true);
    }
    public void OnCancelButtonClicked()
    {
        Exit(false);
    }
}
