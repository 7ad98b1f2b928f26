using UnityEngine;

/// <summary>
/// Return-to-login confirmation. Yes hands off to the game, while no and close only hide the
/// prompt.
/// </summary>
public class UIReturnLogin : MonoSingleton<UIReturnLogin>
{
    //-------------------------------------------------
    void Start()
    {
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    //-------------------------------------------------
    public void onYesButtonClick()
    {
        // Unlike the settings page's return button, this path clears no phone or Apple login
        // record.
        LBSGame.Instance.OnReturnToLogin();
    }

    //-------------------------------------------------
    public void onNoButtonClick()
    {
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void onCloseButtonClick()
    {
        this.gameObject.SetActive(false);
    }
}
