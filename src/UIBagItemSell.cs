/*
 * Quantity picker shared by selling and exchanging. A slider, a text field and the minus, plus and
 * all buttons all stay in step on sell_count, which is kept between 1 and the maximum.
 * is_manual_slide and is_manual_input are cleared while the code writes the slider or the field,
 * so the change events this causes are ignored. Exchange mode passes price -1 and hides the gold
 * line. Closing calls either ok with the count or cancel, then drops both.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIBagItemSell : MonoSingleton<UIBagItemSell>
{
	//UI数据================================================================================

	//专项
	public WebPic icon;
	public Text title;
	public Slider slider;
	public InputField input;
	public Text total_count;
	public GameObject sell_gold;
	public Text total_gold;
	public Text take_all_text;

	//运行时数据================================================================================

	//运行时
	[Header("运行时")]
	public bool is_manual_slide;
	public bool is_manual_input;

	//销售总量
	public int sell_count;
	public int sell_price;

	//回调事件
	Action<int> ok;
	Action cancel;

	//引擎事件================================================================================

	private void Start()
	{
		gameObject.SetActive(false);
	}

	//逻辑方法================================================================================

	public void Show4ItemSell(string icon, string title, int price, int total_count, Action<int> ok, Action cancel)
	{
		Show(icon, title, price, total_count, ok, cancel);
		sell_gold.SetActive(true);
		// Called again after sell_gold is turned on, because the call inside Show skips the update
		// if sell_gold was hidden.
		UpdateTotalGold();
		take_all_text.text = "全部出售";
	}

	public void Show4ItemExchange(string icon, string title, int total_count, Action<int> ok, Action cancel)
	{
		Show(icon, title, -1, total_count, ok, cancel);
		sell_gold.SetActive(false);
		take_all_text.text = "全部兑换";
	}

	void Show(string icon, string title, int price, int total_count, Action<int> ok, Action cancel)
	{
		gameObject.SetActive(true);

		this.icon.SetPicUrl(icon);
		this.title.text = title;

		sell_count = 1;
		sell_price = price;
		// A total of zero still gives a maximum of 1, so the slider has a range.
		total_count = Mathf.Max(1, total_count);

		// The flags are off while the starting values are written, so the change handlers do not
		// run.
		is_manual_slide = false;
		is_manual_input = false;
		// The slider can reach 0, but OnSliderValueChanged pushes it back to 1.
		slider.minValue = 0;
		slider.maxValue = total_count;
		slider.value = 1;
		input.text = "1";
		is_manual_slide = true;
		is_manual_input = true;

		this.total_count.text = "/ " + total_count;
		UpdateTotalGold();

		this.ok = ok;
		this.cancel = cancel;
	}

	void UpdateTotalGold()
	{
		if (sell_gold.activeSelf)
		{
			// For example, 3 items at price 20 show 60.
			total_gold.text = (sell_count * sell_price).ToString();
		}
	}

	//UI事件================================================================================

	public void OnCloseButtonClick()
	{
		Exit(false);
	}

	void Exit(bool yes)
	{
		// The dialog is hidden before the callback runs. The callbacks are cleared afterwards, so
		// a second Exit calls nothing.
		gameObject.SetActive(false);
		if (yes)
		{
			if (null != ok)
			{
				ok(sell_count);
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

	//点击减少出售数量
	public void OnDecreaseButtonClicked()
	{
		if (sell_count <= 1)
		{
			return;
		}

		sell_count -= 1;
		SetSliderValue(sell_count);
		SetInputValue(sell_count);
		UpdateTotalGold();
	}

	//点击增加出售数量
	public void OnIncreaseButtonClicked()
	{
		// Stops at slider.maxValue, the item's total count.
		if (sell_count >= slider.maxValue)
		{
			return;
		}

		sell_count += 1;
		SetSliderValue(sell_count);
		SetInputValue(sell_count);
		UpdateTotalGold();
	}

	//修改滑动条数值
	void SetSliderValue(int value)
	{
		is_manual_slide = false;
		slider.value = value;
		is_manual_slide = true;
	}

	//修改文本框数值
	void SetInputValue(int value)
	{
		is_manual_input = false;
		input.text = value.ToString();
		is_manual_input = true;
	}

	//拖动执行滑动条
	public void OnSliderValueChanged(float value)
	{
		if (!is_manual_slide) return;

		// The cast drops the fraction; a value of 0 is raised to 1 and written back to the slider.
		int decimal_part = (int)value;
		sell_count = Mathf.Max(1, decimal_part);
		if (decimal_part == 0)
		{
			SetSliderValue(sell_count);
		}

		SetInputValue(sell_count);
		UpdateTotalGold();
	}

	//修改文本框数值
	public void OnInputValueChanged(string value)
	{
		if (!is_manual_input) return;

		// Empty or unreadable text (a lone minus, a number past int) reads as 0, is clamped to 1 and
		// written back. Typing 50 with a maximum of 12 gives 12.
		int int_val = int.TryParse(value, out int v) ? v : 0;
		// An unchanged value returns early, which also ends the echo from writing the field back.
		if (sell_count == int_val) return;

		sell_count = (int)Mathf.Clamp(int_val, 1, slider.maxValue);
		if (sell_count != int_val)
		{
			SetInputValue(sell_count);
		}

		SetSliderValue(sell_count);
		UpdateTotalGold();
	}

	//点击确认全部兑换
	public void OnTakelAllButtonClicked()
	{
		// Jumps to the maximum; it does nothing if the count is already there.
		if (sell_count < slider.maxValue)
		{
			sell_count = (int)slider.maxValue;
			SetSliderValue(sell_count);
			SetInputValue(sell_count);
			UpdateTotalGold();
		}
	}

	//点击确认兑换,以及确认出售
	public void OnOKButtonClicked()
	{
		//输入框设为空时
		if (string.IsNullOrEmpty(input.text))
		{
			// Empty text keeps the dialog open.
			return;
		}
		Exit(true);
	}

	//点击取消兑换,以及取消出售
	public void OnCancelButtonClicked()
	{
		Exit(false);
	}
}
