/*
 * Fragment-combining dialog: it lists formulas from BagFormula, either all of them when
 * tag_item_id is -1, or only those whose requirements include the chosen item's about-id and type.
 * Each formula row shows its target and a grid of required fragments, padded with blank cells to
 * fill whole rows, and enables its button only when every requirement is met. Bag and formula
 * change events run Refresh again while the dialog is open, so counts and buttons follow the bag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(BlockCheckTriggerEventUIMarker))]
public class UIBagItemCombin : MonoSingleton<UIBagItemCombin>
{
	//UI数据================================================================================

	//顶部
	public Text title;

	//等待说明
	public Text notFindText;

	//碎片合成
	[Header("合成公式")]
	public List<UIBagItemCombinFormula> items;

	//运行时数据================================================================================

	//目标碎片
	[Header("目标碎片")]
	public int tag_item_id;
	/// <summary>
	/// Copied from the item in Show, so filtering still works if the item later leaves the bag.
	/// </summary>
	public int tag_item_pmk_aboutid;
	public BagItemType tag_item_pmk_type;

	//引擎事件================================================================================

	protected override void Awake()
	{
		base.Awake();

		MonoSingleton<Bag>.Instance.OnDataChanged += OnBagDataChanged;
		MonoSingleton<BagFormula>.Instance.OnDataChanged += OnBagFormulaDataChanged;
	}

	protected override void OnDestroy()
	{
		if (null != MonoSingleton<Bag>.Instance)
		{
			MonoSingleton<Bag>.Instance.OnDataChanged -= OnBagDataChanged;
		}

		if (null != MonoSingleton<BagFormula>.Instance)
		{
			MonoSingleton<BagFormula>.Instance.OnDataChanged -= OnBagFormulaDataChanged;
		}

		base.OnDestroy();
	}

	private System.Collections.IEnumerator Start()
	{
		yield return null;

		// The dialog is hidden one frame after start rather than at once.
		gameObject.SetActive(false);
	}

	//数据事件================================================================================

	void OnBagDataChanged(BagDataChangedParam param)
	{
		if (gameObject.activeSelf)
		{
			Refresh();
		}
	}

	void OnBagFormulaDataChanged(BagFormulaDataChangedParam param)
	{
		if (gameObject.activeSelf)
		{
			Refresh();
		}
	}

	//逻辑方法================================================================================

	public void Show(int item_id)
	{
		//碎片合成公式
		if (-1 == item_id)
		{
			// In the all-formulas mode the old about-id and type stay set, but Refresh ignores
			// them.
			title.text = "碎片合成";
		}
		//特定碎片合成公式
		else
		{
			var item = MonoSingleton<Bag>.Instance.FindItem(item_id);
			// If the item is not found, the method returns before tag_item_id changes.
			if (null == item)
			{
				// If the item is no longer in the bag, the dialog does not open, and an open one
				// keeps its target.
				return;
			}
			tag_item_pmk_aboutid = item.pmk_aboutid;
			tag_item_pmk_type = item.pmk_type;
			title.text = item.pmk_name;
		}
		tag_item_id = item_id;

		gameObject.SetActive(true);

		Refresh();
	}

	//刷新有关数据
	void Refresh()
	{
		//绑定数据
		List<FormulaData> datas = MonoSingleton<BagFormula>.Instance.datas;

		//碎片合成公式
		if (-1 == tag_item_id)
		{
			notFindText.text = 0 == datas.Count ? "目前暂未开放任何合成公式！" : string.Empty;
		}
		//特定碎片合成公式
		else
		{
			// A formula is kept if any of its requirements matches both the about-id and the type.
			datas = datas.Where((FormulaData d) => {
				return d.sondata.Exists((FormulaSonData s) => {
					return s.id == tag_item_pmk_aboutid && s.af_type == tag_item_pmk_type;
				});
			}).ToList();
			notFindText.text = 0 == datas.Count ? "该道具目前暂未开放任何合成公式！" : string.Empty;
		}

		// The hint shows only when no formula is listed.
		notFindText.gameObject.SetActive(0 == datas.Count);

		//调整显示列表数量
		int index_i = 0;

		int avai_cnt = datas.Count;
		// Same reuse, clone and hide pattern as the bag list.
		int real_cnt = Mathf.Min(items.Count, avai_cnt);

		for (; index_i < real_cnt; index_i++)
		{
			items[index_i].Show(datas[index_i]);
		}
		for (; index_i < avai_cnt; index_i++)
		{
			AddItem().Show(datas[index_i]);
		}
		for (; index_i < items.Count; index_i++)
		{
			items[index_i].Hide();
		}
	}

	//增加列表的内容
	private UIBagItemCombinFormula AddItem()
	{
		// Clones the first formula row, so items must hold at least one row.
		var org_obj = items[0].gameObject;
		var new_obj = GameObject.Instantiate(org_obj);
		new_obj.transform.SetParent(org_obj.transform.parent, false);

		var mono = new_obj.GetComponent<UIBagItemCombinFormula>();
		items.Add(mono);

		return mono;
	}

	//隐藏该对话框
	private void Hide()
	{
		gameObject.SetActive(false);
		// Resets the target to -1, so a later Refresh would list every formula.
		tag_item_id = -1;
	}

	//UI事件================================================================================

	//关闭按钮点击
	public void OnCloseBTClicked()
	{
		Hide();
	}
}

//合成公式================================================================================

public class UIBagItemCombinFormula : MonoBehaviour
{
	//UI数据================================================================================

	//合成目标
	[Header("合成目标")]
	public Text intro;
	public WebPic icon;
	public Text count;
	public Text name;
	public Button ok;

	//碎片列表
	[Header("碎片列表")]
	public GridLayoutGroup grid;
	public List<UIBagItemCombinGrid> items;

	//运行时数据================================================================================

	//运行时
	[Header("运行时")]
	public int formula_id;

	//逻辑方法================================================================================

	public void Show(FormulaData f)
	{
		gameObject.SetActive(true);

		// Stored so the OK button knows which formula to use.
		formula_id = f.id;

		//合成目标
		intro.text = f.afc_info;
		icon.SetPicUrl(f.afc_pic);
		count.text = "合成数量：" + f.afc_counts;
		name.text = f.afc_name;

		//调整显示列表数量
		int index_i = 0;

		//可用的数据长度
		int avai_cnt = f.sondata.Count;

		//真实合计数量
		int real_cnt = Mathf.Min(items.Count, avai_cnt);

		//检视条目是否满足合成的前决提交
		bool check_complete = true;

		//每个数据匹配
		for (; index_i < real_cnt; index_i++)
		{
			//设置表现
			items[index_i].Show(f.sondata[index_i]);

			//所需条件是否满足前决提交
			check_complete = check_complete && items[index_i].toggle.isOn;
		}

		//额外数据
		for (; index_i < avai_cnt; index_i++)
		{
			//设置表现
			AddItem().Show(f.sondata[index_i]);

			//所需条件是否满足前决提交
			check_complete = check_complete && items[index_i].toggle.isOn;
		}

		//剩余的数据
		var t = (RectTransform)grid.transform;
		// Columns per row: every cell but the last needs its spacing. With width 460, cell 100 and
		// spacing 20: 460/120 gives 3, and 460−360=100 is at least one cell, so there are 4
		// columns.
		real_cnt = Mathf.FloorToInt(t.rect.width / (grid.cellSize.x + grid.spacing.x));
		real_cnt += (t.rect.width - real_cnt * (grid.cellSize.x + grid.spacing.x) >= grid.cellSize.x) ? 1 : 0;
		// The count rounds up to whole rows, with at least two rows. With 4 columns, 5
		// requirements give 8 cells (3 blank), and 1 requirement also gives 8 cells.
		real_cnt = Mathf.Max(Mathf.CeilToInt((float)avai_cnt / real_cnt) * real_cnt, 2 * real_cnt);
		// If the count is not positive, only the real requirements are shown, without padding.
		real_cnt = real_cnt > 0 ? real_cnt : avai_cnt;
		for (; index_i < real_cnt; index_i++)
		{
			// Blank cells may go past the cloned rows, so more are added here.
			if (index_i >= items.Count)
			{
				AddItem();
			}

			//空白置灰
			items[index_i].ShowEmpty();
		}
		for (; index_i < items.Count; index_i++)
		{
			items[index_i].Hide();
		}

		//刷新按钮状态
		ok.interactable = check_complete;
	}

	//增加列表的内容
	private UIBagItemCombinGrid AddItem()
	{
		var org_obj = items[0].gameObject;
		var new_obj = GameObject.Instantiate(org_obj);
		new_obj.transform.SetParent(org_obj.transform.parent, false);

		var mono = new_obj.GetComponent<UIBagItemCombinGrid>();
		items.Add(mono);

		return mono;
	}

	//隐藏条目
	public void Hide()
	{
		gameObject.SetActive(false);
		formula_id = -1;
	}

	//UI事件================================================================================

	public void OnOKButtonClicked()
	{
		// A hidden row has formula_id -1, so its button does nothing.
		if (-1 == formula_id)
		{
			return;
		}

		// The result comes back through BagFormula's change event, which refreshes the dialog.
		MonoSingleton<BagFormula>.Instance.UseFormula(formula_id);
	}
}

//碎片数据================================================================================

public class UIBagItemCombinGrid : MonoBehaviour
{
	//UI数据================================================================================

	//屏幕小图
	public WebPic icon;

	//数量达标标记
	public Toggle toggle;

	//需要数量达标/已有数量
	public Text count;

	//碎片名称
	public Text name;

	//逻辑方法================================================================================

	//展示碎片需求
	public void Show(FormulaSonData d)
	{
		gameObject.SetActive(true);

		icon.SetPicUrl(d.af_pic);

		// Counts the bag items matching this requirement's about-id and type.
		int cur_count = MonoSingleton<Bag>.Instance.ItemCountOfAboutIdAndType(d.id, d.af_type);

		// Met when the bag has at least the required amount. For example, 3 owned of 5 needed
		// shows 03/05 in the unmet colors.
		toggle.isOn = cur_count >= d.afcm_counts;
		if (toggle.isOn)
		{
			count.text = string.Format("<color=#0082FFFF>{0:00}</color>/{1:00}", cur_count, d.afcm_counts);
			name.text = string.Format("<color=#0082FFFF>{0}</color>", d.af_name);
		}
		else
		{
			count.text = string.Format("<color=#999999FF>{0:00}</color>/{1:00}", cur_count, d.afcm_counts);
			name.text = string.Format("<color=#7B8083FF>{0}</color>", d.af_name);
		}
	}

	//展示空白条目
	public void ShowEmpty()
	{
		gameObject.SetActive(true);

		// Blank cells clear the icon and show a dash name.
		icon.SetPicUrl(string.Empty);
		toggle.isOn = true;
		count.text = string.Empty;
		name.text = "<color=#7B8083FF>－－－－－</color>";
	}

	//隐藏该条目
	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
