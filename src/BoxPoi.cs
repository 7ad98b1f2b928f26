/// <summary>
/// A point of interest whose class type is set to Box on construction.
/// </summary>
public class BoxPoi:LBSPoi
{
    public BoxPoi()
    {
        cls_type = PoiClsType.Box;
    }
}
