/*
 * Runs the database steps of a Windows Installer setup: first install, upgrade and removal, each
 * reading its inputs from the session's CustomActionData. The install and update actions derive
 * several variants of one connection string by text replacement. They switch the server to mixed
 * authentication, run the login scripts from the install path's DatabaseFiles folder and deploy
 * the schema from a DAC package. They then write the final connection string into two XML config
 * files and seed or normalise data through stored procedures. Most sub-steps catch their own
 * exceptions and only log them to the session, so later steps still run. User creation and a few
 * update steps instead throw into the action's outer handler.
 */
namespace BRINENIA.CustomAction.CustomActions
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.ServiceProcess;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;
    using Constants;
    using Extensions;
    using Helpers;
    using Zenlelin.Domain.Core.Entities;
    using Zenlelin.Domain.Core.Enumerations;
    using Zenlelin.Web.Data;
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.EntityFramework;
    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.SqlServer.Dac;
    using Microsoft.SqlServer.Management.Smo;
    using Microsoft.SqlServer.Management.Smo.Wmi;

    public static class DatabaseCustomActions
    {
        /// <summary>
        /// First-install action: prepares the server, recreates and publishes the database, writes
        /// the config files, seeds data and creates the first administrator. Any exception that
        /// escapes the sub-steps, such as bool.Parse failing on a flag that is not "true" or
        /// "false", is logged and turns the result into a failure.
        /// </summary>
        [CustomAction]
        public static ActionResult RegisterUser(Session session)
        {
            try
            {
                // The "CreateDatabase" entry carries the install folder path, not a flag. Every
                // script, package and config path below is that value with a relative path
                // appended directly, so it must end with a path separator.
                var databaseConnectionString = session.CustomActionData["ConnectionString"];
                var installPath = session.CustomActionData["CreateDatabase"];
                var remoteDatabaseConnectionString = session.CustomActionData["RemoteConnectionString"];
                var isRemoteDbInstallation = session.CustomActionData["IsRemoteDbInstallation"];
                // LocalDB mode is detected from the original connection string, before the remote
                // string can replace it on the next lines.
                var isLocalDBInstalation = databaseConnectionString.Contains(DatabaseConstants.LocalDbInstance);

                session.Log("Connection String <==>\n " + FormatLogMessage(databaseConnectionString));
                session.Log("Remote connection String <==>\n " + FormatLogMessage(remoteDatabaseConnectionString));

                // The remote string is used only when the flag parses as true and the remote
                // string is non-empty. With "True" and an empty remote string, the local one is
                // kept.
                if (bool.Parse(isRemoteDbInstallation.ToLower()) && !string.IsNullOrEmpty(remoteDatabaseConnectionString))                
                    databaseConnectionString = remoteDatabaseConnectionString;                    

                session.Log("<===> After File.Exists()\n " + FormatLogMessage(databaseConnectionString));

                if (isLocalDBInstalation) //Installing application in localDB mode
                {
                    // For LocalDB, stale database files are removed through the default
                    // connection. Then a test connection is made to the instance, and the instance
                    // is recreated if that connection fails.
                    var localDb = DatabaseHelper.ConfigureConnectionStringWithoutAttachedDatabase(databaseConnectionString);
                    DatabaseHelper.RemoveOutdatedDatabaseFiles(session, DatabaseConstants.DefaultConnectionString, DatabaseConstants.BrineNiaDatabaseName);
                    ConfigureLocalDbInstance(localDb, session);
                }

                // Server-level steps use a string with no database named, because the target
                // database is dropped and recreated below, and a connection naming it would fail
                // while it is missing.
                var databaseNoCatalog = DatabaseHelper.ConfigureConnectionStringWithoutDatabaseSpecified(databaseConnectionString);
                if (!isLocalDBInstalation)
                    ValidateDatabaseInstanceStatus(session, databaseNoCatalog);

                // Runs before any step that uses the SQL-user variant built on the next line, so
                // that the server accepts SQL logins by then.
                ChangeSqlServerAuthenticationMode(databaseNoCatalog, session);

                var databaseConnectionStringWithoutAttachedDatabase = databaseNoCatalog.Replace(
                    DatabaseConstants.IntegratedSecurityPart, DatabaseConstants.SqlUserPart);

                // CreateLogin's script runs on the integrated-security connection before the first
                // use of the SQL-user string, which is the publish call below.
                CreateLogin(session, databaseNoCatalog, installPath);
                CreateActiveDirectoryLogin(session, databaseConnectionStringWithoutAttachedDatabase, installPath);

                // Drop comes before publish, so the package is deployed into a fresh database. A
                // failed drop is only logged, and publish then upgrades whatever database is left.
                DropOutdatedDatabase(session, databaseNoCatalog);
                PublishDatabase(session, databaseConnectionStringWithoutAttachedDatabase);

                // The Active Directory login script runs a second time, now that the published
                // database exists.
                CreateActiveDirectoryLogin(session, databaseConnectionStringWithoutAttachedDatabase, installPath);

                // Keeps the connection string from before the authentication swap. The data script
                // and the administrator user below connect with this copy.
                var regdefconn = databaseConnectionString;
                // Whichever Windows-authentication marker the string holds is replaced by the
                // SQL-user authentication part. The Windows-user marker is checked first, and
                // integrated security is replaced only when that marker is absent.
                databaseConnectionString = databaseConnectionString.Contains(DatabaseConstants.SqlWindowsAuthenticationUserPart)
                    ? databaseConnectionString.Replace(DatabaseConstants.SqlWindowsAuthenticationUserPart, DatabaseConstants.SqlUserAuthenticationPart)
                    : databaseConnectionString.Replace(DatabaseConstants.IntegratedSecurityPart, DatabaseConstants.SqlUserAuthenticationPart);

                if (isLocalDBInstalation)
                {
                    // LocalDB goes back to integrated security, and both strings get the attached
                    // database file path under the install folder.
                    databaseConnectionString = databaseConnectionString.Replace(
                         DatabaseConstants.NonIntegratedSecurityPart, DatabaseConstants.IntegratedSecurityPart);

                    regdefconn = DatabaseHelper.FixConnectionStringWithAttachedDatabase(
                         regdefconn, installPath);

                    databaseConnectionString = DatabaseHelper.FixConnectionStringWithAttachedDatabase(
                        databaseConnectionString, installPath);

                    var globalDatabaseFilesLocation = DatabaseHelper.GetDatabaseDirectoryLocation(
                        DatabaseConstants.BrineNiaDatabaseName, DatabaseConstants.DefaultConnectionString);

                    // Places the LocalDB database files from the global database directory into
                    // the install path for the attached-file strings to find.
                    DatabaseHelper.SetLocalDBFilesToGlobalPath(
                        databaseConnectionStringWithoutAttachedDatabase, 
                        globalDatabaseFilesLocation,
                        installPath, 
                        DatabaseConstants.BrineNiaDatabaseName);
                }

                    //Configure connectionStrings
                    SetManualAuthenticationConnectionString(
                        string.Format(ConfigsConstants.WebConfigPath, installPath), databaseConnectionString);

                    // Both config files get the same string. For LocalDB that is the
                    // attached-file, integrated-security version.
                    SetManualAuthenticationConnectionString(
                        string.Format(ConfigsConstants.BrineNiaDataConfigPath, installPath), databaseConnectionString);

                // Recovery model and encryption run after both config writes. Whatever
                // EncryptWebConfigFile does therefore applies to a file that already holds the new
                // connection string.
                DatabaseHelper.SetSimpleRecoveryModel(databaseConnectionString, DatabaseConstants.BrineNiaDatabaseName);
                DatabaseHelper.EncryptWebConfigFile(installPath);

                session.Log("WebConfigPath ==> " + string.Format(ConfigsConstants.WebConfigPath, installPath));

                //Fill Role, Trigger, Widget & Column Tables
                try
                {
                    // A failing data script is logged and skipped, and user creation below is
                    // still attempted. Because RunSqlScript stops at the first failing batch, the
                    // batches before it stay applied.
                    RunSqlScript(regdefconn,installPath + @"Monitors AnyWhere\DatabaseFiles\DatabaseData.sql");
                }
                catch (Exception ex)
                {
                    session.Log("Connection string when inserting data: " + FormatLogMessage(regdefconn));
                    session.Log(ex.Message);
                }

                // Unlike most steps, this one throws on failure, and that sends the whole action
                // to the failure result.
                CreateApplicationUser(session, regdefconn);
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Upgrade action. It has no outer try, so anything thrown before the normalisation block
        /// escapes the custom action. After that point, failures set the result to Failure but
        /// still return normally.
        /// </summary>
        [CustomAction]
        public static ActionResult UpdateDataBase(Session session)
        {
            var installPath = session.CustomActionData["CreateDatabase"];
            var databaseConnectionString = session.CustomActionData[DatabaseConstants.UpdateConnectionStringVariable];
            var isLocalDBInstalation = databaseConnectionString.Contains(DatabaseConstants.LocalDbInstance);

            // The update string may lack the authentication parameters, so they are inserted
            // before the attached-file part is stripped. The instance is checked or recreated and
            // then started.
            if (isLocalDBInstalation)
            {
                databaseConnectionString = FixMissedConnectionStringParams(databaseConnectionString);
                databaseConnectionString = DatabaseHelper.ConfigureConnectionStringWithoutAttachedDatabase(databaseConnectionString);
                ConfigureLocalDbInstance(databaseConnectionString, session);
                CustomActionsHelper.ExecuteCmdCommand(DatabaseConstants.LocalDbApplicationName, DatabaseConstants.StartLocalDbInstanceCommand);
            }

            var noCatalogConnectionString = DatabaseHelper.ConfigureConnectionStringWithoutDatabaseSpecified(databaseConnectionString);
            ChangeSqlServerAuthenticationMode(noCatalogConnectionString, session);

            // Same login scripts as on install, here in reverse order. Both run on the connection
            // with no database named, so they work whether or not the database exists yet.
            CreateActiveDirectoryLogin(session, noCatalogConnectionString, installPath);
            CreateLogin(session, noCatalogConnectionString, installPath);

            // Yields exactly one authentication setting: the integrated part is dropped if a
            // SQL-user part is already present, or replaced by one otherwise.
            var databaseConnectionStringWithoutAttachedDatabase = ConfigureConnectionWithSqlUser(databaseConnectionString);

            // LocalDB files are placed only when the general database file is not already at its
            // install-path location, so an existing attached database is left in place.
            if (isLocalDBInstalation && !System.IO.File.Exists(string.Format(DatabaseConstants.LocalDbGeneralDatabaseFileLocation, installPath)))
            {
                var globalDatabaseFilesLocation = DatabaseHelper.GetDatabaseDirectoryLocation(
                        DatabaseConstants.BrineNiaDatabaseName, DatabaseConstants.DefaultConnectionString);

                DatabaseHelper.SetLocalDBFilesToGlobalPath(
                    noCatalogConnectionString,
                    globalDatabaseFilesLocation,
                    installPath,
                    DatabaseConstants.BrineNiaDatabaseName);
            }

            // The publish outcome becomes the action's return value unless the block below fails.
            // A publish failure does not stop the later steps.
            var result = PublishDatabase(session, databaseConnectionStringWithoutAttachedDatabase);

            CreateActiveDirectoryLogin(session, databaseConnectionStringWithoutAttachedDatabase, installPath);

            try
            {
                // Normalisation runs first in the block, so if any of its stored procedures
                // throws, the config writes and encryption below are skipped and the result is
                // Failure.
                NormalizeDatabaseOnUpdate(session, databaseConnectionString, installPath);                

                //Configure web.Configs connectionString
                SetManualAuthenticationConnectionString(
                    string.Format(ConfigsConstants.WebConfigPath, installPath), databaseConnectionStringWithoutAttachedDatabase);

                SetManualAuthenticationConnectionString(
                    string.Format(ConfigsConstants.BrineNiaDataConfigPath, installPath), databaseConnectionStringWithoutAttachedDatabase);
                
                if (isLocalDBInstalation)
                {
                    // For LocalDB, the string is rebuilt from the untouched session value. The
                    // config entries just written are then overwritten with an
                    // integrated-security, attached-file version.
                    var newDbConnection = session.CustomActionData[DatabaseConstants.UpdateConnectionStringVariable];
                    newDbConnection = newDbConnection.Replace(DatabaseConstants.NonIntegratedSecurityPart, DatabaseConstants.IntegratedSecurityPart);
                    newDbConnection = FixMissedConnectionStringParams(newDbConnection);

                    newDbConnection = DatabaseHelper.FixConnectionStringWithAttachedDatabase(
                        newDbConnection, installPath);

                    SetManualAuthenticationConnectionString(
                        string.Format(ConfigsConstants.WebConfigPath, installPath), newDbConnection);

                    SetManualAuthenticationConnectionString(
                        string.Format(ConfigsConstants.BrineNiaDataConfigPath, installPath), newDbConnection);

                    DatabaseHelper.SetSimpleRecoveryModel(
                        newDbConnection, DatabaseConstants.BrineNiaDatabaseName);
                }

                // For other servers, the recovery model is set through the SQL-user string that
                // was written to the configs.
                if (!isLocalDBInstalation)
                    DatabaseHelper.SetSimpleRecoveryModel(
                        databaseConnectionStringWithoutAttachedDatabase, DatabaseConstants.BrineNiaDatabaseName);

                DatabaseHelper.EncryptWebConfigFile(installPath);
            }
            catch (Exception ex)
            {
                // Overrides even a successful publish result, and only the message is logged.
                result = ActionResult.Failure;
                session.Log(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Removal action. It tries to point the connection at the local server name reported by
        /// SQLCMD, then runs the drop script batch by batch. Only a file read failure (IOException)
        /// makes it fail, while SQL errors are logged and it still returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult DropDatabase(Session session)
        {
            try
            {
                // Read before anything else, so a missing script file is the one error that fails
                // this action.
                var script = System.IO.File.ReadAllText(session.CustomActionData["CreateDatabase"] + @"Monitors AnyWhere\DatabaseFiles\DropDatabase.sql");
                var connectionString = session.CustomActionData["ConnectionString"];

                //Get localhost SERVERNAME
                try
                {
                    // Lists visible servers through the command-line tool and captures its
                    // standard output without opening a window.
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("cmd", "/c SQLCMD -L")
                    {
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    System.Diagnostics.Process p = new System.Diagnostics.Process()
                    {
                        StartInfo = psi
                    };

                    p.Start();
                    string output = p.StandardOutput.ReadToEnd();
                    // Takes the text from the first space onward, strips every space and drops the
                    // last two characters. For output "x  A B\r\n": from index 1 it is "  A
                    // B\r\n", without spaces "AB\r\n", and after the removal "AB".
                    output = output.Substring(output.IndexOf(' ')).Replace(" ", string.Empty)
                        .Remove(output.Substring(output.IndexOf(' ')).Replace(" ", ""
                        ).Length - 2, 2);
                    // Keeps the original string from its first ';' onward and puts the parsed name
                    // in front as the data source. If the output has no space or the string has no
                    // ';', Substring or Remove throws, the error is logged, and the string stays
                    // unchanged.
                    connectionString = "Data Source =" + output + connectionString.Remove(0, connectionString.IndexOf(';'));

                }
                catch (Exception ex)
                {
                    session.Log(ex.Message);
                }
                

                // Splits the script at lines that hold only GO, in any case and with optional
                // whitespace, because SqlCommand cannot execute a GO separator. Blank pieces are
                // skipped below.
                var sqlCmds = Regex.Split(script, "^\\s*GO\\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase); 

                try
                {
                    var conn = new SqlConnection(connectionString);
                    conn.Open();
                    foreach (var sqlCmd in sqlCmds)
                    {
                        if (sqlCmd.Trim() != "")
                        {
                            using (var command = new System.Data.SqlClient.SqlCommand(sqlCmd, conn))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    conn.Close();
                }
                catch (Exception ex)
                {
                    // Any SQL failure stops the remaining batches. Batches already run stay
                    // applied, since no transaction wraps them.
                    session.Log(ex.Message);
                }
            }
            catch (System.IO.IOException ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Creates the company named by "UserCompany" and inserts its default launchers. A
        /// SqlException is logged rather than thrown, and the id is returned as it stands. If
        /// company creation fails, the id is 0. If only the launcher insert fails, the new id is
        /// still returned.
        /// </summary>
        private static int CreateUserCompany(Session session, string connectionString)
        {
            var companyName = session.CustomActionData["UserCompany"];
            var installPath = session.CustomActionData[DatabaseConstants.CreateDatabaseVariable];
            var companyId = 0;

            try
            {
                companyId = CreateCompany(connectionString, companyName);
                // Default Launchers
                InsertDefaultLaunchers(connectionString, companyId, installPath);
            }
            catch (SqlException ex)
            {
                session.Log("Connection string when inserting company: " + FormatLogMessage(connectionString));
                session.Log(ex.Message);
            }

            return companyId;
        }

        /// <summary>
        /// Creates the first user, an enabled administrator whose user name is the e-mail. It first
        /// creates the company and the version-control row, whose SQL errors are only logged.
        /// </summary>
        private static void CreateApplicationUser(Session session, string connectionString)
        {
            var firstName = session.CustomActionData["UserFirstName"];
            var lastName = session.CustomActionData["UserLastName"];
            var email = session.CustomActionData["UserEmail"];
            var password = session.CustomActionData["UserPassword"];        

        // A company id of 0 here means company creation failed, yet the user is still created with
        // that id.
        var companyId = CreateUserCompany(session, connectionString);

            try
            {
                InsertDatabaseVersionControl(connectionString);
            }
            catch (SqlException ex)
            {
                session.Log("Connection string when inserting version control: " + FormatLogMessage(connectionString));
                session.Log(ex.Message);
            }

            var user = new ApplicationUser()
            {
                DateRegistered = DateTime.Now,
                Email = email,
                FirstName = firstName,
                LastName = lastName,
                CompanyId = companyId,
                UserName = email,
                EmailConfirmed = true,
                IsMainDashboardAllowed = true,
                LastReloginAffectingUpdate = DateTime.Now,
                ShouldPasswordExpire = false,
                LastPasswordUpdateDate = DateTime.Now,
                LastLoginDate = DateTime.Now,
                IsActive = true,
                AccountStatus = AccountStatus.Enabled,
                Id = Guid.NewGuid().ToString(),
                ShouldAcceptLegalConsent = false
            };

            var applicationDbContext = new ApplicationDbContext(connectionString);
            var manager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(applicationDbContext));
            // User names are e-mail addresses, so non-alphanumeric characters such as '@' and '.'
            // must be allowed. A second user with the same e-mail is rejected.
            manager.UserValidator = new UserValidator<ApplicationUser>(manager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = true
            };

            // A failed user creation or role assignment throws, so the calling action fails.
            var createResult = manager.CreateAsync(user, password).GetAwaiter().GetResult();
            // The custom action entry point is synchronous, so the async Identity calls are
            // blocked on. The error texts are joined with "; " into one message.
            if (!createResult.Succeeded)
                throw new InvalidOperationException(string.Join("; ", createResult.Errors));
            // The role must already exist in the database. If it does not, the call fails or
            // throws, and either way the calling action fails.
            var roleResult = manager.AddToRoleAsync(user.Id, "Administrator").GetAwaiter().GetResult();
            if (!roleResult.Succeeded)
                throw new InvalidOperationException(string.Join("; ", roleResult.Errors));
        }

        /// <summary>
        /// Deploys the schema package from the install folder into the database named by the
        /// constant. It returns Failure after logging, instead of throwing, so callers decide
        /// whether to go on.
        /// </summary>
        private static ActionResult PublishDatabase(Session session, string databaseConnectionString)
        {
            try
            {                
                var dacpac = DacPackage.Load(session.CustomActionData[DatabaseConstants.CreateDatabaseVariable] + @"Monitors AnyWhere\DatabaseFiles\Zenlelin.Infrastructure.Database.dacpac");

                var service = new DacServices(databaseConnectionString);

                // A backup is taken before changes. Changes that could lose data are allowed
                // rather than blocking the deployment.
                var options = new DacDeployOptions
                {
                    BackupDatabaseBeforeChanges = true,
                    BlockOnPossibleDataLoss = false
                };

                // Forwards each deployment progress message to the installer log.
                service.Message += (sender, eventArgs) => session.Log(eventArgs.Message.Message);
                // The third argument, upgradeExisting, updates an existing database instead of
                // failing when one is already there.
                service.Deploy(dacpac, DatabaseConstants.BrineNiaDatabaseName, true, options);
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Runs the drop script, then removes leftover database files. A failed script is logged
        /// and the file removal still runs. Any other error is logged, and nothing is rethrown.
        /// </summary>
        private static void DropOutdatedDatabase(Session session, string connectionString)
        {
            try
            {
                var dropDatabasePath = session.CustomActionData["CreateDatabase"];

                try
                {
                    RunSqlScript(connectionString, dropDatabasePath + @"Monitors AnyWhere\DatabaseFiles\DropDatabase.sql");
                    session.Log("DropDatabase script executed");
                }
                catch (Exception ex)
                {
                    session.Log(ex.Message);
                }

                DatabaseHelper.RemoveOutdatedDatabaseFiles(
                    session, connectionString, DatabaseConstants.BrineNiaDatabaseName);
            }
            catch (Exception ex)
            {
                session.Log("Connection string when drop db: " + FormatLogMessage(connectionString));
                session.Log("DropOutdatedDatabase error - " + ex.Message);
            }
        }


        /// <summary>
        /// Reads the server name from the connection, then uses SMO to switch the server to mixed
        /// authentication if needed. The login mode change takes effect only after the SQL Server
        /// service restarts, which is done here through WMI. All errors are logged and swallowed.
        /// </summary>
        private static void ChangeSqlServerAuthenticationMode(string windowsAuthenticationConnectionString, Session session)
        {
            try
            {
                var sqlConnection = new SqlConnection(windowsAuthenticationConnectionString);
                var databaseServerNameCommand = new SqlCommand(DatabaseConstants.SelectServerNameQuery, sqlConnection);
                sqlConnection.Open();

                var serverName = string.Empty;
                var reader = databaseServerNameCommand.ExecuteReader();

                // If the query returns several rows, the last value wins. If it returns none, the
                // name stays empty.
                while (reader.Read())
                    serverName = reader[0].ToString();

                var server = new Server(serverName);
                server.ConnectionContext.Connect();

                // When the server is already in mixed mode, nothing changes and the service is not
                // restarted.
                if (server.LoginMode != ServerLoginMode.Mixed)
                {
                    server.Settings.LoginMode = ServerLoginMode.Mixed;
                    server.Settings.Alter();
                    server.Refresh();                    

                    var managedComputer = new ManagedComputer();
                    
                    string sqlServiceName;
                    // A named instance is the part after the backslash. For "HOST\SQLEXPRESS",
                    // "SQLEXPRESS" is formatted into the named-service pattern. A name without a
                    // backslash uses the default service name.
                    if (serverName.Contains(@"\")) // Check if Named instance is set
                    {
                        var instance = serverName.Split('\\')[1];
                        sqlServiceName = string.Format(DatabaseConstants.NamedSqlServiceName, instance);
                    }
                    else sqlServiceName = DatabaseConstants.DefaultSqlServiceName; // Check if Default instance is set
                    
                    // The service is found by name among the machine's services listed through
                    // WMI.
                    var sqlServiceInstance = managedComputer.Services[sqlServiceName];

                    // The service is stopped only if it is running, and the code polls with
                    // Refresh until the state reads Stopped. Then it starts the service and polls
                    // until the state reads Running.
                    if (sqlServiceInstance.ServiceState == ServiceState.Running)
                    {
                        sqlServiceInstance.Stop();
                        sqlServiceInstance.Alter();

                        while (sqlServiceInstance.ServiceState != ServiceState.Stopped)
                            sqlServiceInstance.Refresh();
                    }

                    sqlServiceInstance.Start();
                    sqlServiceInstance.Alter();

                    while (sqlServiceInstance.ServiceState != ServiceState.Running)
                        sqlServiceInstance.Refresh();
                }
            }
            catch (Exception ex)
            {
                session.Log("Connection string when changing authentication mode: " + FormatLogMessage(windowsAuthenticationConnectionString));
                session.Log(ex.Message);
            }
        }

        /// <summary>
        /// Sets the connectionString attribute of the first add element under the first
        /// connectionStrings element. If either element is missing, the attribute is not set, but
        /// the file is still re-saved.
        /// </summary>
        private static void SetManualAuthenticationConnectionString(string pathToWebConfig, string connectionString)
        {

            var webConfigContent = System.IO.File.ReadAllText(pathToWebConfig);
            var escapedConnectionString = EscapeConnectionStringSeparators(connectionString);
            var webConfigDocument = XDocument.Parse(webConfigContent);

            // Descendants matches by local name with no namespace, so a connectionStrings element
            // in an XML namespace would not be found.
            var connectionStringsElement = webConfigDocument.Descendants("connectionStrings").FirstOrDefault();
            var connectionStringsAddElement = connectionStringsElement?.Descendants("add").FirstOrDefault();
            connectionStringsAddElement?.SetAttributeValue("connectionString", escapedConnectionString);
            webConfigDocument.Save(pathToWebConfig);
        }

        /// <summary>
        /// Doubles every occurrence of the separator character: a string holding it twice ends up
        /// holding it four times.
        /// </summary>
        private static string EscapeConnectionStringSeparators(string connectionString)
        {
            return connectionString.Replace(string.Empty + DatabaseConstants.ConnectionStringSeparator,
                string.Empty + DatabaseConstants.ConnectionStringSeparator +
                DatabaseConstants.ConnectionStringSeparator);
        }

        /// <summary>
        /// Calls the company-creation procedure and returns its first column. That value must be a
        /// non-null int, or the cast throws.
        /// </summary>
        private static int CreateCompany(string connectionString, string companyName)
        {
            var sqlConnection = new SqlConnection(connectionString);
            sqlConnection.Open();
            int createdCompanyId;

            using (var command = new SqlCommand("usp_Create_Company", sqlConnection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.Add("@CompanyName", System.Data.SqlDbType.NVarChar, Int32.MaxValue).Value = companyName;
                createdCompanyId = (int)command.ExecuteScalar();
            }
            sqlConnection.Close();
            return createdCompanyId;
        }

        /// <summary>
        /// Adds the default launchers for one company. The install path is passed to the procedure
        /// unchanged.
        /// </summary>
        private static void InsertDefaultLaunchers(string connectionString, int companyId, string installPath)
        {
            var sqlConnection = new SqlConnection(connectionString);

            sqlConnection.Open();

            using (var command = new SqlCommand("_internal_use_sp_InsertDefaultLaunchers", sqlConnection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.Add("@CompanyId", System.Data.SqlDbType.VarChar).Value = companyId;
                command.Parameters.Add("@InstallPath", System.Data.SqlDbType.NVarChar).Value = installPath;
                command.ExecuteNonQuery();
            }

            sqlConnection.Close();
        }

        private static void InsertDatabaseVersionControl(string connectionString)
        {
            var sqlConnection = new SqlConnection(connectionString);

            sqlConnection.Open();

            using (var command = new SqlCommand("usp_Insert_Database_Version_Control", sqlConnection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.ExecuteNonQuery();
            }

            sqlConnection.Close();
        }

        /// <summary>
        /// Runs a parameterless procedure on its own connection. Its SqlException propagates to
        /// NormalizeDatabaseOnUpdate's caller.
        /// </summary>
        private static void SetLaunchersPositions(string connectionString)
        {
            var sqlConnection = new SqlConnection(connectionString);
            sqlConnection.Open();

            using (var command = new SqlCommand("usp_Set_LaunchersPositions", sqlConnection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.ExecuteNonQuery();
            }

            sqlConnection.Close();
        }

        /// <summary>
        /// Runs the database normalisation procedure. Like its neighbours, it opens a new
        /// connection for the single call.
        /// </summary>
        private static void NormalizeDatabaseRecords(string connectionString)
        {
            var sqlConnection = new SqlConnection(connectionString);
            sqlConnection.Open();

            using (var command = new SqlCommand("normalize_Database", sqlConnection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.ExecuteNonQuery();
            }

            sqlConnection.Close();
        }

        /// <summary>
        /// Reruns the data script on update, and logs a failure without rethrowing. The folder name
        /// in this path differs in case from the one used on install.
        /// </summary>
        private static void UpdateRolesTable(Session session, string connectionString, string path)
        {
            try
            {
                RunSqlScript(connectionString, path + @"Monitors Anywhere\DatabaseFiles\DatabaseData.sql");
            }
            catch (Exception ex)
            {
                session.Log("Connection string when inserting data: " + FormatLogMessage(connectionString));
                session.Log(ex.Message);
            }           
        }

        /// <summary>
        /// Returns the first column of each row as an int. An empty result gives an empty list.
        /// </summary>
        private static IEnumerable<int> GetAllCompaniesIds(string connectionString)
        {
            var result = new List<int>();
            var sqlConnection = new SqlConnection(connectionString);

            sqlConnection.Open();

            using (var command = new SqlCommand("usp_Select_Companies_Ids", sqlConnection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var id = (int)reader[0];
                    result.Add(id);
                }

                reader.Close();
            }

            sqlConnection.Close();

            return result;
        }

        /// <summary>
        /// The procedure receives the company id, which is converted for the VarChar parameter, and
        /// the folder path built by the caller.
        /// </summary>
        private static void NormalizeDefaultLaunchers(string connectionString, int companyId, string installPath)
        {
            var sqlConnection = new SqlConnection(connectionString);

            sqlConnection.Open();

            using (var command = new SqlCommand("_internal_use_sp_DefaultLaunchersNormalization", sqlConnection))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.Add("@companyId", System.Data.SqlDbType.VarChar).Value = companyId;
                command.Parameters.Add("@InstallPath", System.Data.SqlDbType.NVarChar).Value = installPath;

                command.ExecuteNonQuery();
            }

            sqlConnection.Close();
        }

        /// <summary>
        /// Executes a script file batch by batch on one open connection, so session settings carry
        /// over between batches. The first failing batch throws, and later batches do not run.
        /// </summary>
        private static void RunSqlScript(string connectionString, string scriptPath)
        {
            var script = System.IO.File.ReadAllText(scriptPath);

            // The same GO-line split as in DropDatabase. Empty pieces are skipped in the loop.
            var sqlCmds = Regex.Split(script, "^\\s*GO\\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).ToList();

            var conn = new SqlConnection(connectionString);
            conn.Open();
            foreach (var sqlCmd in sqlCmds)
            {
                if (sqlCmd.Trim() != "")
                {
                    using (var command = new System.Data.SqlClient.SqlCommand(sqlCmd, conn))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            conn.Close();
        }

        /// <summary>
        /// Used as a reachability probe: it throws if the connection cannot be opened.
        /// </summary>
        private static void CheckSqlConnection(string connectionString)
        {
            var conn = new SqlConnection(connectionString);
            conn.Open();
            conn.Close();
        }

        /// <summary>
        /// Runs three cmd.exe commands in sequence. They are called only after a LocalDB test
        /// connection has failed.
        /// </summary>
        private static void FixLocalDBRegistryValues()
        {
            CustomActionsHelper.ExecuteCmdCommand("cmd.exe", DatabaseConstants.StopLocalDBInstanceCommand);
            CustomActionsHelper.ExecuteCmdCommand("cmd.exe", DatabaseConstants.DeleteLocalDBInstanceCommand);
            CustomActionsHelper.ExecuteCmdCommand("cmd.exe", DatabaseConstants.CreateLocalDBInstanceCommand);

        }

        /// <summary>
        /// Probes the LocalDB connection, and on any failure runs the instance reset commands. A
        /// reset error is logged, and no second probe follows.
        /// </summary>
        private static void ConfigureLocalDbInstance(string connectionString, Session session)
        {
            try
            {
                CheckSqlConnection(connectionString);
            }
            catch
            {
                try
                {
                    FixLocalDBRegistryValues();
                }
                catch (Exception ex)
                {
                    session.Log("Connection string when fixing localDb connection issue: " + FormatLogMessage(connectionString));
                    session.Log(ex.Message);
                }
            }
        }

        private static string ConfigureConnectionWithSqlUser(string connectionString)
        {
            return connectionString.Contains(DatabaseConstants.SqlUserPart)
                ? connectionString.Replace(DatabaseConstants.IntegratedSecurityPart + ";", "")
                : connectionString.Replace(DatabaseConstants.IntegratedSecurityPart, DatabaseConstants.SqlUserPart);
        }

        /// <summary>
        /// Inserts missing authentication parts, each right after the ';' that follows a given
        /// parameter. The ';' after that parameter must exist for the insert to land at a segment
        /// boundary.
        /// </summary>
        private static string FixMissedConnectionStringParams(string connectionString)
        {
            if (!connectionString.Contains(DatabaseConstants.IntegratedSecurityParameter))
            {
                // For "Initial Catalog=Db;Rest" with "Initial Catalog" at 0: the search starts at
                // 1, the ';' is found at 18, and the integrated part plus ';' is inserted at 19,
                // before "Rest". If the parameter is absent, IndexOf gives -1 and the search
                // starts at 0.
                var dsIndex = connectionString.IndexOf(DatabaseConstants.InitialCatalogParameter) + 1;
                var sIndex = dsIndex + connectionString.Substring(dsIndex).IndexOf(';');
                connectionString = connectionString.Insert(sIndex + 1, DatabaseConstants.IntegratedSecurityPart + ";");
            }

            // Runs after the first insert, so the integrated-security parameter it searches for is
            // normally present by now.
            if (!connectionString.Contains(DatabaseConstants.SqlUserPart))
            {
                var dsIndex = connectionString.IndexOf(DatabaseConstants.IntegratedSecurityParameter) + 1;
                var sIndex = dsIndex + connectionString.Substring(dsIndex).IndexOf(';');
                connectionString = connectionString.Insert(sIndex + 1, DatabaseConstants.SqlUserPart + ";");
            }

            return connectionString;
        }

        /// <summary>
        /// Tests the connection. On a SqlException, it starts the named-instance service if it is
        /// not running. Every error is logged, and none is thrown.
        /// </summary>
        private static void ValidateDatabaseInstanceStatus(Session session, string connectionString)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                }
            }
            catch (SqlException sqlException)
            {
                session.Log("SQL Exception in ValidateDatabaseInstanceStatus");
                session.Log(sqlException.Message);

                try
                {
                    // Named-instance services follow the MSSQL$<instance> pattern. For
                    // "SQLEXPRESS", that is "MSSQL$SQLEXPRESS".
                    var instanceName = session.CustomActionData["InstanceName"];
                    var sqlExpressName = $"MSSQL${instanceName}";

                    // A null instance name skips the restart, even though the service name was
                    // built first.
                    if (instanceName != null && !IsServiceRunning(sqlExpressName))
                    {
                        session.Log($"Starting the SQL Server service for instance: {instanceName}");
                        StartService(sqlExpressName);
                    }
                }
                catch
                {
                    // This logs the original connection error, not the error from the restart
                    // attempt.
                    session.Log($"SQL Exception in ValidateDatabaseInstanceStatus on restarting SQL instance");
                    session.Log(sqlException.Message);
                }
            }
            catch (Exception ex)
            {
                session.Log("Exception in ValidateDatabaseInstanceStatus");
                session.Log(ex.Message);
            }            
        }

        /// <summary>
        /// Reading Status for a service that is not installed throws. In
        /// ValidateDatabaseInstanceStatus that error ends in the inner catch.
        /// </summary>
        private static bool IsServiceRunning(string serviceName)
        {
            var serviceController = new ServiceController(serviceName);
            return serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running;
        }

        private static void StartService(string serviceName)
        {
            var serviceController = new ServiceController(serviceName);
            serviceController.Start();
            // Has no timeout, so the call blocks until the service reports Running.
            serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Runs the login script. A failure is logged and swallowed, so setup continues without
        /// rethrowing.
        /// </summary>
        private static void CreateLogin(Session session, string connectionString, string path)
        {
            try
            {
                RunSqlScript(connectionString, path + @"Monitors AnyWhere\DatabaseFiles\CreateLogin.sql");
            }
            catch (Exception ex)
            {
                session.Log("Connection string when creating login: " + FormatLogMessage(connectionString));
                session.Log(ex.Message);
            }
        }

        /// <summary>
        /// Same pattern for the Active Directory login script. It is called both before and after
        /// publishing.
        /// </summary>
        private static void CreateActiveDirectoryLogin(Session session, string connectionString, string path)
        {
            try
            {
                RunSqlScript(connectionString, path + @"Monitors AnyWhere\DatabaseFiles\CreateActiveDirectoryLogin.sql");
            }
            catch (Exception ex)
            {
                session.Log("Connection string when CreateActiveDirectoryLogin: " + FormatLogMessage(connectionString));
                session.Log(ex.Message);
            }
        }

        /// <summary>
        /// Update-time data steps in a fixed order: per-company launchers, launcher positions,
        /// version control, record normalisation, then the data script. The first four throw into
        /// UpdateDataBase's catch. The data script step only logs its errors.
        /// </summary>
        private static void NormalizeDatabaseOnUpdate(Session session, string databaseConnectionString, string installPath)
        {
            //Normalize default launchers
            foreach (var id in GetAllCompaniesIds(databaseConnectionString))
            {
                // The launcher procedure receives the install path with a folder name appended and
                // no trailing separator.
                NormalizeDefaultLaunchers(databaseConnectionString, id, installPath + @"Monitors Anywhere");
            }

            SetLaunchersPositions(databaseConnectionString);

            // A version-control row is inserted on each update, after the launchers and before
            // record normalisation.
            InsertDatabaseVersionControl(databaseConnectionString);

            NormalizeDatabaseRecords(databaseConnectionString);

            // We need to update roles and triggers each time the application is updated
            UpdateRolesTable(session, databaseConnectionString, installPath);
        }

        /// <summary>
        /// Removes the SQL-user part from a connection string before it is written to the installer
        /// log.
        /// </summary>
        private static string FormatLogMessage(string message)
        {
            return message.Replace(DatabaseConstants.SqlUserPart, String.Empty);
        }
    }
}
