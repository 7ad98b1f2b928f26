/*
    参考文档
    android -> http://lbs.amap.com/api/android-sdk/guide/get-location-info/getlocation/
*/

public class LocationData
{
    public static string COORD_TYPE_WGS84 = "WGS84";
    public static string COORD_TYPE_GCJ02 = "GCJ02";
    
    /// <summary>
    /// Shared by all instances. The constructor hands out 0, 1, 2… as data_idx in creation order,
    /// including fixes later discarded.
    /// </summary>
    private static int data_idx_counter;

    public int    data_idx;
    public double latitude;         //纬度
    public double longitude;        //经度
    public float  accuracy;         //精度,单位米
    public double altitude;         //海拔高度,单位米
    public float  speed;            //速度,单位米每秒
    public string city;             //所在城市
    public int    locType;          //定位类型
    public string provider;         //定位来源:  network:网络定位源  fused:融合定位源
    public string coordType;        //坐标点所属坐标系类型： WGS84:大地坐标  GCJ02:火星坐标,在国内必须要设置使用火星坐标才可以在地图上给出正确的位置

    /// <summary>
    /// Seconds since startup, stamped when a fix is accepted; the staleness checks compare against
    /// it.
    /// </summary>
    public float realtime;
    public float delta;             //与上次定位之间的位移

    public LocationData()
    {
        data_idx = data_idx_counter++;
    }

}
