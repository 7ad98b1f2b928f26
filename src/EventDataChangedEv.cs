/// <summary>
/// What changed in the event list.
/// </summary>
public enum EventDataChangedEv
{
    Init,
    UpdateOne,
    UpdateList,
}
