/*
 * One row in the bag list: it shows an item's icon, its count and style sprites, and turns clicks
 * into selection changes on UIBag.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBagItem : MonoBehaviour
{
	//UI数据================================================================================

	//本体
	public Toggle toggle;
	public Image background;
	public Image checkmark;

	//专项
	public WebPic icon;
	public Text count;

	//运行时数据================================================================================

	//运行时
	[Header("运行时")]
	public int item_id;

	//逻辑方法================================================================================

	public void Show(BagItem d)
	{
		gameObject.SetActive(true);

		item_id = d.id;

		icon.SetPicUrl(d.pmk_pic);
		// The count is padded to at least two digits: 7 shows as 07, and 123 stays 123.
		count.text = d.pmk_counts.ToString("00");

		// An unmatched style keeps whatever sprites the reused row had before.
		if (d.pmk_uistyle == ItemUIStyle.A)
		{
			background.sprite = MonoSingleton<UIStore>.Instance.a;
			checkmark.sprite = MonoSingleton<UIStore>.Instance.a_h;
		}
		else if (d.pmk_uistyle == ItemUIStyle.P)
		{
			background.sprite = MonoSingleton<UIStore>.Instance.p;
			checkmark.sprite = MonoSingleton<UIStore>.Instance.p_h;
		}
		else if (d.pmk_uistyle == ItemUIStyle.R)
		{
			background.sprite = MonoSingleton<UIStore>.Instance.r;
			checkmark.sprite = MonoSingleton<UIStore>.Instance.r_h;
		}

		//初始化选中状态
		SetToggle(false, false);
	}

	//隐藏该条目
	public void Hide()
	{
		gameObject.SetActive(false);
		// -1 marks a row that holds no item.
		item_id = -1;
	}

	//选中或取消选中条目
	public void SetToggle(bool value, bool manual)
	{
		// UIBag is told only when the state really changes. Calls from UIBag pass manual false so
		// they do not come back to it.
		if (toggle.isOn != value)
		{
			toggle.isOn = value;

			if (manual)
			{
				// Sends the new state, so a second click on a selected row deselects it.
				MonoSingleton<UIBag>.Instance.ManualSelectItem(item_id, toggle.isOn);
			}
		}
	}

	//UI事件================================================================================

	//条目点击
	public void OnClicked()
	{
		SetToggle(!toggle.isOn, true);
	}
}
