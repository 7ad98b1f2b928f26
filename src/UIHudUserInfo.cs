/*
 * Fills the player card from Player, PlayerHeadIcon and HeadFrames, and redraws all of it whenever
 * Player or PlayerHeadIcon reports a data change; the handlers are added in Start and removed in
 * OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's player card: nickname, avatar, frame, gold and diamonds.
/// </summary>
public class UIHudUserInfo : MonoSingleton<UIHudUserInfo>
{
    public Text nick_name;
    public WebPic head_pic;
    public WebPic head_frame;
    public Text gold;
    public Text diamond;

    void Start()
    {
        Player.Instance.OnDataChanged += OnPlayerDataChanged;
        PlayerHeadIcon.Instance.OnDataChanged += OnPlayerHeadIconDataChanged;
    }

    protected override void OnDestroy()
    {
        // Each singleton is tested first so that no unsubscribe is tried on one whose Unity object
        // is already destroyed, which tests false.
        if (Player.Instance)
        {
            Player.Instance.OnDataChanged -= OnPlayerDataChanged;
        }
        if (PlayerHeadIcon.Instance)
        {
            PlayerHeadIcon.Instance.OnDataChanged -= OnPlayerHeadIconDataChanged;
        }
        base.OnDestroy();
    }

    void OnPlayerDataChanged(PlayerDataChangedParam param)
    {
        Refresh();
    }

    void OnPlayerHeadIconDataChanged(PlayerHeadIconDataChangedParam param)
    {
        Refresh();
    }

    public void Refresh()
    {
        Player p = Player.Instance;
        nick_name.text = string.IsNullOrEmpty(p.nick_name) ? "<color=#ffffff80>未设置昵称</color>" : p.nick_name;
        // The AR avatar URL, when set, is shown instead of the account's icon_url.
        head_pic.SetPicUrl(string.IsNullOrEmpty(PlayerHeadIcon.Instance.data.ariconUrl) ? p.icon_url : PlayerHeadIcon.Instance.data.ariconUrl);
        var frame = HeadFrames.Instance.datas.Find(who => who.id == p.Pictureframeid);
        // A frame id with no match in HeadFrames gives an empty URL.
        head_frame.SetPicUrl(null == frame ? string.Empty : frame.apf_pic);
        gold.text = p.RewardPoints.ToString();
        diamond.text = p.DiamondPoints.ToString();
    }
}
