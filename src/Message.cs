/*
 * Keeps the scrolling message feed: server broadcasts polled on a timer plus local text messages.
 * Polled entries go into the new_msgs queue, and Update releases them one at a time into msg_list
 * and msg_dict, raising an event per message. AddLocalMessage adds at once. When the list grows
 * past msg_count_trigger_del, the oldest messages are trimmed back to msg_count_keep and pooled in
 * msg_data_cache for CreateMessageData to reuse.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

public class Message : DataManager<Message, MessageDataChangedParam>
{
    //消息列表对象 BEGIN

    [Header("定时更新消息(秒)")]
    public int updateMessageInterval = 10;

    [Header("查过一定数量后触发删减消息队列")]
    public int msg_count_trigger_del = 100;

    [Header("删减消息列表时保留多少条")]
    public int msg_count_keep = 80;

    public List<MessageData> msg_list;

    public Dictionary<int, MessageData> msg_dict;

    /// <summary>
    /// Polled messages waiting for Update to release them.
    /// </summary>
    private Queue<MessageData> new_msgs;

    /// <summary>
    /// Trimmed messages kept for reuse; an object handed to listeners earlier may come back as a
    /// different message.
    /// </summary>
    private Queue<MessageData> msg_data_cache;

    /// <summary>
    /// Id of the newest polled message, sent so the server returns only later ones.
    /// </summary>
    private long maxid;

    private float timer = 0f;

    public bool UpdateSuccessOnce { get; private set; }

    public bool UpdateSuccess { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    public void ReSet()
    {
        UpdateSuccessOnce = false;
        UpdateSuccess = false;
        msg_list = new List<MessageData>();
        msg_dict = new Dictionary<int, MessageData>();
        new_msgs = new Queue<MessageData>();
        msg_data_cache = new Queue<MessageData>();
        maxid = 0;
    }

    private void Update()
    {
        //缓存的新消息的展示

        if (0 < new_msgs.Count)
        {
            timer += Time.deltaTime;

            // The more messages are waiting, the shorter the gap: 10 queued give 0.2 s, 100 give
            // 0.02 s, and 4 or fewer give 0.5 s.
            float t = Mathf.Clamp(1f * 2 / new_msgs.Count, 0f, 0.5f); //当一次性拿到大量新消息时，将新消息刷出的时间间隔控制在0.5s之内

            if (timer >= t)
            {
                MessageData msg = new_msgs.Dequeue();
                AddMessage(msg);
                timer = 0f;
            }
        }
    }

    private void CacheNewMessage(MessageData msg)
    {
        new_msgs.Enqueue(msg); //缓存新消息；时间间隔目前仅用作跑马灯广播缓存播放时的优化（将一段时间内的消息分批输出）
    }

    private void AddMessage(MessageData msg)
    {
        msg_list.Add(msg);

        // Dictionary.Add throws on a repeated key, so uni_id must be unique among kept messages.
        msg_dict.Add(msg.uni_id, msg);

        if (CheckResizeMessageList())
        {
            var param = new MessageDataChangedParam();
            param.type = MessageDataChangedType.MessageListChanged;
            TriggerDataChanged(param);
        }
        else
        {
            var param = new MessageDataChangedParam();
            param.type = MessageDataChangedType.NewMessageAdded;
            param.new_msg = msg;
            TriggerDataChanged(param);
        }
    }

    private bool CheckResizeMessageList()
    {
        // With the defaults, reaching 101 messages removes the oldest 21 and keeps 80. A trim
        // sends MessageListChanged instead of NewMessageAdded.
        if (msg_list.Count > msg_count_trigger_del)
        {
            var del_count = msg_list.Count - msg_count_keep;

            if (0 < del_count)
            {
                msg_list.GetRange(0, del_count).ForEach(msg => {
                    msg_dict.Remove(msg.uni_id);
                    msg_data_cache.Enqueue(msg);
                });

                msg_list.RemoveRange(0, del_count);

                return true;
            }
        }

        return false;
    }

    public static void LocalMessage(params object[] msg)
    {
        // Joins the arguments with Constants.comma_space, writing "%null%" for null ones.
        var record = string.Join(Constants.comma_space, msg.Select(l => l == null ? "%null%" : l.ToString()).ToArray());
        MonoSingleton<Message>.Instance.AddLocalMessage(record);
    }

    public static void DebugMessage(params object[] msg)
    {
    }

    public void AddLocalMessage(string info)
    {
        // Local messages skip the new_msgs queue and appear at once.
        var new_msg = CreateMessageData();

        new_msg.type = MessageType.Local;

        new_msg.local_info = info.Replace(" ", Constants.non_breaking_space); //引擎消息弹幕层判断会滚动的文字是否有空格，长度过长时换行到启始位置，避免逻辑中导致文字有空格而无法换行切位置的情况

        AddMessage(new_msg);
    }

    //对象池

    public MessageData CreateMessageData()
    {
        if (0 < msg_data_cache.Count)
        {
            var msg = msg_data_cache.Dequeue();
            return msg.Clean4ReUse();
        }

        return new MessageData();
    }

    //更新消息列表对象 END

    //代码逻辑 BEGIN

    Coroutine cor_loop;

    public void StartUpdateMessageLoop()
    {
        UILog.Log("StartUpdateMessageLoop");

        if (null == cor_loop)
        {
            cor_loop = StartCoroutine(RunUpdateMessageLoop());
        }
    }

    public void StopUpdateMessageLoop()
    {
        UILog.Log("StopUpdateMessageLoop");

        if (null != cor_loop)
        {
            StopCoroutine(cor_loop);
            cor_loop = null;
        }
    }

    System.Collections.IEnumerator RunUpdateMessageLoop()
    {
        while (true)
        {
            // A realtime wait, so the poll interval ignores Time.timeScale. Polling happens only
            // while App.IsRunLBS() is true.
            yield return new WaitForSecondsRealtime(updateMessageInterval);

            if (App.IsRunLBS())
            {
                // Waiting on the request keeps polls from overlapping. StopUpdateMessageLoop ends
                // the loop but not a request already started by UpdateMessage.
                yield return UpdateMessage(false);
            }
        }
    }
    public Coroutine UpdateMessage(bool pop_error)
    {
        return StartCoroutine(RunUpdateMessage(pop_error));
    }

    System.Collections.IEnumerator RunUpdateMessage(bool pop_error)
    {
        UpdateSuccess = false;

        var api = new WaitWebAPI("UpdateMessage", Constants.api_updatemsg, true);
        api.AddField("maxid", maxid.ToString());
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        yield return api.Start();

        if (api.success)
        {
            if (1000 == api.code || 1013 == api.code)
            {
                // Walking backwards means maxid ends at the first entry's id: ids 105, 104, 103
                // are queued as 103, 104, 105 and maxid becomes 105.
                for (int i = api.data.Count - 1; i >= 0; i--)
                {
                    JsonData jsd = api.data[i];
                    MessageData msg = CreateMessageData();
                    msg.id = jsd["id"].AsInt();
                    maxid = msg.id;
                    msg.an_userid = jsd["an_userid"].AsInt();
                    msg.type = msg.an_userid > 0 ? MessageType.User : MessageType.Sys;
                    msg.an_usernick = jsd.GetString("an_usernick", string.Empty);
                    msg.an_prizename = jsd.GetString("an_prizename", string.Empty);
                    msg.an_notice_info = jsd.GetString("an_notice_info", string.Empty);
                    msg.an_prize_type = jsd.GetString("an_prize_type", string.Empty);
                    msg.ar_prize_counts = (int)jsd.GetDouble("ar_prize_counts", 0);
                    CacheNewMessage(msg);
                }

                UILog.Log("更新消息数据成功", api.data.Count);

                UpdateSuccessOnce = true;

                UpdateSuccess = true;
            }
            else
            {
                UILog.Log("更新消息数据失败", api.msg, api.code);

                UpdateSuccessOnce = true;

                UpdateSuccess = true;
            }
        }
        else
        {
            UILog.Log("更新消息数据出错", api.error);

            if (pop_error)
            {
                App.PopOK("更新消息数据出错：" + api.error);
            }
        }
    }

    //代码逻辑 END
}
