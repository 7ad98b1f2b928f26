/// <summary>
/// What AppController is asked to do: enter a game mode, or go back to the menu (and log in
/// again).
/// </summary>
public enum AppEvent
{
    EnterLBS,
    EnterAR,
    ReturnMenu,
    ReturnMenu4ReLogin,
}
