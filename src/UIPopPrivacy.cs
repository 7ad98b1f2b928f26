/*
 * One popup with two pages: Show(true) shows the privacy policy and hides the agreement,
 * Show(false) the reverse.
 */
using UnityEngine;

/// <summary>
/// Shows the user agreement or the privacy policy.
/// </summary>
public class UIPopPrivacy : MonoSingleton<UIPopPrivacy>
{
    public GameObject agreement;
    public GameObject privacy;

    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();
        this.gameObject.SetActive(false);
    }

    //-------------------------------------------------
    public void Show(bool privacy)
    {
        agreement.SetActive(!privacy);
        // this.privacy is the page object; plain privacy is the bool parameter.
        this.privacy.SetActive(privacy);
        this.gameObject.SetActive(true);
    }

    //-------------------------------------------------
    public void OnCloseBTClicked()
    {
        this.gameObject.SetActive(false);
    }
}
