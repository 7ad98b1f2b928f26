using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The places around the player that are no boxes: shops, sights, public places and car parks,
/// by tenant id. Every change is announced with the places removed and added.
/// </summary>
public class Tenants : DataManager<Tenants, TenantsDataChangedParam>
{
    public ListDict<int, LBSPoi> tenants { get; private set; }

    /// <summary>
    /// Fake tenant ids start at 2,000,000,000, as the other debug data does.
    /// </summary>
    static int tenant_id_counter = 2000000000;

    protected override void Awake()
    {
        base.Awake();
        tenants = new ListDict<int, LBSPoi>();
    }

    public bool GetTenantsSuccessOnce { get; private set; }

    /// <summary>
    /// Loads the places the server knows. A known tenant id keeps its object (and its poi_id);
    /// the debug places stay.
    /// </summary>
    public Coroutine GetTenants(bool pop_error)
    {
        return StartCoroutine(RunGetTenants(pop_error));
    }

    IEnumerator RunGetTenants(bool pop_error)
    {
        var api = new WaitWebAPI("GetTenants", Constants.api_gettenants);
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        yield return api.Start();

        if (!api.success || 1000 != api.code)
        {
            UILog.Log("获取商户数据出错", api.error, api.msg, api.code);
            if (pop_error)
                App.PopOK("获取商户数据出错：" + (api.success ? api.msg : api.error));
            yield break;
        }

        var reply = new List<LBSPoi>();
        api.data.ForEach(jsd =>
        {
            var poi = tenants.Get(jsd["tenant_Id"].AsInt()) ?? new LBSPoi();
            poi.cls_type = PoiClsType.Shop;
            poi.tenant_Id = jsd["tenant_Id"].AsInt();
            poi.Artype = (TenantType)jsd["Artype"].AsInt();
            // The server's place type (LBSPoi.UniType_Map_UIType) marks a stall; the other kinds follow Artype.
            poi.uni_type = jsd.GetInt("uni_type", 0) == (int)PoiUniType.Stall ? PoiUniType.Stall : UniTypeOf(poi.Artype);
            poi.Name = jsd["Name"].AsString();
            poi.Longitude = jsd["Longitude"].AsDouble();
            poi.Latitude = jsd["Latitude"].AsDouble();
            poi.IsAR = jsd.GetInt("IsAR", 1) == 1;
            poi.Floor = jsd.GetInt("Floor", 0);
            poi.AddressInfo = jsd.GetString("AddressInfo", string.Empty);
            poi.ARIconUrl = jsd.GetString("ARIconUrl", string.Empty);
            poi.LogoUrl = jsd.GetString("LogoUrl", string.Empty);
            poi.IconUrl_up = jsd.GetString("IconUrl_up", string.Empty);
            poi.IconUrl_lower = jsd.GetString("IconUrl_lower", string.Empty);
            poi.psm_businessType = jsd.GetInt("psm_businessType", 0);
            poi.psm_list_IconUrl = jsd.TryChildStr2Array("psm_list_IconUrl", new LitJson.JsonData()).AsArray().Select(u => u.AsString()).ToList();
            poi.HasActivity = jsd.GetInt("HasActivity", 0) == 1;
            poi.HasCoupon = jsd.GetInt("HasCoupon", 0) == 1;
            poi.CanPayment = jsd.GetInt("CanPayment", 0) == 1;
            poi.HasPaymentDiscount = jsd.GetInt("HasPaymentDiscount", 0) == 1;
            poi.WX_Appid = jsd.GetString("WX_Appid", string.Empty);
            poi.WX_Path = jsd.GetString("WX_Path", string.Empty);
            poi.Ali_appid = jsd.GetString("Ali_appid", string.Empty);
            poi.Ali_Path = jsd.GetString("Ali_Path", string.Empty);
            poi.parking_price = jsd.GetDouble("parking_price", 0);
            poi.parking_nullcount = jsd.GetInt("parking_nullcount", -1);
            poi.pl_alllot = jsd.GetInt("pl_alllot", 0);
            reply.Add(poi);
        });

        var param = new TenantsDataChangedParam();
        param.act = PoisDataChangAct.UpdateList;
        param.old_removed = tenants.List.Where(p => !p.test && !reply.Contains(p)).ToList();
        param.new_added = reply.Where(p => null == tenants.Get(p.tenant_Id)).ToList();
        param.old_removed.ForEach(p => tenants.Remove(p.tenant_Id));
        param.new_added.ForEach(p =>
        {
            p.poi_id = MonoSingleton<LBSPois>.Instance.alloc_poi_id();
            tenants.Add(p, p.tenant_Id);
        });
        UILog.Log("获取商户数据成功", reply.Count);
        GetTenantsSuccessOnce = true;
        TriggerDataChanged(param);
    }

