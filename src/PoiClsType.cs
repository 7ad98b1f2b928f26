/// <summary>
/// Class of a point of interest: a place from the tenants or a treasure box.
/// </summary>
public enum PoiClsType
{
    Shop,
    Box,
}
