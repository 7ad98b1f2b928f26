using UnityEngine;

/// <summary>
/// Works out the phone's attitude from its gyroscope, in Unity's axes, for the AR camera. In
/// EditorManualDebug mode nothing is worked out and the camera is turned by hand.
/// </summary>
public class DeviceOrientationMonitor : MonoSingleton<DeviceOrientationMonitor>
{
    public enum CalcAttitudeMode
    {
        Gyroscope,
        EditorManualDebug,
    }

    public CalcAttitudeMode calcAttitudeMode = CalcAttitudeMode.Gyroscope;

    public Quaternion Attitude { get; private set; } = Quaternion.identity;

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        Input.gyro.enabled = true;
    }

    void Update()
    {
        if (calcAttitudeMode == CalcAttitudeMode.Gyroscope)
        {
            // The gyroscope is right-handed with z up; Unity is left-handed with y up.
            Quaternion q = Input.gyro.attitude;
            Attitude = Quaternion.Euler(90, 0, 0) * new Quaternion(q.x, q.y, -q.z, -q.w);
        }
    }
}
