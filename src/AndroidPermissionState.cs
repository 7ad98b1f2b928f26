/// <summary>
/// One Android permission and what the player last answered.
/// </summary>
public class AndroidPermissionState
{
    public string Permission;
    public AndroidRuntimePermissions.Permission State = AndroidRuntimePermissions.Permission.ShouldAsk;
}
