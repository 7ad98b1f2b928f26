/*
 * Runs the bag screen against the in-process game server. Each test edits Server.Seed or the
 * player's server account, opens the bag, selects rows by item name and presses the screen's
 * buttons, then checks UI text and Bag.Instance. Seed edits that shape the first bag load are made
 * before OpenBag. Server edits made after it only reach the client when a later server call or a
 * forced refresh reloads the bag, and Reloaded waits for that reload.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class BagTests : GameTest
{
    /// <summary>
    /// Show runs only after bag, formula and grouping data have each loaded once, so the rows,
    /// crafting cards and dropdown groups exist when the screen is built.
    /// </summary>
    static void OpenBag()
    {
        EnterLBS();
        WaitFor(() => Bag.Instance.RefreshSuccessOnce && BagFormula.Instance.RefreshSuccessOnce && BagItemTypeGrouping.Instance.RefreshSuccessOnce);
        UIBag.Instance.Show();
    }

    /// <summary>
    /// Only active rows count, because UIBag.items can hold inactive row objects. Every row count
    /// and row click in these tests goes through this.
    /// </summary>
    static UIBagItem[] Rows() { return UIBag.Instance.items.Where(r => r.gameObject.activeSelf).ToArray(); }

    /// <summary>
    /// Gives null when no item in the client bag has that name. The tests use that null to assert
    /// that an item was used up, crafted away or filtered out.
    /// </summary>
    static BagItem Item(string name) { return Bag.Instance.items.FirstOrDefault(i => i.pmk_name == name); }

    static void Select(string name)
    {
        // Throws if the named item is not in the bag or its row is not shown. A test can therefore
        // only select items of the group currently chosen in the dropdown.
        Rows().First(r => r.item_id == Item(name).id).OnClicked();
    }

    static JsonObject Def(int aboutid)
    {
        // AsObject returns the seed's own node, so fields set on the result change the definition
        // the server sends.
        return Server.Seed["item_defs"].AsArray().First(d => (int)d["pmk_aboutid"] == aboutid).AsObject();
    }

    static void Reloaded(Func<bool> condition)
    {
        // Waiting for the net loading overlay to close, besides the condition, keeps the next step
        // from running while a request is still in flight.
        WaitFor(() => condition() && !App.Instance.net_loading.activeSelf);
    }

    [Fact]
    public void TheBagShowsThePlayersPointsAndTheItemsOfTheChosenGroup()
    {
        // A type list with a trailing comma still loads; a group with no types is left out.
        Server.Seed["bag_groups"][1]["ast_proptype"] = "2,6,";
        Server.Seed["bag_groups"].AsArray().Add(new JsonObject { ["id"] = 6, ["ast_name"] = "空", ["ast_proptype"] = "" });
        OpenBag();
        Assert.Equal("500", UIBag.Instance.gold.text);
        Assert.Equal("20", UIBag.Instance.diamond.text);
        Assert.Equal(new[] { "全部", "优惠券", "碎片", "钥匙", "小程序" }, UIBag.Instance.dropdown.options.Select(o => o.text));
        Assert.Equal(0, UIBag.Instance.dropdown.value);
        // With the first dropdown entry chosen, every item of the shown groups is listed: 7 rows
        // in the seed bag.
        Assert.Equal(7, Rows().Length);
        // Tickets first, then the rest by type.
        Assert.Equal(BagItemType.Ticket, Bag.Instance.FindItem(Rows()[0].item_id).pmk_type);
        Assert.True(UIBag.Instance.intro.activeSelf);
        Assert.False(UIBag.Instance.detail.activeSelf);

        // The test sets the value and then calls the handler itself. Index 2 is the third option
        // in the list checked above, and every row shown must then be a Piece.
        UIBag.Instance.dropdown.value = 2;
        UIBag.Instance.OnDropDownValueChanged(2);
        Assert.Equal(3, Rows().Length);
        Assert.All(Rows(), r => Assert.Equal(BagItemType.Piece, Bag.Instance.FindItem(r.item_id).pmk_type));
    }

    [Fact]
    public void AnItemOfATypeTheBagDoesNotShowIsLeftOut()
    {
        // The item is added on the server only after EnterLBS. The count staying at 7 after a
        // forced reload shows that the bag dropped the type-7 item.
        Server.Seed["item_defs"].AsArray().Add(new JsonObject { ["pmk_aboutid"] = 199, ["pmk_type"] = 7, ["pmk_name"] = "未知道具", ["pmk_pic"] = "", ["pmk_integral"] = 1 });
        EnterLBS();
        Server.AddItem(Server.Account(Player.Instance.user_id), 199, 1);
        // Waiting for the first load before RefreshBag(true) means the RefreshSuccess awaited next
        // belongs to a fetch made after AddItem.
        WaitFor(() => Bag.Instance.RefreshSuccessOnce);
        Bag.Instance.RefreshBag(true);
        WaitFor(() => Bag.Instance.RefreshSuccess);
        Assert.Equal(7, Bag.Instance.items.Count);
        Assert.Null(Item("未知道具"));
    }

    [Fact]
    public void SelectingAnItemShowsItsDetailAndTheButtonsOfItsType()
    {
        // The long text is put on definition 103. Clicking the strip later shows it in full for
        // piece A, so 103 is that piece, not the ticket selected first.
        Def(103)["a_special"] = new string('长', 200);
        OpenBag();
        Select("咖啡店满30减10券");
        Assert.True(UIBag.Instance.detail.activeSelf);
        Assert.Equal("咖啡店满30减10券", UIBag.Instance.detail_name.text);
        Assert.Equal("获取途径: 开宝箱获得", UIBag.Instance.detail_look.text);
        Assert.True(UIBag.Instance.detail_use_bt.gameObject.activeSelf);
        Assert.True(UIBag.Instance.detail_nav_bt.gameObject.activeSelf);
        Assert.False(UIBag.Instance.detail_make_bt.gameObject.activeSelf);
        // Three frames pass before the strip is checked; the test does not expect it to be set in
        // the same frame as the selection.
        Frames(3);
        Assert.False(UIBag.Instance.detail_intro.click.gameObject.activeSelf);

        // A long special text gets the strip that opens it in full.
        Select("藏宝图碎片A");
        Assert.True(UIBag.Instance.detail_make_bt.gameObject.activeSelf);
        Assert.False(UIBag.Instance.detail_use_bt.gameObject.activeSelf);
        Frames(3);
        Assert.True(UIBag.Instance.detail_intro.click.gameObject.activeSelf);
        UIBag.Instance.detail_intro.OnClicked();
        Assert.Equal(new string('长', 200), UIPopText.Instance.text.text);

        // Selecting the row again clears the selection.
        Select("藏宝图碎片A");
        Assert.True(UIBag.Instance.intro.activeSelf);
    }

    [Fact]
    public void ATicketWithAnEndDateCountsDownUntilItHasExpired()
    {
        // With the end date two seconds ahead, the countdown shows zero days, hours and minutes
        // and a leading 0 for seconds. Once the date passes, the text switches to the expired
        // label and the use button is hidden.
        Def(101)["pmk_enddate"] = DateTime.Now.AddSeconds(2).ToString("yyyy-MM-dd HH:mm:ss");
        OpenBag();
        Select("咖啡店满30减10券");
        Assert.StartsWith("有效期：00天00时00分0", UIBag.Instance.detail_date.text);
        WaitFor(() => UIBag.Instance.detail_date.text == "已过期");
        Assert.False(UIBag.Instance.detail_use_bt.gameObject.activeSelf);
    }

    [Fact]
    public void UsingATicketAtTheMerchantGivesAnOrderNumber()
    {
        OpenBag();
        Select("咖啡店满30减10券");
        UIBag.Instance.OnUseButtonClicked();
        Assert.True(UIBagItemUse.Instance.gameObject.activeSelf);
        // The input starts filled with "0011". An empty input leaves the dialog open, and "0011"
        // is accepted.
        Assert.Equal("0011", UIBagItemUse.Instance.input.text);
        UIBagItemUse.Instance.input.text = "";
        UIBagItemUse.Instance.OnOKButtonClicked();
        Assert.True(UIBagItemUse.Instance.gameObject.activeSelf);
        UIBagItemUse.Instance.input.text = "0011";
        UIBagItemUse.Instance.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.EndsWith("订单编号：NO900001", UIPop.Instance.msg_text.text);
        Assert.Equal("截图保存", UIPop.Instance.yes_text.text);
        // The server has used up one ticket, and after the reload the client holds 1. The reload
        // is awaited before the popup is cancelled.
        Reloaded(() => Item("咖啡店满30减10券").pmk_counts == 1);
        UIPop.Instance.OnCancelButtonClicked();
        Frames(3);
        Assert.False(UIPop.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void SellingPaysCountTimesPriceInGold()
    {
        OpenBag();
        Select("小程序积分卡");
        UIBag.Instance.OnSellButtonClicked();
        var sell = UIBagItemSell.Instance;
        Assert.Equal("全部出售", sell.take_all_text.text);
        // The dialog starts at 1, so two increases give 3, and a total of 3 gold means a price of
        // 1 each. Take-all sets 10, the count held, and one decrease leaves 9. Typing 50 is
        // clamped to 10, and typing 4 gives 4 gold. After the sale, gold goes 500 + 4 = 504 and 10
        // − 4 = 6 cards remain.
        sell.OnIncreaseButtonClicked();
        sell.OnIncreaseButtonClicked();
        Assert.Equal("3", sell.input.text);
        Assert.Equal("3", sell.total_gold.text);
        sell.OnTakelAllButtonClicked();
        Assert.Equal(10, sell.sell_count);
        sell.OnDecreaseButtonClicked();
        Assert.Equal(9f, sell.slider.value);
        sell.OnInputValueChanged("50");
        Assert.Equal("10", sell.input.text);
        sell.OnInputValueChanged("4");
        Assert.Equal("4", sell.total_gold.text);
        sell.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("出售成功，获得4金币", UIPop.Instance.msg_text.text);
        Reloaded(() => UIBag.Instance.gold.text == "504" && Item("小程序积分卡").pmk_counts == 6);
    }

    [Fact]
    public void SellingMoreThanTheBagHoldsIsRefused()
    {
        OpenBag();
        Select("一级钥匙");
        // The server bag is emptied after the row was selected, so the client still offers the
        // key. The server refuses the sale, and the reload empties the client bag.
        Server.Account(Player.Instance.user_id)["_bag"].AsArray().Clear();
        UIBag.Instance.OnSellButtonClicked();
        UIBagItemSell.Instance.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("道具不存在", UIPop.Instance.msg_text.text);
        Reloaded(() => Bag.Instance.items.Count == 0);
    }

    [Fact]
    public void AMiniProgramItemIsConvertedAfterTheWarning()
    {
        OpenBag();
        Select("小程序积分卡");
        // The change button first shows a warning popup. Its OK opens the sell dialog in exchange
        // mode, with its own take-all label and the gold row hidden.
        UIBag.Instance.OnChangeButtonClicked();
        Assert.Equal("兑换", UIPop.Instance.yes_text.text);
        UIPop.Instance.OnOKButtonClicked();
        var sell = UIBagItemSell.Instance;
        Assert.True(sell.gameObject.activeSelf);
        Assert.Equal("全部兑换", sell.take_all_text.text);
        Assert.False(sell.sell_gold.activeSelf);
        // One increase from 1 exchanges 2 cards, leaving 10 − 2 = 8.
        sell.OnIncreaseButtonClicked();
        sell.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.StartsWith("兑换成功，已兑换2个", UIPop.Instance.msg_text.text);
        Reloaded(() => Item("小程序积分卡").pmk_counts == 8);

        // Selling it next shows the total, though the gold row was hidden for the exchange.
        UIPop.Instance.OnOKButtonClicked();
        UIBag.Instance.OnSellButtonClicked();
        // The dialog opens again at 1 card, and at 1 gold each the total reads 1.
        Assert.Equal("1", sell.total_gold.text);
    }

    [Fact]
    public void AThirdPartyTicketShowsItsCodeToCopy()
    {
        OpenBag();
        Select("第三方优惠券");
        Assert.True(UIBag.Instance.detail_view_bt.gameObject.activeSelf);
        UIBag.Instance.OnViewButtonClicked();
        Assert.True(UIPopCopy.Instance.gameObject.activeSelf);
        Assert.Equal("TP-8848", UIPopCopy.Instance.text.text);
        // Copying puts the ticket's code on the system clipboard.
        UIPopCopy.Instance.OnCopyBTClicked();
        Assert.Equal("TP-8848", GUIUtility.systemCopyBuffer);
    }

    [Fact]
    public void APieceIsCraftedWhenEveryMaterialIsThere()
    {
        OpenBag();
        Select("藏宝图碎片A");
        UIBag.Instance.OnMakeButtonClicked();
        var combin = UIBagItemCombin.Instance;
        // Piece A belongs to exactly one formula, so exactly one card is active.
        var card = combin.items.Single(c => c.gameObject.activeSelf);
        Assert.Equal("合成大礼券", card.name.text);
        // Each material shows the count held, ending a colour tag, then the count needed: 3 of 2
        // for piece A and 1 of 1 for piece B. Crafting leaves A at 3 − 2 = 1, and B, at 1 − 1 = 0,
        // leaves the bag.
        Assert.Contains("03</color>/02", card.items[0].count.text);
        Assert.Contains("01</color>/01", card.items[1].count.text);
        Assert.True(card.ok.interactable);
        card.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("合成成功，请至背包内查看合成物品！", UIPop.Instance.msg_text.text);
        Reloaded(() => Item("合成大礼券") != null);
        Assert.Equal(1, Item("藏宝图碎片A").pmk_counts);
        Assert.Null(Item("藏宝图碎片B"));
        // The open dialog follows the bag: the formula is no longer covered.
        Assert.False(card.ok.interactable);
    }

    [Fact]
    public void APieceWithoutFormulasSaysSo()
    {
        OpenBag();
        Select("藏宝图碎片C");
        UIBag.Instance.OnMakeButtonClicked();
        // A piece with no formula gets the notice text in place of cards.
        Assert.True(UIBagItemCombin.Instance.notFindText.gameObject.activeSelf);
        Assert.Equal("该道具目前暂未开放任何合成公式！", UIBagItemCombin.Instance.notFindText.text);
        Assert.DoesNotContain(UIBagItemCombin.Instance.items, c => c.gameObject.activeSelf);
    }

    [Fact]
    public void ATicketsStoreThatIsNotOnTheMapIsNotFound()
    {
        Def(101)["p_storeid"] = 599;
        OpenBag();
        Select("咖啡店满30减10券");
        UIBag.Instance.OnNavButtonClicked();
        // The tip names the missing store id in parentheses, and the bag screen stays open rather
        // than switching to the map.
        Assert.Equal("抱歉，找不到目标(599)", App.Instance.tip_text.text);
        Assert.True(UIBag.Instance.gameObject.activeSelf);
    }
}