    static PoiUniType UniTypeOf(TenantType type)
    {
        return type == TenantType.Sight ? PoiUniType.Sight : type == TenantType.Public ? PoiUniType.Public : type == TenantType.CarPark ? PoiUniType.CarPark : PoiUniType.Store;
    }

    /// <summary>
    /// The id of a random tenant, or def when there is none.
    /// </summary>
    public int GetRandomTenant(int def = 0)
    {
        if (tenants.Count == 0)
        {
            return def;
        }
        return tenants.List[Random.Range(0, tenants.Count)].tenant_Id;
    }

    /// <summary>
    /// Puts the given places in; a place with a known tenant id replaces the old one.
    /// </summary>
    void AddTenants(List<LBSPoi> added)
    {
        var param = new TenantsDataChangedParam();
        param.act = PoisDataChangAct.UpdateList;
        param.old_removed = added.Select(p => tenants.Get(p.tenant_Id)).Where(p => null != p).ToList();
        param.new_added = added;
        added.ForEach(p =>
        {
            p.poi_id = MonoSingleton<LBSPois>.Instance.alloc_poi_id();
            tenants.Add(p, p.tenant_Id);
        });
        TriggerDataChanged(param);
    }

    LBSPoi CreTestTenant(TenantType type, double longitude, double latitude, string name)
    {
        var poi = new LBSPoi() { test = true };
        poi.cls_type = PoiClsType.Shop;
        poi.Artype = type;
        poi.uni_type = UniTypeOf(type);
        poi.tenant_Id = tenant_id_counter++;
        poi.Name = name + poi.tenant_Id;
        poi.Longitude = longitude;
        poi.Latitude = latitude;
        poi.IsAR = true;
        poi.AddressInfo = "测试地址";
        poi.psm_list_IconUrl = new List<string>();
        poi.parking_nullcount = -1;
        return poi;
    }

    /// <summary>
    /// count fake places of random kinds within radius metres of the player.
    /// </summary>
    public void CreRandomTenant(int count, float radius)
    {
        var loc = MonoSingleton<AMapLocationHelperMono>.Instance.LatestLocation;
        if (null == loc)
            return;
        UILog.Log($"在附近{radius}米内随机生成{count}个假商户");

        // Metres per degree of latitude and of longitude here, as Boxes.CreRandomBox works them out.
        double dz = AMapLocationHelper.CalcLatLngDistance(loc.latitude, loc.longitude, loc.latitude + 1, loc.longitude);
        double dx = AMapLocationHelper.CalcLatLngDistance(loc.latitude, loc.longitude, loc.latitude, loc.longitude + 1);
        AddTenants(Enumerable.Range(0, count).Select(idx =>
        {
            var v2 = Random.insideUnitCircle * radius;
            return CreTestTenant((TenantType)Random.Range(0, 4), loc.longitude + v2.x / dx, loc.latitude + v2.y / dz, "假商户");
        }).ToList());
    }

    /// <summary>
    /// One fake place of each kind at the centre of the area with that index in
    /// AMapLocationHelperMono.points.
    /// </summary>
    public void CrePreDefTenant(int area)
    {
        var points = MonoSingleton<AMapLocationHelperMono>.Instance.points;
        if (area < 0 || area >= points.Count)
            return;
        var p = points[area];
        AddTenants(new[] { TenantType.Normal, TenantType.Sight, TenantType.Public, TenantType.CarPark }
            .Select(type => CreTestTenant(type, p.longitude_x, p.latitude_z, p.addr)).ToList());
    }

    /// <summary>
    /// A fake public place and car park on each side of the player, radius metres away, as a map
    /// search would find them.
    /// </summary>
    public void CreAMapPoi(int radius)
    {
        var loc = MonoSingleton<AMapLocationHelperMono>.Instance.LatestLocation;
        if (null == loc)
            return;
        double dz = AMapLocationHelper.CalcLatLngDistance(loc.latitude, loc.longitude, loc.latitude + 1, loc.longitude);
        double dx = AMapLocationHelper.CalcLatLngDistance(loc.latitude, loc.longitude, loc.latitude, loc.longitude + 1);
        AddTenants(new List<LBSPoi>() {
            CreTestTenant(TenantType.Public, loc.longitude + radius / dx, loc.latitude, "地图公共设施"),
            CreTestTenant(TenantType.CarPark, loc.longitude - radius / dx, loc.latitude, "地图停车场"),
            CreTestTenant(TenantType.Public, loc.longitude, loc.latitude + radius / dz, "地图公共设施"),
            CreTestTenant(TenantType.CarPark, loc.longitude, loc.latitude - radius / dz, "地图停车场"),
        });
    }
}
