/*
 * Plain data holders: an announcement record and an empty change-notification parameter.
 */
using UnityEngine;
using LitJson;

public class AnnouncementData
{
    public int id;                   // 公告ID
    public string a_pic;         // 弹窗图url
}

public class AnnouncementDataChangedParam : DataChangedParam
{
  
}
