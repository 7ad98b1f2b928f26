/*
 * Test harness: shows the first URL, queues every URL on Common without callbacks, then removes
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class WebPicTest : MonoBehaviour
{
    public WebPic pic;

    public List<string> pics;

    void Start()
    {
        pic.SetPicUrl(pics[0]);
        pics.ForEach(url =>
        {
            MonoSingleton<WebPicDownloader>.Instance.AddTask(url, null);
        });
        Destroy(this);
    }

    void Update()
    {

    }
}
