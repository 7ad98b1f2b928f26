using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// One call of the game server: a form POST of the added fields (and the API token when
/// needToken). Coroutines yield on Start(); then success tells whether a reply came and could be
/// read, and code, msg, data, model and others hold the reply's resultcode, msg, data, model and
/// others (rootjsd is the whole reply).
/// </summary>
public class WaitWebAPI
{
    public string name;
    public string url;
    public bool needToken;

    public bool success;
    public int code;
    public string msg;
    public string error;
    public JsonData data;
    public JsonData model;
    public JsonData others;
    public JsonData rootjsd;

    List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

    public WaitWebAPI(string name, string url, bool needToken = true)
    {
        this.name = name;
        this.url = url;
        this.needToken = needToken;
    }

    public void AddField(string key, string value)
    {
        fields.Add(new KeyValuePair<string, string>(key, value ?? string.Empty));
    }

    public void AddField(string key, int value)
    {
        AddField(key, value.ToString());
    }

    public void AddFieldTimeStamp()
    {
        AddField("timestamp", Constants.GetTimeStamp().ToString());
    }

    /// <summary>
    /// sign = MD5 of the fields so far, sorted by key as "k=v" joined with '&', and the app key.
    /// </summary>
    public void AddFieldSign()
    {
        string text = string.Join("&", fields.OrderBy(f => f.Key, System.StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value));
        AddField("sign", Constants.MD5(text + Constants.appkey));
    }

    public IEnumerator Start()
    {
        var form = new WWWForm();
        fields.ForEach(f => form.AddField(f.Key, f.Value));
        if (needToken)
        {
            form.AddField("token", APIToken.token ?? string.Empty);
        }

        using (var www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            error = www.WWWerror();
            success = null == error;
            if (success)
            {
                try
                {
                    rootjsd = JsonMapper.ToObject(www.downloadHandler.text);
                    if (null == rootjsd || !rootjsd.IsObject)
                    {
                        throw new JsonException("no reply");
                    }
                    code = rootjsd.GetInt("resultcode", 0);
                    msg = rootjsd.GetString("msg", string.Empty);
                    data = rootjsd.TryKey("data");
                    model = rootjsd.TryKey("model");
                    others = rootjsd.TryKey("others");
                }
                catch (System.Exception e) when (e is JsonException || e is System.FormatException || e is System.InvalidCastException)
                {
                    success = false;
                    error = "返回数据格式错误：" + e.Message;
                }
            }
        }

        if (null != UILog.Instance && !UILog.Instance.no_webapi_datalog)
        {
            UILog.Log("WebAPI", name, success ? code.ToString() : error, success ? rootjsd.ToJson() : string.Empty);
        }
    }
}
