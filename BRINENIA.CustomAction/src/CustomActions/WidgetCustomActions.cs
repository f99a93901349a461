/*
 * Windows Installer custom actions that install, update and remove generated widget web
 * applications, each made of a backend API site, a frontend site and its own SQL Server database,
 * all under the install folder's widgets directory. ExtractObsRemoteZip describes one widget and
 * hands it to CreateApp. CreateApp reads the main connection string from the decrypted server
 * web.config. If the widget's App_Data folder is missing it builds the widget from scratch;
 * otherwise UpdateApp compares stored snapshots of the table definitions and the frontend zip hash
 * to decide what to rebuild. DeleteWidgets removes the sites, databases and folders of every
 * widget directory at uninstall.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Zenlelin.Common.Helpers;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.SqlServer.Dac;
using BRINENIA.CustomAction.Constants;
using BRINENIA.CustomAction.Helpers;
using Zenlelin.Domain.Core.ViewModels;
using WidgetsViewModel = Zenlelin.Domain.Core.ViewModels.WidgetsViewModel;
using Zenlelin.Common.Domain.Constants;

namespace BRINENIA.CustomAction.CustomActions
{
    public static class WidgetCustomActions
    {
        /// <summary>
        /// Every return here is Success, so widget cleanup problems are logged but never fail the
        /// installer. Each widget gets its own try block, so one broken widget does not stop
        /// cleanup of the rest.
        /// </summary>
        [CustomAction]
        public static ActionResult DeleteWidgets(Session session)
        {
            session.Log("DeleteWidgets executed");

            // The install folder is concatenated with no separator added, so the property value is
            // expected to end with a backslash.
            var widgetsPath = GetWidgetsDirectoryPath(session["INSTALL_FOLDER"]);

            if (!Directory.Exists(widgetsPath))
            {
                session.Log("DeleteWidgets - widgets directory not found, nothing to delete");
                return ActionResult.Success;
            }

            try
            {
                // Each subdirectory name serves as the widget name, as the prefix of its two IIS
                // site names, and as the database name that DropWidgetDatabase drops.
                var widgetNames = Directory.GetDirectories(widgetsPath).Select(Path.GetFileName).ToArray();

                foreach (var widgetName in widgetNames)
                {
                    try
                    {
                        // These site names match the ones CreateApp registers for the widget.
                        IisHelper.DeleteSite(widgetName + ".Client");
                        IisHelper.DeleteSite(widgetName + ".Server");
                        // The widget's database connection string is read from the widget's own
                        // web.config, so this must run before the widgets directory is deleted
                        // below.
                        DropWidgetDatabase(session, widgetName, widgetsPath);
                    }
                    catch (Exception widgetEx)
                    {
                        session.Log($"DeleteWidgets - failed to delete widget {widgetName}. Exception: {widgetEx}");
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log($"DeleteWidgets - failed to delete widgets. Exception: {ex}");
            }

            try
            {
                // The recursive delete runs even when some widgets failed above. Any sites or
                // databases those widgets left behind are only reported in the log.
                Directory.Delete(widgetsPath, true);
            }
            catch (Exception ex)
            {
                session.Log($"DeleteWidgets - failed to delete widgets directory {widgetsPath}. Exception: {ex}");
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Example: an install folder of "C:\App\" yields "C:\App\Monitors
        /// AnyWhere\Web.Server\Widgets".
        /// </summary>
        private static string GetWidgetsDirectoryPath(string installFolder)
            => installFolder + "Monitors AnyWhere\\Web.Server\\Widgets";

        private static string GetServerWebConfigPath(string installFolder)
            => installFolder + "Monitors AnyWhere\\Web.Server\\web.config";

        /// <summary>
        /// Describes the single widget deployed here: its database name comes from a constant, the
        /// backend uses port 7123, the frontend uses port 7124, and the frontend zip path is
        /// formatted with the install folder. It returns Success even when deployment fails,
        /// because CreateApp logs exceptions and does not rethrow them.
        /// </summary>
        [CustomAction]
        public static ActionResult ExtractObsRemoteZip(Session session)
        {
            string installFolder = session["INSTALL_FOLDER"];
            string appPoolDomain = session["APP_POOL_DOMAIN"];

            session.Log("Extract OBS Remote");

            // The Tables list is both the DDL sent to the server and the input of the tables
            // snapshot. Reordering statements or changing whitespace leaves the normalized
            // snapshot unchanged; any other textual edit triggers a schema update on the next
            // install.
            var schemaDeployment = new WidgetsViewModel.SchemaDeploymentViewModel
            {
                DbName = DatabaseConstants.ObsDatabaseName,
                ServerPort = 7123,
                WebPort = 7124,
                PathToFrontEndZipDirectory = string.Format(ExternalFilesConstants.ObsRemoteFileName, installFolder),
                IpAddress = appPoolDomain,
                Tables = new List<string>
                {
                    "CREATE TABLE Users ( id NVARCHAR(255) PRIMARY KEY, Email NVARCHAR(255), FullName NVARCHAR(255), Role NVARCHAR(50), CreatedAt DATETIME2 )",
                    "CREATE TABLE OBSConnections ( id NVARCHAR(255) PRIMARY KEY, UserID NVARCHAR(255), Host NVARCHAR(255), Port INT, PasswordHash NVARCHAR(4000), Label NVARCHAR(100), CreatedAt DATETIME2 )",
                    "CREATE TABLE Scenes ( id NVARCHAR(255) PRIMARY KEY, ConnectionID NVARCHAR(255), SceneName NVARCHAR(255), LastUpdated DATETIME2 )"
                }
            };

            CreateApp(session, schemaDeployment, installFolder);
            return ActionResult.Success;
        }

        /// <summary>
        /// widgetId and connectionString are declared outside the try block so the catch block can
        /// tell whether a newly registered widget has to be removed again.
        /// </summary>
        private static void CreateApp(Session session, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment, string installFolder)
        {
            int widgetId = 0;
            string connectionString = string.Empty;
            var widgetDirectoryPath = GetWidgetsDirectoryPath(installFolder);

            try
            {
                // All statements are joined into one newline-separated batch before SqlHelper
                // rewrites the table names.
                var rawTablesSql = string.Join("\n", schemaDeployment.Tables);
                var tablesSql = SqlHelper.SetTableNamesIntoSquareBrackets(rawTablesSql);
                // The server web.config must be decrypted before XDocument can read the connection
                // string. Both the success path and the catch block encrypt it again.
                DatabaseHelper.DecryptWebConfigFile(installFolder);
                XDocument webConfigDocument = XDocument.Load(GetServerWebConfigPath(installFolder));
                session.Log("XML Loaded");

                // Takes the first <add name="DefaultConnection"> element anywhere in the document.
                // If there is none, the result is null and the Contains call below throws. That
                // exception reaches the catch block with widgetId still 0, so nothing is rolled
                // back.
                connectionString = webConfigDocument.Descendants("add")
                    .Where(x => (string)x.Attribute("name") == "DefaultConnection")
                    .Select(x => (string)x.Attribute("connectionString"))
                    .FirstOrDefault();

                bool isLocalDb = connectionString.Contains(DatabaseConstants.LocalDbInstance);

                // Existence is judged only by the backend App_Data folder. The database row, the
                // database and the IIS sites are not checked.
                bool widgetExists = DoesWidgetExists(widgetDirectoryPath, schemaDeployment.DbName);
                session.Log($"Does widget exist: {widgetExists}");

                string frontEndFilePath = GetFrontEndFilePath(widgetDirectoryPath, schemaDeployment.DbName);

                if (!widgetExists)
                {
                    // AddToDatabase removes its own widget row if it fails. Once it returns a
                    // nonzero id, any later failure in this block makes the catch block call
                    // DeleteApp.
                    widgetId = AddToDatabase(session, connectionString, schemaDeployment.DbName, tablesSql, installFolder, isLocalDb);

                    HandleBackEnd(session, schemaDeployment, installFolder, widgetDirectoryPath);
                    HandleFrontEnd(session, schemaDeployment, frontEndFilePath, installFolder);

                    // The server site points at the extracted ApiTemplate project folder. The
                    // client site serves the built dist folder of the frontend.
                    IisHelper.AddSite(schemaDeployment.DbName + ".Server", widgetDirectoryPath + "\\" + schemaDeployment.DbName + "\\ApiTemplate\\ApiTemplate", schemaDeployment.IpAddress, schemaDeployment.ServerPort);
                    IisHelper.AddSite(schemaDeployment.DbName + ".Client", frontEndFilePath + "\\dist", schemaDeployment.IpAddress, schemaDeployment.WebPort);

                    string appDataPath = widgetDirectoryPath + "\\" + schemaDeployment.DbName + "\\ApiTemplate\\ApiTemplate\\App_Data";
                    IisHelper.AddVirtualDirectoryForSite(schemaDeployment.DbName, appDataPath);
                    session.Log("CreateApp - created widget with title: " + schemaDeployment.DbName);
                }
                else
                {
                    session.Log("CreateApp - updating widget with title: " + schemaDeployment.DbName);
                    // UpdateApp rolls back its own file changes and then rethrows. widgetId is
                    // still 0 in this branch, so the catch block keeps the existing widget instead
                    // of deleting it.
                    UpdateApp(session, schemaDeployment, installFolder, widgetDirectoryPath, connectionString, tablesSql, isLocalDb);
                    session.Log("UpdateApp - updated widget with name: " + schemaDeployment.DbName);
                }

                // Snapshots are written only after a successful create or update. A failed run
                // keeps the old snapshots, so the next run still detects the change.
                SaveTablesSnapshot(session, widgetDirectoryPath, schemaDeployment);
                SaveFrontEndSnapshot(session, widgetDirectoryPath, schemaDeployment);
                DatabaseHelper.EncryptWebConfigFile(installFolder);
            }
            catch (Exception ex)
            {
                session.Log($"CreateApp - exception while creating app {schemaDeployment.DbName}. Exception: {ex}");
                DatabaseHelper.EncryptWebConfigFile(installFolder);

                // Rollback needs both the inserted row id and the connection string. A zero id
                // means AddToDatabase never returned, or the insert produced no usable id.
                if (widgetId != 0 && !string.IsNullOrEmpty(connectionString))
                {
                    DeleteApp(session, connectionString, widgetId, schemaDeployment.DbName, widgetDirectoryPath);
                }
            }
        }

        /// <summary>
        /// Example: widgets path W and name N give W\N\NWeb, so the frontend lives inside the
        /// backend folder W\N.
        /// </summary>
        private static string GetFrontEndFilePath(string widgetsDirectoryPath, string dbName)
            => widgetsDirectoryPath + "\\" + dbName + "\\" + dbName + "Web";

        /// <summary>
        /// Rebuilds only what the snapshots say has changed. A table change replaces the whole
        /// widget folder, backend and nested frontend together. A frontend-only change replaces
        /// just the frontend folder and leaves the backend site running.
        /// </summary>
        private static void UpdateApp(Session session, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment, string installFolder, string widgetsDirectoryPath, string connectionString, string tablesSql, bool isLocalDb)
        {
            string appName = schemaDeployment.DbName;
            string backendPath = Path.Combine(widgetsDirectoryPath, appName);
            string frontEndPath = GetFrontEndFilePath(widgetsDirectoryPath, appName);

            bool tablesChanged = WereTablesChanged(session, widgetsDirectoryPath, schemaDeployment);
            bool frontEndChanged = WasFrontEndChanged(session, widgetsDirectoryPath, schemaDeployment);
            session.Log($"UpdateApp - was database changed: {tablesChanged}, was frontend changed: {frontEndChanged}");

            if (!tablesChanged && !frontEndChanged)
            {
                session.Log($"UpdateApp - widget {appName} is up to date, nothing to update");
                return;
            }

            if (tablesChanged)
            {
                // The schema is migrated before any site is stopped or any folder is moved. If
                // migration throws, the widget files and sites are untouched and the exception
                // goes straight to CreateApp.
                UpdateDatabaseSchema(session, widgetsDirectoryPath, connectionString, appName, tablesSql, isLocalDb);
            }

            // Example with widgets path W and name N: after a table change, W\N is replaced and
            // the backup goes to W\N_old beside it. After a frontend-only change, W\N\NWeb is
            // replaced and the backup goes to W\N\N_old, inside the backend folder.
            string replacedPath = tablesChanged ? backendPath : frontEndPath;
            string backupPath = tablesChanged ? Path.Combine(widgetsDirectoryPath, appName + "_old") : Path.Combine(backendPath, appName + "_old");
            bool backedUp = false;

            try
            {
                IisHelper.StopSite(appName + ".Client");
                if (tablesChanged)
                {
                    IisHelper.StopSite(appName + ".Server");
                }

                PathHelper.ReplaceDirectory(replacedPath, backupPath);
                // From this point on, the rollback treats backupPath as holding the previous
                // content and restores it.
                backedUp = true;

                if (tablesChanged)
                {
                    HandleBackEnd(session, schemaDeployment, installFolder, widgetsDirectoryPath);
                    Base44Helper.BackupAppDataDirectory(widgetsDirectoryPath, appName);
                }

                // The frontend is redeployed in both cases, because after a table change the
                // folder that contains it was replaced as well.
                HandleFrontEnd(session, schemaDeployment, frontEndPath, installFolder);

                if (tablesChanged)
                {
                    IisHelper.StartSite(appName + ".Server");
                }

                IisHelper.StartSite(appName + ".Client");
            }
            catch
            {
                // Restores the backup and restarts the sites, then rethrows so CreateApp logs the
                // error and skips saving snapshots.
                RollbackUpdate(session, appName, replacedPath, backupPath, backedUp);
                throw;
            }

            try
            {
                // Removing the backup is best effort; a failure only leaves the _old folder on
                // disk and is logged.
                Directory.Delete(backupPath, true);
            }
            catch (Exception ex)
            {
                session.Log($"UpdateApp - failed to delete backup directory {backupPath}. Exception: {ex}");
            }

            if (tablesChanged)
            {
                // The server site's binding is updated only after a table change, when the backend
                // was rebuilt with the current port.
                IisHelper.UpdateSitePort(appName + ".Server", schemaDeployment.IpAddress, schemaDeployment.ServerPort);
            }
        }

        /// <summary>
        /// Never throws: every error is logged. When a backup exists, any partly written new folder
        /// is deleted and the backup is moved back into place. Both sites are started either way,
        /// including the server site when only the client site had been stopped.
        /// </summary>
        private static void RollbackUpdate(Session session, string dbName, string replacedPath, string backupPath, bool isBackedUp)
        {
            session.Log($"RollbackUpdate - restoring widget {dbName}");
            try
            {
                if (isBackedUp)
                {
                    if (Directory.Exists(replacedPath))
                    {
                        Directory.Delete(replacedPath, true);
                    }
                    PathHelper.ReplaceDirectory(backupPath, replacedPath);
                }

                IisHelper.StartSite(dbName + ".Server");
                IisHelper.StartSite(dbName + ".Client");
                session.Log($"RollbackUpdate - restored widget {dbName}");
            }
            catch (Exception ex)
            {
                session.Log($"RollbackUpdate - failed to restore widget {dbName}. Exception: {ex}");
            }
        }

        /// <summary>
        /// Undoes CreateApp in order: both IIS sites, the database, the widget folder, then the
        /// widget row. Site names come from appName, while the database and the folder use the
        /// constant database name. There is no local error handling, so a failing step skips every
        /// step after it.
        /// </summary>
        private static void DeleteApp(Session session, string connectionString, int widgetId, string appName, string widgetsDirectoryPath)
        {
            session.Log($"DeleteApp - removing {DatabaseConstants.ObsDatabaseName} application");

            IisHelper.DeleteSite(appName + ".Client");
            IisHelper.DeleteSite(appName + ".Server");

            DropDatabase(connectionString, DatabaseConstants.ObsDatabaseName);

            string appPath = widgetsDirectoryPath + "\\" + DatabaseConstants.ObsDatabaseName;
            if (Directory.Exists(appPath))
            {
                Directory.Delete(appPath, true);
            }

            DeleteObsWidgetFromDatabase(widgetId, connectionString);
            session.Log("DeleteApp - removed application");
        }

        // returns widgetId
        private static int AddToDatabase(Session session, string connectionString, string dbName, string tablesSql, string installFolder, bool isLocalDb)
        {
            // The widget row is inserted first so its id exists. If creating the database or
            // relocating the LocalDB files fails, the row is deleted and the exception rethrown,
            // so the caller never receives an id for a half-created widget.
            session.Log("Adding database");

            int widgetId = CreateWidget(connectionString, dbName);

            session.Log("Created widget");

            try
            {
                AddAppDatabase(connectionString, dbName, tablesSql);

                session.Log("Added database");

                // On LocalDB installs, the new database's file location and the install folder are
                // also passed to DatabaseHelper.SetLocalDBFilesToGlobalPath.
                if (isLocalDb)
                {
                    string databaseDirectory = DatabaseHelper.GetDatabaseDirectoryLocation(dbName, DatabaseConstants.DefaultConnectionString);
                    DatabaseHelper.SetLocalDBFilesToGlobalPath(DatabaseHelper.ConfigureConnectionStringWithoutDatabaseSpecified(connectionString), databaseDirectory, installFolder, DatabaseConstants.ObsDatabaseName);
                }
            }
            catch
            {
                DeleteObsWidgetFromDatabase(widgetId, connectionString);
                throw;
            }

            return widgetId;
        }

        /// <summary>
        /// Opens a new connection for each call and adds parameters before opening it. The
        /// connection and command are disposed as soon as execute returns, so the execute delegate
        /// must finish all reading before it returns.
        /// </summary>
        private static T ExecuteCommand<T>(
            string connectionString,
            string commandText,
            CommandType commandType,
            Action<SqlParameterCollection> addParameters,
            Func<SqlCommand, T> execute)
        {
            using (var conn = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(commandText, conn) { CommandType = commandType })
            {
                addParameters(cmd.Parameters);
                conn.Open();
                return execute(cmd);
            }
        }

        private static void ExecuteNonQuery(
            string connectionString,
            string commandText,
            CommandType commandType,
            Action<SqlParameterCollection> addParameters)
            => ExecuteCommand(connectionString, commandText, commandType, addParameters, cmd => cmd.ExecuteNonQuery());

        /// <summary>
        /// ExecuteScalar yields the first column of the first row, or null when the command returns
        /// no rows.
        /// </summary>
        private static object ExecuteScalar(
            string connectionString,
            string commandText,
            CommandType commandType,
            Action<SqlParameterCollection> addParameters)
            => ExecuteCommand(connectionString, commandText, commandType, addParameters, cmd => cmd.ExecuteScalar());

        /// <summary>
        /// Removes the widget's row through the generic delete procedure, which is given the id,
        /// schema "dbo" and table "_Widgets".
        /// </summary>
        private static void DeleteObsWidgetFromDatabase(int widgetId, string connectionString)
        {
            ExecuteNonQuery(
                connectionString,
                "usp_Delete_Generic",
                CommandType.StoredProcedure,
                parameters =>
                {
                    parameters.Add("@Ids", SqlDbType.Int).Value = widgetId;
                    parameters.Add("@schema", SqlDbType.NVarChar, int.MaxValue).Value = "dbo";
                    parameters.Add("@table", SqlDbType.NVarChar, int.MaxValue).Value = "_Widgets";
                });
        }

        private static void DropDatabase(string connectionString, string dbName)
        {
            ExecuteNonQuery(
                connectionString,
                "usp_Drop_Database",
                CommandType.StoredProcedure,
                parameters => parameters.Add("@DbName", SqlDbType.NVarChar, int.MaxValue).Value = dbName);
        }

        /// <summary>
        /// A widget counts as installed exactly when its backend App_Data folder exists, the same
        /// folder CreateApp exposes as a virtual directory.
        /// </summary>
        private static bool DoesWidgetExists(string widgetsDirectoryPath, string widgetTitle)
            => Directory.Exists(widgetsDirectoryPath + "\\" + widgetTitle + "\\ApiTemplate\\ApiTemplate\\App_Data");

        private static string GetTablesSnapshotPath(string widgetsDirectoryPath, string dbName)
            => Path.Combine(widgetsDirectoryPath, dbName, WidgetsConstants.TablesSnapshotFileName);

        private static string GetFrontEndSnapshotPath(string widgetsDirectoryPath, string dbName)
            => Path.Combine(widgetsDirectoryPath, dbName, WidgetsConstants.FrontEndSnapshotFileName);

        /// <summary>
        /// Example: "CREATE  TABLE\n A (x INT) " becomes "CREATE TABLE A (x INT)". Statements are
        /// then sorted ordinally and joined with newlines, so reordering or re-indenting the Tables
        /// list produces the same snapshot.
        /// </summary>
        private static string NormalizeTables(IEnumerable<string> tables)
            => string.Join("\n", tables
                .Select(table => Regex.Replace(table.Trim(), @"\s+", " "))
                .OrderBy(table => table, StringComparer.Ordinal));

        /// <summary>
        /// The fingerprint is the build version constant, a colon, and the 64-character uppercase
        /// hex SHA-256 of the zip bytes with BitConverter's dashes removed. Changing either the
        /// constant or the zip forces a frontend redeploy.
        /// </summary>
        private static string GetFrontEndFingerprint(string frontEndZipPath)
        {
            using (var sha256 = SHA256.Create())
            using (var stream = File.OpenRead(frontEndZipPath))
            {
                var hash = BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", string.Empty);
                return WidgetsConstants.FrontEndBuildVersion + ":" + hash;
            }
        }

        /// <summary>
        /// Errs toward redeploying: a missing snapshot, an unreadable snapshot, or any exception
        /// while computing the current content, such as a missing zip, all count as changed. The
        /// current content is computed only when a snapshot file exists.
        /// </summary>
        private static bool WasSnapshotChanged(Session session, string snapshotPath, Func<string> getCurrentContent)
        {
            try
            {
                if (!File.Exists(snapshotPath))
                {
                    session.Log($"WasSnapshotChanged - snapshot {snapshotPath} not found, treating as changed");
                    return true;
                }

                var previousContent = File.ReadAllText(snapshotPath);
                return !string.Equals(previousContent, getCurrentContent());
            }
            catch (Exception ex)
            {
                session.Log($"WasSnapshotChanged - failed to compare with snapshot {snapshotPath}, treating as changed. Exception: {ex}");
                return true;
            }
        }

        /// <summary>
        /// Failure is only logged. A missing snapshot is then treated as changed on the next run,
        /// which triggers another redeploy.
        /// </summary>
        private static void SaveSnapshot(Session session, string snapshotPath, Func<string> getContent)
        {
            try
            {
                File.WriteAllText(snapshotPath, getContent());
            }
            catch (Exception ex)
            {
                session.Log($"SaveSnapshot - failed to save snapshot {snapshotPath}. Exception: {ex}");
            }
        }

        private static bool WereTablesChanged(Session session, string widgetsDirectoryPath, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment)
            => WasSnapshotChanged(session, GetTablesSnapshotPath(widgetsDirectoryPath, schemaDeployment.DbName), () => NormalizeTables(schemaDeployment.Tables));

        private static bool WasFrontEndChanged(Session session, string widgetsDirectoryPath, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment)
            => WasSnapshotChanged(session, GetFrontEndSnapshotPath(widgetsDirectoryPath, schemaDeployment.DbName), () => GetFrontEndFingerprint(schemaDeployment.PathToFrontEndZipDirectory));

        private static void SaveTablesSnapshot(Session session, string widgetsDirectoryPath, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment)
            => SaveSnapshot(session, GetTablesSnapshotPath(widgetsDirectoryPath, schemaDeployment.DbName), () => NormalizeTables(schemaDeployment.Tables));

        private static void SaveFrontEndSnapshot(Session session, string widgetsDirectoryPath, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment)
            => SaveSnapshot(session, GetFrontEndSnapshotPath(widgetsDirectoryPath, schemaDeployment.DbName), () => GetFrontEndFingerprint(schemaDeployment.PathToFrontEndZipDirectory));

        // returns inserted widget id
        private static int CreateWidget(string connectionString, string widgetTitle)
        {
            // Id 0 asks usp_Set_Widget to insert a new row, and the scalar result is taken as the
            // new id. Convert.ToInt32 turns a null result into 0, which CreateApp treats as no row
            // to roll back.
            var result = ExecuteScalar(
                connectionString,
                "usp_Set_Widget",
                CommandType.StoredProcedure,
                parameters =>
                {
                    parameters.Add("@Id", SqlDbType.Int).Value = 0;
                    parameters.Add("@Title", SqlDbType.NVarChar, int.MaxValue).Value = widgetTitle;
                });
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Always passes an empty project directory and IsLocalDb false; LocalDB file placement is
        /// handled afterwards by AddToDatabase.
        /// </summary>
        private static void AddAppDatabase(string connectionString, string dbName, string tablesSql)
        {
            ExecuteNonQuery(
                connectionString,
                "usp_Create_Database",
                CommandType.StoredProcedure,
                parameters =>
                {
                    parameters.Add("@DbName", SqlDbType.NVarChar, int.MaxValue).Value = dbName;
                    parameters.Add("@TablesSql", SqlDbType.NVarChar, int.MaxValue).Value = tablesSql;
                    parameters.Add("@ProjectDirectory", SqlDbType.NVarChar, int.MaxValue).Value = string.Empty;
                    parameters.Add("@IsLocalDb", SqlDbType.Bit).Value = false;
                });
        }

        /// <summary>
        /// The steps depend on one another in order: the shared ApiTemplate.zip is extracted into
        /// W\N, backend files are generated, the connection string is patched into the extracted
        /// Web.config, and then the project is rebuilt and the port set.
        /// </summary>
        private static void HandleBackEnd(Session session, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment, string installFolder, string widgetsDirectoryPath)
        {
            session.Log("HandleBackEnd - creating backend for widget: " + schemaDeployment.DbName);

            string backendDirectory = Path.Combine(widgetsDirectoryPath, schemaDeployment.DbName);

            string backendFilePath = installFolder + "Monitors AnyWhere\\Shared\\ApiTemplate.zip";
            ZipHelper.ExtractArchive(backendDirectory, backendFilePath);

            Base44Helper.GenerateBackEndFiles(widgetsDirectoryPath, schemaDeployment);
            UpdateConnectionString(session, schemaDeployment.DbName, installFolder, widgetsDirectoryPath);
            Base44Helper.RebuildApplication(widgetsDirectoryPath + "\\" + schemaDeployment.DbName + "\\ApiTemplate\\ApiTemplate\\ApiTemplate.csproj");
            Base44Helper.SetPortGlobally(schemaDeployment.ServerPort);
            session.Log("HandleBackEnd - created backend for widget: " + schemaDeployment.DbName);
        }

        private static void HandleFrontEnd(Session session, WidgetsViewModel.SchemaDeploymentViewModel schemaDeployment, string frontEndFilePath, string installFolder)
        {
            session.Log("HandleFrontEnd - creating frontend for widget: " + schemaDeployment.DbName);

            // Passing session.Log lets the helper write its progress into the installer log.
            Base44Helper.DeployFrontEnd(schemaDeployment, frontEndFilePath, WidgetsConstants.ObsRemoteSiteTitle, installFolder, session.Log);
            session.Log("HandleFrontEnd - created frontend for widget: " + schemaDeployment.DbName);
        }

        /// <summary>
        /// The file is opened as a mapped exe configuration. If it has no DefaultConnection entry,
        /// the lookup returns null and reading ConnectionString throws.
        /// </summary>
        private static string GetConnectionStringFromWidget(Session session, string webConfigPath)
        {
            var configMap = new System.Configuration.ExeConfigurationFileMap
            {
                ExeConfigFilename = webConfigPath
            };

            // open config file
            var config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configMap, System.Configuration.ConfigurationUserLevel.None);

            // read connection string
            return config.ConnectionStrings.ConnectionStrings["DefaultConnection"].ConnectionString;
        }

        /// <summary>
        /// Starts from the main server's connection string and points InitialCatalog at the widget
        /// database. For LocalDB it also sets AttachDBFilename to the formatted LocalDB directory
        /// plus "\" + the constant database name + ".mdf". Double quotes are removed from the
        /// result before it replaces the stub text in the widget's Web.config. The file is
        /// encrypted afterwards, as the main config is.
        /// </summary>
        private static void UpdateConnectionString(Session session, string databaseName, string installPath, string widgetsDirectoryPath)
        {
            var connStringBuilder = new SqlConnectionStringBuilder(GetConnectionStringFromWidget(session, GetServerWebConfigPath(installPath)));

            if (connStringBuilder.DataSource.StartsWith("(localdb)\\"))
            {
                connStringBuilder.AttachDBFilename = string.Format(DatabaseConstants.LocalDbDatabaseDirectory, installPath) + "\\" + DatabaseConstants.ObsDatabaseName + ".mdf";
            }
            var widgetConfigPath = widgetsDirectoryPath + "\\" + databaseName + $"\\{WidgetsConstants.BaseApiProjectName}\\{WidgetsConstants.BaseApiProjectName}\\Web.config";

            var text = File.ReadAllText(widgetConfigPath);
            connStringBuilder.InitialCatalog = databaseName;
            var configLine = connStringBuilder.ConnectionString.Replace("\"", "");

            text = text.Replace(WidgetsConstants.ConnectionStringStub, configLine);

            File.WriteAllText(widgetConfigPath, text);
            DatabaseHelper.EncryptWebConfigFile(widgetConfigPath);
        }

        /// <summary>
        /// Creates N_temp from the new DDL, extracts its schema into dac.dacpac in the widget
        /// folder, and deploys that package onto N with a backup before changes and with data-loss
        /// blocking off, so dropped columns lose their data. The finally block always tries to
        /// remove the dacpac and the temporary database.
        /// </summary>
        private static void UpdateDatabaseSchema(Session session, string widgetsDirectoryPath, string connectionString, string dbName, string tablesSql, bool isLocalDb)
        {
            session.Log("UpdateDatabaseSchema - updating widget database schema");

            string tempDatabaseName = dbName + "_temp";
            string latestSchemaGeneratedBydacpac = Path.Combine(widgetsDirectoryPath, dbName, "dac.dacpac");

            try
            {
                AddAppDatabase(connectionString, tempDatabaseName, tablesSql);

                string sqlConnectionString = connectionString;
                // The LocalDB connection string carries AttachDBFilename for the widget's main
                // database file, so that setting is removed and the catalog set to the temporary
                // database before DacServices connects.
                if (isLocalDb)
                {
                    var tempConnectionStringBuilder = new SqlConnectionStringBuilder(connectionString);
                    tempConnectionStringBuilder.Remove("AttachDBFilename");
                    tempConnectionStringBuilder.InitialCatalog = tempDatabaseName;
                    sqlConnectionString = tempConnectionStringBuilder.ConnectionString;
                }

                var services = new DacServices(sqlConnectionString);
                // DacServices progress messages are forwarded to the installer log.
                services.Message += (eventArgs, sender) =>
                {
                    session.Log(sender.Message.Message);
                };
                services.Extract(latestSchemaGeneratedBydacpac, tempDatabaseName, tempDatabaseName, new Version(1, 0, 0, 0));

                var package = DacPackage.Load(latestSchemaGeneratedBydacpac);
                var options = new DacDeployOptions { BackupDatabaseBeforeChanges = true, BlockOnPossibleDataLoss = false };
                // Passing true for upgradeExisting lets Deploy alter the existing widget database
                // in place instead of failing because it already exists.
                services.Deploy(package, dbName, true, options);
                session.Log("UpdateDatabaseSchema - deployed");
            }
            finally
            {
                // Cleanup errors are only logged, so they never hide an exception from the
                // deployment itself.
                try
                {
                    File.Delete(latestSchemaGeneratedBydacpac);
                    DropWidgetDatabase(connectionString, tempDatabaseName);
                }
                catch (Exception ex)
                {
                    session.Log($"UpdateDatabaseSchema - failed to clean up temporary database {tempDatabaseName}. Exception: {ex}");
                }
            }
        }

        /// <summary>
        /// Errors from the drop itself are logged here. Errors while reading the widget's
        /// web.config propagate to the per-widget catch in DeleteWidgets.
        /// </summary>
        private static void DropWidgetDatabase(Session session, string widgetName, string widgetsPath)
        {
            var webconfigPath = widgetsPath + "\\" + widgetName + "\\ApiTemplate\\ApiTemplate\\web.config";
            var connectionString = GetConnectionStringFromWidget(session, webconfigPath);
            try
            {
                DropWidgetDatabase(connectionString, widgetName);
                session.Log("Dropped " + widgetName + " widget database");
            }
            catch (Exception e)
            {
                session.Log($"DropOutdatedDatabase error - {e}");
                session.Log($"{e}");
            }
        }

        private static void DropWidgetDatabase(string connectionString, string dbName)
        {
            // The database name is formatted into DatabaseConstants.DropDatabaseCommand and is
            // also supplied as the @DbName parameter.
            ExecuteNonQuery(
                connectionString,
                string.Format(DatabaseConstants.DropDatabaseCommand, dbName),
                CommandType.Text,
                parameters => parameters.Add("@DbName", SqlDbType.NVarChar).Value = dbName);
        }
    }
}
