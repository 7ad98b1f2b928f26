using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asks Android for the permissions the game needs and keeps each answer in datas, by the
/// permission's name.
/// </summary>
public class AndroidPermissionHelper : MonoSingleton<AndroidPermissionHelper>
{
    public readonly string READ_STORAGE = "android.permission.READ_EXTERNAL_STORAGE";
    public readonly string WRITE_STORAGE = "android.permission.WRITE_EXTERNAL_STORAGE";
    public readonly string FINE_LOCATION = "android.permission.ACCESS_FINE_LOCATION";
    public readonly string CAMERA = "android.permission.CAMERA";

    public Dictionary<string, AndroidPermissionState> datas = new Dictionary<string, AndroidPermissionState>();

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
        foreach (var p in new[] { READ_STORAGE, WRITE_STORAGE, FINE_LOCATION, CAMERA })
        {
            datas[p] = new AndroidPermissionState { Permission = p };
        }
    }

    public void AskStoragePermissions()
    {
        Ask(READ_STORAGE, WRITE_STORAGE);
    }

    /// <summary>
    /// The LBS game needs the location, the camera (the AR view) and the storage (screenshots).
    /// </summary>
    public void AskLBSGamePlayPermissions()
    {
        Ask(FINE_LOCATION, CAMERA, READ_STORAGE, WRITE_STORAGE);
    }

    void Ask(params string[] permissions)
    {
        var result = AndroidRuntimePermissions.AndroidRuntimePermissions.RequestPermissions(permissions);
        for (int i = 0; i < permissions.Length; i++)
        {
            datas[permissions[i]].State = result[i];
        }
    }
}
