/*
 * Installer helpers that act on the machine. Some launch cmd, PowerShell, AppCmd or taskkill, to
 * check local credentials, set an application pool identity, run elevated commands or end a
 * process. Some use SQL Server: GetData reads many tables into a DataBase object through Dapper,
 * and another method drops user-defined types. Others use reflection, move files, or edit IIS
 * Express configuration text in place. The methods share no state and need no call order;
 * QuoteArgument serves ChangeAppPoolIdentity, GetDBTables serves GetData, and the IsOS import
 * serves IsWindowsServer.
 */
using Dapper;
using Ionic.Zip;
using BRINENIA.CustomAction.Constants;
using BRINENIA.CustomAction.ResourcesChecks;
using BRINENIA.Utilities.Extensions;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Web.Administration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;

namespace BRINENIA.CustomAction.Helpers
{
    public static class CustomActionsHelper
    {
        /// <summary>
        /// The function is bound through EntryPoint by its ordinal rather than by name;
        /// IsWindowsServer is the only caller here.
        /// </summary>
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        static extern bool IsOS(int os);
        const int OSAnyServer = 29;

        /// <summary>
        /// Keeps properties whose type is enumerable but not string, or whose type is in the
        /// entity's own namespace. For example, an entity with List&lt;X&gt; Items, string Name and
        /// a same-namespace Parent gives ["Items", "Parent"].
        /// </summary>
        public static List<string> GetNaviProps(Type entityType)
        {
            return entityType.GetProperties()
                                  .Where(p => (typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(string))
                                              || (p.PropertyType.Namespace == entityType.Namespace))
                                  .Select(p => p.Name).ToList();
        }

        /// <summary>
        /// Does nothing when the source is missing. Otherwise any file already at the destination
        /// is deleted first, because File.Move will not overwrite.
        /// </summary>
        public static void MoveFile(string filePath, string destinationPath)
        {
            if (File.Exists(filePath))
            {
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                File.Move(filePath, destinationPath);
            }
        }

        /// <summary>
        /// Validates a local account by running a PowerShell script through cmd and reading its
        /// printed result. It blocks until the child process exits, and returns true only when the
        /// whole output is exactly "True".
        /// </summary>
        public static bool CheckUserCredentials(string userName, string password)
        {
            Process process = new Process();
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.FileName = @"C:\Windows\System32\cmd.exe";
            // The user and password reach the script through the child's environment variables,
            // not its command line, so quotes or spaces in them need no escaping. The user is
            // qualified with this machine's name. A null password becomes an empty string.
            process.StartInfo.EnvironmentVariables["ZENLELIN_CREDENTIAL_USER"] = Environment.MachineName + "\\" + userName;
            process.StartInfo.EnvironmentVariables["ZENLELIN_CREDENTIAL_PASSWORD"] = password ?? string.Empty;
            // The script builds a PrincipalContext for the local machine, calls
            // ValidateCredentials, and prints the boolean as text. It reads the two environment
            // variables set above.
            process.StartInfo.Arguments = "/C powershell -command \"Function Test-UserCredential { Param($username, $password); Add-Type -AssemblyName System.DirectoryServices.AccountManagement; $ct = [System.DirectoryServices.AccountManagement.ContextType]::Machine, $env:computername; $opt = [System.DirectoryServices.AccountManagement.ContextOptions]::SimpleBind; $pc = New-Object System.DirectoryServices.AccountManagement.PrincipalContext -ArgumentList $ct; $Result = $pc.ValidateCredentials($username, $password).ToString(); $Result }; Test-UserCredential -username $env:ZENLELIN_CREDENTIAL_USER -password $env:ZENLELIN_CREDENTIAL_PASSWORD\"";
            process.Start();
            process.WaitForExit();

            // PowerShell ends its output with a newline, which is removed before the comparison.
            // Any other output, such as error text, leads to false.
            string result = process.StandardOutput.ReadToEnd().Replace(Environment.NewLine, string.Empty);
            return result == "True";
        }

        /// <summary>
        /// Uses AppCmd to switch the application pool named in the arguments to a specific user
        /// account. It asks for the runas verb and returns without waiting for AppCmd to finish or
        /// checking its result.
        /// </summary>
        public static void ChangeAppPoolIdentity(string userName, string password)
        {
            Process process = new Process();
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.FileName = "C:\\Windows\\System32\\inetsrv\\AppCmd.exe";
            process.StartInfo.Verb = "runas";
            // Only the user name and password settings pass through QuoteArgument, because they
            // carry caller text that may hold spaces, quotes or backslashes.
            process.StartInfo.Arguments = "set config /section:applicationPools " +
                "/[name='BrineNia.Server'].processModel.identityType:SpecificUser " +
                QuoteArgument("/[name='BrineNia.Server'].processModel.userName:" + userName) + " " +
                QuoteArgument("/[name='BrineNia.Server'].processModel.password:" + password);
            process.Start();
        }

