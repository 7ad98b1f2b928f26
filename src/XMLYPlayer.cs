/*
 * Tracks playback of a comma-separated id list on a native player reached through NativeApp, as a
 * five-state machine. Play, Pause and Stop move between states and issue the matching XMLY_*
 * calls. Unity focus and pause callbacks suspend and resume native playback; the SuspendByAppState
 * states record whether audio was playing or user-paused before the app went away, so returning
 * resumes only what was playing. SoundPlayComplete events count finished items, and when
 * played_count reaches count the list is cleared, state becomes Stoped and OnPlayEnd fires with
 * the finished list.
 */
using System;
using UnityEngine;

/// <summary>
/// The suspended states mean the app lost focus or was paused; a user pause is kept separate so
/// regaining focus does not resume it.
/// </summary>
public enum XMLYPlayState
{
    Stoped,
    Playing,
    PlayingSuspendByAppState,
    Paused,
    PausedSuspendByAppState,
}

public class XMLYPlayer : MonoSingleton<XMLYPlayer>
{
    [Serializable]
    public class PlayEndEvent: UnityEngine.Events.UnityEvent<XMLYPlayer, string> { }
    /// <summary>
    /// Receives the player and the id list that just finished.
    /// </summary>
    public PlayEndEvent OnPlayEnd;

    [Header("运行时")]
    public string id_list;
    /// <summary>
    /// Number of comma-separated items in id_list.
    /// </summary>
    public int count;
    public int played_count;
    public XMLYPlayState state;

    protected override void Awake()
    {
        base.Awake();

        DontDestroyOnLoad(this);

        state = XMLYPlayState.Stoped;
    }

    void Start()
    {
        // Unsubscribed again in OnDestroy.
        MonoSingleton<NativeApp>.Instance.onXMLAEvent += OnXMLAEvent;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // NativeApp may already be destroyed at shutdown.
        if (null != MonoSingleton<NativeApp>.Instance)
        {
            MonoSingleton<NativeApp>.Instance.onXMLAEvent -= OnXMLAEvent;
        }
    }

