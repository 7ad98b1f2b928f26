/*
 * Fetches today's box prize names from a web API and records whether a response arrived.
 * GetDailyBoxPrize returns the coroutine handle so callers can yield on it. UpdateSuccess is
 * cleared at the start and set again only when a response arrives, while UpdateSuccessOnce stays
 * true after the first response.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


public class DailyBoxPrize : DataManager<DailyBoxPrize, DataChangedParam> {

    public bool UpdateSuccessOnce {  get; private set; } = false;
    public bool UpdateSuccess { get; private set; } = false;

    public string[] DailyBoxPrizeItems { get; private set; } = null;
   

    public Coroutine GetDailyBoxPrize(bool pop_error) {
        return StartCoroutine(RunGetDailyBoxPrize(pop_error));
    }

    private IEnumerator RunGetDailyBoxPrize(bool pop_error) {
        UpdateSuccess = false;

        WaitWebAPI api = new WaitWebAPI("GetDailyBoxPrize", Constants.api_dailyboxprize);
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        yield return api.Start();

        // A server code other than 1000 still counts as a completed update but leaves an empty
        // name list.
        if (api.success) {
            if (1000 == api.code) {
                JsonData data = api.data;
                // Keeps only each entry's Name, in response order.
                DailyBoxPrizeItems = data.AsArray().
                    Select(childjsd => {
                        int i = childjsd["Id"].AsInt();
                        string n = childjsd["Name"].AsString();
                        return n;
                    }).ToArray();
                UILog.Log("获取当日开箱奖励信息成功", DailyBoxPrizeItems.Length);

            } else {
                UILog.Log("获取当日开箱奖励信息失败", api.msg, api.code); 
                DailyBoxPrizeItems = new string[0];
            }

            UpdateSuccessOnce = true;
            UpdateSuccess = true;
        
        } else {
            // On transport failure the previous item list is kept and UpdateSuccess stays false;
            // the popup appears only if pop_error was set.
            UILog.Log("获取当日开箱奖励信息出错", api.error);
            if (pop_error) {
                App.PopOK("获取当日开箱奖励信息出错：" + api.error);
            }

        }

    }

}
