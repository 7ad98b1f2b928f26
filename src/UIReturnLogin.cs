/*
 * A confirmation panel that is inactive until Show is called. Only the yes button calls
 * LBSGame.Instance.OnReturnToLogin, and it closes the panel first.
 */
using UnityEngine;

/// <summary>
/// Return-to-login confirmation. Every button hides the prompt; yes also hands off to the game.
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
        this.gameObject.SetActive(false);
        // Hidden before the handoff, so the panel is already closed when returning to login.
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
