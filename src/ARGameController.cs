using UnityEngine;

/// <summary>
/// The AR scene's controller.
/// </summary>
public class ARGameController : MonoSingleton<ARGameController>
{
    public void OnReturnToLogin()
    {
        AppController.Instance.PushEvent(AppEvent.ReturnMenu4ReLogin);
    }
}
