/// <summary>
/// Carries the kind of event-data change and the affected event's id.
/// </summary>
public class EventDataChangedParam : DataChangedParam {
    public EventDataChangedEv ev;
    public int event_id;

}
