/*
 * Stops IIS Express instances that run the product's server. It lists every process through a
 * LINQ-to-WMI context, keeps those whose name and command line match the server constants, and
 * kills each one, ignoring processes that have already exited. When the WMI work fails with
 * something other than a Win32Exception, it runs a WMI repository reset as admin and calls itself
 * again. A static counter limits these retries.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Deployment.WindowsInstaller;
using BRINENIA.CustomAction.Constants;
using BRINENIA.CustomAction.Extensions;
using MissingLinq.Linq2Management.Context;
using System.Linq;
using BRINENIA.CustomAction.Helpers;

namespace BRINENIA.CustomAction.CustomActions
{
    public class IISExpressCustomActions
    {
        /// <summary>
        /// This counter is shared by every call in the process and is never reset, so the retry
        /// limit covers all calls made while the class stays loaded, not each call separately.
        /// </summary>
        private static int CloseServerAttempts = 0;

        [CustomAction]
        public static ActionResult IISExpressCloseWebServer(Session session)
        {
            try
            {
                using (ManagementObjectContext linq2MgmtContext = new ManagementObjectContext())
                {
                    // ToList pulls every process into memory before filtering, so the name and
                    // command-line checks run in .NET. CommandLine can be null, hence the null
                    // check before Contains.
                    foreach (int processId in linq2MgmtContext.CIMv2.Win32Processes.ToList().Where(win32Process => win32Process.Name == ServerConstants.IisExpressInstanceName
                    && win32Process.CommandLine != null && win32Process.CommandLine.Contains(ServerConstants.IisExpressRenmemexServerName)).Select(p => (int)p.ProcessId))
                    {
                        try
                        {
                            Process.GetProcessById(processId).Kill();
                        }
                        catch (ArgumentException)
                        {
                            // The process has already exited.
                        }
                        catch (InvalidOperationException)
                        {
                            // The process has already exited.
                        }
                    }
                }

                return ActionResult.Success;
            }
            catch (Win32Exception exception)
            {
                // A Win32Exception, including one thrown by Kill, ends the action with the WMI
                // error message and no retry.
                return session.LogAndSetCustomErrorMessage(exception, ServerConstants.WmiServiceError);
            }
            catch (Exception exception)
            {
                // Example: with MaxCloseServerAttempts at 3, the first two failures reset the
                // repository and retry, and the third returns the error result.
                CloseServerAttempts++;
                if (CloseServerAttempts < ServerConstants.MaxCloseServerAttempts)
                {
                    CustomActionsHelper.ExecuteCommandAsAdmin(ServerConstants.WmiServiceName, ServerConstants.ResetRepositoryWmiCommand);
                    return IISExpressCloseWebServer(session);
                }

                return session.LogAndSetCustomErrorMessage(exception, ServerConstants.WmiServiceError);
            }
        }
    }
}
