/// <summary>
/// Error report parsed from a code,info message.
/// </summary>
public class LocationError
{
    public int    errorCode;
    public string errorInfo;
}
