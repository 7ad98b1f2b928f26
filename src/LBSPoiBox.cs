/*
 * Shows a box point of interest as a level icon plus its rounded-up distance, keeps that distance
 * current, and opens the box on click for non-guest players.
 */
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class LBSPoiBox : LBSPoiUI
{
    public WebPic pic;
    public Text distance;
    string tmp;

    public override LBSPoiUIType ui_type { get { return LBSPoiUIType.Box; } }

    public override void Show(LBSPoi poi)
    {
        // The red tag is cached in tmp so OnPoiDisChanged can append the same suffix; a level
        // missing from OpenedInfo gives an empty icon URL.
        tmp = poi.test ? "<color=#ff0000ff>[假]</color>" : string.Empty;

        pic.SetPicUrl(Player.Instance.OpenedInfo.ContainsKey(poi.Level) ? Player.Instance.OpenedInfo[poi.Level].tct_icon : string.Empty);
        distance.text = Mathf.CeilToInt(poi.dis) + "m" + tmp;

        base.Show(poi);
    }

    public override void OnPoiDisChanged()
    {
        distance.text = Mathf.CeilToInt(LBSPois.Instance.GetPoi(poi_id).dis) + "m" + tmp;
    }

    public override void onClick()
    {
        base.onClick();

        if (Player.Instance.CheckGuest(true))
            return;

        BoxPoi bPoi = LBSPois.Instance.GetPoi(poi_id) as BoxPoi;
        if (bPoi != null)
            Boxes.Instance.OpenBox(bPoi);
    }
}
