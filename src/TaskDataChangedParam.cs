/// <summary>
/// What changed in Tasks: the whole list, or the task with task_id.
/// </summary>
public class TaskDataChangedParam : DataChangedParam
{
    public TaskDataChangedEv ev;
    public int task_id;
}
