/*
 * Shows the current story task's name on the HUD, or hides the mark when CurTask holds -1 or Tasks
 * gives no task for the id.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's mark of the current story task.
/// </summary>
public class UIHudMission : MonoSingleton<UIHudMission>
{
    public GameObject cur_task;
    public Text cur_task_name;

    protected override void Awake()
    {
        base.Awake();
        cur_task.SetActive(false);
    }

    public void Init()
    {
        UpdateSelect();
    }

    public void UpdateSelect()
    {
        Task t = CurTask.Instance.cur_task_id == -1 ? null : Tasks.Instance.GetTask(CurTask.Instance.cur_task_id);
        cur_task.SetActive(null != t);
        cur_task_name.text = null == t ? string.Empty : t.at_name;
    }
}
