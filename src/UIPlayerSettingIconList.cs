/*
 * Builds a grid of nine player icon items, each holding a toggle and an image. ShowList reuses
 * items already in the list, instantiates more until nine exist, hides any beyond nine and
 * switches on the first toggle. AddItem appends every new item to items, so later ShowList calls
 * reuse it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIPlayerSettingIconItem : MonoBehaviour
{
    public Toggle toggle;
    public Image icon;
   
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnValueChanged()
    {

    }
}


public class UIPlayerSettingIconList : MonoBehaviour
{
    public GameObject content;
    public UIPlayerSettingIconItem prefab;
    public List<UIPlayerSettingIconItem> items = new List<UIPlayerSettingIconItem>();

    public void ShowList()
    {
        int index = 0;
        for (int imax  = Mathf.Min(items.Count, 9); index < imax; index++)
        {
            items[index].gameObject.SetActive(true);
        }

        // index continues from the previous loop; with 4 existing items this creates items 4–8,
        // and with 12 nothing is created and items 9–11 are hidden by the next loop.
        for (; index < 9; index++)
        {
            UIPlayerSettingIconItem item = AddItem();
            item.gameObject.SetActive(true);
        }

        for (; index < items.Count; index++)
        {
            items[index].gameObject.SetActive(false);
        }

        // Nine items always exist by here, so index 0 is present.
        items[0].toggle.isOn = true;
    }

    private UIPlayerSettingIconItem AddItem()
    {
        UIPlayerSettingIconItem item = Instantiate(prefab);
        item.gameObject.SetActive(true);
        item.gameObject.transform.SetParent(content.transform);
        item.gameObject.transform.localScale = new Vector3(1, 1, 1);
        item.gameObject.transform.localRotation = Quaternion.identity;
        // Only z is reset after parenting, so the item keeps its x and y and sits on the content
        // plane.
        item.gameObject.transform.localPosition = new Vector3(item.gameObject.transform.localPosition.x, item.gameObject.transform.localPosition.y, 0);

        items.Add(item);
        return item;
    }
}
