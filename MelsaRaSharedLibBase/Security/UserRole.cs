using System.Security.Principal;

namespace MelsaRa.Shared.Lib.Base.Security
{
    public static class UserRole
    {
        /// <summary>True when the process runs with an elevated administrator token (Windows only).</summary>
        public static bool IsAdministrator
        {
            get
            {
                if (!OperatingSystem.IsWindows())
                    return false;
                using var identity = WindowsIdentity.GetCurrent();
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
