/*
 * Test panel that wires UI buttons to a video player and two audio stream components. Start
 * records the raw image's size and aspect ratio, which OnResize uses to fit the video without
 * distortion. The AS_ methods act on whichever stream audio_stream_base currently points to,
 * chosen by the two AS_Use methods, and the URL toggles copy a label's text into both streams.
 */
using UnityEngine;

using UnityEngine.UI;
using System;

using AudioStream;

public class UIVideoTest : MonoSingleton<UIVideoTest>
{
    public GameObject content;
    public MediaPlayerCtrl mpc;
    public RawImage rawimg;

    [Header("运行时")]
    public Vector2 def_size;
    public float def_aspect_ratio;

    [Header("AduioStream")]
    public AudioStreamDownload audio_stream_download;
    public AudioStream.AudioStream audio_stream;
    public AudioStreamBase audio_stream_base;

    public Text toggle_url1;
    public Text toggle_url2;

    // Use this for initialization
    void Start()
    {
        content.SetActive(false);
        def_size = rawimg.rectTransform.rect.size;
        // OnResize compares against this ratio, so Start must run before it.
        def_aspect_ratio = def_size.x / def_size.y;
    }

    //显示隐藏
    public void ShowHide()
    {
        content.SetActive(!content.activeSelf);
    }

    //播放
    public void Play()
    {
        mpc.Play();
    }

    //暂停
    public void Pause()
    {
        mpc.Pause();
    }

    //停止
    public void Stop()
    {
        mpc.Stop();
    }

    //卸载
    public void Unload()
    {
        mpc.UnLoad();
    }

    //清除缓存
    public void ClearTexture()
    {
        mpc.DeleteVideoTexture();
        rawimg.gameObject.SetActive(false);
        rawimg.gameObject.SetActive(true);
    }

    //关闭
    public void Close()
    {
        content.SetActive(false);
    }

    //改变分辨率
    public void OnResize()
    {
        Debug.Log("OnResize");
        float width = mpc.GetVideoWidth();
        float height = mpc.GetVideoHeight();
        // Returns when either dimension is zero or exactly one is negative, which also avoids
        // dividing by a zero height.
        if (width * height <= 0) return;
        
        float aspect_ratio = width / height;
        Vector3 scale = Vector3.one;

        //以宽度为基准
        if (aspect_ratio >= def_aspect_ratio)
            scale.y = def_aspect_ratio / aspect_ratio;
        else
            scale.x = aspect_ratio / def_aspect_ratio;

        rawimg.rectTransform.localScale = scale;
    }

    //播放音频流
    public void AS_Play()
    {
        try
        {
            // Only Play is wrapped, and failures are logged through UILog instead of propagating.
            audio_stream_base.Play();
        }
        catch (System.Exception e)
        {
            UILog.Log("UIVideoTest.AS_Play", "Exception", e.Message, e.ToString());
        }
    }

    //暂停音频流
    public void AS_Pause()
    {
        audio_stream_base.Pause(true);
    }

    //恢复音频流
    public void AS_Resume()
    {
        audio_stream_base.Pause(false);
    }

    //停止音频流
    public void AS_Stop()
    {
        audio_stream_base.Stop();
    }

    //切换到Audio Stream Download
    public void AS_UseAudioStreamDownload()
    {
        // The AS_ calls go through audio_stream_base, so it must point at a stream before they
        // run.
        audio_stream_base = audio_stream_download;
    }

    //切换到Audio Stream
    public void AS_UseAudioStream()
    {
        audio_stream_base = audio_stream;
    }

    //切换URL
    public void AS_OnToggleURL1(bool value)
    {
        if (value)
        {
            // Both streams get the URL, so switching between them keeps the same source.
            audio_stream.url = toggle_url1.text;
            audio_stream_download.url = toggle_url1.text;
        }
    }

    public void AS_OnToggleURL2(bool value)
    {
        if (value)
        {
            audio_stream.url = toggle_url2.text;
            audio_stream_download.url = toggle_url2.text;
        }
    }
}
