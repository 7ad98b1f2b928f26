/*
 * Wraps MediaPlayerCtrl in a play, pause and stop state kept in d, and scales the RawImage by
 * comparing the video's aspect ratio with the container's. Init sets the URL and starts in Stoped,
 * and after that Play, Pause and Stop call the player only when the state really changes. Start
 * attaches handlers to the player's events. A resize records the size and rescales the image, an
 * end while playing unloads the video and raises OnPlayEnd, and the other events only log.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[Serializable]
public class EasyMoviePlayerData
{
	public string video_url;
	public EasyMoviePlayerState state;
}

public class EasyMoviePlayer : MonoBehaviour
{


	public MediaPlayerCtrl media_player;
	public RectTransform video_container;
	public RawImage raw_image;
	public PlayEndEvent OnPlayEnd;

	[Header("运行时数据")]
	public EasyMoviePlayerData d;
	public Vector2 last_video_size; // 记录上一次合法的视频尺寸
	public Vector2 video_size;
	public float video_aspect_ratio;
	[Serializable]
	public class PlayEndEvent : UnityEvent<EasyMoviePlayer>
	{
	}

    #region unity lifecycle
    // Use this for initialization
    void Start()
	{
		media_player.OnResize += OnVideoResize;
		media_player.OnReady += OnVideoReady;
		media_player.OnEnd += OnVideoEnd;
		media_player.OnVideoError += OnVideoError;
		media_player.OnVideoFirstFrameReady += OnVideoFirstFrameReady;
		media_player.OnVideoBuffering += OnVideoBuffering;
		media_player.OnVideoBufferingEnd += OnVideoBufferingEnd;
	}

	public void Init(string video_url)
	{
		if(string.IsNullOrEmpty(video_url))
		{
			// With d cleared, Play, Pause, Stop and OnVideoEnd return at once and IsPlaying
			// reports false, until a non-empty URL is given.
			d = null;
			return;
		}

		media_player.m_strFileName = video_url;
		d = new EasyMoviePlayerData();
		d.video_url = video_url;
		// Starting in Stoped means the first Play call goes straight to media_player.Play.
		d.state = EasyMoviePlayerState.Stoped;
    }
    #endregion

    #region 方法


    public void Play()
	{
		if(null == d)
		{
			return;
		}
		else if(d.state == EasyMoviePlayerState.Playing)
		{
		}
		else if(d.state == EasyMoviePlayerState.Paused)
		{
			// Paused and Stoped both lead to the same media_player.Play call. A Play while already
			// Playing does nothing.
			media_player.Play();
			d.state = EasyMoviePlayerState.Playing;
		}
		else if(d.state == EasyMoviePlayerState.Stoped)
		{
			media_player.Play();
			d.state = EasyMoviePlayerState.Playing;
		}
	}

	public void Pause()
	{
		if(null == d)
		{
			return;
		}
		else if(d.state == EasyMoviePlayerState.Playing)
		{
			media_player.Pause();
			d.state = EasyMoviePlayerState.Paused;
		}
		else if(d.state == EasyMoviePlayerState.Paused)
		{
		}
		else if(d.state == EasyMoviePlayerState.Stoped)
		{
		}
	}

	public void Stop()
	{
		if(null == d)
		{
			return;
		}
		else if(d.state == EasyMoviePlayerState.Playing)
		{
			// _stop unloads the video and deletes its texture, so a later Play starts again from
			// Stoped instead of resuming.
			_stop();
		}
		else if(d.state == EasyMoviePlayerState.Paused)
		{
			_stop();
		}
		else if(d.state == EasyMoviePlayerState.Stoped)
		{
		}
	}

	void _stop()
	{
		media_player.Stop();
		media_player.UnLoad();
		media_player.DeleteVideoTexture();
		d.state = EasyMoviePlayerState.Stoped;
	}

	public void ResizeAspect()
	{
		video_size.x = media_player.GetVideoWidth();
		video_size.y = media_player.GetVideoHeight();
		// A zero width or height makes the product zero, and the size then falls back to the one
		// OnVideoResize last recorded. If that one is zero too, the current scale is left as it
		// is.
		if (video_size.x * video_size.y <= 0)
		{
			video_size = last_video_size;
		}
		if (video_size.x * video_size.y <= 0)
		{
			return;
		}
		video_aspect_ratio = video_size.x / video_size.y;
		Vector2 video_tar_size = video_container.rect.size;
		float video_tar_aspect_ratio = video_tar_size.x / video_tar_size.y;
		Vector3 tmp_scale = Vector3.one;
		// The wider aspect keeps scale 1 and the other axis shrinks. For example, a 16:9 video
		// (1.78) in a 1:1 container gives y = 1 / 1.78 = 0.5625, and a 9:16 video (0.5625) in the
		// same container gives x = 0.5625.
		if (video_aspect_ratio >= video_tar_aspect_ratio)
		{
			tmp_scale.y = video_tar_aspect_ratio / video_aspect_ratio;
		}
		else
		{
			tmp_scale.x = video_aspect_ratio / video_tar_aspect_ratio;
		}
		raw_image.rectTransform.localScale = tmp_scale;
	}


	public bool IsPlaying()
	{
		return null == d ? false : d.state == EasyMoviePlayerState.Playing;
	}

	#endregion

	#region 事件


	public void OnVideoResize()
	{
		// Storing the size before ResizeAspect gives it a fallback for frames where the player
		// reports 0.
		last_video_size.x = media_player.GetVideoWidth();
		last_video_size.y = media_player.GetVideoHeight();
		UILog.Log("OnVideoResize", last_video_size.x, last_video_size.y);

		ResizeAspect();
	}
	public void OnVideoReady()
	{
		Debug.Log("OnVideoReady");
	}
	public void OnVideoEnd()
	{
		Debug.Log("OnVideoEnd");
        if (null == d)
        {
            return;
        }
        else if (d.state == EasyMoviePlayerState.Playing)
        {
            // Only an end reached while Playing is handled. It marks the state Stoped before
            // invoking OnPlayEnd, so a listener that checks IsPlaying sees false.
            media_player.UnLoad();
            d.state = EasyMoviePlayerState.Stoped;
			if(OnPlayEnd != null)
			{
				OnPlayEnd.Invoke(this);
			}
        }
        else if (d.state == EasyMoviePlayerState.Paused)
        {
        }
        else if (d.state == EasyMoviePlayerState.Stoped)
        {
        }
    }
	public void OnVideoError()
	{
		Debug.Log("OnVideoError");
	}
	public void OnVideoError(MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra)
	{
        Debug.Log("OnVideoError");
    }
	public void OnVideoFirstFrameReady()
	{
        Debug.Log("OnVideoFirstFrameReady");
    }
	public void OnVideoBuffering()
	{
        Debug.Log("OnVideoBuffering");
    }
	public void OnVideoBufferingEnd()
	{
        Debug.Log("OnVideoBufferingEnd");
    }

    #endregion
}
