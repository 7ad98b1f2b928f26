/*
 * Uploads a new avatar for the current player, keeps the returned address in data and raises a
 * change event on success.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlayerHeadIconData
{
    public string ariconUrl;//图标地址
}

public class PlayerHeadIconDataChangedParam : DataChangedParam
{
}

/// <summary>
/// The player's own avatar picture: UploadPlayerHeadIcon sends a PNG to the server, which keeps
/// it and answers with its address.
/// </summary>
public class PlayerHeadIcon : DataManager<PlayerHeadIcon, PlayerHeadIconDataChangedParam>
{
    public PlayerHeadIconData data;

    protected override void Awake()
    {
        base.Awake();
        data = new PlayerHeadIconData();
    }

    public Coroutine UploadPlayerHeadIcon(byte[] png_bytes)
    {
        return StartCoroutine(RunUploadPlayerHeadIcon(png_bytes));
    }

    IEnumerator RunUploadPlayerHeadIcon(byte[] png_bytes)
    {
        var api = new WaitWebAPI("UploadHeadIcon", Constants.api_uploadheadicon);
        // user_id is read when UploadPlayerHeadIcon is called, since a coroutine runs up to its
        // first yield inside StartCoroutine.
        api.AddField("userid", Player.Instance.user_id);
        // Base64 turns every three bytes into four characters, so a 3000-byte PNG becomes a
        // 4000-character field.
        api.AddField("pic", Convert.ToBase64String(png_bytes));
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        App.ShowHideNetLoading(true);
        yield return api.Start();
        App.ShowHideNetLoading(false);

        if (!api.success)
        {
            App.PopOK("上传头像出错：" + api.error);
        }
        else if (1000 != api.code)
        {
            App.PopOK(api.msg);
        }
        else
        {
            // A reply without ariconUrl stores an empty address.
            data.ariconUrl = api.data.GetString("ariconUrl", string.Empty);
            App.PopTip("上传成功");
            TriggerDataChanged(new PlayerHeadIconDataChangedParam());
        }
    }
}
