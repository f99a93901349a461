/*
 * Holds IIS Express paths, server names, WMI repository-reset settings and a close-attempt limit
 * for the server. IisExpressExePath and IisExpressDefaultConfigsPath are built from
 * IisExpressDirectoryPath, so that field must stay declared above them.
 */
using System;
using System.IO;

namespace BRINENIA.CustomAction.Constants
{
    public static class ServerConstants
    {
        public static readonly string IisExpressInstanceName = "iisexpress.exe";

        public static readonly string IisExpressDirectoryPath =
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\IIS Express\";

        public static readonly string IisExpressExePath = IisExpressDirectoryPath + IisExpressInstanceName;
        public static readonly string IisExpressDefaultConfigsPath = $@"{IisExpressDirectoryPath}config\templates\PersonalWebServer";

        /// <summary>
        /// Resolves to the Documents folder of systemprofile, which is where IIS Express keeps
        /// per-user config for the LocalSystem account.
        /// </summary>
        public static readonly string IisExpressSystemUserConfigsPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
                "config\\systemprofile\\documents\\IISExpress\\config");

        public static readonly string IisExpressRenmemexServerName = "BRINENIA.SERVER";
        public static readonly string RenmemexServerName = "BrineNia.Server";
        public static readonly string WmiServiceName = "winmgmt";
        /// <summary>
        /// Argument for the winmgmt service tool that resets the WMI repository.
        /// </summary>
        public static readonly string ResetRepositoryWmiCommand = "/resetrepository";
        public static readonly string WmiServiceError = "Some issues with WMI Service";
        public static readonly int MaxCloseServerAttempts = 1;
    }
}
