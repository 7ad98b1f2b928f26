using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The story task list: one UIMissionItem per task of Tasks.task_list, in its display order.
/// </summary>
[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIMission : MonoSingleton<UIMission>
{
    /// <summary>
    /// Element 0 is the row template; more rows are cloned from it.
    /// </summary>
    public List<UIMissionItem> items;

    protected override void Awake()
    {
        base.Awake();
        Tasks.Instance.OnDataChanged += OnTasksDataChanged;
        this.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        if (Tasks.Instance)
        {
            Tasks.Instance.OnDataChanged -= OnTasksDataChanged;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// One task's change redraws its own row in place, so a row keeps its task while it is in
    /// use (a start waiting for the server); a new list is laid out again in display order.
    /// </summary>
    void OnTasksDataChanged(TaskDataChangedParam param)
    {
        if (!this.gameObject.activeSelf)
        {
            return;
        }
        UIMissionItem row = param.ev == TaskDataChangedEv.UpdateOne ? items.Find(r => r.gameObject.activeSelf && r.task_id == param.task_id) : null;
        Task t = Tasks.Instance.GetTask(param.task_id);
        if (null != row && null != t)
        {
            row.Show(t);
        }
        else
        {
            Refresh();
        }
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
        Refresh();
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    void Refresh()
    {
        var tasks = Tasks.Instance.task_list;
        for (int i = items.Count; i < tasks.Count; i++)
        {
            items.Add(Instantiate(items[0], items[0].transform.parent, false));
        }
        for (int i = 0; i < items.Count; i++)
        {
            if (i < tasks.Count)
            {
                items[i].Show(tasks[i]);
            }
            else
            {
                items[i].Hide();
            }
        }
    }
}
