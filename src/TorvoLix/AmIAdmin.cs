using System.Security.Principal;

namespace TorvoLix
{
    public static class AmIAdmin
    {
        /// <summary>
        /// True when the process runs as an administrator.
        /// </summary>
        public static bool check()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
