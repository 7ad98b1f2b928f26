// Stand-in for the AndroidRuntimePermissions plug-in: every permission is granted.
namespace AndroidRuntimePermissions
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public static class AndroidRuntimePermissions
    {
        /// <summary>
        /// Grants each permission without asking, unlike the plug-in, which shows Android's dialog
        /// and can return Denied or ShouldAsk.
        /// </summary>
        public static Permission[] RequestPermissions(params string[] permissions)
        {
            var r = new Permission[permissions.Length];
            for (int i = 0; i < r.Length; i++) r[i] = Permission.Granted;
            return r;
        }
    }
}
