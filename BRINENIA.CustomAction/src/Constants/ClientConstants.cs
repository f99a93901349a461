/*
 * Holds process names, a WMI child-process query, machine-wide paths and error-message templates
 * for the desktop client. Each message template takes one value in its {0} slot.
 */
using System;
using System.IO;

namespace BRINENIA.CustomAction.Constants
{
    public static class ClientConstants
    {
        public static readonly string ClientProcessName = "AldeLix";
        public static readonly string ZenlelinChromeLauncherProcessName = "ZENLELINChromeLauncher";
        /// <summary>
        /// Formatting with a parent id such as 1234 selects every Win32_Process whose
        /// ParentProcessID is 1234. ProcessIdParameter names the property to read from each result.
        /// </summary>
        public static readonly string SelectProcessByIdQuery = "Select * From Win32_Process Where ParentProcessID={0}";
        public static readonly string ProcessIdParameter = "ProcessID";

        public static readonly string MachineSchedulesConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.System),
            "MachineSchedules.xml");

        /// <summary>
        /// This folder also holds the zenlelin-client configs.json named by
        /// ConfigsConstants.ClientConfigPath, so deleting it removes that file too.
        /// </summary>
        public static readonly string BravavanTechnologiesFolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Bravavan Technologies");

        public static readonly string BravavanTechnologiesDeletionError = "Error while deleting Bravavan Technologies folder:{0}";
        public static readonly string ClientDirectoryPath = "{0}Monitors AnyWhere\\Desktop.Client";
        public static readonly string LocalDbFilesDeletionError = "Error while deleting localDb files: {0}";
        public static readonly string HostConfigDeletionError = "Error while deleting applicationHost.config file: {0}";
    }
}
