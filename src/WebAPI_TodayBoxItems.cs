/*
 * Wraps a WWW request to a fixed URL and parses its JSON array once the download finishes, hooking
 * keepWaiting so that parsing runs when a waiting coroutine resumes.
 */
using UnityEngine;

using LitJson;

public class WebAPI_TodayBoxItems : WWW
{
    public WebAPI_TodayBoxItems(string url) : base(url)
    {

    }

    public static WebAPI_TodayBoxItems Create(int customerId)
    {
        string url = "http://app.example/AR/TodayBoxItems";

        return new WebAPI_TodayBoxItems(url);
    }


    public override bool keepWaiting
    {
        get
        {
            bool wait = base.keepWaiting;
            if (!wait)
            {
                // Each read of keepWaiting after completion runs ParseData again.
                ParseData();
            }
            return wait;
        }
    }


    private void ParseData()
    {
        // Parsing is skipped when the request reports an error.
        if (string.IsNullOrEmpty(error))
        {
            string text = this.text;

            Debug.Log(text);

            JsonData jd = JsonMapper.ToObject(text);
            for (int i = 0; i < jd.Count; i++)
            {
                JsonData item = jd[i];
                string message = item.AsString();
            }
        }
    }
}
