using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// One point of interest: the upper fields come from the server, the lower ones are computed at
/// runtime.
/// </summary>
public class LBSPoi
{
    //是不是测试点, 测试点游戏逻辑同正常点
    //但是不显示在 UI 上
    //不能领取奖励
    //方便能测试但免得上班骗分
    public bool test;

    #region 数据：静态放一个临时调用
    //点的分类type
    public PoiClsType cls_type;
    //商铺of时代 type
    public PoiUniType uni_type;
    //Poi点唯一标识Id
    public int poi_id;
    //经度
    public double Longitude;
    //纬度
    public double Latitude;
    //宝箱Id
    public int box_Id;
    //开启推送的范围
    public int OpenDistance;
    //一次性消耗的积分
    public int Usepoints;
    //key Id
    public int key_Id;
    //商家tenantId (for UI)
    public int tenant_Id;
    //名称headerText
    public string Name;
    //楼层
    public int Floor;
    //Poi是否有活动
    public bool HasActivity;
    //Poi是否有优惠券
    public bool HasCoupon;
    //Poi是否可以买单
    public bool CanPayment;
    //Poi是否有买单折扣
    public bool HasPaymentDiscount;
    //webicon
    public string ARIconUrl;
    //wx_Js
    public string WX_Appid;
    //wx_Path
    public string WX_Path;
    //alipay_Js
    public string Ali_appid;
    //alipay_Path
    public string Ali_Path;
    //arType(POI商家类型) (for UI) (see: TenantType)
    public TenantType Artype;
    //PSM相关字段Start
    //业态
    public int psm_businessType;
    //省份
    public string Province;
    //地址
    public string AddressInfo;
    //pv上图
    public string IconUrl_up;
    //pv下图
    public string IconUrl_lower;
    //摊位数据
    public List<string> psm_list_IconUrl;
    //卡片头部中间的Logo图片
    public string LogoUrl;
    //PSM相关字段End
    //停车费单价(3.3：现在都取0)
    public double parking_price;
    //长期车位空余（车位预约第二期）数量)
    public int parking_nullcount;
    //临时停车车位（车位预约第三期）数量)
    public int pl_alllot;
    //用户手机定位是否在“AR摄像头”圆形区域内（标记该POI是否在使用中）
    public bool IsAR;
    #endregion

    //以 下 部 分 数 据 是 运 行 时 计 算 的

    /// <summary>
    /// 等级1:3KM,    等级2:1.5KM,     等级3:1KM
    /// </summary>
    public int Level = 1;
    //和主角的距离（米
    public float dis;
    //用于计算X轴角度的面朝向向量
    public Vector3 normal_dir;
    //用于放置雷达探测点的当前角度
    public float angle;
    //用于放置雷达探测点的当前扇区
    public int sector;
    //用于放置雷达探测点的高度
    public float height;
    //到达距离
    public float visit_dis = 30f;
    //上次计算是用哪个位置信息计算的
    private int last_loc_data_idx = -1;
    #region 方法
    /// <summary>
    /// Recomputes dis only for a new location fix; with no fix dis keeps its old value, 0 before
    /// the first one.
    /// </summary>
    public void CalcDis2Player()
    {
        LocationData plyLoc = AMapLocationHelperMono.Instance.LatestLocation;
        if (plyLoc == null)
            return;
        // last_loc_data_idx starts at -1 so the first fix with any other index always computes.
        if (last_loc_data_idx == plyLoc.data_idx)
            return;
        last_loc_data_idx = plyLoc.data_idx;

        // Distance in metres between the player's fix and this point, arguments ordered latitude
        // then longitude.
        dis = AMapLocationHelper.CalcLatLngDistance(plyLoc.latitude, plyLoc.longitude, Latitude, Longitude);
    }

    public string ToDebugString()
    {
        // Anything not a Shop is labelled as a box with its box_Id.
        return cls_type == PoiClsType.Shop ? Name : "宝箱" + box_Id;
    }
    #endregion

    #region 实用方法
    //云端Poi类型
    //1=商铺,2=地铺,3=景点,4=公共设施（如停车场、WC），
    //5=地铁站，6=导航点，7=知识点
    public static Dictionary<PoiUniType, LBSPoiUIType> UniType_Map_UIType = new Dictionary<PoiUniType, LBSPoiUIType>()
    {
		{PoiUniType.Store,LBSPoiUIType.Tenant },
        {PoiUniType.Stall,LBSPoiUIType.Stall},
        {PoiUniType.Sight,LBSPoiUIType.Tenant },
        {PoiUniType.Public,LBSPoiUIType.Tenant },
        {PoiUniType.CarPark,LBSPoiUIType.Tenant},
        {PoiUniType.NavPoint,LBSPoiUIType.NavPoint },
        {PoiUniType.Box,LBSPoiUIType.Box },
    };
    #endregion
}
