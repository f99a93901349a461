/*
 * Relaunches the running desktop client with elevated rights when the process is not already an
 * administrator, and checks the current Windows identity for membership in the Administrators
 * role. RestartDesktopClientWithAdminRights calls IsCurrentUserAdmin first and relaunches only
 * when it returns false.
 */
using AldeLix.Constants;
using System.Security.Principal;
using System.Windows.Forms;
using log4net;
using System.ComponentModel;
using System.Diagnostics;

namespace AldeLix.Walls.Managers
{
    public static class ClientControlManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static bool RestartDesktopClientWithAdminRights(string userId)
        {
            bool isCurrentUserAdmin = IsCurrentUserAdmin();

            bool wasRestarted = false;

            // An already-elevated process is left alone and false is returned, the same value as a
            // failed relaunch.
            if (!isCurrentUserAdmin)
            {
                string exeName = Process.GetCurrentProcess().MainModule.FileName;

                // The new process gets the same executable, the restart argument and the userId.
                string arguments = $"{GeneralConstants.RestartArgument} {userId}";

                ProcessStartInfo startInfo = new ProcessStartInfo(exeName)
                {
                    Verb = GeneralConstants.VerbToProcessRunAsAdmin,
                    Arguments = arguments
                };

                try
                {
                    Process.Start(startInfo);

                    wasRestarted = true;

                    // wasRestarted is set only after Process.Start returns, and then this
                    // instance's message loops are asked to close.
                    Application.Exit();
                }
                catch (Win32Exception ex)
                {
                    // A Win32Exception from Process.Start is logged and swallowed, so this
                    // instance keeps running and false is returned.
                    _logger.Error(ex.Message, ex);
                }
            }

            return wasRestarted;
        }

        public static bool IsCurrentUserAdmin()
        {
            bool isAdmin;

            using (var user = WindowsIdentity.GetCurrent())
            {
                var principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            return isAdmin;
        }
    }
}
