using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A story task's chapters: done, current (with its place) and still to come. From here the
/// player sets off to the current chapter's place.
/// </summary>
[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIMissionChapter : MonoSingleton<UIMissionChapter>
{
    public Text task_name;
    public Text cur_place;
    public Button nav_button;
    /// <summary>
    /// Element 0 is the row template; more rows are cloned from it.
    /// </summary>
    public List<UIMissionChapterItem> items;

    public int task_id { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    public void Show(Task t)
    {
        task_id = t.id;
        this.gameObject.SetActive(true);
        task_name.text = t.at_name;
        SubTask cur = t.GetCurSubTask();
        items.ShowRows(t.subtask.Count, (row, i) => row.Show(t.subtask[i], t.subtask[i] == cur));
        LBSPoi place = t.state == TaskState.OnTheWay ? t.GetCurTargetPoi() : null;
        cur_place.text = null == place ? string.Empty : place.Name;
        nav_button.gameObject.SetActive(null != place);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sets off to the current chapter's place.
    /// </summary>
    public void OnNavButtonClicked()
    {
        Hide();
        CurTask.Instance.StartNavTask(task_id, "玩家在剧本章节界面开始导航");
    }

    public void OnCloseButtonClicked()
    {
        Hide();
    }
}
