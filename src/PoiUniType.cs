/// <summary>
/// Kind of a point of interest. The server's numbers: 1 shop, 2 stall, 3 sight, 4 public place, 6 navigation point; car parks and boxes are kinds of the game's own.
/// </summary>
public enum PoiUniType
{
    Store = 1,
    Stall = 2,
    Sight = 3,
    Public = 4,
    NavPoint = 6,
    CarPark,
    Box,
}
