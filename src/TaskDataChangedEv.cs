/// <summary>
/// What changed in the task list.
/// </summary>
public enum TaskDataChangedEv
{
    Init,
    UpdateOne,
    UpdateList,
}
