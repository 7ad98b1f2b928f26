/*
 * The six sprites are not used in this class and are only held for other code. GiftPackageExchange
 * asks for a code with UIPopInput; a non-empty code starts a coroutine that posts it to the server
 * and then shows either the error, the server's message or the prizes won.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the sprites of the bag rows' looks, and the gift code exchange.
/// </summary>
public class UIStore : MonoSingleton<UIStore>
{
    [Header("背包道具样式")]
    public Sprite a;
    public Sprite a_h;
    public Sprite p;
    public Sprite p_h;
    public Sprite r;
    public Sprite r_h;

    /// <summary>
    /// Asks for a gift code and exchanges it on the server for its prizes.
    /// </summary>
    public static void GiftPackageExchange()
    {
        UIPopInput.Instance.Show("请输入礼包兑换码", string.Empty, code =>
        {
            if (!string.IsNullOrEmpty(code))
            {
                // A static method has no MonoBehaviour to start a coroutine on, so it runs on
                // Instance; an empty code starts nothing.
                Instance.StartCoroutine(Instance.RunGiftPackageExchange(code));
            }
        });
    }

    IEnumerator RunGiftPackageExchange(string code)
    {
        var api = new WaitWebAPI("GiftPackageExchange", Constants.api_giftpackageexchange);
        api.AddField("userid", Player.Instance.user_id);
        api.AddField("code", code);
        api.AddFieldTimeStamp();
        // The sign is added after userid, code and timestamp because it covers only the fields
        // added before it.
        api.AddFieldSign();

        App.ShowHideNetLoading(true);
        yield return api.Start();
        App.ShowHideNetLoading(false);

        if (!api.success)
        {
            App.PopOK("兑换出错：" + api.error);
        }
        else if (1000 != api.code)
        {
            App.PopOK(api.msg);
        }
        else
        {
            var prizes = new List<PrizeItem>();
            // Each entry of data becomes a BoxPrize; pac_picture falls back to an empty string
            // when absent.
            api.data.ForEach(jsd => prizes.Add(new BoxPrize() { pac_name = jsd["pac_name"].AsString(), pac_amount = jsd["pac_amount"].AsInt(), pac_picture = jsd.GetString("pac_picture", string.Empty) }));
            UIPopPrize.Instance.ShowPrize("兑换成功，获得以下奖励：", prizes);
            // After a successful exchange the bag and the player data are fetched again.
            Bag.Instance.RefreshBag();
            Player.Instance.UpdatePlayerData();
        }
    }
}
