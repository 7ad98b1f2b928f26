/// <summary>
/// What a tenant point is, which picks its banner on the radar.
/// </summary>
public enum TenantType
{
    Normal,
    Sight,
    Public,
    CarPark,
}
