/*
 * Ties one scene object to the shared XMLYPlayer. Init stores the list id this object owns, and
 * Play, Pause and Stop reach the player only while an id is stored. The player's end-of-play event
 * is re-raised as OnPlayEnd only when the list that ended is this object's. It subscribes in Start
 * and unsubscribes in OnDestroy.
 */
using UnityEngine;
using PrileLin_ForLibs.MainLib;
using UnityEngine.Events;

/*
==============================================================================
名称：XMLYPlayerHelper
描述：
	一个用于模块之间通信的工具类
	对于XMLYPlayer动态添加的情况，可添加OnPlayEnd用于通知上层
==============================================================================
*/
public class XMLYPlayerHelper : MonoBehaviour
{
	#region 暴露字段
	public UnityEvent OnPlayEnd;

	#endregion

	#region 运行时
	[Header("运行时")]
	public string id_list;
	#endregion

	#region 生命周期函数
	void Start()
	{
		MonoSingleton<XMLYPlayer>.Instance.OnPlayEnd.AddListener(OnXMLYPlayEnd);
	}

	void OnDestroy()
	{ 
		if (null != MonoSingleton<XMLYPlayer>.Instance)
		{
			MonoSingleton<XMLYPlayer>.Instance.OnPlayEnd.RemoveListener(OnXMLYPlayEnd);
		}
	}
	#endregion

	#region 回调函数
	private void OnXMLYPlayEnd( XMLYPlayer player, string id_list )
	{
		UILog.Info(nameof(XMLYPlayerHelper), nameof(OnXMLYPlayEnd), "cur-id_list", this.id_list, "stop-id_list", id_list);

		// An object with no id never reacts, even to an end event for an empty id.
		if (string.IsNullOrEmpty(this.id_list)) { return; }

		if (this.id_list == id_list && null != this.OnPlayEnd)
		{
			OnPlayEnd.Invoke();
		}
	}
	#endregion

    #region 接口函数
	public void Init(string id_list)
    {
		UILog.Info(nameof(XMLYPlayerHelper), nameof(Init), nameof(id_list), id_list);

		this.id_list = id_list;
	}
    
	public void Play()
    {
		UILog.Info(nameof(XMLYPlayerHelper), nameof(Play), "cur-id_list", id_list);

		if (string.IsNullOrEmpty(id_list)) { return; }

		MonoSingleton<XMLYPlayer>.Instance.Play(id_list);
	}
     
	public void Pause()
    {
		UILog.Info(nameof(XMLYPlayerHelper), nameof(Pause), "cur-id_list", id_list);

		if (string.IsNullOrEmpty(id_list)) { return; }

		// Pauses the shared player, whatever list it is playing.
		MonoSingleton<XMLYPlayer>.Instance.Pause();
	}
     
	public void Stop()
    {
		UILog.Info(nameof(XMLYPlayerHelper), nameof(Stop), "cur-id_list", id_list);

		if (string.IsNullOrEmpty(id_list)) { return; }

		MonoSingleton<XMLYPlayer>.Instance.Stop();
		// Clearing the id means a later end event for this list no longer raises OnPlayEnd.
		this.id_list = string.Empty;
	}
    
	public bool IsPlaying()
    {
		// Reports the shared player's state, not whether this object's list is the one playing.
		return MonoSingleton<XMLYPlayer>.Instance.IsPlaying();
	}
    #endregion
}
