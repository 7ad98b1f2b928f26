using System.Collections;
using UnityEngine;

/// <summary>
/// Checks the location now and then while the LBS game runs: a player who moves faster than a
/// walker could is warned that the game counts only walking.
/// </summary>
public class Security : MonoSingleton<Security>
{
    [Tooltip("检查间隔(秒)")]
    public float check_interval = 10f;
    [Tooltip("步行最大速度(米/秒)")]
    public float max_speed = 10f;

    Coroutine cor_loop;

    public void StartSecurityCheckLoop()
    {
        if (null == cor_loop)
        {
            cor_loop = StartCoroutine(RunSecurityCheckLoop());
        }
    }

    public void StopSecurityCheckLoop()
    {
        if (null != cor_loop)
        {
            StopCoroutine(cor_loop);
            cor_loop = null;
        }
    }

    IEnumerator RunSecurityCheckLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(check_interval);
            LocationData loc = AMapLocationHelperMono.Instance.LatestLocation;
            if (null != loc && loc.speed > max_speed)
            {
                UILog.Log("Security", "移动速度过快", loc.speed);
                App.PopTip("你的移动速度过快，请步行探索！");
            }
        }
    }
}
