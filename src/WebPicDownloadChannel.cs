/*
 * Runs one channel's download queue on the main thread. AddTask inserts new tasks at the front of
 * wait_tasks; each Update first completes waiting tasks whose texture is already loaded in the
 * cache, then hands tasks from the front to idle helpers. Tasks sharing a URL hash are grouped in
 * dl_task_dic so only the first one starts a download and later ones wait on it. When a helper
 * reports back through OnDownloadPicEnd it rejoins the idle pool, and every grouped or
 * still-waiting task with that hash receives the result.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class WebPicDownloadChannel : MonoBehaviour
{
    [Header("本下载通道的类型")]
    public WPDLChannel channel;

    /// <summary>
    /// A helper is taken out while busy and added back when it reports.
    /// </summary>
    List<WebPicDownloadHelper> idle_helpers;
    List<WebPicDownloadTask> wait_tasks;
    /// <summary>
    /// Maps a hash with a running download to the tasks awaiting it; its key is removed when the
    /// result is delivered or the last task is deleted.
    /// </summary>
    Dictionary<int, List<WebPicDownloadTask>> dl_task_dic;

    void Awake()
    {
        var all_helpers = GetComponents<WebPicDownloadHelper>().ToList();
        // Only helpers on this GameObject with a matching channel are used; with none, tasks
        // complete only once their texture is already cached.
        idle_helpers = all_helpers.Where(hlp => hlp.channel == channel).ToList();
        idle_helpers.ForEach(dl =>
        {
            // Assignment replaces any earlier handler on the helper.
            dl.DownloadPicEnd = OnDownloadPicEnd;
        });

        wait_tasks = new List<WebPicDownloadTask>();
        dl_task_dic = new Dictionary<int, List<WebPicDownloadTask>>();
    }

    private void Update()
    {
        CheckStartDownLoad();
    }

    public WebPicDownloadTask AddTask(string url, OnWebPicDownload receiver)
    {
        return AddTask(url, url.GetHashCode(), receiver);
    }

    public WebPicDownloadTask AddTask(string url, int url_hash_code, OnWebPicDownload receiver)
    {
        var task = new WebPicDownloadTask();
        task.channel = channel;
        task.url = url;
        task.url_hash_code = url_hash_code;
        task.receiver = receiver;
        task.success = false;
        // Newest first: if A then B are added in one frame, B gets a helper first.
        wait_tasks.Insert(0, task);
        return task;
    }

    /// <summary>
    /// Removing a task from its group does not stop the helper; the picture is still cached, the
    /// task just gets no callback.
    /// </summary>
    public void DelTask(WebPicDownloadTask task)
    {
        wait_tasks.Remove(task);
        if (dl_task_dic.ContainsKey(task.url_hash_code))
        {
            dl_task_dic[task.url_hash_code].Remove(task);
            if (dl_task_dic[task.url_hash_code].Count == 0)
            {
                dl_task_dic.Remove(task.url_hash_code);
            }
        }
    }

    // 单线程，不用考虑线程安全
    void CheckStartDownLoad()
    {
        // 检查缓存
        WebPicDownloadTask task = null;
        // Iterates backwards so RemoveAt does not skip entries.
        for (int i = wait_tasks.Count - 1; i >= 0; i--)
        {
            task = wait_tasks[i];
            var cache_tex = MonoSingleton<WebPicCacher>.Instance.GetTexture(task.url_hash_code);
            if (cache_tex)
            {
                wait_tasks.RemoveAt(i);
                task.success = true;
                if (task.receiver != null)
                {
                    task.receiver(task);
                }
            }
        }

        // 出任务、下载
        WebPicDownloadTask current_task = null;
        // Tasks that join an existing group use no helper, so the loop keeps going until helpers
        // or tasks run out.
        while (idle_helpers.Count > 0)
        {
            if (wait_tasks.Count <= 0)
            {
                break;
            }
            current_task = wait_tasks[0];
            wait_tasks.RemoveAt(0);
            // E.g. two images with the same URL: the first starts a download, the second is added
            // to its list.
            if (dl_task_dic.ContainsKey(current_task.url_hash_code))
            {
                dl_task_dic[current_task.url_hash_code].Add(current_task);
            }
            else
            {
                dl_task_dic.Add(current_task.url_hash_code, new List<WebPicDownloadTask> { current_task });
                var idle_helper = idle_helpers[0];
                idle_helpers.RemoveAt(0);
                // The group is registered before starting because the coroutine runs up to its
                // first yield at once and can report back before this call returns, e.g. when the
                // texture is already loaded.
                idle_helper.StartDownLoadPics(current_task.url, current_task.url_hash_code);
            }
        }
    }

    /// <summary>
    /// The helper is returned before receivers run, so tasks they add can be served on the next
    /// Update.
    /// </summary>
    void OnDownloadPicEnd(WebPicDownloadHelper hlp, string url, int url_hash_code, bool success)
    {
        // 回收闲置Helper
        idle_helpers.Add(hlp);

        // 执行任务回调
        if (dl_task_dic.ContainsKey(url_hash_code))
        {
            var responsed_tasks = dl_task_dic[url_hash_code];
            // The key is removed before receivers run, so a DelTask from inside a receiver cannot
            // change the list being iterated.
            dl_task_dic.Remove(url_hash_code);
            foreach (var task in responsed_tasks)
            {
                task.success = success;
                if (task.receiver != null)
                {
                    task.receiver(task);
                }
            }
        }

        // 等待队列中同一地址的任务也一并回调
        for (int i = wait_tasks.Count - 1; i >= 0; i--)
        {
            // Tasks for this hash queued after the download began also get its result without a
            // second download.
            var task = wait_tasks[i];
            if (task.url_hash_code == url_hash_code)
            {
                wait_tasks.RemoveAt(i);
                task.success = success;
                if (task.receiver != null)
                {
                    task.receiver(task);
                }
            }
        }
    }
}
