/*
 * Pools landmark UI objects by UI type. Awake deactivates each prefab and registers it with an
 * empty stack, and Cache deactivates a released object and parks it under this object. Get maps a
 * unique type to a UI type, pops a pooled object or instantiates the prefab, and parents it under
 * the box root or the regular landmark root.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LBSPoiUICacher : MonoSingleton<LBSPoiUICacher>
{
    public List<LBSPoiUI> poi_ui_prefabs;
    Dictionary<LBSPoiUIType, GameObject> ui_prefabs;
    Dictionary<LBSPoiUIType, Stack<LBSPoiUI>> ui_cache;

    protected override void Awake()
    {
        base.Awake();
        ui_prefabs = new Dictionary<LBSPoiUIType, GameObject>();
        ui_cache = new Dictionary<LBSPoiUIType, Stack<LBSPoiUI>>();
        // Add throws on a repeated ui_type, so each UI type can have only one prefab.
        poi_ui_prefabs.ForEach(p => { p.gameObject.SetActive(false); ui_prefabs.Add(p.ui_type, p.gameObject); ui_cache.Add(p.ui_type, new Stack<LBSPoiUI>()); });
    }

    public void Cache(LBSPoiUI item)
    {
        item.gameObject.SetActive(false);
        item.transform.SetParent(transform, false);
        Stack<LBSPoiUI> cached = ui_cache[item.ui_type];
        cached.Push(item);
    }

    public LBSPoiUI Get(PoiUniType uni_type)
    {
        LBSPoiUIType ui_type = LBSPoi.UniType_Map_UIType[uni_type];
        Stack<LBSPoiUI> ui_cached = ui_cache[ui_type];
        // A popped or newly made object stays inactive here; Show activates it.
        LBSPoiUI item = 0 < ui_cached.Count ? ui_cached.Pop() : Instantiate(ui_prefabs[ui_type]).GetComponent<LBSPoiUI>();
        item.transform.SetParent(ui_type == LBSPoiUIType.Box ? MonoSingleton<LBSPoiManager>.Instance.box_poi_root : MonoSingleton<LBSPoiManager>.Instance.poi_root, false);
        return item;
    }
}
