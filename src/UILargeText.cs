/*
 * Shows text inside a fixed area. When the text overflows, it shrinks the text area to reveal a
 * click strip, and OnClicked then opens the full text in a popup. The overflow is measured a
 * couple of frames after SetText, while the text is kept transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILargeText : MonoBehaviour {

    public RectTransform area;
    public RectTransform text_area;
    public Text text;
    public RectTransform click;

    [Header("运行时")]
    public int update_height_delay;

    void Update()
    {
        // SetText sets the delay to 2, so the text stays transparent until the second Update, when
        // its laid-out height is read.
        if(this.update_height_delay > 0)
        {
            this.update_height_delay = this.update_height_delay - 1;
            if (0 == this.update_height_delay)
            {
                // Text more than 5 units taller than the area counts as overflow, and the bottom
                // offset is then set to the height of the click strip.
                if(this.text.rectTransform.rect.height > this.area.rect.height + 5)
                {
                    this.text_area.offsetMin = Vector2.up * this.click.rect.height;
                    this.click.gameObject.SetActive(true);
                }
                //两帧前set了字符，此帧取回text组件高度值
                Color c = this.text.color;
                c.a = 1;
                this.text.color = c;
            }
        }
    }

    public void SetText(string text)
    {
        this.text_area.offsetMin = Vector2.zero;
        this.text.text = text;
        Color c = this.text.color;
        if (string.IsNullOrEmpty(text))
        {
            c.a = 1;
            this.text.color = c;
            this.click.gameObject.SetActive(false);
            // Empty text skips the height check and stays visible at once.
            this.update_height_delay = 0;
        }
        else
        {
            c.a = 0;
            this.text.color = c;
            this.click.gameObject.SetActive(false);
            this.update_height_delay = 2;
        }
    }

    public void OnClicked()
    {
        if (this.click.gameObject.activeSelf)
        {
            MonoSingleton<UIPopText>.Instance.Show(this.text.text, null);
        }
    }
}
