/*
 * Shows a landmark as an AR market stall with a name, an icon and an expandable strip of up to
 * three extra icons. Show places it through the base class and then either resets or resumes the
 * expand animation. OnSelect plays the animation forward and fills the strip from the landmark's
 * icon list, and OnUnSelect rewinds it. The clip's normalized time is the state these calls share,
 * so each action continues from wherever the last one left it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 表现为AR市集的地标
/// </summary>
public class LBSPoiStall : LBSPoiUI
{
    [Header("AR市集")]
    public Text arStallName;
    public MaskImage arStallIcon;
    public Animation exARStallAnim;
    public List<MaskImage> exARStallIcons;

    private bool isExpand = false;

    public override LBSPoiUIType ui_type
    { get { return LBSPoiUIType.Stall; } }

    #region 
    /// <summary>
    /// 0一定播到底；
    /// 1根据进度播到底；
    /// -1根据进度倒带到0；
    /// 9自动根据进度播或暂停
    /// </summary>
    /// <param name="action">0, 1, -1, 9</param>
    private void DoExARStallIconAnim(int action)
    {
        // Read before any branch so that actions 1, -1 and 9 continue from the current point
        // instead of from a reset.
        float normalizedTime = exARStallAnim[exARStallAnim.clip.name].normalizedTime;
        if (action == 0)
        {
            // Playing, sampling and then stopping at time 0 applies the first frame at once
            // without leaving the clip running.
            exARStallAnim[exARStallAnim.clip.name].normalizedTime = 0;
            exARStallAnim[exARStallAnim.clip.name].speed = 2;
            exARStallAnim.Play();
            exARStallAnim.Sample();
            exARStallAnim.Stop();
        }
        else if (action == 1)
        {
            // A finished clip (time 1 or more) restarts from 0; at 0.4 it continues forward from
            // 0.4 at double speed.
            exARStallAnim[exARStallAnim.clip.name].normalizedTime = normalizedTime < 1 ? normalizedTime : 0;
            exARStallAnim[exARStallAnim.clip.name].speed = 2;
            exARStallAnim.Play();
        }
        else if (action == -1)
        {
            // At time 0 the rewind starts from 1; at 0.6 it runs backwards from 0.6 at double
            // speed.
            exARStallAnim[exARStallAnim.clip.name].normalizedTime = normalizedTime > 0 ? normalizedTime : 1;
            exARStallAnim[exARStallAnim.clip.name].speed = -2;
            exARStallAnim.Play();
        }
        else if (action == 9)
        {
            // Resumes only mid-way, so a clip resting at either end is left alone.
            if (0 < normalizedTime && normalizedTime < 1)
                exARStallAnim.Play();
        }
    }
    #endregion

    #region Show
    public override void Show(LBSPoi poi)
    {
        // Computed before base.Show overwrites poi_id and is_active, so it is true only when this
        // object is already showing the same landmark; the animation is then resumed instead of
        // reset.
        bool main = is_active && poi.poi_id == poi_id;

        base.Show(poi);

        if (main)
            DoExARStallIconAnim(9);
        else
            DoExARStallIconAnim(0);

        // AR·市集
        arStallIcon.pic.SetPicUrl(poi.ARIconUrl);
        arStallName.text = (poi.test ? "<color=#ff0000ff>[假]</color>" : string.Empty) + poi.Name;
    }
    #endregion

    #region Event
    public override void OnSelect()
    {
        base.OnSelect();

        LBSPoi poi = MonoSingleton<LBSPois>.Instance.GetPoi(poi_id);

        DoExARStallIconAnim(1);

        // At most three URLs are used, and every strip slot past them gets an empty URL; the strip
        // needs at least that many entries.
        int icon_count = Mathf.Min(poi.psm_list_IconUrl.Count, 3);
        int i = 0;
        for (; i < icon_count; i++)
        {
            exARStallIcons[i].pic.SetPicUrl(poi.psm_list_IconUrl[i]);
        }
        for (; i < exARStallIcons.Count; i++)
        {
            exARStallIcons[i].pic.SetPicUrl(string.Empty);
        }

        isExpand = true;
    }

    public override void OnUnSelect()
    {
        DoExARStallIconAnim(-1);

        isExpand = false;

        base.OnUnSelect();
    }
    #endregion
}
