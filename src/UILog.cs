/*
 * In-game debug console singleton that survives scene loads. Log stores each line in full and in a
 * 300-character short form, shows the lines newest first across a pool of Text components,
 * optionally filters them by a case-insensitive search, and echoes them to the Unity console as
 * warnings. Info keeps the latest five lines per tag in a separate text. Buttons save the full log
 * to log.txt, send it or a screenshot through NativeApp, clear the log, and dump app or system
 * details. Calling relive ten times within two seconds toggles the console and every logging
 * switch together.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using System;
using System.Linq;


public class UILog : MonoSingleton<UILog>
{
	[Header("调试")]
	public bool no_me;
	public bool no_debugview;
	public bool no_log;
	public bool no_info;
	public bool no_unity_debuglog;
	public bool no_sendcode_datalog;
	public bool no_webapi_datalog;
	public bool no_webpicdlhlp_info;

    int relive_c = 0;
    float relive_t = 0;
	/// <summary>
	/// Sets every no_ flag to the same value; relive passes activeSelf, so an active console
	/// switches all output off and an inactive one switches it back on.
	/// </summary>
	Action<bool> set_log_config = (bool b)=> {
	    MonoSingleton<UILog>.Instance.no_me = b;
	    MonoSingleton<UILog>.Instance.no_debugview = b;
	    MonoSingleton<UILog>.Instance.no_log = b;
	    MonoSingleton<UILog>.Instance.no_info = b;
	    MonoSingleton<UILog>.Instance.no_sendcode_datalog = b;
	    MonoSingleton<UILog>.Instance.no_unity_debuglog = b;
	    MonoSingleton<UILog>.Instance.no_webapi_datalog = b;
	    MonoSingleton<UILog>.Instance.no_webpicdlhlp_info = b;
	};
	/// <summary>
	/// Counts calls and stores the time of the first one. On the tenth call the count resets, and
	/// the toggle fires only if under two seconds have passed: ten taps in 1.5 s toggle, while ten
	/// taps in 3 s only restart the count.
	/// </summary>
	public Action relive = ()=> {
            MonoSingleton<UILog>.Instance.relive_c++;
            if(MonoSingleton<UILog>.Instance.relive_c==1)
            {
                MonoSingleton<UILog>.Instance.relive_t = Time.realtimeSinceStartup;
            }
            if (MonoSingleton<UILog>.Instance.relive_c >= 10)
            {
                MonoSingleton<UILog>.Instance.relive_c = 0;
                if(Time.realtimeSinceStartup - MonoSingleton<UILog>.Instance.relive_t < 2)
                {
                    MonoSingleton<UILog>.Instance.set_log_config(MonoSingleton<UILog>.Instance.gameObject.activeSelf);
                    // Hides or shows the console and the debug toggle to match the flags just set.
                    MonoSingleton<UILog>.Instance.gameObject.SetActive(!MonoSingleton<UILog>.Instance.no_me);
                    MonoSingleton<UILog>.Instance.debug_toggle.SetActive(!MonoSingleton<UILog>.Instance.no_debugview);
                }

            }
        };

    [Header("")]
    public GameObject content;
    public GameObject debug_toggle;
    public List<Text> log_txt_list;
    /// <summary>
    /// Runs parallel to log_txt_list and holds how many lines each Text currently shows; InsertLog
    /// and RefreshLogTxtList keep both lists in the same order.
    /// </summary>
    List<int> log_txt_cur_log_count;
    private List<string> log_list = new List<string>();
    /// <summary>
    /// The newest entry sits at index 0 here, while log_list keeps it at the end, so short index k
    /// matches log_list index Count-1-k.
    /// </summary>
    private List<string> short_log_list = new List<string>();//和log_list对应，只是log_list的短字符串版
    public int max_log_per_txt_show = 50;
    public int create_log_txt_count = 5;

    public InputField search_input;

    string search_str = string.Empty;
    bool is_search = false;

    Dictionary<string, List<string>> infos = new Dictionary<string, List<string>>();   
    public Text info_txt;

	bool _ulog = false;
    /// <summary>
    /// Reads false whenever the console object is inactive, whatever ULog has set.
    /// </summary>
    public bool ulog
    {
        get {
            if (!this.gameObject.activeSelf)
            {
                return false;
            }
            return this._ulog;
        }
    }

    public void ULog(bool value)
    {
        this._ulog = value;
    }

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad(gameObject);

        this.content.SetActive(false);

        // Needs at least one Text in log_txt_list; copies of it are added under the same parent
        // until create_log_txt_count is reached, each named with its index.
        GameObject ctxt = log_txt_list[0].gameObject;
        for(int i = log_txt_list.Count; i < create_log_txt_count; i++)
        {
            Text txt = GameObject.Instantiate( ctxt, ctxt.transform.parent, false ).GetComponent<Text>();
            txt.name = ctxt.name + i;
            log_txt_list.Add(txt);
        }

        // Every counter starts at zero, one per Text.
        log_txt_cur_log_count = Enumerable.Repeat(0, log_txt_list.Count).ToList();

        UpLogTimeTag();
	}

	void Start () 
	{
        // Start applies the inspector flags, so a console with no_me set hides itself after Awake
        // has already run.
        this.gameObject.SetActive(!no_me);
        debug_toggle.SetActive(!no_debugview);

        UpLogTimeTag();
    }

    string log_time_tag = string.Empty;

	void Update ()
    {
        UpLogTimeTag();
    }

    void UpLogTimeTag()
    {
            // Minutes and seconds with a trailing >, refreshed every frame.
            log_time_tag = System.DateTime.Now.ToString("mmss>");
    }

	static Func<object, string> log_item_to_string = (object l) => l == null ? "%null%" : l.ToString();
	static Func<object, string> info_item_to_string = (object l) => l == null ? "%null%" : l.ToString();
	public static void Log(params object[] logs) 
	{
		MonoSingleton<UILog>.Instance.AddLog(logs);
	}

	void AddLog(params object[] logs)
	{
		// With no_log set, the line is dropped entirely: it is not stored, echoed or shown.
		if(this.no_log)
        {
			return;
        }

		string log_str = string.Join( Constants.comma_space, logs.Select<object, string>( log_item_to_string ).ToArray());
		// Display and console use the short form, while searching matches against the full string.
		string sub_log = log_str.Length <= 300 ? log_str : log_str.Substring(0, 300) + "...";

		this.log_list.Add(log_str);
		this.short_log_list.Insert(0, sub_log);
		// When log_list reaches 1500 lines its oldest 500 are removed, leaving 1000, and
		// short_log_list is cut at its tail by the same amount so both lists stay aligned.
		if( this.CutList(this.log_list, true, 1500, 500))
        {
			this.CutList(this.short_log_list, false, 1500, 500);
		}

		if (!no_unity_debuglog)
        {
			Debug.LogWarning(sub_log);
		}

		// While a search is active, new lines appear only if they match, but the stored lists keep
		// them either way.
		if (this.is_search)
        {
			if (log_str.IndexOf(search_str, System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				this.InsertLog(sub_log);
			}
		}
		else
		{
			this.InsertLog(sub_log);
		}
	}

	/// true:截断删除成功
	bool CutList(List<string> l, bool cut_head, int max_count, int del_count)
	{
		// At max_count or more, keeps max_count minus del_count items: from the end when cut_head
		// is set, from the start otherwise. For example, 1500 items with 500 removed leaves 1000.
		// Below max_count it changes nothing and returns false.
		if (l.Count >= max_count)
		{
			int new_count = max_count - del_count;
			if (cut_head)
            {
				l.RemoveRange(0, l.Count - new_count);
			}
            else
            {
				l.RemoveRange(new_count, l.Count - new_count);
			}
			return true;
		}
		return false;
	}

	private void InsertLog(string str)
	{
		// New lines go on top of the first Text until it holds max_log_per_txt_show lines.
		if (this.log_txt_cur_log_count[0] < this.max_log_per_txt_show)
		{
			this.log_txt_list[0].text = str + "\n" + this.log_txt_list[0].text;
			this.log_txt_cur_log_count[0]++;
		}
		else
		{
			// When the first Text is full, the last Text, which holds the oldest lines, moves to
			// the top and is reused with only the new line. This caps the display at pool size
			// times max_log_per_txt_show lines.
			Text textitem = this.log_txt_list[this.log_txt_list.Count - 1];
			this.log_txt_list.RemoveAt(this.log_txt_list.Count - 1);
			this.log_txt_list.Insert(0, textitem);
			textitem.transform.SetSiblingIndex(0);
			textitem.text = str;

			this.log_txt_cur_log_count.RemoveAt(this.log_txt_cur_log_count.Count - 1);
			this.log_txt_cur_log_count.Insert(0, 1);
		}
	}

	private void RefreshLogTxtList(List<string> str)
	{
		// Fills the Texts from a newest-first list, giving the first Text the remainder so the
		// others are full. For example, 120 lines with 50 per Text and 5 Texts use 3 Texts holding
		// 20, 50 and 50 lines.
		int max_used_count = Mathf.Min(this.log_txt_list.Count, Mathf.CeilToInt((float)str.Count / max_log_per_txt_show));//需要使用的log_txt_list个数
																																//遍历需要使用的每一个log_txt_list元素
		int index = 0;
		int start_index = 0;
		// A partly filled first Text lets InsertLog keep adding to it; with more lines than the
		// pool holds, this becomes a full max_log_per_txt_show and the extra lines are left out.
		int count = Mathf.Min(str.Count, max_used_count * this.max_log_per_txt_show) - (max_used_count - 1) * this.max_log_per_txt_show;//头部log_txt_list元素需要插入的log数量
		for (; index < max_used_count; index++)
		{
			this.log_txt_list[index].text = string.Join("\n", str.GetRange(start_index, count).ToArray());
			this.log_txt_cur_log_count[index] = count;
			start_index = start_index + count;
			count = this.max_log_per_txt_show;
		}
		//遍历剩余的log_txt_list元素并置空text
		for (; index < this.log_txt_list.Count; index++)
		{
			this.log_txt_list[index].text = string.Empty;
			this.log_txt_cur_log_count[index] = 0;
		}
	}

	public static void Info(string tag, params object[] infos) 
	{
		MonoSingleton<UILog>.Instance.AddInfo(tag, infos);
	}

	void AddInfo(string tag, params object[] infos) 
	{
		if(this.no_info)
        {
			return;
        }
		// Info lines are not stored in log_list and never reach the log display.
		string log_str = tag + Constants.comma_space + string.Join( Constants.comma_space, infos.Select<object, string>( info_item_to_string ).ToArray());
		if (!no_unity_debuglog)
        {
			Debug.LogWarning(log_str);
		}

		// For each tag the newest line comes first, and at most five lines are kept.
		if (this.infos.ContainsKey(tag)) 
		{
			this.infos[tag].Insert(0, log_str);
			if (this.infos[tag].Count > 5)
            {
				this.infos[tag].RemoveAt(5);
			}
		} 
		else
        {
			this.infos[tag] = new List<string> { log_str };
		}
		// The info text is rebuilt from every tag on each call.
		this.info_txt.text = string.Join("\n", this.infos.SelectMany(kvp => kvp.Value).ToArray());
	}

	public void OnSaveLogBTClicked() 
	{
		string path = Application.persistentDataPath + "/log.txt";
		// The save message is logged first, so it becomes the last line in the file; full lines
		// are written oldest first, not the short forms.
		Log(System.DateTime.Now.ToString("O") + " save log to " + path);
		File.WriteAllLines(path, this.log_list.ToArray());
	}

	public void OnWXShareLogBTClicked()
    {
		string path = Application.persistentDataPath + "/log.txt";
		// Sends only a log.txt that already exists, so OnSaveLogBTClicked has to run first.
		if(File.Exists(path))
        {
            MonoSingleton<NativeApp>.Instance.SendFileWX(path, false);
        }
        else
        {
            Log("file not exist " + path);
        }
    }

    public void OnWXShareShotBTClicked()
    {
		// Captures and then shares right away; wx_share returns quietly when its own conditions
		// fail.
		MonoSingleton<ScreenShot>.Instance.take_screen_shot();
		MonoSingleton<ScreenShot>.Instance.wx_share(false);
    }

	public void OnCleanLogBTClicked() 
	{
		this.log_list.Clear();
		this.short_log_list.Clear();
		// Refreshing with the empty list blanks every Text and zeroes every counter.
		this.RefreshLogTxtList(this.short_log_list);
	}

	public void OnAppInfoBTClicked()
    {
        Log("App Info"
			, Application.identifier
			, Constants.api_server
			, MonoSingleton<App>.Instance.version
			, "Android Version Code"
			, MonoSingleton<App>.Instance.android_version_code
			, "iOS Build"
			, MonoSingleton<App>.Instance.ios_build
			);
    }

    public void OnSysInfoBTClicked()
    {
		// Labels and values alternate, so the loop below steps by two and relies on the array
		// having an even length.
		object[] infos = {
			"batteryLevel(-1 or [0,1])", SystemInfo.batteryLevel,
			"batteryStatus", SystemInfo.batteryStatus,
			"deviceModel", SystemInfo.deviceModel,
			"deviceName", SystemInfo.deviceName,
			"deviceType", SystemInfo.deviceType,
			"deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier,
			"graphicsDeviceID", SystemInfo.graphicsDeviceID,
			"graphicsDeviceName", SystemInfo.graphicsDeviceName,
			"graphicsDeviceType", SystemInfo.graphicsDeviceType,
			"graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor,
			"graphicsDeviceVendorID", SystemInfo.graphicsDeviceVendorID,
			"graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion,
			"graphicsMemorySize(MB)", SystemInfo.graphicsMemorySize,
			"graphicsMultiThreaded", SystemInfo.graphicsMultiThreaded,
			"graphicsShaderLevel", SystemInfo.graphicsShaderLevel,
			"maxTextureSize", SystemInfo.maxTextureSize,
			"npotSupport", SystemInfo.npotSupport,
			"operatingSystem", SystemInfo.operatingSystem,
			"operatingSystemFamily", SystemInfo.operatingSystemFamily,
			"processorCount", SystemInfo.processorCount,
			"processorFrequency", SystemInfo.processorFrequency,
			"processorType", SystemInfo.processorType,
			"supportsAccelerometer", SystemInfo.supportsAccelerometer,
			"supportsAudio", SystemInfo.supportsAudio,
			"supportsGyroscope", SystemInfo.supportsGyroscope,
			"supportsLocationService", SystemInfo.supportsLocationService,
			"supportsVibration", SystemInfo.supportsVibration,
			"systemMemorySize(MB)",SystemInfo.systemMemorySize,
			"internetReachability", Application.internetReachability
		};
		Log("SystemInfo：");
        for ( int i = 0 ; i < infos.Length ; i=i+2 )
        {
			Log(infos[i] + "：" + infos[i + 1]);
		}
    }

	public void OnFilterInputFieldValueChanged(string value) 
	{
		// Three cases follow: the first non-empty filter starts searching, an empty value ends the
		// search and restores the unfiltered newest lines, and any other change reruns the search.
		if(value == this.search_str)
        {
			return;
        }
		if (string.IsNullOrEmpty(this.search_str))
        {
			this.search_str = value;
			this.is_search = true;
			this.DoSearch();
		}
		else 
		{
			if (string.IsNullOrEmpty(value))
			{
				this.search_str = string.Empty;
				this.is_search = false;
				this.RefreshLogTxtList(this.short_log_list);
			}
			else 
			{
				this.search_str = value;
				this.DoSearch();
			}
		}
	}

    public void OnClearSearchBTClicked()
    {
        // Clearing the field ends the search once its value change reaches
        // OnFilterInputFieldValueChanged.
        this.search_input.text = string.Empty;
    }

	/// <summary>
	/// Buffer reused for the results of each search.
	/// </summary>
	List<string> tmp_logs = new List<string>();
	void DoSearch() 
	{
		this.tmp_logs.Clear();
		// Stops collecting at the pool's capacity, since RefreshLogTxtList cannot show more lines
		// than that.
		int max_used_count = max_log_per_txt_show * this.log_txt_list.Count;
		int short_log_list_index = 0;
		// Walks log_list from newest to oldest while short_log_list_index counts up from 0, which
		// matches the two lists' opposite orders, and collects the short form of each full-text
		// match.
		for (int i = this.log_list.Count - 1; i >= 0; i--)
		{
			if (this.log_list[i].IndexOf(this.search_str, System.StringComparison.OrdinalIgnoreCase) >= 0)
			{
				this.tmp_logs.Add(this.short_log_list[short_log_list_index]);
				if (this.tmp_logs.Count >= max_used_count)
				{
					break;
				}
			}
			short_log_list_index++;
		}
		this.RefreshLogTxtList(this.tmp_logs);
	}
}
