// Stand-in for the EasyMovieTexture video player: it walks READY, PLAYING, PAUSED, END over a duration set by a public field; no picture.
using UnityEngine;

public class MediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY = 0, READY = 1, END = 2, PLAYING = 3, PAUSED = 4, STOPPED = 5, ERROR = 6 }
    public enum MEDIAPLAYER_ERROR { MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK = 200, MEDIA_ERROR_IO = -1004, MEDIA_ERROR_MALFORMED = -1007, MEDIA_ERROR_TIMED_OUT = -110, MEDIA_ERROR_UNSUPPORTED = -1010, MEDIA_ERROR_SERVER_DIED = 100, MEDIA_ERROR_UNKNOWN = 1 }

    public delegate void VideoEnd();
    public delegate void VideoReady();
    public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);
    public delegate void VideoFirstFrameReady();
    public delegate void VideoResize();

    public string m_strFileName;
    /// <summary>How long every video "plays", in seconds.</summary>
    public float duration_seconds = 10f;
    public int video_width = 1280, video_height = 720;

    public VideoResize OnResize;
    public VideoReady OnReady;
    public VideoEnd OnEnd;
    public VideoError OnVideoError;
    public VideoFirstFrameReady OnVideoFirstFrameReady;
    public VideoReady OnVideoBuffering;
    public VideoReady OnVideoBufferingEnd;

    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    float position;

    public MEDIAPLAYER_STATE GetCurrentState() { return state; }

    public void Play()
    {
        if (state == MEDIAPLAYER_STATE.NOT_READY)
        {
            if (string.IsNullOrEmpty(m_strFileName))
            {
                state = MEDIAPLAYER_STATE.ERROR;
                OnVideoError?.Invoke(MEDIAPLAYER_ERROR.MEDIA_ERROR_IO, MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN);
                return;
            }
            state = MEDIAPLAYER_STATE.READY;
            position = 0;
            // These fire inside Play, before PLAYING is set; the plug-in reports readiness later,
            // from its frame updates.
            OnReady?.Invoke();
            OnResize?.Invoke();
            OnVideoFirstFrameReady?.Invoke();
        }
        if (state == MEDIAPLAYER_STATE.END || state == MEDIAPLAYER_STATE.STOPPED) position = 0;
        state = MEDIAPLAYER_STATE.PLAYING;
    }

    public void Pause() { if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED; }
    public void Stop() { if (state != MEDIAPLAYER_STATE.NOT_READY) { state = MEDIAPLAYER_STATE.STOPPED; position = 0; } }
    public void UnLoad() { state = MEDIAPLAYER_STATE.NOT_READY; position = 0; }
    /// <summary>
    /// Empty in this stub; the plug-in's version frees the video texture.
    /// </summary>
    public void DeleteVideoTexture() { }

    public int GetVideoWidth() { return state == MEDIAPLAYER_STATE.NOT_READY ? 0 : video_width; }
    public int GetVideoHeight() { return state == MEDIAPLAYER_STATE.NOT_READY ? 0 : video_height; }
    public int GetDuration() { return state == MEDIAPLAYER_STATE.NOT_READY ? 0 : (int)(duration_seconds * 1000); }
    public int GetSeekPosition() { return (int)(position * 1000); }
    public float GetSeekBarValue() { return duration_seconds <= 0 ? 0 : position / duration_seconds; }
    public void SetSeekBarValue(float value) { position = Mathf.Clamp01(value) * duration_seconds; }

    void Update()
    {
        if (state != MEDIAPLAYER_STATE.PLAYING) return;
        position += Time.deltaTime;
        if (position >= duration_seconds)
        {
            position = duration_seconds;
            state = MEDIAPLAYER_STATE.END;
            OnEnd?.Invoke();
        }
    }
}
