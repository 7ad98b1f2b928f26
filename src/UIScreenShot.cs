/*
 * Edits a share photo by laying an optional frame image over the screen, then captures it. Show
 * opens the panel, builds the frame list and hides HUD elements. Choosing a frame stores a pending
 * index, which DoSetSelectedPhotoFrame retries every Update until that frame's sprite exists.
 * Taking the shot hides the controls, saves a capture, then opens the share panel and closes this
 * one, and closing restores the HUD.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 分享图片编辑界面
/// </summary>
[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIScreenShot : MonoSingleton<UIScreenShot>
{
    //-------------------------------------------------
    public Image sel_frame;
    public GameObject content;
    public UIScreenShotFrameList frame_list;
    //-------------------------------------------------
    int do_select_idx;

    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
    }

    //-------------------------------------------------
    void Start()
    {
        this.sel_frame.gameObject.SetActive(false);
        this.frame_list.gameObject.SetActive(false);
        this.gameObject.SetActive(false);
        // do_select_idx of -1 means no frame selection is pending.
        this.do_select_idx = -1;
    }

    void Update()
    {
        // Polling completes a selection whose frame picture was still loading when it was chosen.
        DoSetSelectedPhotoFrame();
    }

    //-------------------------------------------------
    public void Show()
    {
        this.gameObject.SetActive(true);
        this.content.SetActive(true);
        this.frame_list.InitList();
        //----------------------------------------------------------
        // 显示分享照片时需要隐藏掉头像和悬浮按钮
        UIHUD.Instance.ShowHideForScreenShot(false);
    }

    //-------------------------------------------------
    public void Hide()
    {
        this.gameObject.SetActive(false);
        //----------------------------------------------------------
        // 反向操作
        UIHUD.Instance.ShowHideForScreenShot(true);
    }

    //-------------------------------------------------
    public void OnCloseBTClicked()
    {
        Hide();
    }

    //-------------------------------------------------
    public void OnNoFrameBTClicked()
    {
        // Clears the list highlight and removes the overlay.
        this.frame_list.ClearSelect();
        OnPhotoFrameSelected(-1);
    }

    //-------------------------------------------------
    public void OnPhotoFrameSelected(int idx)
    {
        // -1 clears the overlay at once. Any other index is tried now, and Update keeps retrying
        // until the sprite is ready.
        this.do_select_idx = idx;
        if (this.do_select_idx == -1)
        {
            this.sel_frame.sprite = null;
            this.sel_frame.gameObject.SetActive(false);
            return;
        }
        DoSetSelectedPhotoFrame();
    }

    //-------------------------------------------------
    void DoSetSelectedPhotoFrame()
    {
        if (this.do_select_idx == -1)
        {
            return;
        }
        // do_select_idx indexes both PhotoFrame.Instance.datas and frame_list.items, so the two
        // must stay aligned.
        PhotoFrameData frame_data = PhotoFrame.Instance.datas[this.do_select_idx];
        //----------------------------------------------------------
        // 创建照片边框的本地图片，要延迟操作是为了让贴图加载
        if (null == frame_data.sprite)
        {
            var item = this.frame_list.items[this.do_select_idx];
            //----------------------------------------------------------
            // 加载完成
            if (null != item.frame_pic.sprite)
            {
                // The frame's own sprite is created only after the list item's picture has loaded.
                frame_data.CreateSprite();
            }
        }
        //----------------------------------------------------------
        if (null != frame_data.sprite)
        {
            this.sel_frame.sprite = frame_data.sprite;
            this.sel_frame.gameObject.SetActive(true);
            // Clearing the pending index stops the per-frame retries.
            this.do_select_idx = -1;
        }
    }

    //-------------------------------------------------
    public void OnTakeShotBTClicked()
    {
        // The coroutine hides content so the controls stay out of the capture. After the capture
        // it waits another 0.1 s before opening the share panel and hiding this one.
        StartCoroutine(RunTakeScreenShot());
    }

    //-------------------------------------------------
    IEnumerator RunTakeScreenShot()
    {
        //----------------------------------------------------------
        // 隐藏掉控件
        content.SetActive(false);
        //----------------------------------------------------------
        yield return new WaitForSeconds(0.1f);
        // The screen can be read only once the frame is drawn.
        yield return new WaitForEndOfFrame();
        //----------------------------------------------------------
        // 截图并保存到相册
        ScreenShot.Instance.TakeScreenAndSaveAlbum();
        //----------------------------------------------------------
        yield return new WaitForSeconds(0.1f);
        //----------------------------------------------------------
        // 显示分享界面
        UIScreenShotShare.Instance.Show();
        // 隐藏编辑界面
        this.Hide();
    }
}
