/// <summary>
/// How a shown event ended. Events.cs names a finished event Success; the event screens call the same outcome Finish and Ok.
/// </summary>
public enum EventResultType
{
    None,
    TimeOut,
    Success,
    ServerError,
    NetworkError,
    Interrupt,
    Finish = Success,
    Ok = Success,
}
