/*
 * Declares an empty DataChangedParam subtype used as a change signal. The attributes on it record
 * the request fields and response shape of an activity-state lookup.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using static AMapLocationHelper;

/// <summary>
/// The class itself carries no data. Listeners receive an instance purely as a notice that the
/// activity state changed.
/// </summary>
[Api("GetCurActivityState")]
    [UserHandle]
    [ApiField("customerid, Int"), ApiField("activeid, String"), ApiField("latitude, Float"), ApiField("longitude, Float"), ApiField("timestamp, Int"), ApiField("sign, String")]
    [Comment("获取活动参加状态")]
    [Data(">")]
    [ApiResponseField("resultcode, String", "返回码, 1000:OK")]
    [ApiResponseField("msg,", "错误提示")]
    [ApiResponseField("data, Object[]")]
    [ApiResponseField("data[][].Id, String", "活动Id")]
    [ApiResponseField("data[][].Title, String", "活动名称")]
    [ApiResponseField("data[][].StartTime, String", "活动开始时间")]
    [ApiResponseField("data[][].EndTime, String", "活动结束时间")]
    [ApiResponseField("data[][].joinactivestate, Int", "参加状态，1:已参加, 2:未参加, 3:参加完成")]
    [ApiResponseField("data[][].receivereward, Int", "可领积分")]
public class CurActivityChangedParam : DataChangedParam
{

}
