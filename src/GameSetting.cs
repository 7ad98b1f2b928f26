/*
 * Stores three on/off switches in PlayerPrefs: background music, button click sound and random
 * events. Each defaults to on when no value is saved. Awake loads them, Start applies the music
 * switch to the sound volume, and the Set methods change and save them. Only music acts on
 * anything here, and no change event is raised.
 */
using UnityEngine;
using DG.Tweening;

public class GameSettingDataChangedParam : DataChangedParam
{
}

public class GameSetting : DataManager<GameSetting, GameSettingDataChangedParam>
{
	private bool _music;				// 背景音乐
    private bool _click;				// 按钮点击
	private bool _event;				// 随机事件


	public bool EnableBGMusic
	{
		get { return _music; }
		// Every assignment writes PlayerPrefs, so loading in Awake also writes each value back.
		private set
		{
			_music = value;
			PlayerPrefs.SetInt("EnableBGMusic", _music ? 1 : 0);
		}
	}


	public bool EnableBTClickSound
	{
		get { return _click; }
		private set
		{
			_click = value;
			PlayerPrefs.SetInt("EnableBTClickSound", _click ? 1 : 0);
		}
	}


	public bool EnableRandomEvent
	{
		get { return _event; }
		private set
		{
			_event = value;
			PlayerPrefs.SetInt("EnableRandomEvent", _event ? 1 : 0);
		}
	}


	protected override void Awake()
	{
		base.Awake();

		// init setting
		EnableBGMusic = (1 == PlayerPrefs.GetInt("EnableBGMusic", 1));
		EnableBTClickSound = (1 == PlayerPrefs.GetInt("EnableBTClickSound", 1));
		EnableRandomEvent = (1 == PlayerPrefs.GetInt("EnableRandomEvent", 1));
	}


	void Start()
	{
		Sound.Instance.SetBgMusicVolume(EnableBGMusic ? 1 : 0);
	}


	public void SetBGMusic(bool enable)
	{
		// Skipping an unchanged value avoids a needless save and volume call.
		if (enable == EnableBGMusic)
			return;

		EnableBGMusic = enable;
		Sound.Instance.SetBgMusicVolume(EnableBGMusic ? 1 : 0);
	}


	public void SetBTClickSound(bool enable)
	{
		if (enable == EnableBTClickSound)
			return;

		EnableBTClickSound = enable;
	}


	public void SetRandomEvent(bool enable)
	{
		if (enable == EnableRandomEvent)
			return;

		EnableRandomEvent = enable;
	}
}
