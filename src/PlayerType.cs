/// <summary>
/// How the player logged in.
/// </summary>
public enum PlayerType
{
    None = -1,
    WeiXin = 0,
    ALiPay = 1,
    Guest = 2,
    Android = 3,
    Apple = 4,
    Phone = 5,
}
