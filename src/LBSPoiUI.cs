/*
 * Base for landmark UI objects. Show places the object from the landmark's height, distance and
 * direction, records its id and marks it active. While the object is active, Update copies the AR
 * manager's rotation every frame. Selecting moves the object under the manager's current-landmark
 * root, and deselecting moves it back to the box root or the regular root. Hide clears the active
 * flag and hands the object to the cacher for reuse. The projection methods map the position to
 * viewport coordinates, and the click handlers look the landmark up by the stored id.
 */
using UnityEngine;

/// <summary>
/// 地标UI基类
/// </summary>
public abstract class LBSPoiUI : MonoBehaviour
{
    public abstract LBSPoiUIType ui_type { get; }
    /// <summary>
    /// Set only in Show; every later lookup through LBSPois.GetPoi uses it.
    /// </summary>
    public int poi_id { get; private set; }
    /// <summary>
    /// True from Show until Hide; it gates the rotation in Update and the pause and resume calls.
    /// </summary>
    protected bool is_active { get; private set; }

    protected virtual void Update()
    {
        if (is_active)
        {
            transform.rotation = EasyARManager.Instance.transform.rotation;
        }
    }

    #region API
    #region show/hide

    /// <summary>
    /// 根据地标距离、高度和方向设置位置
    /// </summary>
    /// <param name="poi"></param>
    public virtual void Show(LBSPoi poi)
    {
        // TransformPoint gives the point at that height and distance along the parent's forward
        // axis. The horizontal position is then rebuilt from normal_dir scaled by that world z: a
        // normal_dir of (0.6, 0, 0.8) with z 10 gives x 6 and z 8.
        Vector3 pos = transform.parent.TransformPoint(0, poi.height, poi.dis);
        pos.x = poi.normal_dir.x * pos.z;
        pos.z = poi.normal_dir.z * pos.z;
        transform.position = pos;

        // As the last sibling, the object draws above the other landmarks under the same parent.
        transform.SetAsLastSibling();

        poi_id = poi.poi_id;

        gameObject.SetActive(true);
        is_active = true;
    }

    /// <summary>
    /// Acts only on active objects, so cached instances are never shown again by accident.
    /// </summary>
    public void PauseDisplay() { if (is_active) gameObject.SetActive(false); }
    public void ResumeDisplay() { if (is_active) gameObject.SetActive(true); }
    #endregion

    #region event
    public virtual void OnPoiDisChanged() { }
    #endregion

    /// <summary>
    /// 选中
    /// </summary>
    public virtual void OnSelect()
    {
        // worldPositionStays is true, so the object keeps its place in the world while it changes
        // parent.
        transform.SetParent(MonoSingleton<LBSPoiManager>.Instance.cur_poi_root, true);
    }

    /// <summary>
    /// 取消选中
    /// </summary>
    public virtual void OnUnSelect()
    {
        transform.SetParent(ui_type == LBSPoiUIType.Box ? MonoSingleton<LBSPoiManager>.Instance.box_poi_root : MonoSingleton<LBSPoiManager>.Instance.poi_root, true);
        // Shows the object again in case it was paused while selected.
        ResumeDisplay();
    }

    /// <summary>
    /// 销毁
    /// </summary>
    public virtual void Hide()
    {
        is_active = false;

        MonoSingleton<LBSPoiUICacher>.Instance.Cache(this);
    }
    #endregion

    /// <summary>
    /// 世界空间-->摄像机空间-->调整到xOz平面-->投影到与摄像机同的ViewPort
    /// </summary>
    /// <returns></returns>
    public Vector3 Project2Viewport1()
    {
        Camera cam = Camera.main;
        Vector3 pos = transform.position;
        pos = cam.transform.InverseTransformPoint(pos);
        // Points behind the camera are mirrored in front of it so that x and y stay meaningful.
        // The returned z keeps the original sign, so callers can still tell when a point is
        // behind.
        Vector3 pos2 = pos.z >= 0 ? pos : new Vector3(pos.x, pos.y, -pos.z);
        pos2 = cam.transform.TransformPoint(pos2);
        pos2 = cam.WorldToViewportPoint(pos2);
        pos2.z = pos.z;

        return pos2;
    }

    /// <summary>
    /// 世界空间-->地标平面摄像机空间-->ViewPort
    /// </summary>
    /// <returns></returns>
    public Vector3 Project2Viewport2()
    {
        Camera cam = Camera.main;
        Vector3 dvec = transform.position - cam.transform.position; dvec.y = 0; // 要求水平-->避免相机还行所带来的影响
        float dis = dvec.magnitude;

        // The viewport corners at that horizontal distance, expressed in camera space. The
        // position's x and y are scaled between them, so the bottom-left corner gives 0 and the
        // top-right corner gives 1, while z stays the camera-space depth.
        Vector3 min = cam.transform.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(0, 0, dis)));
        Vector3 max = cam.transform.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(1, 1, dis)));
        Vector3 vec_max_min = max - min;

        Vector3 pos = cam.transform.InverseTransformPoint(transform.position);
        pos.x = (pos.x - min.x) / vec_max_min.x; pos.y = (pos.y - min.y) / vec_max_min.y;

        return pos;
    }

    #region on click
    public virtual void onClick()
    {
        LBSPoi poi = MonoSingleton<LBSPois>.Instance.GetPoi(poi_id);
        MonoSingleton<LBSPoiManager>.Instance.SelectPoi(poi);
    }

    public void onClickCallMiniProg()
    {
        LBSPoi poi = MonoSingleton<LBSPois>.Instance.GetPoi(poi_id);
        UILog.Log("LBSTenantItem.onClickCallMiniProg", poi.Name, poi.tenant_Id);

        // A true result from CheckGuest ends the call before any mini program is launched.
        if (MonoSingleton<Player>.Instance.CheckGuest(true))
            return;

        // Alipay players launch with the Alipay ids, while Android, Phone and Apple players use
        // the WeChat ids; any other player type does nothing.
        if (MonoSingleton<Player>.Instance.PlayerType == PlayerType.ALiPay)
        {
            if (!string.IsNullOrEmpty(poi.Ali_appid))
            {
                MonoSingleton<NativeApp>.Instance.LaunchMiniProgAL(poi.Ali_appid, poi.Ali_Path, string.Empty);
            }
            else
            {
                UILog.Log("支付宝小程序ID为空，无法调用");
            }
        }
        else if (MonoSingleton<Player>.Instance.PlayerType == PlayerType.Android || MonoSingleton<Player>.Instance.PlayerType == PlayerType.Phone || MonoSingleton<Player>.Instance.PlayerType == PlayerType.Apple)
        {
            if (!string.IsNullOrEmpty(poi.WX_Appid))
            {
                MonoSingleton<NativeApp>.Instance.LaunchMiniProgWX(poi.WX_Appid, poi.WX_Path);
            }
            else
            {
                UILog.Log("微信小程序ID为空，无法调用");
            }
        }
    }
    #endregion
}