        /// <summary>
        /// Wraps text in double quotes using the Windows command-line escaping rules. For example,
        /// a\"b becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\". A null argument gives "".
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes are held back until the next character is known. Before a quote,
                // each one is doubled and one more is added to escape the quote itself. Before any
                // other character, they are written unchanged.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(c);
            }

            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
        /// <summary>
        /// Turns a value into SQL literal text. Null becomes Null, strings are single-quoted, bools
        /// become 1 or 0, and enums become their integer value.
        /// </summary>
        public static string ParseValueToDBString(object obj, PropertyInfo propertyInfo)
        {
            if (obj == null)
            {
                return "Null";
            }

            if (obj is Enum)
            {
                // The enum is parsed again by name against the property's declared type, then cast
                // to int. An enum whose underlying type is not int would make that cast fail.
                return ((int)Enum.Parse(propertyInfo.PropertyType, obj.ToString())).ToString();
            }
            else if (obj is ValueType)
            {
                // Dates use a fixed year-month-day, 24-hour format inside quotes, so the text does
                // not depend on the current culture.
                if (obj is DateTime datetimeValue)
                    return "'" + datetimeValue.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                else if (obj is TimeSpan timespanValue)
                    return "'" + timespanValue.ToString() + "'";
                else if (obj is bool boolValue)
                    return Convert.ToInt32(boolValue).ToString();

                // The invariant culture keeps the decimal point a dot, so 1.5 stays 1.5 and is
                // never written as 1,5.
                return Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (obj is string)
                return "'" + obj.ToString().Replace("'", "''") + "'";
            else if (obj is bool?)
                return Convert.ToInt32((bool?)obj).ToString();
            else if (obj is TimeSpan?)
                return "'" + ((TimeSpan?)obj).ToString() + "'";
            return obj.ToString();
        }

        /// <summary>
        /// Copies the contents of many tables into one DataBase object. Each table is read on its
        /// own, so one that fails is logged and left at the object's default value, and the other
        /// reads still go ahead.
        /// </summary>
        public static DataBase GetData(Session session, string connectionString)
        {
            DataBase dataBase = new DataBase();

            // The connection is never opened here; Dapper opens a closed connection for each query
            // and closes it again afterwards.
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                List<string> tableNames = GetDBTables(connectionString);
                try
                {
                    dataBase.Companies = sqlConnection.Query<Zenlelin.Domain.Core.Entities.Company>("Select * From dbo._Companies").AsList();
                }
                catch
                {
                    session.Log("error: can't update Companies");
                }

                try
                {
                    dataBase.Files = sqlConnection.Query<Zenlelin.Domain.Core.Entities.File>("Select * From dbo._Files").AsList();
                }
                catch
                {
                    session.Log("error: can't update Files");
                }

                try
                {
                    dataBase.LauncherPaths = sqlConnection.Query<Zenlelin.Domain.Core.Entities.LauncherPath>("Select * From dbo._LauncherPaths").AsList();
                }
                catch
                {
                    session.Log("error: can't update LauncherPaths");
                }

                try
                {
                    dataBase.Launcher = sqlConnection.Query<Zenlelin.Domain.Core.Entities.Launcher>("Select * From dbo._Launchers").AsList();
                }
                catch
                {
                    session.Log("error: can't update Launcher");
                }

                try
                {
                    dataBase.Machine = sqlConnection.Query<Zenlelin.Domain.Core.Entities.Machine>("Select * From dbo._Machines").AsList();
                }
                catch
                {
                    session.Log("error: can't update Machine");
                }

                try
                {
                    dataBase.MonitorTags = sqlConnection.Query<Zenlelin.Domain.Core.Entities.MonitorTag>("Select * From dbo._MonitorTags").AsList();
                }
                catch
                {
                    session.Log("error: can't update MonitorTags");
                }

                try
                {
                    dataBase.MonitorTagMonitors = sqlConnection.Query<Zenlelin.Domain.Core.Entities.MonitorTagMonitorRelation>("Select * From dbo._MonitorTagMonitors").AsList();
                }
                catch
                {
                    session.Log("error: can't update MonitorTagMonitors");
                }

                try
                {
                    dataBase.Monitor = sqlConnection.Query<Zenlelin.Domain.Core.Entities.Monitor>("Select * From dbo._Monitors").AsList();
                }
                catch
                {
                    session.Log("error: can't update Monitor");
                }

                try
                {
                    dataBase.PlaylistItem = sqlConnection.Query<Zenlelin.Domain.Core.Entities.PlaylistItem>("Select * From dbo._PlaylistItems").AsList();
                }
                catch
                {
                    session.Log("error: can't update PlaylistItem");
                }

                try
                {
                    dataBase.Playlist = sqlConnection.Query<Zenlelin.Domain.Core.Entities.Playlist>("Select * From dbo._Playlists").AsList();
                }
                catch
                {
                    session.Log("error: can't update Playlist");
                }

                try
                {
                    dataBase.Schedule = sqlConnection.Query<Zenlelin.Domain.Core.Entities.Schedule>("Select * From dbo._Schedules").AsList();
                }
                catch
                {
                    session.Log("error: can't update Schedule");
                }

                try
                {
                    // The identity tables are read without the underscore prefix, into the
                    // identity types of Microsoft.AspNet.Identity.EntityFramework.
                    dataBase.Role = sqlConnection.Query<IdentityRole>("Select * From dbo.Role").AsList();
                }
                catch
                {
                    session.Log("error: can't update Role");
                }

                try
                {
                    // User is a reserved word in T-SQL, so the table name is bracketed.
                    dataBase.User = sqlConnection.Query<Zenlelin.Domain.Core.Entities.ApplicationUser>("Select * From dbo.[User]").AsList();
                }
                catch
                {
                    session.Log("error: can't update User");
                }

                try
                {
                    dataBase.UserClaim = sqlConnection.Query<IdentityUserClaim>("Select * From dbo.UserClaim").AsList();
                }
                catch
                {
                    session.Log("error: can't update UserClaim");
                }

                try
                {
                    dataBase.UserLogin = sqlConnection.Query<IdentityUserLogin>("Select * From dbo.UserLogin").AsList();
                }
                catch
                {
                    session.Log("error: can't update UserLogin");
                }

                try
                {
                    dataBase.UserRole = sqlConnection.Query<IdentityUserRole>("Select * From dbo.UserRole").AsList();
                }
                catch
                {
                    session.Log("error: can't update UserRole");
                }

                try
                {
                    dataBase.UserMonitor = sqlConnection.Query<Zenlelin.Domain.Core.Entities.UserMonitorRelation>("Select * From dbo._UserMonitors").AsList();
                }
                catch
                {
                    session.Log("error: can't update UserMonitor");
                }

                try
                {
                    dataBase.UserMonitorTags = sqlConnection.Query<Zenlelin.Domain.Core.Entities.UserMonitorTagRelation>("Select * From dbo._UserMonitorTags").AsList();
                }
                catch
                {
                    session.Log("error: can't update UserMonitorTags");
                }

                try
                {
                    dataBase.UserMachine = sqlConnection.Query<Zenlelin.Domain.Core.Entities.UserMachineRelation>("Select * From dbo._UserMachines").AsList();
                }
                catch
                {
                    session.Log("error: can't update UserMachine");
                }

                try
                {
                    dataBase.UserPlaylist = sqlConnection.Query<Zenlelin.Domain.Core.Entities.UserPlaylistRelation>("Select * From dbo._UserPlaylists").AsList();
                }
                catch
                {
                    session.Log("error: can't update UserPlaylist");
                }
            }

            return dataBase;
        }

