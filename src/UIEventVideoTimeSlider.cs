/*
 * Keeps a Slider and a time label in step with a MediaPlayerCtrl each frame, and seeks the player
 * when the user lets go. Pointer enter, press and drag set three flags. While pressed or dragging,
 * the slider value is left alone so the handle stays where the user puts it. Releasing without a
 * drag, or ending a drag, writes the slider value to the player and raises OnManualSeeked.
 * IsManualOperating exposes the flags to the video helper, and losing application focus clears
 * them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 事件视频播放时间条
/// </summary>
public class UIEventVideoTimeSlider : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public MediaPlayerCtrl media_player;
    public Slider slider;
    public Text time;
    public UnityEvent OnManualSeeked;
    [Header("运行时")]
    public bool is_pointer_enter = false;
    public bool is_pointer_down = false;
    public bool is_drag = false;
    public void ReSet()
    {
        slider.value = 0;
        time.text = "00:00/00:00";
        is_pointer_enter = false;
        is_pointer_down = false;
        is_drag = false;
    }
    public bool IsManualOperating()
    {
        return is_pointer_enter || is_pointer_down || is_drag;
    }
    private void Update()
    {
        if (this.gameObject.activeInHierarchy)
        {
            var value = media_player.GetSeekBarValue();
            if (is_pointer_down || is_drag)
            {
                // 保持
            }
            else
            {
                // 自动更新
                this.slider.value = value;
            }

            // Duration and position are milliseconds turned into whole seconds. Duration is
            // rounded up; position is rounded down before the end and up once it reaches the end,
            // so the label finishes on equal times. A duration of 83500 ms gives 84 s, shown as
            // 01:24.
            var duration = media_player.GetDuration();
            var position = media_player.GetSeekPosition();
            if (duration > 0)
            {
                int[] durationHHMMSS = hhmmss(Mathf.CeilToInt((float)duration / 1000));
                int[] positionHHMMSS = hhmmss(position < duration ? position / 1000 : Mathf.CeilToInt((float)position / 1000));
                // Hours are shown only when the duration is at least one hour, e.g. 3725 s becomes
                // 01:02:05.
                if (durationHHMMSS[0] > 0)
                {
                    time.text = string.Format("{0:00}:{1:00}:{2:00}/{3:00}:{4:00}:{5:00}", new object[]
                    {
                        positionHHMMSS[0],
                        positionHHMMSS[1],
                        positionHHMMSS[2],
                        durationHHMMSS[0],
                        durationHHMMSS[1],
                        durationHHMMSS[2]
                    });
                }
                else
                {
                    time.text = string.Format("{0:00}:{1:00}/{2:00}:{3:00}", new object[]
                    {
                        positionHHMMSS[1],
                        positionHHMMSS[2],
                        durationHHMMSS[1],
                        durationHHMMSS[2]
                    });
                }
            }
            else
            {
                time.text = string.Empty;
            }
        }
    }
    /// <summary>
    /// Splits seconds into hours, minutes and seconds; 3725 gives {1, 2, 5}.
    /// </summary>
    int[] hhmmss(int seconds)
    {
        return new int[]
        {
            seconds / 3600,
            seconds / 60 % 60,
            seconds % 60
        };
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            return;
        }

        // Without focus, pointer up or exit may never arrive. Clearing the flags lets the slider
        // update itself again and lets the control bar timer run.
        this.is_pointer_down = false;
        this.is_pointer_enter = false;
        this.is_drag = false;
    }

    //mouse
    public void OnPointerEnter(PointerEventData eventData)
    {
        Debug.Log("OnPointerEnter");
        this.is_pointer_enter = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        Debug.Log("OnPointerExit");
        this.is_pointer_enter = false;
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("OnPointerDown");
        this.is_pointer_down = true;
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        Debug.Log("OnBeginDrag, " + this.slider.value);
        this.is_drag = true;
    }
    public void OnDrag(PointerEventData eventData)
    {
    }
    public void OnPointerUp(PointerEventData eventData) {
        Debug.Log("OnPointerUp");
        // A press that became a drag seeks in OnEndDrag instead, so each gesture seeks once.
        if (this.is_pointer_down)
        {
            this.is_pointer_down = false;
            if (!this.is_drag)
            {
                DoSeek();
            }
        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        Debug.Log("OnEndDrag");
        if (this.is_drag)
        {
            this.is_drag = false;
            DoSeek();
        }
    }
    void DoSeek()
    {
        Debug.Log("DoSeek, " + this.media_player.GetSeekBarValue() + " => " + this.slider.value);
        this.media_player.SetSeekBarValue(this.slider.value);
        OnManualSeeked.Invoke();
    }
}
