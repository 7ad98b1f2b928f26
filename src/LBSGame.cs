/*
 * Runs the location-based game through a SimpleStateMachine keyed by int states: Init, WaitStart,
 * Tutorial, Play and Over. Awake registers enter, exit and update handlers for each state and
 * starts in Init, and Enter_Init moves straight to WaitStart. StartGame leaves WaitStart for
 * Tutorial on the first run and for Play otherwise. The tutorial ends when the UI fires
 * TutorialOver. Entering Play starts the location service, the AR camera, the step counter, the
 * periodic loops and the HUD, and Exit_Play stops them again. OnBackToAR and OnReturnToLogin move
 * the game to Over and push an app event.
 */
using System.Collections;
using AndroidRuntimePermissions;
using UnityEngine;
using System;
 
public class LBSGame : MonoBehaviour
{
    public static LBSGame Instance { get; private set; }

    /// <summary>
    /// These ints are passed as the keys to AddState, ChangeState and Current, so each of the five
    /// has to keep a distinct value.
    /// </summary>
    public struct State
    {
        public static int Init = 1;
        public static int WaitStart = 2;//也即天空、探宝界面,等待用户开始,是可以交互的(用户设置个人信息、切换形象、切换场景等)
        public static int Tutorial = 3;
        public static int Play = 4;
        public static int Over = 5;
    }

    SimpleStateMachine s;

    #region unity lifecycle

    private void Awake()
    {
        s = new SimpleStateMachine();
        // Init gets no update handler because Enter_Init leaves for WaitStart straight away.
        s.AddState(State.Init, Enter_Init, Exit_Init, null);
        s.AddState(State.WaitStart, Enter_WaitStart, Exit_WaitStart, Update_WaitStart);
        s.AddState(State.Tutorial, Enter_Tutorial, Exit_Tutorial, Update_Tutorial);
        s.AddState(State.Play, Enter_Play, Exit_Play, Update_Play);
        s.AddState(State.Over, Enter_Over, Exit_Over, Update_Over);

        Instance = this;

        s.Init(State.Init);
    }

    private void Start()
    {
        // The handler is added here and removed in OnDestroy. OnBackPressed has an empty body, so
        // the back key changes nothing in any state.
        NativeApp.Instance.onBackPressed += OnBackPressed;
    }

    private void OnDestroy()
    {
        NativeApp.Instance.onBackPressed -= OnBackPressed;
        Instance = null;
    }

    private void Update()
    {
        // The state machine is advanced once per frame, and the Update_ handlers given to AddState
        // are its per-state hooks.
        s.Update();
    }

    #endregion
    #region 状态方法


    //初始化、加载资源等。
    void Enter_Init(bool firsttime, int fromState, int toState)
    {
        UILog.Log("LBSGame.Enter_Init");
        // Nothing is loaded here, and Init passes on to WaitStart at once.
        s.ChangeState(State.WaitStart);
    }
    void Exit_Init(bool firsttime, int fromState, int toState)
    {

    }

    //android系统按了返回键
    void OnBackPressed()
    {
    }

    //等待用户操作开始游戏。可以退出。
    void Enter_Over(bool firsttime, int fromState, int toState)
    {
        UILog.Log("LBSGame.Enter_Over");

    }

    void Update_Over(int current)
    {
    }

    void Exit_Over(bool firsttime, int fromState, int toState)
    {

    }

    //创建各种游戏资源
    void Enter_Play(bool firsttime, int fromState, int toState)
    {
        UILog.Log("LBSGame.Enter_Play");

        // The coroutine first yields one frame, so location and the camera start after the loops
        // and the UI set up below.
        StartCoroutine(CheckStartLocationAndEasyAR());

        StepCounter.Instance.StartStepCounter();
        StepCounter.Instance.StartCountPlayerStep();
        Boxes.Instance.StartUpdateBoxesLoop();
        Message.Instance.StartUpdateMessageLoop();
        Tasks.Instance.StartUpdateTasksStateLoop();
        Events.Instance.StartCheckTriggerEventLoop();
        Security.Instance.StartSecurityCheckLoop();
        LBSPoiManager.Instance.StartPlay();

        UIHUD.Instance.Init();
        UIHudEvent.Instance.Init();
        UIHudMission.Instance.Init();
        UIHudUserInfo.Instance.Refresh();
        UIMessage.Instance.Init();
        UIMiniProg.Instance.Init();

        // The flag is cleared before showing the announcement, so later entries into Play do not
        // pop it again.
        if (Announcement.Instance.PopAnnouncementOnce)
        {
            Announcement.Instance.PopAnnouncementOnce = false;
            UIAnnouncement.Instance.Show();
        }


    }

