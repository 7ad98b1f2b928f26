/*
 * Runs the device location service as a persistent singleton and turns its text messages into
 * LocationData, a working state and a city temperature. Awake picks the SDK key and creates the
 * helper, and Start runs InitLocation to set the key, create the manager and configure it.
 * StartLocation then starts the SDK, or the editor simulation, together with the weather loop, and
 * StopLocation ends all of them. Fix messages pass through new_locdata_cache from onUpdateLocation
 * to Update. LatestLocation is shared by the parser, the state machine and the weather loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PrileLin_ForLibs;
using PrileLin_ForLibs.MainLib;
using System.Linq;

public partial class AMapLocationHelperMono : MonoSingleton<AMapLocationHelperMono>
{
    [System.Serializable]
    public class KeyData
    {
        /// <summary>
        /// Compared with Application.identifier in Awake; the matching entry's key becomes useKey.
        /// </summary>
        public string identifier;
        public string key;
    }

    [System.Serializable]
    public class AreaCenterPoint
    {
        public string id;
        public string addr;
        /// <summary>
        /// Degrees. The simulation uses them as the longitude and latitude of its fixes.
        /// </summary>
        public double longitude_x;
        public double latitude_z;
    }

    [Header("位置参考点")]
    public List<AreaCenterPoint>    points;
    /// <summary>
    /// Built from points in Awake and keyed by id; duplicate ids make ToDictionary throw.
    /// </summary>
    public Dictionary<string, AreaCenterPoint> point_dic;
    
    [Header("编辑器中用某个参考点模拟定位")]
    public bool    editor_simulate;
    /// <summary>
    /// Must be an id in point_dic when simulating without editor_simulate_random, or the lookup
    /// throws.
    /// </summary>
    public string  editor_simulate_who;
    public bool    editor_simulate_random;

    [Header("根据Bundle Identifier设置高德SDK的key")]
    public List<KeyData>    androidkeys;
    public List<KeyData>    iOSkeys;

    [Header("判定无新定位的时间")]
    public float max_no_data_time;

    public Action< LocationData > onLocationChanged;
    public Action< LocationError> onLocationError;

    public LocationData LatestLocation { get; private set; }
    public LocationWorkState LocWorkState { get; private set; }
    /// <summary>
    /// Raw fix messages waiting for Update. onUpdateLocation keeps at most two, and Update takes
    /// one per frame.
    /// </summary>
    public Queue<string>       new_locdata_cache;
    /// <summary>
    /// Realtime at which LocError was last entered; only a fix stamped later leaves that state.
    /// </summary>
    private float              loc_error_begin_time;

    [Space]
    public bool ongui_debug;

    // 天气
    [Header ("天气")]
    public string city;
    public int    temperature;
    public Action onWeatherChanged;

    [Header( "运行时" )]
    public string useKey;
    public bool      is_locate;
    public float     total_move;

    private AMapLocationHelper   helper;


}

//unity
public partial class AMapLocationHelperMono : MonoSingleton<AMapLocationHelperMono>
{
    protected override void Awake()
    {
		base.Awake ();

        DontDestroyOnLoad( gameObject );

        point_dic = this.points.ToDictionary( p => p.id );

        new_locdata_cache = new Queue<string>();
        LatestLocation    = null;
        LocWorkState      = LocationWorkState.WaitStart;
        city              = string.Empty;
        // int.MinValue marks that no temperature has arrived yet, so the first report always
        // counts as a change.
        temperature       = int.MinValue;

		helper            = new AMapLocationHelper();

        if ( Application.platform == RuntimePlatform.Android )
        {
            // An entry for this app's identifier must exist, otherwise Find returns null and
            // reading key throws. Other platforms, such as the editor, keep the useKey set in the
            // Inspector.
            useKey = androidkeys.Find( ( d) => d.identifier.Equals( Application.identifier ) ).key;
        }
        else if ( Application.platform == RuntimePlatform.IPhonePlayer )
        {
            useKey = iOSkeys.Find( ( d) => d.identifier.Equals( Application.identifier ) ).key;
        }
    }

    protected override void OnDestroy()
    {
        StopLocation();
		base.OnDestroy ();
	}

    // Use this for initialization
	void Start () {
        InitLocation();
    }
	
	// Update is called once per frame
	void Update () {

        // At most one queued fix is handled per frame. The state is then re-checked with no error,
        // so the staleness timeout can fire.
        CheckNewLocData();
        UpdateWorkState( null );
    }

    /// <summary>
    /// Moves LocWorkState using the error just reported (or null) and LatestLocation. Example with
    /// max_no_data_time 10: the last fix is at 100 s, so at 110.5 s EverythingOK becomes
    /// NoNewLocLongTime, and a fix at 112 s brings it back. An error at 50 s gives LocError with
    /// loc_error_begin_time 50, and a fix stamped after 50 returns to EverythingOK. Errors while
    /// already in LocError change nothing, so the start time is not pushed forward.
    /// </summary>
    private void UpdateWorkState( LocationError er )
    {
        LocationWorkState work_state = LocWorkState;
        if      ( work_state == LocationWorkState.WaitStart )
        {
            if       ( null != er          ) { work_state = LocationWorkState.LocError; }
            else if  ( null != LatestLocation ) { work_state = LocationWorkState.EverythingOK; }
        }
        else if ( work_state == LocationWorkState.EverythingOK )
        {
            if       ( null != er          ) { work_state = LocationWorkState.LocError; }
            else if  ( null != LatestLocation  && Time.realtimeSinceStartup - LatestLocation.realtime > max_no_data_time )  { work_state = LocationWorkState.NoNewLocLongTime; }
        }
        else if ( work_state == LocationWorkState.LocError  )
        {
            if       ( null != er          ) {  }
            else if  ( null != LatestLocation && LatestLocation.realtime > loc_error_begin_time ) { work_state = LocationWorkState.EverythingOK; }
        }
        else if ( work_state == LocationWorkState.NoNewLocLongTime )
        {
            if ( null != er ) { work_state = LocationWorkState.LocError; }
            else if ( null != LatestLocation && Time.realtimeSinceStartup - LatestLocation.realtime <= max_no_data_time ) { work_state = LocationWorkState.EverythingOK; }
        }

        if ( work_state != LocWorkState )
        {
            if ( work_state == LocationWorkState.LocError )
            {
                loc_error_begin_time = Time.realtimeSinceStartup;
            }

            LocWorkState = work_state;
        }
    }

    void OnGUI()
    {
        // Manual buttons for the same SDK steps that InitLocation and StartLocation run, listed in
        // the order they must be used.
        if ( !ongui_debug ) { return; }

        if ( GUILayout.Button( "setAPIKey" ) )
        {
            helper.setAPIKey(useKey);
        }

        if ( GUILayout.Button( "createLocationManager" ) )
        {
            helper.createLocationManager();
        }

        if ( GUILayout.Button( "configLocationManager" ) )
        {
            helper.configLocationManager();
        }
        
        if ( GUILayout.Button( "startLocationOnce" ) )
        {
            helper.startRequestLocation();
        }

        if ( GUILayout.Button( "startLocation" ) )
        {
            helper.startLocation();
        }

        if ( GUILayout.Button( "stopLocation" ) )
        {
            helper.stopLocation();
        }
    }
}

//定位功能
public partial class AMapLocationHelperMono : MonoSingleton<AMapLocationHelperMono>
{
    // 定位日志
    public string LocationLog { get; private set; }

    // ----------------------------- 内部调用 ------------------------------------
    void onUpdateLocation( string msg )
    {
        // Only the two newest messages survive: if A, B and C arrive between two frames, A is
        // dropped and B is handled before C.
        new_locdata_cache.Enqueue( msg );
        if ( new_locdata_cache.Count > 2 ) { new_locdata_cache.Dequeue(); }
    }

    void CheckNewLocData()
    {
        if ( new_locdata_cache.Count < 1 ) { return; }

        string    cache_msg = new_locdata_cache.Dequeue();

        // The expected fields are latitude, longitude, accuracy, altitude, speed and city, then on
        // Android optional locType, provider and coordType. Numbers are written with a decimal point
        // whatever the phone's locale. A malformed number throws after the message was dequeued,
        // so it is not retried.
        string[]  parts     = cache_msg.Split( ',' );
        LocationData data      = new LocationData();
        data.latitude       = double.Parse( parts[0], System.Globalization.CultureInfo.InvariantCulture );
        data.longitude      = double.Parse( parts[1], System.Globalization.CultureInfo.InvariantCulture );
        data.accuracy       = float.Parse( parts[2], System.Globalization.CultureInfo.InvariantCulture );
        data.altitude       = double.Parse( parts[3], System.Globalization.CultureInfo.InvariantCulture );
        data.speed          = float.Parse( parts[4], System.Globalization.CultureInfo.InvariantCulture );
        data.city           = parts[5];

        // 精度过差的定位数据直接丢弃
        if ( data.accuracy > 999f ) { return; }

        data.realtime = Time.realtimeSinceStartup;
        // Metres from the previous accepted fix along the great circle; 0 for the first fix.
        data.delta = null == LatestLocation ? 0f : AMapLocationHelper.CalcLatLngDistance( LatestLocation, data );
        total_move += data.delta;

        if ( Application.platform == RuntimePlatform.Android )
        {
            // These extra fields are optional: missing ones become -1 or empty. locType is parsed
            // with the current culture.
            data.locType      = (parts.Length > 6) ? int.Parse( parts[6] ) : -1;
            data.provider     = (parts.Length > 7) ? parts[7] : string.Empty;
            data.coordType    = (parts.Length > 8) ? parts[8] : string.Empty;            
            LocationLog       = string.Format( "{0:f1}s, {1}, 经纬:{2:F6},{3:F6},{4}, 精度:{5:f1}, 海拔:{6:f1}, 速度:{7:f1}, 来源:{8},{9}, 位移:{10:00.0}/{11:00.0}",
                data.realtime, data.city, data.longitude, data.latitude, data.coordType, data.accuracy, data.altitude, data.speed, data.locType, data.provider, data.delta, total_move );
        }
        else
        {
            LocationLog       = string.Format( "{0:f1}s, {1}, 经纬:{2:F6},{3:F6}, 精度:{4:f1}, 海拔:{5:f1}, 速度:{6:f1}, 位移:{7:00.0}/{8:00.0}",
                data.realtime, data.city, data.longitude, data.latitude, data.accuracy, data.altitude, data.speed, data.delta, total_move );
        }
            UILog.Info( "定位", LocationLog );

        // Set before the event, so handlers already see the new fix as LatestLocation.
        LatestLocation    = data;

        if ( null != onLocationChanged )
        {
            onLocationChanged( data );
        }
    }

    void onUpdateLocationError( string msg )
    {
        UILog.Info( "定位", Time.realtimeSinceStartup.ToString( "@0.0s " ), "定位出错", msg );

        // The message must be code,info and is split at the first comma. For example, "12,some
        // text" gives errorCode 12 and errorInfo "some text". With no comma, IndexOf returns -1
        // and Substring throws.
        int index = msg.IndexOf(',');
        LocationError er  = new LocationError();
        er.errorCode      = int.Parse( msg.Substring( 0, index ) );
        er.errorInfo      = msg.Substring( index + 1 );

        // Handlers run before UpdateWorkState, so they still see the previous LocWorkState.
        if ( null != onLocationError )
        {
            onLocationError( er );
        }
        UpdateWorkState( er );
    }

    // 初始化定位功能
    public void InitLocation()
    {
        UILog.Log( nameof( AMapLocationHelperMono ) + "." + nameof( InitLocation ) );

        // Key, manager creation and configuration go in this order. Configuration captures the
        // android_* values current at this call.
        helper.setAPIKey( useKey );
        helper.createLocationManager();
        helper.configLocationManager();
    }

    // 开启定位功能
    public void StartLocation()
    {
        UILog.Log( nameof( AMapLocationHelperMono ) + "." + nameof( StartLocation ), is_locate );

        // is_locate turns repeated calls into no-ops until StopLocation resets it.
        if ( is_locate ) { return; }
        is_locate = true;

        if ( Application.isEditor )
        {
            // Started by name, as the weather is, so that StopLocation can end it.
            StartCoroutine( "SimulateLocation" );
        }
        else
        {
            helper.startLocation();
        }

        StartSearchLiveWeather();
    }

    /// <summary>
    /// In the editor no SDK sends fixes: with editor_simulate they are made up every fix interval,
    /// a few metres around the reference point editor_simulate_who (or one picked at random), and
    /// come in as the SDK's do. The point is read for every fix, so moving it moves the player.
    /// </summary>
    IEnumerator SimulateLocation()
    {
        // With simulation off or no points the coroutine ends at once: is_locate stays true but no
        // fix ever arrives.
        if ( !editor_simulate || points.Count == 0 ) { yield break; }

        // Picked once per start and used only when editor_simulate_random is set.
        AreaCenterPoint random_point = points[ UnityEngine.Random.Range( 0, points.Count ) ];
        while ( is_locate )
        {
            AreaCenterPoint p = editor_simulate_random ? random_point : point_dic[ editor_simulate_who ];
            Vector2 offset = UnityEngine.Random.insideUnitCircle * 2f;
            // The offset lies within 2 m of the point. Metres become degrees at 111000 m per
            // degree of latitude, and that times cos(latitude) for longitude; for example 1 m east
            // at 60° is 1/55500 ≈ 0.000018°. Accuracy 10, altitude 0 and speed 0 are fixed. addr
            // becomes the city, cut short if it contains a comma.
            onUpdateLocation( string.Format( System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}",
                p.latitude_z + offset.y / 111000.0, p.longitude_x + offset.x / ( 111000.0 * Math.Cos( p.latitude_z * Math.PI / 180 ) ), 10f, 0f, 0f, p.addr ) );
            // android_interval is in milliseconds, so 2000 becomes a 2 s wait.
            yield return new WaitForSeconds( AMapLocationHelper.android_interval / 1000f );
        }
    }

    // 关闭定位功能
    public void StopLocation()
    {
        if ( is_locate )
        {
            helper.stopLocation();
            // Stopping by name works only because the coroutine was started by name.
            StopCoroutine( "SimulateLocation" );
            StopSearchLiveWeather();
            is_locate = false;
        }
    }
}

//天气
public partial class AMapLocationHelperMono : MonoSingleton<AMapLocationHelperMono>
{
    private void StartSearchLiveWeather()
    {
        // Started by name so that StopSearchLiveWeather can end it.
        StartCoroutine( "RunSearchLiveWeather" );
    }

    private void StopSearchLiveWeather()
    {
        StopCoroutine("RunSearchLiveWeather");
    }

    IEnumerator RunSearchLiveWeather()
    {
        // Polls once per frame until a fix carries a non-empty city.
        while ( true )
        {
            yield return null;

            if ( null != LatestLocation && !string.IsNullOrEmpty( LatestLocation.city ) )
            {
                break;
            }
        }

        while ( true )
        {
            if ( LatestLocation != null && !string.IsNullOrEmpty( LatestLocation.city ) )
            {
                // Each query uses the latest fix's city, so a new city is picked up at the next
                // ten-minute round.
                helper.StartSearchLiveWeather( LatestLocation.city );
            }

            yield return new WaitForSeconds( 600f );
        }
    }

    public void onWeatherDataChanged( string weatherData )
    {
		UILog.Info( "天气", weatherData );

		if ( string.IsNullOrEmpty( weatherData ) ) { return; }

		// Only the second field is used: a temperature with a decimal point, rounded to an
		// integer, e.g. "x,23.6" gives 24. onWeatherChanged fires only when the rounded value
		// differs from the stored one.
		string[] parts = weatherData.Split( ',' );
		if ( 1 < parts.Length )
		{
			int newTemperature = Mathf.RoundToInt( float.Parse( parts[ 1 ], System.Globalization.CultureInfo.InvariantCulture ) );
			if ( newTemperature != temperature )
			{
				temperature = newTemperature;
                if ( null != onWeatherChanged ) { onWeatherChanged.Invoke(); }
            }
		}
	}
}
