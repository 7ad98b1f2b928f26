/// <summary>
/// Kind of radar label; LBSPoiManager makes a pool for each of the values 0 to 3.
/// </summary>
public enum LBSPoiUIType
{
    Tenant = 0,
    Stall = 1,
    NavPoint = 2,
    Box = 3,
}
