/*
 * Text-entry dialog for using an item: it shows an icon and title and pre-fills the field.
 * Confirming passes the typed text to ok; closing or cancelling calls cancel. Each Show replaces
 * both callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIBagItemUse : MonoSingleton<UIBagItemUse>
{
	//UI数据================================================================================

	//专项
	public WebPic icon;
	public Text title;
	public InputField input;

	//回调事件
	Action<string> ok;
	Action cancel;

	//引擎事件================================================================================

	private void Start()
	{
		gameObject.SetActive(false);
	}

	//逻辑方法================================================================================

	public void Show(string icon, string title, string def_text, Action<string> ok, Action cancel)
	{
		gameObject.SetActive(true);

		this.icon.SetPicUrl(icon);
		this.title.text = title;
		input.text = def_text;

		this.ok = ok;
		this.cancel = cancel;
	}

	//UI事件================================================================================

	public void OnCloseButtonClick()
	{
		Exit(false);
	}

	void Exit(bool yes)
	{
		// Hidden first, then one callback runs, then both are cleared so a repeated Exit calls
		// nothing.
		gameObject.SetActive(false);
		if (yes)
		{
			if (null != ok)
			{
				// The text is passed exactly as typed, with no trimming or checks.
				ok(input.text);
			}
		}
		else
		{
			if (null != cancel)
			{
				cancel();
			}
		}
		ok = null;
		cancel = null;
	}

	//点击确认消费
	public void OnOKButtonClicked()
	{
		//输入框设为空时
		if (string.IsNullOrEmpty(input.text))
		{
			// An empty field keeps the dialog open, and no callback runs.
			return;
		}

		Exit(true);
	}

	//点击取消消费
	public void OnCancelButtonClicked()
	{
		Exit(false);
	}
}
