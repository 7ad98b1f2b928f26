using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message feed: one text row per message of Message.msg_list, newest last.
/// </summary>
public class UIMessage : MonoSingleton<UIMessage>
{
    /// <summary>
    /// Element 0 is the row template; more rows are cloned from it.
    /// </summary>
    public List<Text> items;

    int shown;

    protected override void Awake()
    {
        base.Awake();
        Message.Instance.OnDataChanged += OnMessageDataChanged;
    }

    protected override void OnDestroy()
    {
        if (Message.Instance)
        {
            Message.Instance.OnDataChanged -= OnMessageDataChanged;
        }
        base.OnDestroy();
    }

    public void Init()
    {
        shown = 0;
        Message.Instance.msg_list.ForEach(ShowMessage);
        for (int i = shown; i < items.Count; i++)
        {
            items[i].gameObject.SetActive(false);
        }
    }

    void OnMessageDataChanged(MessageDataChangedParam param)
    {
        if (param.type == MessageDataChangedType.NewMessageAdded)
        {
            ShowMessage(param.new_msg);
        }
        else if (param.type == MessageDataChangedType.MessageListChanged)
        {
            Init();
        }
    }

    void ShowMessage(MessageData msg)
    {
        if (shown == items.Count)
        {
            items.Add(Instantiate(items[0], items[0].transform.parent, false));
        }
        Text row = items[shown++];
        row.gameObject.SetActive(true);
        row.transform.SetAsLastSibling();
        row.text = Format(msg);
    }

    /// <summary>
    /// A local message shows its text; a player's shows what they won; a system one its notice.
    /// </summary>
    public static string Format(MessageData msg)
    {
        if (msg.type == MessageType.Local)
        {
            return msg.local_info;
        }
        if (msg.type == MessageType.User)
        {
            return string.Format("恭喜{0}获得{1}{2}{3}", msg.an_usernick, msg.an_prizename, Constants.space_x_space, msg.ar_prize_counts);
        }
        return msg.an_notice_info;
    }
}
