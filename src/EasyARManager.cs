/*
 * Sets up the AR camera rig. Awake blacks out the main camera's background, records the vertical
 * and horizontal sight angles, registers the singleton and finds the camera device among its
 * children. The camera opens only when StartEasyAR is called, which LBSGame does from its Play
 * coroutine. Each frame the rig takes its rotation from the DeviceOrientationMonitor attitude.
 * GUIDebug draws GUILayout rows for tuning fov and aspect and for toggling capture, so it has to
 * be called from an OnGUI pass.
 */
using UnityEngine;
using easyar;

public class EasyARManager : MonoBehaviour
{
	public static EasyARManager Instance { get; private set; }

    /// <summary>
    /// 启动时计算
    /// </summary>
    public float SightAngleHeight { get; set; }
    public float SightAngleWidth { get; set; }
    public EasyARCameraDevice camDevice;

    void Awake()
    {
        Camera.main.backgroundColor = Color.black;
        // Unity's fieldOfView is the vertical angle in degrees. Both sight angles are read once
        // here and do not follow later fov or aspect changes made through GUIDebug.
        SightAngleHeight = Camera.main.fieldOfView;
        // The width's angle follows from the tangent of the half angle times aspect, e.g. 60 and
        // 0.5625 (portrait 9:16) give 35.98.
        SightAngleWidth = 2f * Mathf.Atan(Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad) * Camera.main.aspect) * Mathf.Rad2Deg;

        Instance = this;

        if (null == camDevice)
        {
            // The true argument also searches inactive children, and a device already assigned in
            // the Inspector is kept.
            camDevice = GetComponentInChildren<EasyARCameraDevice>(true);
        }
    }

    public void StartEasyAR()
    {
        camDevice.OpenAndStart();
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Update()
    {
        if (DeviceOrientationMonitor.Instance.calcAttitudeMode != DeviceOrientationMonitor.CalcAttitudeMode.EditorManualDebug)
        {
            // In EditorManualDebug mode the rotation is not overwritten, so whatever else sets it
            // stays in effect.
            transform.rotation = DeviceOrientationMonitor.Instance.Attitude;
        }
    }

    public void GUIDebug()
    {
        Camera cam = Camera.main;

        GUILayout.BeginHorizontal();
        GUILayout.Label("Cam fov");
        if (GUILayout.Button("-5"))
        {
            // Each press moves the fov 5 degrees within 30 to 180; for example, 60 becomes 55 or
            // 65, and 180 stays at 180 on +5.
            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView - 5, 30, 180);
        }
        GUILayout.Label(cam.fieldOfView.ToString());
        if (GUILayout.Button("+5"))
        {
            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + 5, 30, 180);
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Cam aspect");
        if (GUILayout.Button("-0.1"))
        {
            // Aspect steps are clamped to 0.3 through 3.0; for example, 0.35 minus 0.1 gives 0.30,
            // not 0.25.
            cam.aspect = Mathf.Clamp(cam.aspect - 0.1f, 0.30f, 3.0f);
        }
        if (GUILayout.Button("-0.01"))
        {
            cam.aspect = Mathf.Clamp(cam.aspect - 0.01f, 0.30f, 3.0f);
        }
        GUILayout.Label(cam.aspect.ToString("0.00"));
        if (GUILayout.Button("+0.01"))
        {
            cam.aspect = Mathf.Clamp(cam.aspect + 0.01f, 0.30f, 3.0f);
        }
        if (GUILayout.Button("+0.1"))
        {
            cam.aspect = Mathf.Clamp(cam.aspect + 0.1f, 0.30f, 3.0f);
        }
        if (GUILayout.Button("重置"))
        {
            // ResetAspect drops the manual value so the camera uses the screen's own
            // width-to-height ratio again.
            cam.ResetAspect();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("开摄像头"))
        {
            camDevice.StartCapture();
        }
        if (GUILayout.Button("关摄像头"))
        {
            camDevice.StopCapture();
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

    }

}
