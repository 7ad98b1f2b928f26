/*
 * Holds the AR picture entries and their prize and display-image lists. ARPic keeps each entry
 * twice: in a list that keeps add order for enumeration, and in a dictionary keyed by Id for
 * lookup. Both are filled through AddARPic and emptied together by ReSet, so they stay in step.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class UIShowImage
{
    public int Id;
    public string Url;

    public string WX_Appid;
    public string WX_Path;
    public string Ali_Appid;
    public string Ali_Path;
}

public class ARPrize : PrizeItem
{
    /// <summary>
    /// 商家名
    /// </summary>
    public string app_name;
    /// <summary>
    /// 兑换类型
    /// </summary>
    public string app_type;
    /// <summary>
    /// 图标
    /// </summary>
    public string app_pic;
    /// <summary>
    /// 细则
    /// </summary>
    public string app_info;
    /// <summary>
    /// 名额
    /// </summary>
    public string app_quantity;

    public string icon { get { return app_pic; } }

    public string name { get { return app_name; } }

    /// <summary>
    /// int.Parse throws FormatException if app_quantity is not a plain integer, and
    /// ArgumentNullException if it is null.
    /// </summary>
    public int count { get { return int.Parse(app_quantity); } }
}

[Serializable]
public class ARPictureData
{
	public int Id;
    string _url;
	public string Url 
	{ 
        get { return _url; } 
        // Each assignment also recomputes url_hash_code, so the hash always matches the current
        // Url.
        set
        {
            _url = value;
            url_hash_code = _url.GetHashCode();
        } 
	}
    public int url_hash_code;

    public List<UIShowImage> ShowImages;
    public List<ARPrize> Prizes;

    /// <summary>
    /// Drops only the downloaded lists; Id, Url and the hash are kept.
    /// </summary>
    public void ClearCacheData()
    {
        ShowImages = null;
        Prizes = null;
    }
}

public class ARPic : DataManager<ARPic,DataChangedParam>
{
    List<ARPictureData> datas = new List<ARPictureData>();
    Dictionary<int, ARPictureData> dict = new Dictionary<int, ARPictureData>();

    public bool DownLoadARPicSuccess { get; set; }


    public void ReSet()
    {
        datas.Clear();
        dict.Clear();
        DownLoadARPicSuccess = false;
    }

    /// <summary>
    /// Ids must be unique: a repeated Id makes Dictionary.Add throw after the entry is already in
    /// datas.
    /// </summary>
    public void AddARPic(ARPictureData data)
    {
        datas.Add(data);
        dict.Add(data.Id, data);
    }

    /// <summary>
    /// Returns the live list, so changes made by callers show up in the manager.
    /// </summary>
    public List<ARPictureData> GetARPicDataList()
    {
        return datas;
    }

    public ARPictureData GetARPicData(int Id)
    {
        // Returns null for an unknown Id instead of throwing.
        if(dict.ContainsKey(Id))
            return dict[Id];
        return null;
    }
}
