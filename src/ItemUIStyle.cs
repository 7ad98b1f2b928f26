/// <summary>
/// Row look of a bag item, as the server's pmk_uistyle number.
/// </summary>
public enum ItemUIStyle
{
    A = 1,
    R = 2,
    P = 3,
}
