/*
 * One exchange row. Show stores the activity and formula ids and shows used times against the
 * limit. It shows the player's count of the cost item against the needed count, coloured by
 * whether it is enough, plus the reward picture and count. The exchange button checks the stored
 * flags, with a tip for each. If the current activity or formula no longer matches, it drops the
 * request silently; otherwise it calls DoExchangeActivity.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIExchangeItem : MonoBehaviour
{
    public Text times;
    public WebPic icon0;
    public Text count0;
    public WebPic icon1;
    public Text count1;
    public Button bt;

    private int exchange_id;
    private int formula_id;
    private bool has_times = false;
    private bool enough_items = false;
    public void Show(int exchange_id, ExchangeFormula f)
    {
        this.gameObject.SetActive(true);
        this.exchange_id = exchange_id;
        this.formula_id = f.id;
        this.times.text = string.Format("兑换次数限制 {0}/{1}", f.already_count, f.afc_groupcount);
        // Both flags are computed in Show; UIExchange refreshes rows when Bag or Exchange data
        // change.
        has_times = f.already_count < f.afc_groupcount;
        this.icon0.SetPicUrl(f.af_pic);
        var mine_count = MonoSingleton<Bag>.Instance.ItemCountOfAboutIdAndType(f.af_id, f.af_type);
        enough_items = mine_count >= f.af_count;
        if (this.enough_items)
        {
            this.count0.text = string.Format("<color=#0082FFFF>{0}</color> / {1}", mine_count, f.af_count);
        }
        else
        {
            this.count0.text = string.Format("<color=#999999FF>{0}</color> / {1}", mine_count, f.af_count);
        }
        this.icon1.SetPicUrl(f.gaf_pic);
        this.count1.text = f.gaf_count.ToString();
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void OnExchangeBTClick()
    {
        if (!this.has_times)
        {
            App.PopTip("你已用光可兑换次数");
            return;
        }
        if (!this.enough_items)
        {
            App.PopTip("消耗道具数量不足");
            return;
        }

        // The activity may have ended or changed since Show, so the ids are checked again before
        // sending.
        var exchanges = MonoSingleton<Exchange>.Instance.Current();
        if (exchanges == null)
        {
            return;
        }
        if (exchanges.Id != this.exchange_id)
        {
            return;
        }
        if (!exchanges.exchange.Exists(f => f.id == this.formula_id))
        {
            return;
        }
        MonoSingleton<Exchange>.Instance.DoExchangeActivity(this.exchange_id, this.formula_id);
    }
}