        /// <summary>
        /// Uses a separate connection of its own to list schema entries from GetSchema("Tables").
        /// </summary>
        private static List<string> GetDBTables(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                DataTable schema = connection.GetSchema("Tables");
                List<string> TableNames = new List<string>();
                foreach (DataRow row in schema.Rows)
                {
                    foreach (DataColumn column in schema.Columns)
                    {
                        // Every cell of every schema row is added unless it equals one of three
                        // strings. So for a base table in dbo, in a catalog with that name, only
                        // the table name is left; cells with any other catalog, schema or type
                        // value are added as well.
                        if (row[column].ToString() != "BRINENIA"
                            && row[column].ToString() != "dbo"
                            && row[column].ToString() != "BASE TABLE")
                        {
                            TableNames.Add(row[column].ToString());
                        }
                    }
                }
                connection.Close();
                return TableNames;
            }
        }

        /// <summary>
        /// Drops every user-defined type listed in sys.types, qualifying each one with the dbo
        /// schema. A failing DROP, for example on a type still in use, throws out of the method.
        /// </summary>
        public static void DeleteUserDefinedKeys(string connectionString)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            SqlCommand query = new SqlCommand("select * from sys.types where is_user_defined = 1", conn);
            List<string> keyNames = new List<string>();

            // All names are read and the reader is closed before any DROP runs, because the same
            // connection cannot run another command while a reader is still open on it.
            using (SqlDataReader rdr = query.ExecuteReader())
            {
                while (rdr.Read())
                {
                    keyNames.Add(rdr["name"].ToString());
                }
            }

            foreach (string keyName in keyNames)
            {
                // A closing bracket inside the name is doubled so the name stays inside [ ].
                SqlCommand execquery = new SqlCommand("DROP TYPE [dbo].[" + keyName.Replace("]", "]]") + "]", conn);
                execquery.ExecuteNonQuery();
            }
            conn.Close();
        }

        /// <summary>
        /// Starts taskkill through cmd for the given process id and returns at once, without
        /// waiting or checking whether it worked.
        /// </summary>
        public static void KillProcess(int processId)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo()
            {
                FileName = "cmd.exe",
                Arguments = string.Format("/C taskkill /pid {0}", processId),
            };

            Process process = new Process();
            process.StartInfo = processInfo;
            process.Start();
        }

        /// <summary>
        /// Asks the shell API whether this Windows edition is any server edition.
        /// </summary>
        public static bool IsWindowsServer() => IsOS(OSAnyServer);

        /// <summary>
        /// Shell-executes a program with the RunAs verb, which requests elevation, and hides its
        /// window.
        /// </summary>
        public static void ExecuteCommandAsAdmin(string fileName, string arguments)
        {
            Process proc = new Process();
            ProcessStartInfo procInfo = new ProcessStartInfo()
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                Verb = "RunAs",
            };

            proc.StartInfo = procInfo;
            proc.Start();
            // Waits at most 10 seconds and then returns, whether or not the program has exited. No
            // exit code is reported.
            proc.WaitForExit(10000);
        }

        /// <summary>
        /// Runs a program hidden and returns its exit code.
        /// </summary>
        public static int ExecuteCmdCommand(string fileName, string command)
        {
            Process cmd = new Process();
            ProcessStartInfo cmdInfo = new ProcessStartInfo()
            {
                FileName = fileName,
                Arguments = command,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
            };
            cmd.EnableRaisingEvents = true;
            cmd.StartInfo = cmdInfo;
            cmd.Start();
            cmd.WaitForExit(20000);

            // A program still running after 20 seconds is killed. The second wait ensures it has
            // fully exited, so ExitCode can be read.
            if (!cmd.HasExited)
            {
                cmd.Kill();
                cmd.WaitForExit();
            }

            return cmd.ExitCode;
        }

        /// <summary>
        /// Sets SslFlags to None or SslNegotiateCert (in case of MTls connection) param for the site which is the only part of their general locations tags <location path="">
        /// </summary>
        /// <param name="content">Content of original config file</param>
        /// <param name="serverName">Name of the Server to find in the exact <location> tag</param>
        /// <param name="IsMTlsConnection">Indicates if zenlelin service is using metting the conditions of mtls authentification</param>
        public static void ConfigureIISExpressServerAccess(ref string content, string serverName, bool IsMTlsConnection)
        {
            // A mutual-TLS connection needs a client certificate to be negotiated; otherwise no
            // SSL flag is set.
            string mutualAuthenticationConnection = IsMTlsConnection ? "SslNegotiateCert" : "None";

            // The match needs the exact text <location path="serverName">, so a tag with other
            // spacing or extra attributes is not found and a new block would be added.
            if (!content.Contains($"<location path=\"{serverName}\">"))
            {
                string newTag = $@"<location path=""{serverName}"">
                                    <system.webServer>
                                        <security>
                                            <access sslFlags=""{mutualAuthenticationConnection}"" />
                                        </security>
                                    </system.webServer>
                                </location>";

                // The new block goes just before the last closing configuration tag, so it ends up
                // inside the root element.
                int configurationTagToInsertBefore = content.ToString().LastIndexOf("</configuration>");

                // Content without a closing configuration tag is returned unchanged.
                if (configurationTagToInsertBefore < 0)
                {
                    return;
                }

                content = content.Insert(configurationTagToInsertBefore, newTag);
            }
            else
            {
                // Only the first matching location block is edited, from its opening tag up to and
                // including the first </location> after it.
                int startIndex = content.IndexOf($"<location path=\"{serverName}\">");
                int endIndex = content.IndexOf("</location>", startIndex) + "</location>".Length;
                string currentTag = content.Substring(startIndex, endIndex - startIndex);

                string pattern = "sslFlags=\"(?<value>[^\"]+)\"";

                // The regex only rewrites an existing sslFlags value inside that block. A block
                // without sslFlags comes back unchanged.
                string changedTag = System.Text.RegularExpressions.Regex.Replace(currentTag, pattern, $"sslFlags=\"{mutualAuthenticationConnection}\"");

                // The block is removed and the edited copy is put back at the same index, so all
                // text outside the block is kept.
                content = content.Remove(startIndex, endIndex - startIndex);
                content = content.Insert(startIndex, changedTag);
            }
        }
    }
}
