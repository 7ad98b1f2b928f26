/*
 * Draws an in-game debug panel, opened and closed by a corner button. It shows the latest location
 * log and lets a tester step three settings: the location interval, the network timeout and the
 * distance after which nearby places are rescanned. Each value is clamped to a fixed range, saved
 * to PlayerPrefs when the panel reports a change, and read back in Start. The location values
 * reach the SDK only when configLocationManager runs, which the panel itself notes requires
 * re-entering.
 */
using System.Text;
using LitJson;
using PrileLin_ForLibs;
using PrileLin_ForLibs.MainLib;
using UnityEngine;

public class MelnoNexDebug : MonoBehaviour
{
	/// <summary>
	/// Whether the panel is open; flipped by the corner button.
	/// </summary>
	private bool	gm;
	/// <summary>
	/// Scaled against a 750×1334 reference size. At exactly that size the top margin is 40 × (1 +
	/// 1) = 80 px and the bottom margin 92 px.
	/// </summary>
	private int		margin_top = Mathf.CeilToInt( 40f * ( UnityEngine.Screen.width / 750f + UnityEngine.Screen.height / 1334f ) );
	private int		margin_bottom = Mathf.CeilToInt( 46f * ( UnityEngine.Screen.width / 750f + UnityEngine.Screen.height / 1334f ) );

	void Start()
	{
		readdata();
	}

	void OnDestroy()
	{
	}

	void readdata()
	{
		UILog.Log( nameof( MelnoNexDebug ) + "." + nameof( readdata ) );

		// Each key defaults to the current value, so a first run keeps the built-in defaults. The
		// two long settings are stored as int.
		MonoSingleton< LBSPoiManager>.Instance.updateByDistance = PlayerPrefs.GetFloat( "LBSPoiManager.Instance.updateByDistance", MonoSingleton<LBSPoiManager>.Instance.updateByDistance );
		AMapLocationHelper.android_httpTimeOut = PlayerPrefs.GetInt( "AMapLocationHelper.android_httpTimeOut", (int)AMapLocationHelper.android_httpTimeOut );
		AMapLocationHelper.android_interval = PlayerPrefs.GetInt( "AMapLocationHelper.android_interval", (int)AMapLocationHelper.android_interval );
	}

	void savedata()
	{
		UILog.Log( nameof( MelnoNexDebug ) + "." + nameof( savedata ) );

		PlayerPrefs.SetFloat( "LBSPoiManager.Instance.updateByDistance", MonoSingleton< LBSPoiManager >.Instance.updateByDistance );
		PlayerPrefs.SetInt( "AMapLocationHelper.android_httpTimeOut", (int)AMapLocationHelper.android_httpTimeOut );
		PlayerPrefs.SetInt( "AMapLocationHelper.android_interval", (int)AMapLocationHelper.android_interval );
    }

