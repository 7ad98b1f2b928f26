using UnityEngine;

/// <summary>
/// The menu scene's screen.
/// </summary>
public class UIMenu : MonoSingleton<UIMenu>
{
    public void LoadAR()
    {
        AppController.Instance.PushEvent(AppEvent.EnterAR);
    }
}
