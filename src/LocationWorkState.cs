/// <summary>
/// State of the location service.
/// </summary>
public enum LocationWorkState
{
    WaitStart,
    LocError,
    EverythingOK,
    NoNewLocLongTime,
}
