/*
 * Stops the desktop client processes. For each of two process names, every running instance is
 * killed together with the processes a WMI query returns for it, with a half-second pause after
 * each name. Any exception escaping the kill logic is logged, set as the session error message,
 * and reported as Failure.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using BRINENIA.CustomAction.Constants;
using BRINENIA.CustomAction.Extensions;

namespace BRINENIA.CustomAction.CustomActions
{
    public static class DesktopCustomActions
    {
        [CustomAction]
        public static ActionResult KillDesktopProcesses(Session session)
        {
            try
            {
                KillProcessWithSubProcesses(ClientConstants.ClientProcessName, session);
                Thread.Sleep(500);
                KillProcessWithSubProcesses(ClientConstants.ZenlelinChromeLauncherProcessName, session);
                Thread.Sleep(500);

                return ActionResult.Success;
            }
            catch (Exception e)
            {
                session.LogAndSetErrorMessage(e);
                return ActionResult.Failure;
            }
        }

        private static void KillProcessWithSubProcesses(string processName, Session session)
        {
            session.Log("Called killing process for " + processName);

            // Ids are collected up front, and a process that exits before it is looked up again is
            // handled in KillProcessWithChildren.
            var processesIds = Process.GetProcessesByName(processName).Select(p => p.Id).ToList();
            foreach (var processId in processesIds)
            {
                KillProcessWithChildren(processId);
            }
        }

        /// <summary>
        /// Works depth first: it recurses into each process the WMI query returns for this id
        /// before killing the process itself, so those are killed first. An id of 0 ends the walk.
        /// Only ArgumentException, raised when the id no longer matches a running process, is
        /// ignored. Other errors from Kill go up to KillDesktopProcesses and turn into Failure.
        /// </summary>
        private static void KillProcessWithChildren (int processId)
        {
            if (processId == 0)
            {
                return;
            }
            var searcher = new ManagementObjectSearcher(string.Format(ClientConstants.SelectProcessByIdQuery, processId));
            var moc = searcher.Get();
            foreach (var mo in moc)
            {
                KillProcessWithChildren(Convert.ToInt32(mo[ClientConstants.ProcessIdParameter]));
            }
            try
            {
                var proc = Process.GetProcessById(processId);
                proc.Kill();
            }
            catch (ArgumentException)
            {
                // Process already exited.
            }
        }
    }
}
