/*
 * Audio singleton that survives scene loads: it plays click and chest sounds and switches
 * background music between a local AudioSource and a web stream. Only one of the two music sources
 * plays at a time, chosen by whether a URL is given. The final music volume multiplies the
 * settings volume by a temporary event reduction and is pushed to both sources.
 */
using UnityEngine;

public class Sound : MonoSingleton<Sound> 
{
	[Header("按钮点击音效")]
	public AudioSource button_click_as;

	[Header("打开宝箱音效")]
	public AudioSource open_box_as;

	[Header("本地默认背景音乐")]
	public AudioSource def_loc_bg_music_source;

	[Header("配置")]
	[Tooltip("事件(限有视频或音频的)弹出期间背景音乐音量降低到百分比")]
	public float bg_music_volume_event_down_pct;

	[Header("运行时")]
	[Tooltip("正在播放web背景音乐")]
	public bool is_play_web_bg_music;
	[Tooltip("事件(限有视频或音频的)影响背景音乐音量")]
	public float bg_music_volume_event_scale_pct;
	[Tooltip("游戏设置弹窗设置的背景音乐音量(0或1)")]
	public float bg_music_volume_by_setting;
	[Tooltip("最终背景音乐音量")]
	public float bg_music_volume;

	public WebBackgroundMusic web_bg_music;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);

		is_play_web_bg_music = false;
		bg_music_volume_event_scale_pct = 1.0f;
		bg_music_volume_by_setting = 1.0f;
		bg_music_volume = 1.0f;
        // On every scene load, the default music restarts if it is silent and App.IsRunMenu is
        // true, and that call also stops the web music.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.LoadSceneMode arg1)
    {
		//场景切换到菜单，默认背景应播放时
        if (!def_loc_bg_music_source.isPlaying && App.IsRunMenu())
		{
			PlayBgMusic(string.Empty);
        }
    }

    public void PlayBgMusic(string music_url)
	{
		UILog.Log("Sound.PlayBgMusic", music_url);
		// An empty or null URL selects the local default music.
		if (string.IsNullOrEmpty(music_url))
		{
			//停web背景音乐
			web_bg_music.Stop();
			is_play_web_bg_music = false;

			//播放本地背景音乐
			this._PlayDefBgMusic();
        }
		else 
		{
			//停本地背景音乐
			this._StopDefBgMusic();
			//播放web背景音乐
			web_bg_music.Play(music_url);
			is_play_web_bg_music = true;
		}
	}

	public void StopBgMusic()
	{
        UILog.Log("Sound.StopBgMusic");
		//停本地背景音乐
		this._StopDefBgMusic();
		//停web背景音乐
		web_bg_music.Stop();
		is_play_web_bg_music = false;
	}

	private void _PlayDefBgMusic()
	{
		// The guard keeps a playing track from restarting from the beginning.
		if (this.def_loc_bg_music_source.isPlaying)
		{
			return;
		}
		this.def_loc_bg_music_source.Play();
	}

	private void _StopDefBgMusic()
	{
		if (this.def_loc_bg_music_source.isPlaying)
		{
			this.def_loc_bg_music_source.Stop();
		}
	}

	public void BgMusicVolumeDown()
	{
		this.bg_music_volume_event_scale_pct = this.bg_music_volume_event_down_pct;
		this.UpdateBgMusicVolume();
	}

	public void BgMusicVolumeResume()
	{
		this.bg_music_volume_event_scale_pct = 1.0f;
		this.UpdateBgMusicVolume();
	}

	public void SetBgMusicVolume(float volume)
	{
		this.bg_music_volume_by_setting = volume;
		this.UpdateBgMusicVolume();
	}

	void UpdateBgMusicVolume()
    {
		// The final volume is the product of the two values, e.g. setting 1 with a down pct of 0.3
		// gives 0.3, and BgMusicVolumeResume returns it to 1.
		this.bg_music_volume = this.bg_music_volume_by_setting * this.bg_music_volume_event_scale_pct;
		this.def_loc_bg_music_source.volume = this.bg_music_volume;
		this.web_bg_music.SetVolume(this.bg_music_volume);
    }

	public void PlaySound_ButtonClick()
    {
        // Clicks respect the game setting, while PlaySound_OpenBox has no such check.
        if (MonoSingleton<GameSetting>.Instance.EnableBTClickSound)
        {
			this.button_click_as.Play();
		}
    }

	public void PlaySound_OpenBox()
	{
		this.open_box_as.Play();
	}
}
