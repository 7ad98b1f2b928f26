/*
 * Scrolls a text leftward through its container and wraps it around, but only while the text is
 * wider than the container.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 奖励滚动的字幕
/// </summary>
public class UIEventPrizeScrollText : MonoBehaviour
{
    /// <summary>
    /// 容器
    /// </summary>
    public RectTransform container;

    /// <summary>
    /// 文本
    /// </summary>
    public Text text;

    /// <summary>
    /// 速度
    /// </summary>
    public float speed;

    void Update()
    {
        if (this.text.rectTransform.rect.width > this.container.rect.width)
        {
            var pos = this.text.rectTransform.localPosition;
            // Taking d = container width minus x as the distance travelled, d grows by speed*dt
            // modulo text width plus container width, e.g. container 100, text 300, x 0: d goes
            // 100 to 110 and x to -10; d wraps at 400, putting x back at 100.
            pos.x = this.container.rect.width - ((this.container.rect.width - pos.x + this.speed * Time.deltaTime) % (this.text.rectTransform.rect.width + this.container.rect.width));
            this.text.rectTransform.localPosition = pos;
        }
    }

    /// <summary>
    /// 重置字幕
    /// </summary>
    /// <param name="text">字幕内容</param>
    public void ReSet(string text)
    {
        this.text.rectTransform.localPosition = Vector3.zero;
        this.text.text = text;
    }
}
