/*
 * Shows exactly six frame items in content, reusing items it already has, instantiating more when
 * fewer than six exist and hiding any extras, and then switches on the first item's toggle.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPlayerSettingFrameList : MonoBehaviour 
{
    public GameObject content;
    public UIPlayerSettingFrameItem prefab;
    public List<UIPlayerSettingFrameItem> items = new List<UIPlayerSettingFrameItem>();

    public void ShowList()
    {
        int index = 0;
        for (int imax = Mathf.Min(items.Count, 6); index < imax; index++)
        {
            items[index].gameObject.SetActive(true);
        }

        // index carries over between loops; with 2 existing items the first loop shows 0–1, this
        // one creates items 2–5, and the last does nothing, while with 8 items only items 6–7 get
        // hidden.
        for (; index < 6; index++)
        {
            UIPlayerSettingFrameItem item = AddItem();
            item.gameObject.SetActive(true);
        }

        for (; index < items.Count; index++)
        {
            items[index].gameObject.SetActive(false);
        }

        // At least six items exist by this point, so items[0] is present.
        items[0].toggle.isOn = true;
    }

    private UIPlayerSettingFrameItem AddItem()
    {
        UIPlayerSettingFrameItem item = Instantiate(prefab);
        item.gameObject.SetActive(true);
        item.gameObject.transform.SetParent(content.transform);
        item.gameObject.transform.localScale = new Vector3(1, 1, 1);
        item.gameObject.transform.localRotation = Quaternion.identity;
        item.gameObject.transform.localPosition = new Vector3(item.gameObject.transform.localPosition.x, item.gameObject.transform.localPosition.y, 0);

        items.Add(item);
        return item;
    }
}
