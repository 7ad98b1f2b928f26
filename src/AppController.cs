using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Switches between the menu, the LBS game and the AR game. Events are handled on the next
/// frame, so the screen that pushed one finishes its own work first.
/// </summary>
public class AppController : MonoSingleton<AppController>
{
    public const string MenuScene = "Menu";
    public const string LBSScene = "LBS";
    public const string ARScene = "AR";

    Queue<AppEvent> events = new Queue<AppEvent>();

    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    public void PushEvent(AppEvent e)
    {
        UILog.Log("AppController.PushEvent", e);
        events.Enqueue(e);
    }

    void Update()
    {
        if (events.Count == 0)
        {
            return;
        }
        AppEvent e = events.Dequeue();
        if (e == AppEvent.EnterLBS)
        {
            SceneManager.LoadScene(LBSScene);
        }
        else if (e == AppEvent.EnterAR)
        {
            SceneManager.LoadScene(ARScene);
        }
        else if (e == AppEvent.ReturnMenu)
        {
            SceneManager.LoadScene(MenuScene);
        }
        else if (e == AppEvent.ReturnMenu4ReLogin)
        {
            StartCoroutine(RunReturnMenu4ReLogin());
        }
    }

    IEnumerator RunReturnMenu4ReLogin()
    {
        // What the game holds of the last player goes, so the next account starts clean.
        Player.Instance.ReSet();
        Bag.Instance.ReSet();
        InviteCode.Instance.ReSet();
        Events.Instance.ReSet();
        Tasks.Instance.ReSet();
        FeedBack.Instance.ReSet();
        PlayerHeadIcon.Instance.data = new PlayerHeadIconData();
        SceneManager.LoadScene(MenuScene);
        // The menu scene is built at the start of the next frame.
        yield return null;
        MenuController.Instance.Login();
    }
}
