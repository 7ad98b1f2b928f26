/*
 * Fetches an API token from the server and keeps it, with its lifetime, in static properties.
 * Update polls a scheduled time and refetches when that time passes. After a success the next
 * fetch is set for 75% of the lifetime; after a failure it is set for 60 seconds later.
 * GetAPIToken starts at most one fetch at a time. A success raises the data-changed event for
 * listeners.
 */
using System.Collections;
using LitJson;
using UnityEngine;
using static App;

public class APITokenChangedParam : DataChangedParam
{
}

public class APIToken : DataManager<APIToken, APITokenChangedParam>
{
	public static string token { get; private set; }
	public static int expires_in { get; private set; }

	public bool GetAPITokenSuccessOnce { get; private set; }

	public bool GetAPITokenSuccess { get; private set; }

	/// <summary>
	/// Real-time seconds at which Update refetches the token; 0 turns auto refresh off.
	/// </summary>
	float auto_update_token_time = 0f;

	protected override void Awake()
	{
		base.Awake();
		ReSet();
	}

	void Update()
    {
		// Zeroing the time before calling stops a second fetch on the next frame while this one is
		// running.
		if (auto_update_token_time>0 && Time.realtimeSinceStartup > auto_update_token_time) {
			auto_update_token_time = 0;
			GetAPIToken(false, false);
		}
    }

    public void ReSet()
	{
		GetAPITokenSuccessOnce = false;
		GetAPITokenSuccess = false;
		auto_update_token_time = 0;
	}

	Coroutine cor_get_api_token = null;

	/// <summary>
	/// While a fetch is running, later calls get the same coroutine back, so callers can yield on
	/// it without starting a duplicate request.
	/// </summary>
	public Coroutine GetAPIToken(bool is_auto_update, bool pop_error)
	{
		if (cor_get_api_token == null) {
			cor_get_api_token = StartCoroutine(RunGetAPIToken(is_auto_update, pop_error));
		}
		return cor_get_api_token;
	}

	IEnumerator RunGetAPIToken(bool is_auto_update, bool pop_error)
	{
		GetAPITokenSuccess = false;

		var timestamp = Constants.GetTimeStamp().ToString();
		var appkey_md5 = Constants.GetAppKeyMD5(timestamp);

        var api = new WaitWebAPI("GetAPIToken", Constants.api_token, false);
		api.AddField("appid", Constants.appid);
		api.AddField("appkey", appkey_md5);
		api.AddField("timestamp", timestamp);

        if (pop_error) {
			ShowHideNetLoading(true);
		}

		yield return api.Start();

		// Cleared before the result is handled, so a caller reacting to a failure can start a new
		// fetch at once.
		cor_get_api_token = null;

		if (pop_error) {
			ShowHideNetLoading(false);
		}

		if (api.success) {
			if (api.code == 1000) {
				token = api.rootjsd["token"].AsString();
				expires_in = api.rootjsd["expires_in"].AsInt();
				// Refreshes well before expiry; for example, expires_in 7200 gives a refresh 5400
				// seconds from now.
				auto_update_token_time = Time.realtimeSinceStartup + expires_in * 0.75f;
				
				UILog.Log("获取APIToken成功");
				GetAPITokenSuccessOnce = true;
				GetAPITokenSuccess = true;
				TriggerDataChanged(new APITokenChangedParam());
			} else {
				// A rejected request retries after 60 seconds; the earlier token and success flags
				// other than GetAPITokenSuccess stay as they were.
				auto_update_token_time = Time.realtimeSinceStartup + 60f;
				UILog.Log("获取APIToken失败", api.msg, api.code);
				if (pop_error) {
					PopOK("连接服务器失败，请检查网络或稍后重试。\n" + api.msg + "(" + api.code + ")");
				}
			}
		} else {
			auto_update_token_time = Time.realtimeSinceStartup + 60f;
			UILog.Log("获取APIToken出错", api.error);
			if (pop_error) {
				PopOK("连接服务器出错，请检查网络或稍后重试。\n" + api.error);
			}
		}
	}
}
