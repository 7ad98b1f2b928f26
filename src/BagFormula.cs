/*
 * Downloads the item-crafting formulas from the server and turns the JSON into FormulaData objects
 * held in datas, then notifies listeners through TriggerDataChanged. CreTestFormula can instead
 * fill datas with fake formulas built from the Piece items in the Bag singleton. UseFormula sends
 * a chosen formula id to the server, or fakes success for those fake formulas, and then asks
 * Player and Bag to reload. Both network paths are coroutines run on this component, so callers
 * can yield on the returned Coroutine. Awake calls ReSet, so datas is never null before the first
 * refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

[Api("GetBagItemFormula")]
[ApiField("timestamp, Int"), ApiField("sign, String")]
[UserHandle]
[Comment("获取道具合成公式")]
[Data(">")]
[ApiResponseField("resultcode, String", "返回码, 1000:OK")]
[ApiResponseField("msg,", "错误提示")]
[ApiResponseField("data, Object[]")]
[ApiResponseField("data[*][].id, Int", "道具ID")]
[ApiResponseField("data[*][].afc_type, Int", "道具类型")]
[ApiResponseField("data[*][].afc_name, String", "道具名字")]
[ApiResponseField("data[*][].afc_pic, String", "道具图标")]
[ApiResponseField("data[*][].afc_counts, Int", "合成道具数量")]
[ApiResponseField("data[][].sondata, Object[]", "合成材料")]
[ApiResponseField("data[][].sondata[][].id, Int", "材料ID")]
[ApiResponseField("data[][].sondata[][].af_type, Int", "材料类型")]
[ApiResponseField("data[][].sondata[][].af_name, String", "材料名字")]
[ApiResponseField("data[][].sondata[][].af_pic, String", "材料图标")]
[ApiResponseField("data[][].sondata[][].afcm_counts, Int", "材料数量")]
[ApiResponseField("data[][].keyId, Int", "道具对应钥匙ID")]
[ApiResponseField("data[][].afc_info, String", "道具说明")]
public class BagFormula : DataManager<BagFormula, BagFormulaDataChangedParam>
{
    /// <summary>
    /// RefreshSuccessOnce stays true once any server reply (code 1000 or not) has arrived.
    /// RefreshSuccess is cleared at the start of each refresh and set again when a reply arrives. A
    /// network error leaves both as they were after that clearing.
    /// </summary>
    public bool RefreshSuccessOnce { get; private set; }
    public bool RefreshSuccess { get; private set; }
    /// <summary>
    /// Filled by RunRefreshBagItemFormula or CreTestFormula. Each of them clears it first, so the
    /// two sources are never mixed.
    /// </summary>
    public List<FormulaData> datas;

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    /// <summary>
    /// Drops the loaded formulas by giving datas a new list, so a reference taken earlier still
    /// sees the old list.
    /// </summary>
    public void ReSet()
    {
        RefreshSuccessOnce = false;
        RefreshSuccess = false;
        datas = new List<FormulaData>();
    }

    /// <summary>
    /// Returns the Coroutine so a caller can yield on it. pop_error only decides whether a
    /// transport error shows a popup; it has no effect on server error codes.
    /// </summary>
    public Coroutine RefreshBagItemFormula(bool pop_error)
    {
        return StartCoroutine(RunRefreshBagItemFormula(pop_error));
    }
    IEnumerator RunRefreshBagItemFormula(bool pop_error)
    {
        RefreshSuccess = false;
        
        WaitWebAPI api = new WaitWebAPI("RefreshBagItemFormula", Constants.api_getbagformula, true);
        api.AddFieldTimeStamp();
        api.AddFieldSign();
        yield return api.Start();

        if (api.success)
        {
            if (api.code == 1000)
            {
                // The list is cleared only after a code 1000 reply. A failed or erroring refresh
                // keeps the formulas from the previous load.
                datas.Clear();
                api.data.ForEach(childjsd =>
                {
                    var f = new FormulaData();
                    f.id = childjsd["id"].AsInt();
                    f.afc_type = (BagItemType)childjsd["afc_type"].AsInt();
                    f.afc_name = childjsd["afc_name"].AsString();
                    f.afc_pic = childjsd["afc_pic"].AsString();
                    // A formula with no afc_counts field is treated as yielding one item.
                    f.afc_counts = childjsd.TryInt("afc_counts", 1);
                    // sondata is optional. When it is absent the formula still gets an empty,
                    // non-null material list.
                    var jsdchs = childjsd.TryChildStr2Array("sondata", null);
                    f.sondata = new List<FormulaSonData>();
                    if (jsdchs != null) {
                        jsdchs.ForEach(jsd =>
                        {
                            var s = new FormulaSonData();
                            s.id = jsd["id"].AsInt();
                            // A missing af_type becomes -1 cast to BagItemType, which is not
                            // Piece, so it is logged by the check below.
                            s.af_type = (BagItemType)jsd.GetInt("af_type", -1);
                            s.af_name = jsd["af_name"].AsString();
                            s.af_pic = jsd["af_pic"].AsString();
                            s.afcm_counts = jsd["afcm_counts"].AsInt();
                            // Materials that are not pieces are only logged. They are still added
                            // to the formula.
                            if (s.af_type != BagItemType.Piece) {
                                UILog.Log("合成公式sondata含非碎片道具(id-type-name)", s.id, s.af_type, s.af_name);
                            }
                            f.sondata.Add(s);
                        });
                    }
                    // keyId defaults to 0 and afc_info to an empty string when the server omits
                    // them.
                    f.keyId = childjsd.TryInt("keyId", 0);
                    f.afc_info = childjsd.GetString("afc_info", string.Empty);
                    datas.Add(f);
                });
                UILog.Log("获取道具合成公式成功", api.data.Count);
                RefreshSuccessOnce = true;
                RefreshSuccess = true;
                // Listeners are notified only here. A non-1000 reply or a transport error raises
                // no change event.
                TriggerDataChanged(new BagFormulaDataChangedParam());
            }
            else
            {
                // A server-side refusal still marks the refresh as done and successful, and datas
                // keeps its earlier contents.
                UILog.Log("获取道具合成公式失败", api.msg, api.code);
                Message.DebugMessage("获取道具合成公式失败", api.msg, api.code);
                RefreshSuccessOnce = true;
                RefreshSuccess = true;
            }
        }
        else
        {
            // On a transport error neither flag is set, so RefreshSuccess stays false from the
            // start of this run.
            UILog.Log("获取道具合成公式出错", api.error);
            if(pop_error)
                App.PopOK("获取道具合成公式出错："+api.error);
        }
    }

    /// <summary>
    /// Fake formula ids and fake missing-material ids are counted from these values. Both counters
    /// are static, so they keep growing across calls and across instances.
    /// </summary>
    static int test_formula_id_counter = 2000000000;
    static int test_formula_item_id_counter = 2100000000;

    [Comment("创建假道具合成公式")]
    public void CreTestFormula()
    {
        // Rebuilds datas from the bag's Piece items. Each fake formula uses one or two of the next
        // unused pieces, so the loop ends once all pieces are used. A bag with no pieces yields no
        // formulas.
        datas.Clear();
        var pieces = MonoSingleton<Bag>.Instance.items.Where(it => it.pmk_type == BagItemType.Piece).ToList();
        // nd is the index of the next piece not yet used. It is shared by the inner loop, so each
        // piece appears in at most one formula.
        int nd = 0;
        while (nd < pieces.Count)
        {
            var f = new FormulaData();
            f.debug = true;
            f.id = test_formula_id_counter++;
            f.afc_type = UnityEngine.Random.Range(0, 2) == 0 ? BagItemType.MiniProg : BagItemType.Ticket3;
            f.afc_name = "假合成道具" + f.id;
            f.afc_pic = UnityEngine.Random.Range(0, 2) == 0 ? string.Empty : "https://img.cdn.example/20201106/ac924b6d-7372-41d1-846e-78fbf3e22253.png";
            f.afc_counts = UnityEngine.Random.Range(1, 100);
            f.sondata = new List<FormulaSonData>();
            // Random.Range with int bounds excludes the upper bound, so each formula gets 1 or 2
            // materials.
            int nm = UnityEngine.Random.Range(1, 3);
            // ok decides whether every real piece in this formula asks for fewer than the player
            // owns (craftable) or for more (not craftable).
            bool ok = UnityEngine.Random.Range(0, 2) == 0;
            for(int m=0; m<nm; m++)
            {
                var s = new FormulaSonData();
                // When the pieces run out partway through a formula, the remaining slots get a
                // made-up piece the player does not own.
                if(nd < pieces.Count)
                {
                    BagItem it = pieces[nd++];
                    s.id = it.pmk_aboutid;
                    s.af_type = it.pmk_type;
                    s.af_name = it.pmk_name;
                    s.af_pic = it.pmk_pic;
                    // Example: owning 7 pieces gives a need of Max(1, (int)3.5) = 3 when ok, or 8
                    // to 16 when not. Owning 1 gives a need of Max(1, 0) = 1.
                    s.afcm_counts = ok ? Mathf.Max(1, (int)(it.pmk_counts * 0.5f)) : it.pmk_counts + UnityEngine.Random.Range(1, 10);
                }
                else
                {
                    s.id = test_formula_item_id_counter++;
                    s.af_type = BagItemType.Piece;
                    s.af_name = "合成缺碎片" + s.id;
                    s.af_pic = string.Empty;
                    s.afcm_counts = UnityEngine.Random.Range(1, 100);
                }
                f.sondata.Add(s);
            }
            // keyId is 1, 2 or 3.
            f.keyId = UnityEngine.Random.Range(1, 4);
            f.afc_info = "假合成道具说明" + f.id;
            datas.Add(f);
        }

        UILog.Log("背包含有碎片", pieces.Count, "生成假合成公式", datas.Count);
        TriggerDataChanged(new BagFormulaDataChangedParam());
    }

    /// <summary>
    /// Fire-and-forget: the coroutine is not returned, so callers cannot wait on the crafting
    /// result.
    /// </summary>
    public void UseFormula(int formula_id)
    {
        StartCoroutine(RunUseFormula(formula_id));
    }
    IEnumerator RunUseFormula(int formula_id)
    {
        // The formula is looked up in datas only to read its debug flag and name. The request
        // itself sends formula_id.
        var f = datas.Find(who => who.id == formula_id);
        var api = new WaitWebAPI("UseFormula", Constants.api_usebagformula, true);
        api.AddField("uid", MonoSingleton<Player>.Instance.user_id);
        api.AddField("gid", formula_id);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        App.ShowHideNetLoading(true);
        // Fake formulas from CreTestFormula never reach the server. They wait one frame and then
        // take the code 1000 branch with its success popup.
        if (f.debug)
        {
            yield return null;
            api.success = true;
            api.code = 1000;
        }
        else
        {
            yield return api.Start();
        }
        // The loading indicator is hidden before any result popup, on every path.
        App.ShowHideNetLoading(false);

        if (api.success)
        {
            if (api.code == 1000)
            {
                UILog.Log("道具合成成功", f.id, ">>>", f.afc_name);
                App.PopOK("合成成功，请至背包内查看合成物品！");
                // Only real crafts reload player data and the bag, since a fake craft changed
                // nothing on the server.
                if (!f.debug)
                {
                    MonoSingleton<Player>.Instance.UpdatePlayerData();
                    MonoSingleton<Bag>.Instance.RefreshBag(false);
                }
            }
            else
            {
                UILog.Log("道具合成失败", api.msg, api.code);
                App.PopOK(api.msg);
                // A refused real craft still reloads the bag so the client matches the server's
                // item counts.
                if (!f.debug)
                    MonoSingleton<Bag>.Instance.RefreshBag(false);
            }
        }
        else
        {
            UILog.Log("道具合成出错", api.error);
            App.PopOK(api.error);
        }
    }
}
