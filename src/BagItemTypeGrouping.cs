/*
 * Holds the tab groups used to filter bag items by type. The groups start as five built-in ones
 * and can be replaced by a server list. RunGetBagItemTypeGroups parses each group's
 * comma-separated type numbers, keeps only groups with at least one accepted type, and falls back
 * to the built-in list when none survive or the server refuses. GetBagItemsByTypeGroup then
 * filters the Bag singleton's items by the chosen group's type_list.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Api("GetBagItemTypeGroups")]
[ApiSign]
[UserHandle(false)]
[Comment("获取道具分组显示配置数据")]
[Data(">")]
[ApiResponseField("resultcode, String", "返回码, 1000:OK")]
[ApiResponseField("msg,", "错误提示")]
[ApiResponseField("data, Object[]")]
[ApiResponseField("data[][].ast_name, String", "标签分组名称")]
[ApiResponseField("data[][].ast_proptype, String", ",号分隔的道具分类号")]
[ApiResponseField("data[][].id, Int", "标签分组ID")]
public class BagItemTypeGroupData {
    /// <summary>
    /// ast_name and ast_proptype come straight from the server. type_list is what filtering
    /// actually uses.
    /// </summary>
    public string ast_name;
    public string ast_proptype;
    public int id;
    public List<BagItemType> type_list;
}

public class BagItemTypeGroupDataChangedParam : DataChangedParam
{

}

public class BagItemTypeGrouping : DataManager<BagItemTypeGrouping, BagItemTypeGroupDataChangedParam>
{
    public List<BagItemTypeGroupData> datas;

    /// <summary>
    /// Built-in groups: the first covers all five item types and the rest each cover one or two.
    /// These entries have no ast_proptype and an id of 0.
    /// </summary>
    List<BagItemTypeGroupData> def_datas = new List<BagItemTypeGroupData>() {
        new BagItemTypeGroupData(){
            ast_name = "全部", type_list = new List<BagItemType>(){
                BagItemType.Ticket, BagItemType.Piece, BagItemType.BoxKey, BagItemType.MiniProg, BagItemType.Ticket3
            }
        },
        new BagItemTypeGroupData(){
            ast_name="优惠券", type_list = new List<BagItemType>(){
                BagItemType.Ticket, BagItemType.Ticket3
            }
        },
        new BagItemTypeGroupData(){
            ast_name="碎片", type_list = new List<BagItemType>(){
                BagItemType.Piece
            }
        },
        new BagItemTypeGroupData(){
            ast_name="钥匙", type_list = new List<BagItemType>(){
                BagItemType.BoxKey
            }
        },
        new BagItemTypeGroupData(){
            ast_name="小程序", type_list = new List<BagItemType>(){
                BagItemType.MiniProg
            }
        },
    };

    public bool RefreshSuccessOnce { get; private set; }
    public bool RefreshSuccess { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    public void ReSet()
    {
        RefreshSuccessOnce = false;
        RefreshSuccess = false;
        // datas points at the same def_datas list rather than a copy.
        datas = def_datas;
    }

    /// <summary>
    /// An index at or past the end of datas falls back to group 0. With the built-in list, index 7
    /// therefore returns every item of the five known types.
    /// </summary>
    public List<BagItem> GetBagItemsByTypeGroup(int group_idx)
    {
        var tg = group_idx < datas.Count ? datas[group_idx] : datas[0];
        // Returns a new list on each call, so callers can keep or change it without affecting the
        // bag.
        return MonoSingleton<Bag>.Instance.items.Where(who => tg.type_list.Contains(who.pmk_type)).ToList();
    }

    public Coroutine GetBagItemTypeGroupData(bool pop_error)
    {
        return StartCoroutine(RunGetBagItemTypeGroups(pop_error));
    }
    IEnumerator RunGetBagItemTypeGroups(bool pop_error)
    {
        // Cleared at the start so that a transport error leaves RefreshSuccess false.
        RefreshSuccess = false;

        WaitWebAPI api = new WaitWebAPI("GetBagItemTypeGroupData", Constants.api_getbagitemtypegroups, true);
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        yield return api.Start();

        if (api.success)
        {
            if (api.code == 1000)
            {
                var tmp = new List<BagItemTypeGroupData>();
                api.data.ForEach(childjsd =>
                {
                    var tg = new BagItemTypeGroupData();
                    tg.ast_name = childjsd["ast_name"].AsString();
                    tg.ast_proptype = childjsd["ast_proptype"].AsString();
                    tg.id = childjsd.GetInt("id", 0);
                    tg.type_list = new List<BagItemType>();
                    // Example: "1,,3,x" splits into "1", "", "3", "x". Only 1 and 3 can parse, and
                    // each is kept only if BagItem.IsValidItemType accepts it.
                    tg.ast_proptype.Split(',').ForEach(s => {
                        // Empty entries and type numbers the client does not accept are dropped.
                        if (int.TryParse(s, out int t) && BagItem.IsValidItemType(t))
                            tg.type_list.Add((BagItemType)t);
                    });
                    // A group whose types were all rejected is left out, so the server's group
                    // count and the local count can differ.
                    if(tg.type_list.Count > 0)
                    {
                        tmp.Add(tg);
                    }
                });
                // An empty or fully rejected server list falls back to the built-in groups, so
                // datas is never empty after a code 1000 reply.
                datas = tmp.Count > 0 ? tmp : def_datas;
                UILog.Log("获取道具分组显示配置数据成功", api.data.Count, "有效", tmp.Count);
                RefreshSuccessOnce = true;
                RefreshSuccess = true;
                // The change event is raised only on a code 1000 reply.
                TriggerDataChanged(new BagItemTypeGroupDataChangedParam());
            }
            else
            {
                UILog.Log("获取道具分组显示配置数据失败", api.msg, api.code);
                Message.DebugMessage("获取道具分组显示配置数据失败", api.msg, api.code);
                // A refused request restores the built-in groups but raises no change event.
                datas = def_datas;
                RefreshSuccessOnce = true;
                RefreshSuccess = true;
            }
        }
        else
        {
            // On a transport error datas keeps its current groups and neither flag is set.
            UILog.Log("获取道具分组显示配置数据出错", api.error);
            if(pop_error)
                UILog.Log("获取道具分组显示配置数据出错："+api.error);
        }
    }
}
