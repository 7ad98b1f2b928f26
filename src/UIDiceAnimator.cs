/*
 * Spins dice faces on several UI Images at once, one coroutine per image, and can then show a
 * fixed face. anim_img and anim_cor are parallel lists whose entries at index i belong together,
 * so Stop removes both at one index. Awake creates both lists, replacing any Inspector contents,
 * so Run and Stop depend on it having run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 骰子转圈动画
/// </summary>
public class UIDiceAnimator : MonoSingleton<UIDiceAnimator>
{
    /// <summary>
    /// 骰子转圈动画帧
    /// </summary>
    [Header("动画帧")]
    public List<Sprite> anim_spr = null;

    /// <summary>
    /// 骰子点数帧
    /// </summary>
    [Header("点数帧")]
    public List<Sprite> result_spr = null;

    /// <summary>
    /// 帧率
    /// </summary>
    [Header("帧率")]
    public float fps = 10;

    /// <summary>
    /// 正在动画的图片
    /// </summary>
    [Header("运行时")]
    public List<Image> anim_img = null;

    /// <summary>
    /// 协程引用
    /// </summary>
    List<Coroutine> anim_cor = null;

    #region 基本

    protected override void Awake()
    {
        base.Awake();

        anim_img = new List<Image>();
        anim_cor = new List<Coroutine>();
    }

    #endregion

    #region 动画

    /// <summary>
    /// 向指定UI图片添加动画
    /// </summary>
    /// <param name="img">目标</param>
    /// <param name="random_start">是否从随机一帧开始</param>
    public void Run(Image img, bool random_start)
    {
        var i = this.anim_img.IndexOf(img);
        // A second Run on an image that is already spinning does nothing, so its random_start is
        // ignored.
        if (i == -1)
        {
            this.anim_img.Add(img);
            this.anim_cor.Add(StartCoroutine(RunAnim(img, random_start)));
        }
    }

    IEnumerator RunAnim(Image img, bool random_start)
    {
        // Random.Range on ints excludes the max, so the start is 0 to Count-1; with an empty list
        // the range is [0,1) and the start is 0.
        var index = random_start ? Random.Range(0, Mathf.Max(1, this.anim_spr.Count)) : 0;
        for (; ; )
        {
            if (index < this.anim_spr.Count)
            {
                img.sprite = this.anim_spr[index];
            }
            // An fps below 1 is treated as 1, so each frame waits at most 1 s; fps 10 waits 0.1 s.
            yield return new WaitForSeconds(1.0f / Mathf.Max(1f, this.fps));
            // Wraps around, e.g. with 6 frames index 5 becomes 0.
            index = (index + 1) % Mathf.Max(1, this.anim_spr.Count);
        }
    }

    /// <summary>
    /// 停止动画
    /// </summary>
    /// <param name="img">目标</param>
    public void Stop(Image img)
    {
        var i = this.anim_img.IndexOf(img);
        if (i == -1)
        {
            return;
        }
        this.anim_img.RemoveAt(i);
        StopCoroutine(this.anim_cor[i]);
        this.anim_cor.RemoveAt(i);
    }

    /// <summary>
    /// 指定UI图片设置骰子点数
    /// </summary>
    /// <param name="img">目标</param>
    /// <param name="point">点数</param>
    public void SetPoint(Image img, int point)
    {
        // point is 1-based, so point 6 shows result_spr[5]; an out-of-range point leaves the
        // sprite as it is.
        if (point >= 1 && point <= this.result_spr.Count)
        {
            img.sprite = this.result_spr[point - 1];
        }
    }
    #endregion
}