	void OnGUI()
	{
		GUI.skin.label.richText  = true;
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		GUI.skin.label.fontSize  = 0;

		// 13 px at 144 dpi, scaled by the screen's dpi and clamped to 24–64. For example, 440 dpi
		// gives 39.7, truncated to 39, and a screen reporting 0 dpi gets 24.
		int fontSize             = (int)Mathf.Clamp( 13f * Screen.dpi / 144f, 24f, 64f );
		GUI.skin.button.fontSize = fontSize;
		GUI.skin.toggle.fontSize = fontSize;
		GUI.contentColor         = new Color32( 255, 165, 000, 255 );

		GUILayout.BeginArea( new Rect( 0f, margin_top, Screen.width, Screen.height - margin_top - margin_bottom ) );
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		if ( gm )
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine( "定位类型: 1 GPS 2&3 前次 4 缓存 5 WiFi 6 基站 7 AMap 8 离线" );
			sb.Append( AMapLocationHelperMono.Instance.LocationLog );

			GUILayout.Label( sb.ToString(), GUI.skin.textArea, GUILayout.ExpandWidth( false ) );

			GUILayout.BeginHorizontal();
				GUILayout.Label( "定位周期(s): ", GUI.skin.textArea, GUILayout.ExpandWidth( false ) );
				// Steps are in milliseconds and clamped to 1–10 s. For example, at 1.0 s the -0.1
				// button gives 900 ms, which is clamped back to 1000.
				if ( GUILayout.Button( "-1.0" ) ) { AMapLocationHelper.android_interval = Mathf.Clamp( (int)AMapLocationHelper.android_interval - 1000, 1000, 10000 ); }
				if ( GUILayout.Button( "-0.1" ) ) { AMapLocationHelper.android_interval = Mathf.Clamp( (int)AMapLocationHelper.android_interval - 100, 1000, 10000 ); }
				GUILayout.Label( ( AMapLocationHelper.android_interval * 0.001f ).ToString( "00.0" ), GUI.skin.textArea, GUILayout.ExpandWidth( false ) );
				if ( GUILayout.Button( "+0.1" ) ) { AMapLocationHelper.android_interval = Mathf.Clamp( (int)AMapLocationHelper.android_interval + 100, 1000, 10000 ); } 
				if ( GUILayout.Button( "+1.0" ) ) { AMapLocationHelper.android_interval = Mathf.Clamp( (int)AMapLocationHelper.android_interval + 1000, 1000, 10000 ); }
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
				GUILayout.Label( "网络超时(s): ", GUI.skin.textArea, GUILayout.ExpandWidth( false ) );
				// Clamped to 1–30 s the same way.
				if ( GUILayout.Button( "-1.0" ) ) { AMapLocationHelper.android_httpTimeOut = Mathf.Clamp( (int)AMapLocationHelper.android_httpTimeOut - 1000, 1000, 30000 ); }
				if ( GUILayout.Button( "-0.1" ) ) { AMapLocationHelper.android_httpTimeOut = Mathf.Clamp( (int)AMapLocationHelper.android_httpTimeOut - 100, 1000, 30000 ); }
				GUILayout.Label( ( AMapLocationHelper.android_httpTimeOut * 0.001f ).ToString( "00.0" ), GUI.skin.textArea, GUILayout.ExpandWidth( false ) );
				if ( GUILayout.Button( "+0.1" ) ) { AMapLocationHelper.android_httpTimeOut = Mathf.Clamp( (int)AMapLocationHelper.android_httpTimeOut + 100, 1000, 30000 ); }
				if ( GUILayout.Button( "+1.0" ) ) { AMapLocationHelper.android_httpTimeOut = Mathf.Clamp( (int)AMapLocationHelper.android_httpTimeOut + 1000, 1000, 30000 ); }
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Label( "以上定位设置要退出重进才会生效", GUI.skin.textArea, GUILayout.ExpandWidth( false ) );

			GUILayout.Label( string.Empty );

			GUILayout.Label( "累计移动一定距离后自动扫描附近商户, 刷新商户显示", GUI.skin.textArea, GUILayout.ExpandWidth( false ) );
			GUILayout.BeginHorizontal();
				GUILayout.Label( "自动扫描间距(m): ", GUI.skin.textArea, GUILayout.ExpandWidth( false ) );
				// Metres, clamped to 10–50.
				if ( GUILayout.Button( "-5" ) ) { MonoSingleton<LBSPoiManager>.Instance.updateByDistance = Mathf.Clamp( MonoSingleton< LBSPoiManager >.Instance.updateByDistance - 5, 10, 50 ); }
				if ( GUILayout.Button( "-1" ) ) { MonoSingleton<LBSPoiManager>.Instance.updateByDistance = Mathf.Clamp( MonoSingleton< LBSPoiManager >.Instance.updateByDistance - 1, 10, 50 ); }
				GUILayout.Label( MonoSingleton<LBSPoiManager>.Instance.updateByDistance.ToString("00"), GUI.skin.textArea, GUILayout.ExpandWidth( false ) );
				if ( GUILayout.Button( "+1" ) ) { MonoSingleton<LBSPoiManager>.Instance.updateByDistance = Mathf.Clamp( MonoSingleton< LBSPoiManager >.Instance.updateByDistance + 1, 10, 50 ); }
				if ( GUILayout.Button( "+5" ) ) { MonoSingleton<LBSPoiManager>.Instance.updateByDistance = Mathf.Clamp( MonoSingleton< LBSPoiManager >.Instance.updateByDistance + 5, 10, 50 ); }
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

            // All three values are saved together whenever GUI.changed is set during this pass.
            if ( GUI.changed )
            {
                savedata();
            }
        }
        GUILayout.EndVertical();

		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical();

		GUILayout.EndVertical();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();


		GUILayout.BeginArea( new Rect( 0f, margin_top, Screen.width, Screen.height - margin_top - margin_bottom ) );
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndVertical();

		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
        
		// Full-screen area with flexible space above, which pins the toggle button to the
		// bottom-left. The button shows "<" while the panel is open.
		GUILayout.BeginArea( new Rect( 0f, 0f, Screen.width, Screen.height ) );
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		if ( GUILayout.Button( gm ? "<" : ">" ) ) { gm = !gm; }
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
    }
}
