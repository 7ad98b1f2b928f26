/// <summary>
/// State of a story task, in the order the task list shows them.
/// </summary>
public enum TaskState
{
    NotStart,
    OnTheWay,
    Finished,
    OutTime,
}
