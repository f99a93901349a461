/*
 * Prepares a SQL Server or LocalDB database during installation. Some methods change the database
 * itself: they set simple recovery, move LocalDB data and log files to a folder under the install
 * path and point the database at them, or delete old data files. Others rewrite connection-string
 * text by index arithmetic to drop or add the database and attach-file parts, or run the constant
 * encryption scripts on web.config through CustomActionsHelper.ExecuteCmdCommand. Command text and
 * paths come from the constant classes and are filled in with string.Format.
 */
using Ionic.Zip;
using BRINENIA.CustomAction.Constants;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BRINENIA.CustomAction.Helpers
{
    public static class DatabaseHelper
    {
        /// <summary>
        /// The database name fills the format slot of the constant command, which then runs once on
        /// its own connection.
        /// </summary>
        public static void SetSimpleRecoveryModel(string connectionString, string dbName)
        {
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                string setSimpleRecoveryModelCommand = string.Format(DatabaseConstants.SetSimpleRecoveryModelCommand, dbName);

                using (SqlCommand sqlCommand = new SqlCommand(setSimpleRecoveryModelCommand, sqlConnection))
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        public static string ConfigureConnectionStringWithoutDatabaseSpecified(string connectionString)
        {
            // bypass database parameter
            int endDataSourceIndex = connectionString.IndexOf(';');
            // This expects the data source to be the first part and the database to be the second.
            // The method removes from the first ; up to, but not including, the next one. For
            // example, Data Source=X;Initial Catalog=Y;Integrated Security=True becomes Data
            // Source=X;Integrated Security=True.
            int endDatabaseIndex = connectionString.Substring(endDataSourceIndex + 1).IndexOf(';');
            string configuredConnectionString = connectionString.Remove(endDataSourceIndex, endDatabaseIndex + 1);

            return ConfigureConnectionStringWithoutAttachedDatabase(configuredConnectionString);
        }

        public static string ConfigureConnectionStringWithoutAttachedDatabase(string connectionString)
        {
            if (!connectionString.Contains(DatabaseConstants.AttachDBFilenameParameter))
            {
                return connectionString;
            }

            // bypass attach db parameter
            int startAttachIndex = connectionString.IndexOf(DatabaseConstants.AttachDBFilenameParameter) - 1;
            int endAttachIndex = connectionString.Substring(startAttachIndex + 1).IndexOf(';');
            // The cut starts at the ; before the parameter and stops before the next one. With P
            // as the parameter name, A=1;P=f;B=2 becomes A=1;B=2. When nothing follows the
            // parameter, the count is zero and the text is unchanged.
            return connectionString.Remove(startAttachIndex, endAttachIndex + 1);
        }

        public static string FixConnectionStringWithAttachedDatabase(string connectionString, string installPath)
        {
            // Any existing attach part is removed first, so the string never ends up with two of
            // them.
            connectionString = ConfigureConnectionStringWithoutAttachedDatabase(connectionString);

            int index;
            // The attach part is placed right after the security part, which is either the
            // integrated or the non-integrated constant.
            if (connectionString.Contains(DatabaseConstants.IntegratedSecurityPart))
            {
                index = connectionString.IndexOf(DatabaseConstants.IntegratedSecurityPart) + 1;
            }
            else
            {
                index = connectionString.IndexOf(DatabaseConstants.NonIntegratedSecurityPart) + 1;
            }

            // This finds the end of the ; that closes the security part. The new parameter is
            // inserted right after it, with its path built from the install path and ending in its
            // own ;.
            int endOfFoundPartIndex = index + connectionString.Substring(index).IndexOf(';');
            return connectionString.Insert(endOfFoundPartIndex + 1, DatabaseConstants.AttachDBFilenameParameter + "=" + string.Format(DatabaseConstants.LocalDbGeneralDatabaseFileLocation, installPath) + ";");
        }

        /// <summary>
        /// Creates the target folder if it is missing, then moves whichever of the two files exist.
        /// Unlike MoveFile, it does not delete a file already at the target, so File.Move throws if
        /// one is there.
        /// </summary>
        public static void MoveLocalDbFilesFromDefaultPath(string mdfFileName, string ldfFileName, string dbDirectory, string localDbDatabaseGeneralDirectory)
        {
            string currentMdfFileLocation = dbDirectory + @"\" + mdfFileName;
            string currentLdfFileLocation = dbDirectory + @"\" + ldfFileName;

            if (!Directory.Exists(localDbDatabaseGeneralDirectory))
            {
                Directory.CreateDirectory(localDbDatabaseGeneralDirectory);
            }

            if (File.Exists(currentMdfFileLocation))
            {
                File.Move(currentMdfFileLocation, localDbDatabaseGeneralDirectory + @"\" + mdfFileName);
            }

            if (File.Exists(currentLdfFileLocation))
            {
                File.Move(currentLdfFileLocation, localDbDatabaseGeneralDirectory + @"\" + ldfFileName);
            }
        }

        public static string GetDatabaseDirectoryLocation(string databaseName, string connectionString)
        {
            string currentDirectory = string.Empty;

            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();

                using (SqlCommand command = new SqlCommand("SELECT physical_name FROM sys.master_files WHERE DB_NAME(database_id) = @databaseName AND type_desc = 'ROWS'", sqlConnection))
                {
                    command.Parameters.AddWithValue("@databaseName", (object)databaseName ?? DBNull.Value);
                    // The first ROWS file of the named database gives the folder. When there is no
                    // such row, the scalar is null, GetDirectoryName returns null, and the
                    // fallback below is used.
                    currentDirectory = Path.GetDirectoryName((string)command.ExecuteScalar());
                }

                if (string.IsNullOrEmpty(currentDirectory) || string.IsNullOrWhiteSpace(currentDirectory))
                {
                    using (SqlCommand command = new SqlCommand("SELECT SERVERPROPERTY('InstanceDefaultDataPath')", sqlConnection))
                    {
                        // If the instance default path ends with a separator, GetDirectoryName
                        // returns that folder itself; without one, it would return the parent
                        // folder.
                        currentDirectory = Path.GetDirectoryName((string)command.ExecuteScalar());
                    }
                }
            }

            return currentDirectory;
        }

        public static void

SetLocalDBFilesToGlobalPath(string connectionString, string dbDirectory, string installPath, string dbName)
        {
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                // The main database uses _Primary file names for both files; any other database
                // uses name.mdf and name_log.ldf.
                string mdfFileName = dbName == DatabaseConstants.BrineNiaDatabaseName ? DatabaseConstants.BrineNiaDatabaseName + "_Primary.mdf" : dbName + ".mdf";
                string ldfFileName = dbName == DatabaseConstants.BrineNiaDatabaseName ? DatabaseConstants.BrineNiaDatabaseName + "_Primary.ldf" : dbName + "_log.ldf";
                sqlConnection.Open();

                // The database is taken offline first, so the server no longer holds its files and
                // they can be moved.
                using (SqlCommand setDbOfflineCommand = new SqlCommand(string.Format(DatabaseConstants.SetDBOfflineCommand, dbName), sqlConnection))
                {
                    setDbOfflineCommand.ExecuteNonQuery();
                }

                string localDbDatabaseGeneralDirectory = string.Format(DatabaseConstants.LocalDbDatabaseDirectory, installPath);
                MoveLocalDbFilesFromDefaultPath(mdfFileName, ldfFileName, dbDirectory, localDbDatabaseGeneralDirectory);

                string generalMdfFilePath = localDbDatabaseGeneralDirectory + @"\" + mdfFileName;
                string generalLdfFilePath = localDbDatabaseGeneralDirectory + @"\" + ldfFileName;

                // The built-in Users group is granted full control on both moved paths before the
                // server is pointed at them.
                AddFullPermissionsToFile(generalMdfFilePath);
                AddFullPermissionsToFile(generalLdfFilePath);

                // The catalog is updated with each file's new path, and then the database is
                // brought online with the files in their new place.
                using (SqlCommand setLocationMdfCommand = new SqlCommand(string.Format(DatabaseConstants.ModifyMdfFileLocationCommand, dbName, generalMdfFilePath), sqlConnection))
                {
                    setLocationMdfCommand.ExecuteNonQuery();
                }

                using (SqlCommand setLocationLdfCommand = new SqlCommand(string.Format(DatabaseConstants.ModifyLdfFileLocationCommand, dbName, generalLdfFilePath), sqlConnection))
                {
                    setLocationLdfCommand.ExecuteNonQuery();
                }

                using (SqlCommand setDbOnlineCommand = new SqlCommand(string.Format(DatabaseConstants.SetDBOnlineCommand, dbName), sqlConnection))
                {
                    setDbOnlineCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes the database's data and log files from the folder the server reports. For a
        /// LocalDB connection, it also deletes the general copies. Every error is logged and
        /// swallowed, so the calling action is never failed here.
        /// </summary>
        public static void RemoveOutdatedDatabaseFiles(Microsoft.Deployment.WindowsInstaller.Session session, string connectionString, string dbName)
        {
            try
            {
                string databaseDirectory = GetDatabaseDirectoryLocation(dbName, connectionString);
                session.Log($"Database files directory are located in: {databaseDirectory}");

                // The instance name comes from the deferred action data under the key
                // CreateDatabase.
                string instanceName = session.CustomActionData["CreateDatabase"];

                string mdfFileName = dbName == DatabaseConstants.BrineNiaDatabaseName ? DatabaseConstants.BrineNiaDatabaseName + "_Primary.mdf" : dbName + ".mdf";
                string ldfFileName = dbName == DatabaseConstants.BrineNiaDatabaseName ? DatabaseConstants.BrineNiaDatabaseName + "_Primary.ldf" : dbName + "_log.ldf";
                string mdfFullPath = databaseDirectory + @"\" + mdfFileName;
                string ldfFullPath = databaseDirectory + @"\" + ldfFileName;

                if (File.Exists(mdfFullPath))
                {
                    File.Delete(mdfFullPath);
                    session.Log("Database .mdf removed");
                }

                if (File.Exists(ldfFullPath))
                {
                    File.Delete(ldfFullPath);
                    session.Log("Database .ldf removed");
                }

                // The general file locations are removed only when the connection string holds the
                // LocalDB instance text for that instance name.
                if (connectionString.Contains(string.Format(DatabaseConstants.LocalDbInstance, instanceName)))
                {
                    string generalMdfLocation = string.Format(DatabaseConstants.LocalDbGeneralDatabaseFileLocation, instanceName);
                    string generalLdfLocation = string.Format(DatabaseConstants.LocalDbGeneralLogsFileLocation, instanceName);

                    if (File.Exists(generalMdfLocation))
                    {
                        File.Delete(generalMdfLocation);
                        session.Log("LocalDb general .mdf removed");
                    }

                    if (File.Exists(generalLdfLocation))
                    {
                        File.Delete(generalLdfLocation);
                        session.Log("LocalDb general .ldf removed");
                    }
                }
            }
            catch(Exception exception)
            {
                session.Log("RemoveOutdatedDatabaseFiles error - " + exception.Message);
            }
        }

        /// <summary>
        /// This function is used to encrypt the web.config file.
        /// </summary>
        /// <param name="installDirectory">
        /// Used to resolve the dir of the config file
        /// </param>
        public static void EncryptWebConfigFile(string installDirectory)
        {
            // The web.config file name is stripped from the formatted path, leaving its folder,
            // which replaces the [configPath] placeholder in the script. ExecuteCmdCommand runs
            // the script for at most 20 seconds, and its exit code is not checked.
            string curentDir = string.Format(ConfigsConstants.WebConfigPath, installDirectory).Replace(@"\web.config", "");

            string command = DatabaseConstants.ConnectionStringEncryptionScript.Replace("[configPath]", curentDir);

            CustomActionsHelper.ExecuteCmdCommand("cmd.exe", command);
        }

        /// <summary>
        /// This function is used to decrypt the web.config file.
        /// </summary>
        /// <param name="installDirectory">
        /// Used to resolve the dir of the config file
        /// </param>
        public static void DecryptWebConfigFile(string installDirectory)
        {
            // This mirrors EncryptWebConfigFile, using the decryption script.
            string curentDir = string.Format(ConfigsConstants.WebConfigPath, installDirectory).Replace(@"\web.config", "");

            string command = DatabaseConstants.ConnectionStringDecryptionScript.Replace("[configPath]", curentDir);

            CustomActionsHelper.ExecuteCmdCommand("cmd.exe", command);
        }

        #region PrivateMethods

        /// <summary>
        /// Adds an allow rule giving BUILTIN\Users full control, with container and object
        /// inheritance and no propagation beyond direct children, then writes the updated ACL back
        /// to the path.
        /// </summary>
        private static void AddFullPermissionsToFile(string filePath)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(filePath);
            DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
            directorySecurity.AddAccessRule(
                new FileSystemAccessRule(
                    new SecurityIdentifier(
                        WellKnownSidType.BuiltinUsersSid, null),
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.NoPropagateInherit,
                        AccessControlType.Allow)
                );
            directoryInfo.SetAccessControl(directorySecurity);
        }

        #endregion PrivateMethods
    }
}
