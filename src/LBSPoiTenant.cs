/*
 * Shows a landmark as a flat banner with name, address, distance, feature toggles and side icons.
 * On selection it opens a panel chosen by the landmark's type: a row of shop icons, a sight logo,
 * or a car-park fee with a seat count drawn from digit sprites. Show fills the banner after the
 * base class places it, and OnPoiDisChanged refreshes only the distance. OnSelect and OnUnSelect
 * open and close the panel and move the frame's bottom edge between two heights. MaskImage pairs a
 * root object, which is toggled for visibility, with the web picture inside it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 控制带一点点边框的图片
/// </summary>
[System.Serializable]
public class MaskImage
{
    public GameObject root;
    public WebPic pic;
}

/// <summary>
/// 表现为平面条幅的地标
/// </summary>
public class LBSPoiTenant : LBSPoiUI
{
    [Header("沿街商业&场馆景点&公共设施")]
    public Image frame;
    /// <summary>
    /// The two heights are applied as negative bottom offsets of the frame, for the collapsed state
    /// and the expanded state.
    /// </summary>
    public float defFrameHeight;
    public float extFrameHeight;
    public MaskImage ARIcon;
    public List<MaskImage> SideIcons;
    public Text title;
    public Text name_txt;
    public Text addr;
    public Text distance;
    public Toggle HasActivity;
    public Toggle HasCoupon;
    public Toggle CanPayment;
    public Toggle HasPaymentDiscount;

    [Header("展开沿街商业")]
    public GameObject exStreet;
    public List<MaskImage> exIcons;
    [Header("展开场馆景点")]
    public GameObject exSight;
    public MaskImage logo;
    [Header("展开停车场")]
    public GameObject exPark;
    public Text parkFee;
    public Text seatLabel;
    public List<Image> imageNums;
    public List<Sprite> spriteNums;

    private bool isExpand = false;

    public override LBSPoiUIType ui_type
    { get { return LBSPoiUIType.Tenant; } }

    /// <summary>
    /// All panels start hidden, so a fresh instance shows only the banner.
    /// </summary>
    protected void Start()
    {
        exStreet.SetActive(false);
        exSight.SetActive(false);
        exPark.SetActive(false);
    }

    #region Show
    public override void Show(LBSPoi poi)
    {
        base.Show(poi);

        ARIcon.pic.SetPicUrl(poi.ARIconUrl);
        // Only Normal landmarks show side icons, and each icon shows only when its URL is
        // non-empty.
        if (poi.Artype == TenantType.Normal)
        {
            // Zero selects the first heading text and any other value selects the second.
            title.text = poi.psm_businessType == 0 ? "商户介绍" : "商场介绍";

            SideIcons[0].root.SetActive(!string.IsNullOrEmpty(poi.IconUrl_up));
            SideIcons[0].pic.SetPicUrl(poi.IconUrl_up);
            SideIcons[1].root.SetActive(!string.IsNullOrEmpty(poi.IconUrl_lower));
            SideIcons[1].pic.SetPicUrl(poi.IconUrl_lower);
        }
        else
        {
            if (poi.Artype == TenantType.Sight)
            {
                title.text = "景点介绍";
            }
            else if (poi.Artype == TenantType.Public)
            {
                title.text = "公共设施";
            }
            else if (poi.Artype == TenantType.CarPark)
            {
                title.text = "公共停车";
            }

            SideIcons[0].root.SetActive(false);
            SideIcons[1].root.SetActive(false);
        }

        name_txt.text = (poi.test ? "<color=#ff0000ff>[假]</color>" : string.Empty) + poi.Name;
        addr.text = poi.AddressInfo;
        // Rounds up, so a distance of 12.1 becomes "13m".
        distance.text = Mathf.CeilToInt(poi.dis) + "m";
        HasActivity.isOn = poi.HasActivity;
        HasCoupon.isOn = poi.HasCoupon;
        CanPayment.isOn = poi.CanPayment;
        HasPaymentDiscount.isOn = poi.HasPaymentDiscount;
    }
    #endregion

    public override void OnPoiDisChanged()
    {
        // Looks the landmark up again by the stored id, because only its distance has changed.
        distance.text = Mathf.CeilToInt(MonoSingleton<LBSPois>.Instance.GetPoi(poi_id).dis) + "m";
    }

    #region Event
    public override void OnSelect()
    {
        base.OnSelect();

        LBSPoi poi = MonoSingleton<LBSPois>.Instance.GetPoi(poi_id);

        if (poi.Artype == TenantType.Normal)
        {
            isExpand = true;

            exStreet.SetActive(true);

            // Slots are filled from the URL list, and a slot with an empty URL is hidden. Slots
            // past the list are cleared and hidden, so the icons from an earlier selection do not
            // remain.
            int icon_count = Mathf.Min(poi.psm_list_IconUrl.Count, exIcons.Count);
            int i = 0;
            for (; i < icon_count; i++)
            {
                exIcons[i].root.SetActive(!string.IsNullOrEmpty(poi.psm_list_IconUrl[i]));
                exIcons[i].pic.SetPicUrl(poi.psm_list_IconUrl[i]);
            }
            for (; i < exIcons.Count; i++)
            {
                exIcons[i].root.SetActive(false);
                exIcons[i].pic.SetPicUrl(string.Empty);
            }
        }
        else if (poi.Artype == TenantType.Sight)
        {
            isExpand = true;

            exSight.SetActive(true);

            logo.pic.SetPicUrl(poi.LogoUrl);
        }
        else if (poi.Artype == TenantType.Public)
        {
        }
        else if (poi.Artype == TenantType.CarPark)
        {
            isExpand = true;

            exPark.SetActive(true);

            parkFee.text = string.Format("停车价格：{0}元/小时", poi.parking_price);

            int showNum = 0;
            // A negative free-space count switches to the total-capacity label and value.
            if (poi.parking_nullcount >= 0)
            {
                seatLabel.text = "剩余车位：";

                showNum = poi.parking_nullcount;
            }
            else
            {
                seatLabel.text = "总停车位：";

                showNum = poi.pl_alllot;
            }

            SetParkSeatNum(showNum);
        }

        // Grows the frame only when a panel was opened, so Public landmarks keep the collapsed
        // height.
        if (isExpand)
        {
            Vector2 offsetMin = frame.rectTransform.offsetMin;
            offsetMin.y = -extFrameHeight;
            frame.rectTransform.offsetMin = offsetMin;
        }
    }

    public override void OnUnSelect()
    {
        exStreet.SetActive(false);
        exSight.SetActive(false);
        exPark.SetActive(false);

        // Restores the collapsed bottom edge whichever panel was open.
        Vector2 offsetMin = frame.rectTransform.offsetMin;
        offsetMin.y = -defFrameHeight;
        frame.rectTransform.offsetMin = offsetMin;

        isExpand = false;

        // The base call comes last, so reparenting and redisplay happen after the panels are
        // hidden.
        base.OnUnSelect();
    }
    #endregion

    #region parkings
    /// <summary>
    /// 停车位图像表示
    /// </summary>
    void SetParkSeatNum(int num)
    {
        // Digits are written right to left from the last image slot, at least three digits are
        // shown with zero sprites as padding, and leftover slots are hidden. With 4 slots and num
        // 7, the slots read hidden, 0, 0, 7. With 12345 only the last four digits, 2345, fit.
        string text = num.ToString();
        int numLen = text.Length; //几位数
        int imageLen = imageNums.Count; //可显示的数字图片
        int len = Mathf.Min(numLen, imageLen);

        int i = 0;
        int curNum = 0;
        for (; i < len; i++)
        {
            // Takes the digit i places from the right; spriteNums is indexed by digit value, so it
            // needs sprites for 0 through 9.
            curNum = int.Parse(text.Substring(numLen - i - 1, 1)); //从右往左取出每位数

            imageNums[imageLen - i - 1].gameObject.SetActive(true);
            imageNums[imageLen - i - 1].sprite = spriteNums[curNum];
        }
        // The zero padding stops at three digits, or at the slot count if that is smaller.
        len = Mathf.Min(3, imageNums.Count);
        for (; i < len; i++)
        {
            imageNums[imageLen - i - 1].gameObject.SetActive(true);
            imageNums[imageLen - i - 1].sprite = spriteNums[0];
        }
        for (; i < imageNums.Count; i++)
        {
            imageNums[imageLen - i - 1].gameObject.SetActive(false);
        }
    }
    #endregion
}
