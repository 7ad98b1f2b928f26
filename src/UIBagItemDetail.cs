/*
 * Popup for one bag item: it starts hidden, Show activates it and puts the item's a_special text
 * in its label, and either button hides it again.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class UIBagItemDetail : MonoSingleton<UIBagItemDetail>
{
    public Text text;
    // Start is called before the first frame update
    void Start()
    {
        gameObject.SetActive(false);
    }

    public void Show(BagItem item)
    {
        gameObject.SetActive(true);
        text.text = item.a_special;
    }

    public void onOKButtonClick()
    {
        gameObject.SetActive(false);
    }
    public void onCloseClick()
    {
        gameObject.SetActive(false);
    }

}
