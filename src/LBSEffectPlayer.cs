using System.Collections;
using UnityEngine;

/// <summary>
/// The LBS game's effects: the searching-for-location effect and the box-opening effect.
/// </summary>
public class LBSEffectPlayer : MonoSingleton<LBSEffectPlayer>
{
    public GameObject location_effect;
    public GameObject open_box_effect;
    [Tooltip("开宝箱特效时长(秒)")]
    public float open_box_effect_duration = 1.5f;

    void Start()
    {
        location_effect.SetActive(false);
        open_box_effect.SetActive(false);
    }

    public void PlayLocationEffect()
    {
        location_effect.SetActive(true);
    }

    public void StopLocationEffect()
    {
        location_effect.SetActive(false);
    }

    /// <summary>
    /// Shows the effect and returns how long it lasts, in seconds.
    /// </summary>
    public float PlayOpenBoxEffect()
    {
        StartCoroutine(RunOpenBoxEffect());
        return open_box_effect_duration;
    }

    IEnumerator RunOpenBoxEffect()
    {
        open_box_effect.SetActive(true);
        yield return new WaitForSeconds(open_box_effect_duration);
        open_box_effect.SetActive(false);
    }
}
