/*
 * Checks the feedback chat, the gift-code entry, the announcements and the message feed. Feedback
 * is stored on the server per account. A test can therefore log out, log in under another test
 * code, or restart the game within the same test, and expect the conversation back in order. The
 * announcement and feed tests drive the screens directly and advance the engine clock to reach
 * timed behaviour, such as the pacing of new feed rows.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FeedTests : GameTest
{
    [Fact]
    public void TheFeedbackChatSendsAndShowsSupportsReply()
    {
        LoadPlayerData();
        var page = UIPlayerFeedBack.Instance;
        page.Show();
        WaitFor(() => FeedBack.Instance.GetFeedBackSuccess);
        // An empty input sends nothing, so after three frames the list is still empty.
        page.OnSendBTClicked();
        Frames(3);
        Assert.Empty(FeedBack.Instance.datas);

        page.input.text = "找不到宝箱";
        page.OnSendBTClicked();
        // A sent message comes back together with the support reply, giving two entries, and the
        // input is cleared.
        WaitFor(() => FeedBack.Instance.datas.Count == 2 && page.input.text == "");
        // The player's row comes first at sibling index 0, and the reply follows at index 1.
        Assert.Equal(new[] { page.client_items[0].gameObject, page.server_items[0].gameObject }, page.items);
        Assert.Equal(new[] { 0, 1 }, page.items.Select(i => i.transform.GetSiblingIndex()));

        // A new start loads the whole conversation in order.
        EngineLoop.Reset();
        Program.LoadFirstScene();
        LoadPlayerData();
        UIPlayerFeedBack.Instance.Show();
        WaitFor(() => FeedBack.Instance.datas.Count == 2);
        // A pf_type of 0 marks the player's message and 1 marks the reply.
        Assert.Equal(new[] { 0, 1 }, FeedBack.Instance.datas.Select(d => d.pf_type));
        Assert.Equal("找不到宝箱", FeedBack.Instance.datas[0].pf_info);
    }

    static string[] Conversation() { return FeedBack.Instance.datas.Select(d => d.pf_info).ToArray(); }

    /// <summary>
    /// Opens the chat, waits for it to load, sends one message and waits until the server has
    /// accepted it.
    /// </summary>
    static void OpenChatAndWrite(string info)
    {
        UIPlayerFeedBack.Instance.Show();
        WaitFor(() => FeedBack.Instance.GetFeedBackSuccess);
        UIPlayerFeedBack.Instance.input.text = info;
        UIPlayerFeedBack.Instance.OnSendBTClicked();
        WaitFor(() => FeedBack.Instance.AddFeedBackSuccess);
    }

    [Fact]
    public void EachAccountSeesOnlyItsOwnFeedback()
    {
        LoadPlayerData();
        OpenChatAndWrite("A的问题");
        // The reply is taken from account A's conversation to compare with what B sees.
        string reply = Conversation()[1];
        LogOutThenLogInAs("LOGIN_TEST_CODE_2");
        OpenChatAndWrite("B的问题");
        // B sees only its own message plus the same reply, and exactly two rows are active.
        Assert.Equal(new[] { "B的问题", reply }, Conversation());
        Assert.Equal(2, UIPlayerFeedBack.Instance.items.Count(i => i.activeSelf));

        // A's messages are older than B's, and still load.
        LogOutThenLogInAs(MenuController.DefaultLoginTestCode);
        UIPlayerFeedBack.Instance.Show();
        WaitFor(() => FeedBack.Instance.GetFeedBackSuccess);
        Assert.Equal(new[] { "A的问题", reply }, Conversation());
    }

    [Fact]
    public void TheGiftCodeEntryOpensFromTheFeedbackBoxAndGivesItsPrizes()
    {
        LoadPlayerData();
        UIPlayerFeedBack.Instance.Show();
        // This text in the feedback box opens the gift-code input instead of being sent, and the
        // box is cleared.
        UIPlayerFeedBack.Instance.input.text = "我要兑换";
        UIPlayerFeedBack.Instance.OnSendBTClicked();
        Assert.Equal("", UIPlayerFeedBack.Instance.input.text);
        Assert.Equal("请输入礼包兑换码", UIPopInput.Instance.title.text);
        UIPopInput.Instance.input.text = "GIFT2021";
        UIPopInput.Instance.OnOKButtonClicked();
        WaitFor(() => UIPopPrize.Instance.gameObject.activeSelf);
        Assert.Equal("一级钥匙 x 2", UIPopPrize.Instance.items[0].text.text);
        // The code gives two keys, which lift key item 1 to a count of 3.
        WaitFor(() => Bag.Instance.FindKeyItem(1)?.pmk_counts == 3);

        // The second attempt goes through the store's gift-code call, and the same code is refused
        // as already used.
        UIStore.GiftPackageExchange();
        UIPopInput.Instance.input.text = "GIFT2021";
        UIPopInput.Instance.OnOKButtonClicked();
        WaitFor(() => UIPop.Instance.gameObject.activeSelf);
        Assert.Equal("该兑换码已使用", UIPop.Instance.msg_text.text);
    }

    [Fact]
    public void TheAnnouncementsShowInTurnThenTheInviteCheckRuns()
    {
        LoadPlayerData();
        // The test waits for the first fetch after login before fetching again directly.
        WaitFor(() => Announcement.Instance.GetAnnouncementSuccessOnce);
        Announcement.Instance.GetAnnouncement(false);
        WaitFor(() => Announcement.Instance.GetAnnouncementSuccess);
        Assert.Equal(2, Announcement.Instance.datas.Count);
        var ui = UIAnnouncement.Instance;
        // Show returns true when it displays an announcement, and each close moves on to the next
        // one.
        Assert.True(ui.Show());
        Assert.EndsWith("announcement1_600x800.png", ui.pic.pic_url);
        ui.OnCloseBTClicked();
        Assert.EndsWith("announcement2_600x800.png", ui.pic.pic_url);
        ui.OnCloseBTClicked();
        // Closing the last announcement hides the screen and runs the invite check, which pops the
        // bind prompt.
        Assert.False(ui.gameObject.activeSelf);
        Assert.Equal("绑定好友的邀请码？", UIPopInput.Instance.title.text);
        Assert.True(UIPopInput.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void DontShowAgainKeepsTheAnnouncementsClosedToday()
    {
        LoadPlayerData();
        WaitFor(() => Announcement.Instance.GetAnnouncementSuccessOnce);
        UIAnnouncement.Instance.Show();
        // Ticking "don't show again" before closing both announcements makes Show return false and
        // keeps the screen hidden, until the debug screen clears the flag.
        UIAnnouncement.Instance.OnToggleValueChanged(true);
        UIAnnouncement.Instance.OnCloseBTClicked();
        UIAnnouncement.Instance.OnCloseBTClicked();
        Assert.False(UIAnnouncement.Instance.Show());
        Assert.False(UIAnnouncement.Instance.gameObject.activeSelf);
        UILog_Debug.Instance.ClearAnnouncementFlag();
        Assert.True(UIAnnouncement.Instance.Show());
    }

    static string[] FeedRows() { return UIMessage.Instance.items.Where(t => t.gameObject.activeSelf).Select(t => t.text).ToArray(); }

    [Fact]
    public void TheFeedPollsTheServerAndPacesNewMessages()
    {
        StartPlay();
        Assert.Empty(FeedRows());
        Message.Instance.AddLocalMessage("本地 消息");
        // The space in a local message is shown as a non-breaking space.
        Assert.Equal(new[] { "本地\u00A0消息" }, FeedRows());
        // Advancing the clock by the update interval makes the feed poll the server.
        EngineLoop.AdvanceClock(Message.Instance.updateMessageInterval);
        // The two new messages come one at a time, half a second apart.
        WaitFor(() => FeedRows().Length == 2);
        float second = Time.time;
        WaitFor(() => FeedRows().Length == 3);
        // 0.49 rather than 0.5 allows for frame timing.
        Assert.True(Time.time - second >= 0.49f);
        Assert.Equal("欢迎来到寻宝街区！", FeedRows()[1]);
        Assert.Equal("恭喜寻宝达人获得一级钥匙 x 1", FeedRows()[2]);
    }

    [Fact]
    public void PastAHundredMessagesTheFeedIsCutToEighty()
    {
        StartPlay();
        for (int i = 0; i < 100; i++) Message.Instance.AddLocalMessage("消息" + i);
        Assert.Equal(100, FeedRows().Length);
        Message.Instance.AddLocalMessage("消息100");
        Assert.Equal(80, Message.Instance.msg_list.Count);
        Assert.Equal(80, FeedRows().Length);
        // The 101st message passes a hundred, so the list is cut to the last 80: messages 0 to 100
        // minus 80 kept leaves message 21 first.
        Assert.Equal("消息21", FeedRows()[0]);
    }
}
