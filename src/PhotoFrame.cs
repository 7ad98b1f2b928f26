/*
 * Loads the list of photo frame pictures and turns a cached picture into a sprite. GetPhotoFrame
 * fetches ids and picture URLs from the advertisement endpoint into datas. CreateSprite later
 * finds the downloaded texture in the WebPicCacher cache and builds the sprite from the size,
 * pivot and border settings on the PhotoFrame singleton.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PhotoFrameData
{
    public int id;
    public string a_pic;
    public Sprite sprite;

    public void CreateSprite()
    {
        // The cache is keyed by the hash of the URL; when the texture is not there, sprite keeps
        // its previous value, which is null on a fresh entry.
        var tex = MonoSingleton<WebPicCacher>.Instance.GetTexture(a_pic.GetHashCode());
        if (null == tex)
        {
            return;
        }

        //尺寸小于该尺寸的图片，不进行九宫拉伸处理，因为会报错，且也无需处理
        if (tex.width < MonoSingleton<PhotoFrame>.Instance.frame_size.x || tex.height < MonoSingleton<PhotoFrame>.Instance.frame_size.y)
        {
            UILog.Log("遇到大小不符合标准的相框", tex.width, tex.height, id, a_pic);

            sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                        MonoSingleton<PhotoFrame>.Instance.sprite_pivot);

            return;
        }

        // Pictures at least frame_size get a nine-slice sprite at 100 pixels per unit, a full-rect
        // mesh and sprite_border; with the defaults a 1334x750 picture lands here, while a
        // 1333x750 one took the plain branch above.
        sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                MonoSingleton<PhotoFrame>.Instance.sprite_pivot, 100, 0, SpriteMeshType.FullRect,
                MonoSingleton<PhotoFrame>.Instance.sprite_border, false);
    }
}

public class PhotoFrameDataChangedParam : DataChangedParam
{
}

public class PhotoFrame : DataManager<PhotoFrame, PhotoFrameDataChangedParam>
{
    public Vector2 frame_size = new Vector2(1334, 750);

    public Vector2 sprite_pivot = new Vector2(0.5f, 0.5f);

    [Tooltip("The border sizes of the sprite (X=left, Y=bottom, Z=right, W=top)")]
    public Vector4 sprite_border = new Vector4(320, 320, 320, 320);

    public List<PhotoFrameData> datas;

    public bool GetPhotoFrameSuccessOnce { get; private set; }

    public bool GetPhotoFrameSuccess { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        ReSet();
    }

    public void ReSet()
    {
        GetPhotoFrameSuccessOnce = false;
        GetPhotoFrameSuccess = false;
        datas = new List<PhotoFrameData>();
    }

    //获取相框列表
    
    public Coroutine GetPhotoFrame(bool pop_error)
    {
        return StartCoroutine(RunGetPhotoFrame(pop_error));
    }

    System.Collections.IEnumerator RunGetPhotoFrame(bool pop_error)
    {
        GetPhotoFrameSuccess = false;

        // Frames come from the advertisement API, selected by the loc field.
        var api = new WaitWebAPI("GetPhotoFrame", Constants.api_getadvertisement, true);
        api.AddField("loc", "arpictureframe");
        api.AddFieldTimeStamp();
        api.AddFieldSign();

        yield return api.Start();

        if (api.success)
        {
            // A missing a_pic becomes an empty string. No change event is raised in this method,
            // so the new list shows only once the coroutine returned by GetPhotoFrame has ended.
            if (1000 == api.code)
            {
                datas.Clear();
                api.data.ForEach(childjsd =>
                {
                    var ad = new PhotoFrameData();
                    ad.id = childjsd["id"].AsInt();
                    ad.a_pic = childjsd.GetString("a_pic", string.Empty);
                    datas.Add(ad);
                });

                UILog.Log("获取拍照相框数据成功", api.data.Count, datas.Count);

                GetPhotoFrameSuccessOnce = true;

                GetPhotoFrameSuccess = true;
            }
            else
            {
                UILog.Log("获取拍照相框数据失败", api.msg, api.code);

                GetPhotoFrameSuccessOnce = true;

                GetPhotoFrameSuccess = true;
            }
        }
        else
        {
            UILog.Log("获取拍照相框数据出错", api.error);

            if (pop_error)
            {
                App.PopOK("获取拍照相框出错：" + api.error);
            }
        }
    }

    void DebugTestPhotoFrame()
    {
        // Replaces datas with eight entries, ids 0 to 7, whose picture URLs are built from the
        // index.
        datas = Enumerable.Range(0, 8).Select(idx => new PhotoFrameData { id = idx, a_pic = string.Format("http://203.0.113.10:8888/pictest/frame/{0}.png", idx) }).ToList();
    }
}
