/*
 * Converts latitude/longitude pairs to ground distances in metres, and wraps a Java-side location
 * and weather object behind plain C# calls. The distance methods treat the Earth as a sphere.
 * CalcLatLngDistance2 reuses CalcLatLngDistance to measure the north-south and east-west legs
 * separately. The public instance methods forward to private ones, which all call one Java
 * instance that is fetched lazily and then reused. The two static intervals are read only inside
 * configLocationManager_, so changing them later has no effect until it runs again.
 */
using System;
using PrileLin_ForLibs;
using PrileLin_ForLibs.MainLib;
using UnityEngine;

public partial class AMapLocationHelper
{
    /// <summary>
    /// Great-circle distance in metres between two points given in degrees. Each point becomes a
    /// unit-sphere vector (cos lat·cos lng, cos lat·sin lng, sin lat), and d is the straight chord
    /// between the two vectors. Example: two equator points one degree of longitude apart give d ≈
    /// 0.017453, asin(d/2) ≈ 0.0087266, and times the diameter ≈ 111195 m. Identical points give 0.
    /// </summary>
    public static float CalcLatLngDistance( double startLatitude, double startLongitude, double endLatitude, double endLongitude )
    {
        //地球直径
        double EARTH_DIAMETER = 1.27420015798544e7;
        double deg2radFactor = 0.01745329251994329;

        //创建两个经纬度点坐标（弧度制）
        double startRadianLng,	startRadianLat;
		startRadianLng = deg2radFactor * startLongitude; //A经弧度   
		startRadianLat = deg2radFactor * startLatitude; //A纬弧度   

		double endRadianLng, endRadianLat;
		endRadianLng = deg2radFactor * endLongitude; //B经弧度   
		endRadianLat = deg2radFactor * endLatitude; //B纬弧度   

        //计算两点坐标的距离（以笛卡尔坐标建立球坐标投影坐标系进行计算）
		double s0 = Math.Sin(startRadianLng);
		double s1 = Math.Sin(startRadianLat);
		double s2 = Math.Cos(startRadianLng);
		double s3 = Math.Cos(startRadianLat);

		double e0 = Math.Sin(endRadianLng);
		double e1 = Math.Sin(endRadianLat);
		double e2 = Math.Cos(endRadianLng);
		double e3 = Math.Cos(endRadianLat);

        double d = Math.Sqrt( (s3*s2-e3*e2)*(s3*s2-e3*e2) + (s3*s0-e3*e0)*(s3*s0-e3*e0) + (s1-e1)*(s1-e1) );

        // Arc length equals diameter × asin(chord/2).
        double b = Math.Asin( d / 2 ) * EARTH_DIAMETER;

        return (float)b;
    }

    public static float CalcLatLngDistance( LocationData start, LocationData end )
    {
        return CalcLatLngDistance( start.latitude, start.longitude, end.latitude, end.longitude );
    }

    //根据经纬度计算距离,返回Unity坐标,经度表示x轴,纬度表示z轴
    public static Vector3 CalcLatLngDistance2( double startLatitude, double startLongitude, double endLatitude, double endLongitude )
    {
        // z is the distance along the start meridian, where only latitude changes, and x the
        // distance along the start parallel, where only longitude changes. Each sign comes from
        // which coordinate is larger, so north and east are positive. Example: (30, 120) to
        // (30.001, 120.001) gives z ≈ +111.2 and x ≈ +96.3, because a degree of longitude shrinks
        // by cos 30°. y stays 0.
        Vector3 distance = Vector3.zero;

        //计算z轴
        distance.z = (startLatitude < endLatitude ? 1 : -1) * CalcLatLngDistance( startLatitude, startLongitude, endLatitude, startLongitude );

        //计算x轴
        distance.x = (startLongitude < endLongitude ? 1 : -1) * CalcLatLngDistance( startLatitude, startLongitude, startLatitude, endLongitude );

        return distance;
    }

    public static Vector3 CalcLatLngDistance2( LocationData start, LocationData end )
    {
        return CalcLatLngDistance2( start.latitude, start.longitude, end.latitude, end.longitude );
    }
}

//自定义定位api
public partial class AMapLocationHelper
{
    public void setAPIKey( string key )
    {
        setAPIKey_( key );
    }

    public void createLocationManager()
    {
        createLocationManager_();
    }

    public void configLocationManager()
    {
        configLocationManager_();
    }

    public bool startRequestLocation()
    {
        return startRequestLocation_();
    }

    public void startLocation()
    {
        startLocation_();
    }

    public void stopLocation()
    {
        stopLocation_();
    }

    /// <summary>
    /// A null or empty city is dropped here, so no empty query reaches the Java side.
    /// </summary>
    public void StartSearchLiveWeather( string cityName )
    {
        if ( string.IsNullOrEmpty( cityName ) ) { return; }
        startSearchLiveWeather_( cityName );
    }
}

//java 定位api
public partial class AMapLocationHelper
{
    /// <summary>
    /// Milliseconds, passed to Java as the live interval. The debug panel clamps it to 1000–30000.
    /// </summary>
    public static long android_httpTimeOut = 3000;
    /// <summary>
    /// Milliseconds between fixes. The editor simulation waits this long too, and the debug panel
    /// clamps it to 1000–10000.
    /// </summary>
    public static long android_interval	   = 2000;

    private AndroidJavaObject javaObj;

	/// <summary>
	/// Gets the instance from the Java class's static getInstance on first use and caches it in
	/// javaObj, so every later call goes to that same object.
	/// </summary>
	private AndroidJavaObject GetJavaObject()
	{
		if( javaObj == null )
		{
			AndroidJavaClass jc = new AndroidJavaClass( "com.syrabex.amaplocationhelper.AMapLocationHelper" );
			javaObj = jc.CallStatic< AndroidJavaObject >( "getInstance" );
		}

		return javaObj;
	}

    private void setAPIKey_(string key)
    {
        GetJavaObject().Call("setAPIKey_", key );
    }

    private void createLocationManager_()
    {
        GetJavaObject().Call("createLocationManager_");
    }    

    private void configLocationManager_()
    {
        bool    isOnceLocation   = true;
        long    liveInterval     = android_httpTimeOut;
        long    interval         = android_interval;
        bool    needAddress      = false;
       
        GetJavaObject().Call ("configLocationManager_", isOnceLocation, liveInterval, interval, needAddress);
    }

    private bool startRequestLocation_()
	{
        GetJavaObject().Call ("startRequestLocation_");
        return true;
    }

    private void startLocation_()
    {
        GetJavaObject().Call ("startLocation_");
    }

    private void stopLocation_()
    {
        GetJavaObject().Call("stopLocation_");
    }

    private void destroyLocation_()
    {
        GetJavaObject().Call("destroyLocation_");
    }

    //天气
    public void startSearchLiveWeather_( string cityName )
    {
        GetJavaObject().Call ("StartSearchLiveWeather", cityName);
    }
}
