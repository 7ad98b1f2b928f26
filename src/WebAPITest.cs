/*
 * Requests api1 through the WebAPICaller singleton at start and waits on it in a coroutine,
 * logging each callback's success flag and URL at error level.
 */
using UnityEngine;
using System.Collections;

public class WebAPITest : MonoBehaviour
{
    public string api1;
    public string api2;

	// Use this for initialization
	IEnumerator Start () {
        MonoSingleton<WebAPICaller>.Instance.CallWebAPI(api1, WebAPICallBack);
	    yield return StartCoroutine(MonoSingleton<WebAPICaller>.Instance.WaitWebAPI(api1, WebAPICallBack, null, null));
	}

    private void WebAPICallBack(bool success, WWW www)
    {
        Debug.LogError("WebAPICallBack, " + success + ", " + www.url);
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
