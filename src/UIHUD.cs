using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The play HUD of the LBS game, and the kinds of place the POI radar shows.
/// </summary>
public class UIHUD : MonoSingleton<UIHUD>
{
    public GameObject content;

    /// <summary>
    /// The radar shows only places of these kinds; all of them to begin with.
    /// </summary>
    public List<PoiUniType> FilterPoiUniTypes = System.Enum.GetValues(typeof(PoiUniType)).Cast<PoiUniType>().ToList();

    protected override void Awake()
    {
        base.Awake();
        content.SetActive(false);
    }

    public void Init()
    {
        content.SetActive(true);
    }

    /// <summary>
    /// The HUD hides while a screenshot is taken.
    /// </summary>
    public void ShowHideForScreenShot(bool show)
    {
        content.SetActive(show);
    }
}
