/*
 * Defines event payloads and a label that reports loading progress for target images. count is
 * treated as the number of items still remaining out of allin, and the percentage is shown. The
 * label starts hidden, shows itself on each UpdateUILoadTarget event and hides one second after
 * count reaches zero.
 */
using System;
using UnityEngine;
using System.Collections;

public class UIMerchantArgs : EventArgs
{
    public int picture_id;
    public UIMerchantArgs(int _picture_id)
    {
        picture_id = _picture_id;
    }
}

public class UICacheMerchantArgs : EventArgs
{
    public int picture_id;
    public UICacheMerchantArgs(int _picture_id)
    {
        picture_id = _picture_id;
    }
}


public class UIUpdateLoadTargetArgs : EventArgs
{
    public int count;
    public int allin;
    public UIUpdateLoadTargetArgs(int _count, int _allin)
    {
        count = _count;
        allin = _allin;
    }
}

public class UIUpdateLoadTarget : MonoBehaviour
{
    public UnityEngine.UI.Text text;

    // Use this for initialization
    void Start ()
    {
        UIEventMgr.Pool.Subscribe<UIUpdateLoadTargetArgs>(UIEventType.UpdateUILoadTarget, this.UIUpdateLoadTargetHandler);
        // Deactivating after subscribing keeps the subscription, so the handler can show the label
        // again.
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        UIEventMgr.Pool.Unsubscribe<UIUpdateLoadTargetArgs>(UIEventType.UpdateUILoadTarget, this.UIUpdateLoadTargetHandler);
    }

    public void UIUpdateLoadTargetHandler(object sender, UIUpdateLoadTargetArgs args)
    {
        gameObject.SetActive(true);
        // count 3 and allin 12 give 1 - 0.25 = 0.75, displayed as 75%; count 0 gives 100%.
        float value = 1.0f - (float)args.count / args.allin;
        text.text = "正在加载识别图" + System.Math.Round(value *100).ToString() + "%";
        if (args.count == 0)
        {
            // The coroutine is started by name, so the string must match the wait method.
            StartCoroutine("wait");
        }
    }

    IEnumerator wait()
    {
        yield return new WaitForSeconds(1);
        gameObject.SetActive(false);
    }
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
