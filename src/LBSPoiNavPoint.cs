/*
 * Shows a landmark as a navigation marker: the base class places it, then the landmark's web icon
 * is shown when it has an AR icon URL, and the default image is shown otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 地标在该类UI上的表现
/// </summary>
public class LBSPoiNavPoint : LBSPoiUI
{
    [Header("剧本导航专用")]
    public Image def_icon;
    public WebPic pic;

    #region override
    public override LBSPoiUIType ui_type { get { return LBSPoiUIType.NavPoint; } }
    #endregion

    #region Show
    public override void Show(LBSPoi poi)
    {
        base.Show(poi);

        // The URL is passed before the visibility choice, even when it is empty.
        pic.SetPicUrl(poi.ARIconUrl);

        // 剧本独有
        if (string.IsNullOrEmpty(poi.ARIconUrl))
        {
            def_icon.gameObject.SetActive(true);
            pic.gameObject.SetActive(false);
        }
        else
        {
            def_icon.gameObject.SetActive(false);
            pic.gameObject.SetActive(true);
        }
    }
    #endregion
}
