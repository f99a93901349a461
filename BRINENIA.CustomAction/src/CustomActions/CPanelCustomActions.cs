/*
 * Installer custom actions that prepare and clean up files under the install folder. Both actions
 * read the folder from the INSTALL_FOLDER session property and put it into path templates.
 * ConfigureCPanelFiles does its work only when the CPanel common directory exists: it writes a
 * config file, decrypts it in place through RewriteDecryptedFile, runs an external command on it,
 * and moves it to its final path. RemoveCommonDirectory deletes a data directory tree. Both return
 * Success whenever no exception escapes them.
 */
using System.Diagnostics;
using System.IO;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Encryption;
using Microsoft.Deployment.WindowsInstaller;
using BRINENIA.CustomAction.Constants;

namespace BRINENIA.CustomAction.CustomActions
{
    public static class CPanelCustomActions
    {
        [CustomAction]
        public static ActionResult ConfigureCPanelFiles (Session session)
        {
            var installFolder = session["INSTALL_FOLDER"];

            if (Directory.Exists(string.Format(CPanelConstants.CommonDirectory, installFolder)))
            {
                session.Log("ConfigureCPanelFiles: CPanel config file exists");

                // The config text is written to disk first because RewriteDecryptedFile reads the
                // file, not the constant. If decryption fails, the file keeps the text written
                // here.
                File.WriteAllText(string.Format(CPanelConstants.WebConfigFile, installFolder), CPanelConstants.CPanelWebConfig);
                RewriteDecryptedFile(string.Format(CPanelConstants.WebConfigFile, installFolder), session);
                // This goes through the shared helper, not this class's ExecuteCmdCommand, and the
                // script template also takes the install folder.
                Helpers.CustomActionsHelper.ExecuteCmdCommand(CPanelConstants.CmdExeFile, string.Format(CPanelConstants.ConnectionStringEncryptionScript, installFolder));
                // The target is deleted first because File.Move throws when the destination file
                // already exists.
                File.Delete(string.Format(CPanelConstants.ConfigureCpanelDNSZoneConfigFile, installFolder));
                File.Move(string.Format(CPanelConstants.WebConfigFile, installFolder), string.Format(CPanelConstants.ConfigureCpanelDNSZoneConfigFile, installFolder));
                File.Delete(string.Format(CPanelConstants.WebConfigFile, installFolder));
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RemoveCommonDirectory (Session session)
        {
            var installFolder = session["INSTALL_FOLDER"];
            if (Directory.Exists(string.Format(ConfigsConstants.BrineNiaDataCommonPath, installFolder)))
                Directory.Delete(string.Format(ConfigsConstants.BrineNiaDataCommonPath, installFolder), true);
            return ActionResult.Success;
        }

        /// <summary>
        /// Starts fileName with the given arguments and waits up to 10 seconds. If the process is
        /// still running, it is killed and then waited on without a limit, so it has exited by the
        /// time ExitCode is read.
        /// </summary>
        public static int ExecuteCmdCommand (string fileName, string command)
        {
            var proc = new Process();
            var procStartInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = command,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Normal
            };

            proc.EnableRaisingEvents = true;
            proc.StartInfo = procStartInfo;
            proc.Start();
            proc.WaitForExit(10000);

            if (!proc.HasExited)
            {
                proc.Kill();
                proc.WaitForExit();
            }

            return proc.ExitCode;
        }

        /// <summary>
        /// Replaces the file contents with their decrypted form, using the licensing key constant.
        /// A read, decrypt or write failure is only logged and does not stop the calling action.
        /// </summary>
        private static void RewriteDecryptedFile(string filePath, Session session)
        {
            try
            {
                var decryptedString = EncDec.Decrypt(File.ReadAllText(filePath), true, LicensingConstants.EncDecRenmeMexSecretKey);
                File.WriteAllText(filePath, decryptedString);
            }
            catch
            {
                session.Log("Can not decrypt WebConfigFile");
            }
        }
    }
}
