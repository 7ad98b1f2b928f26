/*
 * Runs a Wait/Play/Over state machine that, once a location fix exists, gathers box and AR points
 * of interest within detectRadius, buckets them by bearing into sectors, keeps at most displayRow
 * per sector through the HUD filter, gives them random row heights and reuses or fetches UI
 * widgets to show them. Location updates either trigger a full rescan after moving
 * updateByDistance meters from the last scan point, or only refresh distances. One selected poi is
 * kept on screen across rescans and refilters and dims the poi canvas while selected. StartPlay is
 * needed to leave Wait; StopPlay ends Play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class LBSPoiManager : MonoSingleton<LBSPoiManager>
{
    public CanvasGroup poi_canvas_group;

    SimpleStateMachine s;
    /// <summary>
    /// Integer ids of the three states registered in Awake.
    /// </summary>
    public struct State
    {
        public static int Wait = 1;
        public static int Play = 2;
        public static int Over = 3;
    }

    /// <summary>
    /// 移动一定距离后重新扫描附近兴趣点
    /// </summary>
    [Header("移动一定距离后重新扫描附近兴趣点")]
    public float updateByDistance = 25;

    /// <summary>
    /// 扫描半径
    /// </summary>
    [Header("扫描半径")]
    public float detectRadius = 500;

    /// <summary>
    /// 周边兴趣点按扇区分组, 扇区大小(度)
    /// </summary>
    [Header("周边兴趣点按扇区分组, 扇区大小(度)")]
    public int sectorAngle = 18;
    /// <summary>
    /// 同一个扇区最多显示几个兴趣点
    /// </summary>
    [Header("同一个扇区最多显示几个兴趣点")]
    public int maxRow = 5;

    /// <summary>
    /// Upper bound on pois shown per sector; row slots come from maxRow, so with displayRow 3 and
    /// maxRow 5 three of five slots get used.
    /// </summary>
    public int displayRow = 3;

    /// <summary>
    /// 单个兴趣点占据的高度
    /// </summary>
    [Header("单个兴趣点占据的高度")]
    public int lineHeight = 150;
    /// <summary>
    /// 兴趣点基准显示高度(上下平均分布)
    /// </summary>
    [Header("兴趣点基准显示高度(上下平均分布)")]
    public int displayOffset;

    /// <summary>
    /// 小地图状态下的兴趣点显示容器
    /// </summary>
    public Transform poi_root;
    /// <summary>
    /// AR情况下的宝箱兴趣点显示容器
    /// </summary>
    public Transform box_poi_root;
    /// <summary>
    /// 当前选定兴趣点的显示容器
    /// </summary>
    public Transform cur_poi_root;

    /// <summary>
    /// The single selected poi; it may lie beyond detectRadius and is then appended to
    /// pois_detected on each rescan.
    /// </summary>
    public LBSPoi current_poi { get; private set; }
    /// <summary>
    /// Null when nothing is selected or the selected poi has no widget in poi_ui_list.
    /// </summary>
    public LBSPoiUI current_poi_ui { get { return current_poi == null ? null : poi_ui_list.Get(current_poi.poi_id); } }

    /// <summary>
    /// 所有通过兴趣点检测阶段的兴趣点
    /// </summary>
    List<LBSPoi> pois_detected = new List<LBSPoi>();
    /// <summary>
    /// Rebuilt by DetectPois with ceil(360 / sectorAngle) buckets; with 18 degrees that is 20
    /// sectors, indexed 0 to 19.
    /// </summary>
    List<PoiSector> sectors = new List<PoiSector>();
    /// <summary>
    /// pois holds every detected poi whose bearing falls in this sector; show is the filtered,
    /// capped subset that gets a widget.
    /// </summary>
    class PoiSector
    {
        public int index;
        public List<LBSPoi> pois = new List<LBSPoi>();
        public List<LBSPoi> show = new List<LBSPoi>();
    }

    /// <summary>
    /// Widgets currently displayed, keyed by poi id; DisplayPoi empties and refills it on every
    /// pass.
    /// </summary>
    ListDict<int, LBSPoiUI> poi_ui_list = new ListDict<int, LBSPoiUI>();

    protected override void Awake()
    {
        s = new SimpleStateMachine();
        s.AddState(State.Wait, Enter_Wait, Exit_Wait, Update_Wait);
        s.AddState(State.Play, Enter_Play, Exit_Play, Update_Play);
        s.AddState(State.Over, Enter_Over, Exit_Over, Update_Over);

        base.Awake();

        // The machine starts in Wait, so Update drives Update_Wait until StartPlay is called.
        s.Init(State.Wait);
    }

    void Start() { }

    void Update()
    {
        s.Update();
    }

    /// <summary>
    /// Debug panel: reports the first sector whose show is smaller than its pois, and sliders edit
    /// the selected box's OpenDistance and the rescan distance and radius live.
    /// </summary>
    public void GUIDebug()
    {
        if (GUILayout.Button("寻找拥挤扇区", GUILayout.ExpandWidth(false)))
        {
            var overflow_s = sectors.Find(who => who.show.Count < who.pois.Count);
            if (overflow_s == null)
                UILog.Log("无拥挤扇区");
            else
                UILog.Log("找到扇区" + overflow_s.index + ", 显示不下的兴趣点: " + string.Join(",", overflow_s.pois.Except(overflow_s.show).Select(who => who.ToDebugString()).ToArray()));
        }

        GUILayout.Label("选定兴趣点: " + (current_poi == null ? "-" : (current_poi.Longitude.ToString("000.000000") + "," + current_poi.Latitude.ToString("00.000000") + " | " + current_poi.uni_type + " | " + current_poi.poi_id + " | " + current_poi.ToDebugString())), GUI.skin.textArea, GUILayout.ExpandWidth(false));
        if (current_poi != null && current_poi.cls_type == PoiClsType.Box)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("宝箱开启距离: " + current_poi.OpenDistance.ToString("000"), GUI.skin.textArea);
            // The slider returns a float; the cast truncates it to an int within 5 to 500.
            current_poi.OpenDistance = (int)GUILayout.HorizontalSlider(current_poi.OpenDistance, 5, 500, GUILayout.MaxWidth(200));
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        GUILayout.BeginHorizontal();
        GUILayout.Label("自动扫描间距: " + MonoSingleton<LBSPoiManager>.Instance.updateByDistance.ToString("000"), GUI.skin.textArea);
        MonoSingleton<LBSPoiManager>.Instance.updateByDistance = GUILayout.HorizontalSlider(MonoSingleton<LBSPoiManager>.Instance.updateByDistance, 10, 50, GUILayout.MaxWidth(200));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("自动扫描半径: " + MonoSingleton<LBSPoiManager>.Instance.detectRadius.ToString("000"), GUI.skin.textArea);
        MonoSingleton<LBSPoiManager>.Instance.detectRadius = GUILayout.HorizontalSlider(MonoSingleton<LBSPoiManager>.Instance.detectRadius, 50, 500, GUILayout.MaxWidth(200));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    LocationData latest_location;
    LocationData last_detect_at_location;
    bool check_start_play;
    int auto_rescan;

    void Enter_Wait(bool firsttime, int fromState, int toState)
    {
        // Reset on each entry, so coming back to Wait needs another StartPlay.
        check_start_play = false;
    }

    void Update_Wait(int current)
    {
        // Play begins only after StartPlay and a non-null fix; until then the location effect
        // keeps playing.
        if (check_start_play && AMapLocationHelperMono.Instance.LatestLocation != null)
        {
            LBSEffectPlayer.Instance.StopLocationEffect();
            s.ChangeState(State.Play);
        }
    }

    void Exit_Wait(bool firsttime, int fromState, int toState)
    {
    }

    /// <summary>
    /// 外部调用, 当获得可用的定位信息之后才开始兴趣点
    /// </summary>
    public void StartPlay()
    {
        // Ignored outside Wait, so calls during Play or Over do nothing.
        if (s.Current == State.Wait)
        {
            LBSEffectPlayer.Instance.PlayLocationEffect();
            check_start_play = true;
        }
    }

    void Enter_Play(bool firsttime, int fromState, int toState)
    {
        UILog.Log("LBSPoiManager.Enter_Play");
        var mono = AMapLocationHelperMono.Instance;
        // Both fields start at the same fix, so the first automatic rescan comes after moving
        // updateByDistance meters from here.
        latest_location = mono.LatestLocation;
        last_detect_at_location = mono.LatestLocation;
        mono.onLocationChanged += onLocationChanged;
        LBSPois.Instance.OnDataChanged += OnPoisDataChanged;
        auto_rescan = 0;
        ReSetDisplay(true);
    }

    void onLocationChanged(LocationData ld)
    {
        latest_location = ld;

        // Distance is measured from the last scan point, not the previous fix, so small moves add
        // up; with 25 m, five straight 6 m steps trigger a rescan on the fifth (30 m).
        var dis = AMapLocationHelper.CalcLatLngDistance(last_detect_at_location, latest_location);
        if (dis >= updateByDistance)
        {
            UILog.Info("自动重新扫描兴趣点", auto_rescan, "距前扫描点", dis.ToString("f1"));
            auto_rescan++;
            last_detect_at_location = ld;
            ReSetDisplay(true);
        }
        else
        {
            // Below the threshold only shown pois get fresh distances and each widget refreshes
            // its text; sectors and rows stay as they are.
            sectors.ForEach(sec => sec.show.ForEach(poi => poi.CalcDis2Player()));
            poi_ui_list.List.ForEach(item => item.OnPoiDisChanged());
        }
    }

    void OnPoisDataChanged(DataChangedParam param)
    {
        var poi_param = param as PoisDataChangedParam;

        // 没有变化
        if (poi_param.old_removed.Count == 0 && poi_param.new_added.Count == 0)
            return;

        // 选中的兴趣点被移除了
        if (current_poi != null && LBSPois.Instance.GetPoi(current_poi.poi_id) == null)
            ClearSelectedPoi();

        // 开启新对局或列表更新, 重新扫描以显示新增的兴趣点
        if (poi_param.act == PoisDataChangAct.NewGame || poi_param.act == PoisDataChangAct.UpdateList)
        {
            ReSetDisplay(true);
        }
        // 开启宝箱, 需要移除兴趣点以显示开箱效果
        else if (poi_param.act == PoisDataChangAct.OpenedBoxRemoved)
        {
            // Only the first removed poi is handled for this act.
            var box = poi_param.old_removed[0];
            if (box == current_poi) ClearSelectedPoi();

            // Removing the widget from poi_ui_list keeps later DisplayPoi passes from recycling
            // it; the other pois keep their rows because nothing is recomputed.
            var b_ui = poi_ui_list.Get(box.poi_id);
            if (null != b_ui)
            {
                poi_ui_list.Remove(b_ui.poi_id);
                b_ui.Hide();
            }

            var sec = sectors.Find(who => who.pois.Contains(box));
            if (sec != null)
            {
                sec.show.Remove(box);
                sec.pois.Remove(box);
            }

            pois_detected.Remove(box);
        }
    }

    public void OnRefrsh()
    { // 用户主动刷新
        ReSetDisplay(true);
    }

    public void OnFilter()
    { // 用户调整显示的兴趣点类型
        ReSetDisplay(false);
    }

    /// <summary>
    /// Does nothing outside Play. re_scan true rebuilds detection and sectors around
    /// last_detect_at_location; false only reselects from the existing sectors, as after a filter
    /// change.
    /// </summary>
    void ReSetDisplay(bool re_scan)
    {
        if (s.Current != State.Play)
            return;

        if (re_scan)
            DetectPois(last_detect_at_location);

        SelDisplayPois();
        DisplayPoi();
    }

    void DetectPois(LocationData ld)
    {
        pois_detected.Clear();

        LBSPois.Instance.datas.ForEach(poi =>
        {
            // Only boxes and AR pois qualify, and never nav points.
            if ((poi.uni_type == PoiUniType.Box || poi.IsAR) && poi.uni_type != PoiUniType.NavPoint)
            {
                poi.CalcDis2Player();
                if (poi.dis <= detectRadius)
                    pois_detected.Add(poi);
            }
        });

        // A selected poi beyond the radius is kept so it stays visible; if it is gone from the
        // data it is cleared instead.
        if (current_poi != null && !pois_detected.Contains(current_poi))
        {
            if (LBSPois.Instance.GetPoi(current_poi.poi_id) == null)
                ClearSelectedPoi();
            else
                pois_detected.Add(current_poi);
        }

        sectors = Enumerable.Range(0, Mathf.CeilToInt(360f / sectorAngle)).Select(i => new PoiSector() { index = i }).ToList();
        pois_detected.ForEach(poi =>
        {
            // Bearing is the angle from Vector3.forward, mirrored past 180 when x is negative;
            // direction (-1,0,0) gives acos(0) = 90, then 270, which with 18 degrees is sector 15.
            // Clamp keeps acos within its domain against rounding.
            poi.normal_dir = AMapLocationHelper.CalcLatLngDistance2(ld.latitude, ld.longitude, poi.Latitude, poi.Longitude).normalized;
            poi.angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(Vector3.forward, poi.normal_dir), -1, 1)) * Mathf.Rad2Deg;
            if (poi.normal_dir.x < 0)
                poi.angle = 360 - poi.angle;
            if (poi.angle >= 360) // 考虑浮点误差, 有几率得到360度
                poi.angle = 0;
            // With angle in [0, 360) the index stays inside the sectors list.
            poi.sector = Mathf.FloorToInt(poi.angle / sectorAngle);
            sectors[poi.sector].pois.Add(poi);
        });
    }

    void SelDisplayPois()
    {
        var filters = MonoSingleton<UIHUD>.Instance.FilterPoiUniTypes;
        foreach (var sec in sectors)
        {
            // Pois whose uni_type fails the HUD filter get no widget; above displayRow a random
            // displayRow of them are kept.
            var filter = sec.pois.Where(poi => filters.Contains(poi.uni_type)).ToList();
            sec.show = filter.Count <= displayRow ? new List<LBSPoi>(filter) : RandomSelect(filter.Count, displayRow).Select(idx => filter[idx]).ToList();
        }

        if (current_poi != null)
        {
            // The selected poi is forced into its sector, evicting a random shown poi when the
            // sector is full; its sector comes from the last DetectPois.
            var sec = sectors[current_poi.sector];
            if (!sec.show.Contains(current_poi))
            {
                if (sec.show.Count >= displayRow)
                    sec.show.RemoveAt(UnityEngine.Random.Range(0, sec.show.Count));
                sec.show.Add(current_poi);
            }
        }

        // Slots are centered on displayOffset: lineHeight 150, maxRow 5 and offset 0 give bottom
        // -300 and slots -300, -150, 0, 150, 300.
        float bottom = -0.5f * lineHeight * (maxRow - 1) + displayOffset;
        foreach (var sec in sectors)
        {
            // 按距离排序, 优先显示近的兴趣点
            sec.show.Sort((a, b) =>
            {
                int ret = a.dis.CompareTo(b.dis);
                // Two boxes at equal distance are ordered by Floor.
                if (ret == 0 && a.cls_type == PoiClsType.Box && b.cls_type == PoiClsType.Box)
                    return a.Floor.CompareTo(b.Floor);
                return ret;
            });

            // 随机, 按扇区显示兴趣点, 这种方式导致没有显示的兴趣点永不显示出来
            int i = 0;
            // RandomSelect returns the chosen slots in ascending order, so after the distance sort
            // the nearest poi gets the lowest chosen slot.
            RandomSelect(maxRow, sec.show.Count).ForEach(row => sec.show[i++].height = bottom + lineHeight * row);
        }
    }

    void DisplayPoi()
    {// 此方法被频繁调用, 每次都一定要将无效兴趣点旧的UI完全隐藏
        LBSPoiUI sel_poi_ui = null;
        LBSPoi new_selected_poi = null;
        // The selected widget is pulled out so it is not recycled for another poi; if it has none,
        // the selection is dropped now and reapplied at the end, once a widget exists to receive
        // OnSelect.
        if (current_poi != null)
        {
            sel_poi_ui = poi_ui_list.Get(current_poi.poi_id);

            if (null == sel_poi_ui)
            {
                new_selected_poi = current_poi;
                current_poi = null;
            }
            else
            {
                poi_ui_list.Remove(sel_poi_ui.poi_id);
            }
        }

        // The remaining widgets, grouped by UI type, form a recycle pool.
        Dictionary<LBSPoiUIType, List<LBSPoiUI>> ui_dic = poi_ui_list.List.GroupBy(ui => ui.ui_type, (k, enu) => enu.ToList()).ToDictionary(l => l[0].ui_type);
        poi_ui_list.Clear();
        var ui_count = new Dictionary<LBSPoiUIType, int>();
        // Creates an empty pool and a zero counter for LBSPoiUIType values 0 to 3, so the lookups
        // below find an entry for those types.
        for (int i = 0; i < 4; i++)
        {
            if (!ui_dic.ContainsKey((LBSPoiUIType)i)) ui_dic.Add((LBSPoiUIType)i, new List<LBSPoiUI>());
            ui_count.Add((LBSPoiUIType)i, 0);
        }

        sectors.ForEach(sec => sec.show.ForEach(poi =>
        {
            LBSPoiUI poi_ui = null;
            var ui_type = LBSPoi.UniType_Map_UIType[poi.uni_type];

            // Reuse order: the selected poi's own widget, then a pooled widget of the same UI
            // type, then a new one from LBSPoiUICacher.
            if (poi == current_poi)
                poi_ui = sel_poi_ui;
            else if (ui_count[ui_type] < ui_dic[ui_type].Count)
                poi_ui = ui_dic[ui_type][ui_count[ui_type]++];
            else
                poi_ui = MonoSingleton<LBSPoiUICacher>.Instance.Get(poi.uni_type);

            poi_ui.Show(poi);
            poi_ui_list.Add(poi_ui, poi_ui.poi_id);
        }));

        //隐藏没用到的UI
        foreach (var kv_p in ui_dic)
            while (ui_count[kv_p.Key] < kv_p.Value.Count)
                kv_p.Value[ui_count[kv_p.Key]++].Hide();

        if (new_selected_poi != null)
            SetSelectedPoi(new_selected_poi);
    }

    /// <summary>
    /// Returns n distinct indices from 0 to m-1 in ascending order by randomly deleting from the
    /// full range; n &gt;= m returns all m. For m 5 and n 3 it might give [0, 2, 4].
    /// </summary>
    List<int> RandomSelect(int m, int n)
    {
        var indexes = Enumerable.Range(0, m).ToList();
        while (indexes.Count > n)
            indexes.RemoveAt(UnityEngine.Random.Range(0, indexes.Count));

        return indexes;
    }

    public void SelectPoi(LBSPoi poi)
    {
        if (s.Current != State.Play)
        {
            if (s.Current == State.Wait)
                App.PopTip("等待定位中，暂时无法导航");
            else if (s.Current == State.Over)
            {
            }
            return;
        }

        if (poi == current_poi)
            return;

        // 清空兴趣点
        if (poi == null)
        {
            ClearSelectedPoi();
            return;
        }

        // A poi already shown is just marked; a detected but hidden poi forces a reselect that
        // puts it on screen; an undetected one triggers a rescan that appends it to pois_detected.
        // Tasks and events are notified only after a non-null new selection.
        if (pois_detected.Contains(poi))
        {
            var sec = sectors[poi.sector];
            if (sec.show.Contains(poi))
            {
                SetSelectedPoi(poi);
            }
            else
            {
                poi.CalcDis2Player();
                // Clearing first unselects the old widget and restores alpha; current_poi is then
                // set directly so SelDisplayPois places it and DisplayPoi calls SetSelectedPoi
                // once its widget exists.
                ClearSelectedPoi();
                current_poi = poi;
                ReSetDisplay(false);
            }
        }
        else
        {
            poi.CalcDis2Player();
            ClearSelectedPoi();
            current_poi = poi;
            ReSetDisplay(true); // 扫描到新增的兴趣点
        }

        MonoSingleton<CurTask>.Instance.OnPlayerChangeSelectedPoi();
        MonoSingleton<CurActivityEvent>.Instance.OnPlayerChangeSelectedPoi();
    }

    public void ClearSelectedPoi()
    {
        SetSelectedPoi(null);
    }

    void SetSelectedPoi(LBSPoi new_poi)
    {
        // 是否为取消兴趣点
        bool unselect = current_poi != null && new_poi != current_poi;
        // 是否为选定兴趣点
        bool select = new_poi != null && new_poi != current_poi;

        if (unselect)
        {
            LBSPoiUI c_ui = poi_ui_list.Get(current_poi.poi_id);
            if (null != c_ui)
                c_ui.OnUnSelect();
            if (!select)
            {
                poi_canvas_group.alpha = 1f;
                current_poi = null;
            }
        }

        if (select)
        {
            current_poi = new_poi;

            LBSPoiUI n_ui = poi_ui_list.Get(current_poi.poi_id);
            if (null != n_ui)
                n_ui.OnSelect();

            poi_canvas_group.alpha = 0.5f;
        }
    }

    void Update_Play(int current)
    {
        // A press while no UI element is the EventSystem's selected object clears the selection.
        if (current_poi != null && Input.GetMouseButtonDown(0) && null == EventSystem.current.currentSelectedGameObject)
        {
            ClearSelectedPoi();
            MonoSingleton<CurTask>.Instance.OnPlayerChangeSelectedPoi();
            MonoSingleton<CurActivityEvent>.Instance.OnPlayerChangeSelectedPoi();
        }
    }

    void Exit_Play(bool firsttime, int fromState, int toState)
    {
        UILog.Log("LBSPoiManager.Exit_Play");
        var mono = AMapLocationHelperMono.Instance;
        // Undoes the subscriptions made in Enter_Play.
        mono.onLocationChanged -= onLocationChanged;
        LBSPois.Instance.OnDataChanged -= OnPoisDataChanged;
    }

    /// <summary>
    /// 外部调用, 游戏开局前必然调用, 游戏流程结束之后可能调用以正式关闭兴趣点显示
    /// </summary>
    public void StopPlay()
    {
        // Only Play moves to Over; this class has no transition out of Over.
        if (s.Current == State.Play)
            s.ChangeState(State.Over);
    }

    void Enter_Over(bool firsttime, int fromState, int toState)
    {
    }

    void Update_Over(int current) { }

    void Exit_Over(bool firsttime, int fromState, int toState) { }
}
