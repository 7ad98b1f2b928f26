using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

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

    /// <summary>
    /// The radar's filter: one toggle per kind of place it labels.
    /// </summary>
    public Toggle store_toggle;
    public Toggle sight_toggle;
    public Toggle public_toggle;
    public Toggle carpark_toggle;
    public Toggle stall_toggle;
    public Toggle box_toggle;

    protected override void Awake()
    {
        base.Awake();
        content.SetActive(false);
        BindFilterToggle(store_toggle, PoiUniType.Store);
        BindFilterToggle(sight_toggle, PoiUniType.Sight);
        BindFilterToggle(public_toggle, PoiUniType.Public);
        BindFilterToggle(carpark_toggle, PoiUniType.CarPark);
        BindFilterToggle(stall_toggle, PoiUniType.Stall);
        BindFilterToggle(box_toggle, PoiUniType.Box);
    }

    /// <summary>
    /// The toggle shows whether its kind is in the filter; switching it puts the kind in or takes
    /// it out and redraws the radar.
    /// </summary>
    void BindFilterToggle(Toggle toggle, PoiUniType type)
    {
        toggle.isOn = FilterPoiUniTypes.Contains(type);
        toggle.onValueChanged.AddListener(on =>
        {
            FilterPoiUniTypes.Remove(type);
            if (on)
            {
                FilterPoiUniTypes.Add(type);
            }
            LBSPoiManager.Instance.OnFilter();
        });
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
