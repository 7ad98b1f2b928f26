using System;
using Random = UnityEngine.Random;
using UnityEngine;
using LitJson;


/// <summary>
/// One exchange recipe: pay af_count of item af_id to get gaf_count of item gaf_id, at most
/// afc_groupcount times per user.
/// </summary>
public class ExchangeFormula
{
	public int id;					// 公式id编号
	public int afc_groupcount;		// 公式兑换次数限制
	public int already_count;		// 当前用户已兑换次数
	public int af_id;				// 消耗道具ID
	public BagItemType af_type;		// 消耗道具类型
	public string af_name;			// 消耗道具名称
	public string af_pic;			// 消耗道具图片
	public int af_count;			// 消耗数量（数量相同时，随机选择公式中其中一个）
	public int gaf_id;				// 兑得道具ID
	public string gaf_name;			// 兑得道具名称
	public string gaf_pic;			// 兑得道具图片
	public int gaf_count;			// 兑得数量
}
