using System;

/// <summary>
/// Documents whether the server call acts for the logged-in player (sends the token).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class UserHandleAttribute : Attribute
{
    public bool user_handle;

    public UserHandleAttribute(bool user_handle = true)
    {
        this.user_handle = user_handle;
    }
}
