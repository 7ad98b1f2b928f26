using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One prize row of the prize popup.
/// </summary>
public class UIPopPrizeItem : MonoBehaviour
{
    public WebPic pic;
    public Text text;

    public void Show(PrizeItem prize)
    {
        pic.SetPicUrl(prize.icon);
        text.text = prize.name + Constants.space_x_space + prize.count;
    }
}