    /// <summary>
    /// Losing focus while Playing pauses native audio and marks it app-suspended; regaining focus
    /// resumes only that state. Paused states just switch without native calls because audio is
    /// already paused.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        UILog.Info("XMLYPlayer", "OnApplicationFocus", hasFocus, string.Format("[state：{0}，list：{1}，cur：{2}/{3}]", state, id_list, played_count, count));
        if (state == XMLYPlayState.Playing)
        {
            if (!hasFocus)
            {
                MonoSingleton<NativeApp>.Instance.XMLY_Pause();
                state = XMLYPlayState.PlayingSuspendByAppState;
            }
        }
        else if (state == XMLYPlayState.PlayingSuspendByAppState)
        {
            if (hasFocus)
            {
                MonoSingleton<NativeApp>.Instance.XMLY_Resume();
                state = XMLYPlayState.Playing;
            }
        }
        else if (state == XMLYPlayState.Paused)
        {
            if (!hasFocus)
            {
                state = XMLYPlayState.PausedSuspendByAppState;
            }
        }
        else if (state == XMLYPlayState.PausedSuspendByAppState)
        {
            if (hasFocus)
            {
                state = XMLYPlayState.Paused;
            }
        }
        else if (state == XMLYPlayState.Stoped)
        {
            // 忽略
        }
    }

    /// <summary>
    /// Same transitions as focus, with pauseStatus true meaning the app went away. If both
    /// callbacks fire for one switch, the second finds the state already moved, so native pause or
    /// resume is not issued twice.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        UILog.Info("XMLYPlayer", "OnApplicationPause", string.Format("[state：{0}，list：{1}，cur：{2}/{3}]", state, id_list, played_count, count));
        if (state == XMLYPlayState.Playing)
        {
            if (pauseStatus)
            {
                MonoSingleton<NativeApp>.Instance.XMLY_Pause();
                state = XMLYPlayState.PlayingSuspendByAppState;
            }
        }
        else if (state == XMLYPlayState.PlayingSuspendByAppState)
        {
            if (!pauseStatus)
            {
                MonoSingleton<NativeApp>.Instance.XMLY_Resume();
                state = XMLYPlayState.Playing;
            }
        }
        else if (state == XMLYPlayState.Paused)
        {
            if (pauseStatus)
            {
                state = XMLYPlayState.PausedSuspendByAppState;
            }
        }
        else if (state == XMLYPlayState.PausedSuspendByAppState)
        {
            if (!pauseStatus)
            {
                state = XMLYPlayState.Paused;
            }
        }
        else if (state == XMLYPlayState.Stoped)
        {
            // 忽略
        }
    }

    public void OnXMLAEvent(string ev, string error_code, string error_msg)
    {
        if (ev == "SoundPlayComplete")
        {
            // Completions are counted only while Playing; those arriving while suspended or paused
            // are ignored. E.g. list "a,b,c": the third counted completion makes played_count 3,
            // reaching count, and ends the list.
            if (state == XMLYPlayState.Playing)
            {
                played_count++;
                if (played_count < count)
                {
                    UILog.Info("XMLYPlayer", "Played+1", string.Format("[state：{0}，list：{1}，cur：{2}/{3}]", state, id_list, played_count, count));
                }
                else
                {
                    UILog.Info("XMLYPlayer", "AllPlayed", string.Format("[state：{0}，list：{1}，cur：{2}/{3}]", state, id_list, played_count, count));
                    // Kept because set_new_id_list overwrites id_list before the event fires.
                    string id_list_ori = id_list;
                    // Splitting the empty string yields one item, so count becomes 1 here, not 0.
                    set_new_id_list(String.Empty, true);
                    state = XMLYPlayState.Stoped;
                    // Raised after state is Stoped, so a handler can call Play and start a new
                    // list cleanly.
                    OnPlayEnd?.Invoke(this, id_list_ori);
                }
            }
            else if (state == XMLYPlayState.PlayingSuspendByAppState)
            {
                // 忽略
            }
            else if (state == XMLYPlayState.Paused)
            {
                // 忽略
            }
            else if (state == XMLYPlayState.PausedSuspendByAppState)
            {
                // 忽略
            }
            else if (state == XMLYPlayState.Stoped)
            {
                // 忽略
            }
        }
    }

    /// <summary>
    /// An empty or null list stops playback. A different list stops the native player, resets the
    /// counters and plays; the same list changes nothing while playing and resumes when
    /// user-paused.
    /// </summary>
    public void Play(string id_list)
    {
        UILog.Info("XMLYPlayer", "Play", id_list, string.Format("[state：{0}，list：{1}，cur：{2}/{3}]", state, this.id_list, played_count, count));
        if (string.IsNullOrEmpty(id_list))
        {
            Stop();
        }
        else
        {
            if (state == XMLYPlayState.Playing)
            {
                if (this.id_list == id_list)
                {
                    // 播放中没法启动正在播放的音频
                }
                else
                {
                    MonoSingleton<NativeApp>.Instance.XMLY_Stop();
                    set_new_id_list(id_list, true);
                    MonoSingleton<NativeApp>.Instance.XMLY_Play(this.id_list);
                }
            }
            else if (state == XMLYPlayState.PlayingSuspendByAppState)
            {
                if (this.id_list == id_list)
                {
                    // 播放中的，不是没法启动么...
                }
                else
                {
                    MonoSingleton<NativeApp>.Instance.XMLY_Stop();
                    set_new_id_list(id_list, true);
                    MonoSingleton<NativeApp>.Instance.XMLY_Play(this.id_list);
                    // The app is in the background, so the new list is started and paused at once;
                    // focus returning resumes it.
                    MonoSingleton<NativeApp>.Instance.XMLY_Pause();
                }
            }
            else if (state == XMLYPlayState.Paused)
            {
                if (this.id_list == id_list)
                {
                    // 同一列表暂停中，resume即可继续播放
                    MonoSingleton<NativeApp>.Instance.XMLY_Resume();
                    state = XMLYPlayState.Playing;
                }
                else
                {
                    MonoSingleton<NativeApp>.Instance.XMLY_Stop();
                    set_new_id_list(id_list, true);
                    MonoSingleton<NativeApp>.Instance.XMLY_Play(this.id_list);
                    state = XMLYPlayState.Playing;
                }
            }
            else if (state == XMLYPlayState.PausedSuspendByAppState)
            {
                if (this.id_list == id_list)
                {
                    // 此时假装成正在播放好了，哪怕此时时间已经自动播放完了0__0
                    state = XMLYPlayState.PlayingSuspendByAppState;
                }
                else
                {
                    MonoSingleton<NativeApp>.Instance.XMLY_Stop();
                    set_new_id_list(id_list, true);
                    MonoSingleton<NativeApp>.Instance.XMLY_Play(this.id_list);
                    MonoSingleton<NativeApp>.Instance.XMLY_Pause();
                    // The user pause is dropped for a new list, so it resumes on focus like any
                    // suspended playback.
                    state = XMLYPlayState.PlayingSuspendByAppState;
                }
            }
            else if (state == XMLYPlayState.Stoped)
            {
                set_new_id_list(id_list, true);
                MonoSingleton<NativeApp>.Instance.XMLY_Play(this.id_list);
                // When the app is not focused, playback starts paused and waits for focus.
                if (Application.isPlaying && Application.isFocused)
                {
                    state = XMLYPlayState.Playing;
                }
                else
                {
                    MonoSingleton<NativeApp>.Instance.XMLY_Pause();
                    state = XMLYPlayState.PlayingSuspendByAppState;
                }
            }
        }
    }

    /// <summary>
    /// Every call shown passes true. count includes empty items: "a,,b" gives 3 and "a" gives 1.
    /// </summary>
    void set_new_id_list(string new_id_list, bool reset_play_count)
    {
        id_list = new_id_list;
        if (reset_play_count)
        {
            count = id_list.Split(',').Length;
            played_count = 0;
        }
    }

    /// <summary>
    /// Unlike set_new_id_list with an empty string, this leaves count at 0.
    /// </summary>
    void clean_id_list()
    {
        id_list = String.Empty;
        count = 0;
        played_count = 0;
    }

    /// <summary>
    /// Any state other than Stoped stops the native player and clears the list.
    /// </summary>
    public void Stop()
    {
        UILog.Info("XMLYPlayer", "Stop", string.Format("[state：{0}，list：{1}，cur：{2}/{3}]", state, id_list, played_count, count));
        if (state == XMLYPlayState.Playing)
        {
            MonoSingleton<NativeApp>.Instance.XMLY_Stop();
            clean_id_list();
            state = XMLYPlayState.Stoped;
        }
        else if (state == XMLYPlayState.PlayingSuspendByAppState)
        {
            MonoSingleton<NativeApp>.Instance.XMLY_Stop();
            clean_id_list();
            state = XMLYPlayState.Stoped;
        }
        else if (state == XMLYPlayState.Paused)
        {
            MonoSingleton<NativeApp>.Instance.XMLY_Stop();
            clean_id_list();
            state = XMLYPlayState.Stoped;
        }
        else if (state == XMLYPlayState.PausedSuspendByAppState)
        {
            MonoSingleton<NativeApp>.Instance.XMLY_Stop();
            clean_id_list();
            state = XMLYPlayState.Stoped;
        }
        else if (state == XMLYPlayState.Stoped)
        {
            // 忽略
        }
    }

    /// <summary>
    /// From PlayingSuspendByAppState no native call is needed since audio is already paused;
    /// marking it user-paused keeps focus return from resuming it.
    /// </summary>
    public void Pause()
    {
        UILog.Info("XMLYPlayer", "Pause", string.Format("[state：{0}，list：{1}，cur：{2}/{3}]", state, id_list, played_count, count));
        if (state == XMLYPlayState.Playing)
        {
            MonoSingleton<NativeApp>.Instance.XMLY_Pause();
            state = XMLYPlayState.Paused;
        }
        else if (state == XMLYPlayState.PlayingSuspendByAppState)
        {
            state = XMLYPlayState.PausedSuspendByAppState;
        }
        else if (state == XMLYPlayState.Paused)
        {
            // 忽略
        }
        else if (state == XMLYPlayState.PausedSuspendByAppState)
        {
            // 忽略
        }
        else if (state == XMLYPlayState.Stoped)
        {
            // 忽略
        }
    }

    public bool IsPlaying()
    {
        // Suspended playback still counts as playing, as long as a list is set.
        return !string.IsNullOrEmpty(id_list) && (state == XMLYPlayState.Playing || state == XMLYPlayState.PlayingSuspendByAppState);
    }
}