    IEnumerator CheckStartLocationAndEasyAR()
    {
        yield return null;
        //重启位置服务
        AMapLocationHelperMono.Instance.StartLocation();
        //权限处理优化
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidPermissionHelper.Instance.AskLBSGamePlayPermissions();
            var data = AndroidPermissionHelper.Instance.datas[AndroidPermissionHelper.Instance.WRITE_STORAGE];
            // Android API 23 is where runtime permissions begin; from it on the dialog takes the
            // focus, so the camera waits 0.5 s and then until the app has focus again.
            if (NativeApp.Instance.Android_OS_SDK_INT >= 23)
            {
                yield return new WaitForSeconds(0.5f);
                yield return new WaitUntil(() => Application.isFocused);
            }
        }

        //开始摄像头，开始ar识别
        EasyARManager.Instance.StartEasyAR();
    }

    //游戏进行中每帧更新业务逻辑
    void Update_Play(int current)
    {
    }

    //释放游戏资源
    void Exit_Play(bool firsttime, int fromState, int toState)
    {
        // Undoes what Enter_Play started: location and the camera, the step counter, the POI,
        // box, message, task, event and security loops.
        StopAllCoroutines();
        AMapLocationHelperMono.Instance.StopLocation();
        EasyARManager.Instance.camDevice.StopCapture();
        StepCounter.Instance.StopStepCounter();
        Security.Instance.StopSecurityCheckLoop();
        LBSPoiManager.Instance.StopPlay();
        Boxes.Instance.StopUpdateBoxesLoop();
        Message.Instance.StopUpdateMessageLoop();
        Tasks.Instance.StopUpdateTasksStateLoop();
        Events.Instance.StopCheckTriggerEventLoop();
        CurTask.Instance.OnExitLBSPlay();
        CurActivityEvent.Instance.OnExitLBSPlay();
    }

    //UI 返回按钮 "返回AR"
    public void OnBackToAR()
    {
        // This acts only in Play. In any other state the call is ignored and no ReturnMenu event
        // is pushed.
        if (s.Current == State.Play)
        {
            s.ChangeState(State.Over);
            AppController.Instance.PushEvent(AppEvent.ReturnMenu);
        }
    }

    //入口 Launcher 
    // Works from every state but Over (settings and the guest prompt are open while the game
    // waits for its start too); what the state started ends on the way to Over.
    public void OnReturnToLogin()
    {
        if (s.Current != State.Over)
        {
            s.ChangeState(State.Over);
            AppController.Instance.PushEvent(AppEvent.ReturnMenu4ReLogin);
        }
    }

    //教学
    void Enter_Tutorial(bool firsttime, int fromState, int toState)
    {
        UILog.Log("LBSGame.Enter_Tutorial");
        // The subscription comes before ShowTutorial is fired, so a TutorialOver raised in
        // response is still caught. Exit_Tutorial removes it, so a later TutorialOver does not
        // switch to Play again.
        UIEventMgr.Pool.Subscribe(UIHudEvent.HudEvent.TutorialOver, OnUITeachOver);
        UIEventMgr.Pool.Fire(UIHudEvent.HudEvent.ShowTutorial);
    }

    void OnUITeachOver(object sender, EventArgs args)
    {
        s.ChangeState(State.Play);
    }
    void Update_Tutorial(int current)
    {

    }
    void Exit_Tutorial(bool firsttime, int fromState, int toState)
    {
        UIEventMgr.Pool.Unsubscribe(UIHudEvent.HudEvent.TutorialOver, OnUITeachOver);
        // Leaving the tutorial clears the first-run flag, so the next StartGame goes straight to
        // Play.
        TeachData.Instance.FirstTimeRunLBS = false;
    }
    void TutorialOver()
    {
        s.ChangeState(State.Play);
    }



    //等待用户开始游戏
    void Enter_WaitStart(bool firsttime, int fromState, int toState)
    {
        UILog.Log("LBSGame.Enter_WaitStart");
    }
    void Update_WaitStart(int current)
    {
    }
    void Exit_WaitStart(bool firsttime, int fromState, int toState)
    {
    }

    //开始游戏
    public void StartGame()
    {
        //锁定后玩家可以点击宝箱开始游戏！
        if (s.Current != State.WaitStart)
            return;

        //!!!!!!!! 第一次进天空的逻辑 ！！！！！！！！！
        if (TeachData.Instance.FirstTimeRunLBS)
        {
            // Calls outside WaitStart have already returned. For example, on a first run
            // FirstTimeRunLBS is true, so the game goes to Tutorial and then to Play on
            // TutorialOver. A later start from WaitStart finds the flag false and goes directly to
            // Play.
            s.ChangeState(State.Tutorial);
        }
        else
        {
            s.ChangeState(State.Play);
        }
    }

    #endregion
}
