/*
 * Keeps a rolling row of at most four merchant items under grid. AddItem ignores a picture id that
 * is already shown, evicts the oldest item when four are held, and then instantiates, parents and
 * initialises a new item.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UICacheMerchantList : MonoBehaviour
{
    public UICacheMerchantListItem prefab;
    public GameObject grid;

    public Queue<UICacheMerchantListItem> uiItemList = new Queue<UICacheMerchantListItem>();

    public UICacheMerchantListItem AddItem(int picture_id)
    {
        UICacheMerchantListItem[] items = uiItemList.ToArray();
        for (int i = 0; i < items.Length; i++)
        {
            if (items[i].m_picture_id == picture_id)
            {
                // A duplicate id yields null, so callers must check the result before using it.
                return null;
            }
        }

        RemoveItem();

        UICacheMerchantListItem item = Instantiate(prefab);
        item.gameObject.transform.SetParent(grid.transform);
        item.gameObject.transform.localScale = new Vector3(1, 1, 1);
        item.gameObject.transform.localRotation = Quaternion.identity;
        item.gameObject.transform.localPosition = new Vector3(item.gameObject.transform.localPosition.x, item.gameObject.transform.localPosition.y, 0);

        item.Init(picture_id);

        uiItemList.Enqueue(item);
        return item;
    }

    private void RemoveItem()
    {
        // Eviction fires only when exactly four are queued, and queue order makes the earliest
        // added item the one destroyed; with ids 1, 2, 3 and 4 held, adding 5 destroys 1.
        if (uiItemList.Count == 4)
        {
            UICacheMerchantListItem item = uiItemList.Dequeue();
            Destroy(item.gameObject);
        }
    }
}
