/*
 * Windows Installer custom actions that rewrite client, desktop-client and server configuration
 * files, build and patch an IIS Express applicationHost.config by editing its text, and adjust IIS
 * sites and the app pool identity. Public methods take their inputs from session.CustomActionData
 * where they need any, except DeleteObsolateServerFiles, which reads a session property, and each
 * returns an ActionResult. Several actions work in pairs and need a set order.
 * GetUserCredentialsUpdate fills the static UserName and UserPassword that
 * SetAppPoolIdentityCurrentUserUpdate later reads, and CopyIISSite parks bindings on a "Copy" site
 * that RestoreBindings moves back. SaveDesktopClientData and RewriteDesktopClientData move the
 * same three JSON files between the shared data folder and the user's local data folder in
 * opposite directions. Private helpers handle gateway address rewriting, start-playing delay
 * defaults and process launching.
 */
using BRINENIA.CustomAction.Constants;
using BRINENIA.CustomAction.Extensions;
using BRINENIA.CustomAction.Helpers;
using BRINENIA.WPFWizard.Constants;
using BRINENIA.WPFWizard.Helpers;
using Microsoft.Web.Administration;
using Microsoft.Deployment.WindowsInstaller;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Net;
using System.Xml;

namespace BRINENIA.CustomAction.CustomActions
{
    public static class ConfigCustomActions
    {
        /// <summary>
        /// Filled by GetUserCredentialsUpdate and read by SetAppPoolIdentityCurrentUserUpdate. This
        /// static state is the only link between those two actions, so the reading action sees
        /// empty values unless the filling action ran first in the same loaded class.
        /// </summary>
        public static string UserName { get; private set; }
        public static string UserPassword { get; private set; }

        /// <summary>
        /// Builds the server base address and writes it, with both ports, into the web client's
        /// JSON config under the install folder, keeping every other property already in that file.
        /// </summary>
        [CustomAction]
        public static ActionResult EditClientConfig(Session session)
        {
            session.Log("Edit api config for Angular Client");

            // Used only for logging below; on a 64-bit OS this expands %ProgramFiles(x86)%,
            // otherwise it reads ProgramW6432.
            string programFilesPath = Environment.Is64BitOperatingSystem ? Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%") : Environment.GetEnvironmentVariable("ProgramW6432");

            session.Log($"Environment.SpecialFolder.ProgramFilesX86 ==> {Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)}");
            session.Log($"Environment.Is64BitOperatingSystem ? Environment.ExpandEnvironmentVariables ==> {programFilesPath}");
            session.Log($"Environment.ExpandEnvironmentVariables( % ProgramFiles(x86) % ) ==> {Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%")}");
            session.Log($"Environment.GetEnvironmentVariable(ProgramW6432) ==> {Environment.GetEnvironmentVariable("ProgramW6432")}");
            session.Log($"installFolderPath ==> {session.CustomActionData["InstallFolderPath"]}");

            // The install folder value is joined by plain concatenation, so it must end with a
            // path separator for the relative part to land inside that folder.
            var jsonFilePath = session.CustomActionData["InstallFolderPath"] + "WEB.Client\\assets\\config\\development.json";

            var serverPort = session.CustomActionData["ServerPort"];
            var serverSslPort = session.CustomActionData["ServerSSLPort"];
            var updateServerHost = session.CustomActionData["UpdateServerHost"];
            var domainName = session.CustomActionData["DomainName"];
            var subDomainName = session.CustomActionData["SubDomain"];

            string serverConnectionHost = "https://" + subDomainName + domainName + ":" + serverSslPort + "/";

            if (updateServerHost != "")
            {
                serverConnectionHost = updateServerHost + "/";
            }

            try
            {
                string json;
                using (StreamReader r = new StreamReader(jsonFilePath))
                {
                    json = r.ReadToEnd();
                    r.Close();
                }
                // The parsed value is a JObject used dynamically, so each assignment below adds
                // the property if absent or overwrites it, while all other properties pass through
                // unchanged.
                dynamic array = JsonConvert.DeserializeObject(json);
                array.host = serverConnectionHost;
                array.api = serverConnectionHost + "api/";
                array.serverPort = serverPort;
                array.serverSslPort = serverSslPort;
                // Formatting.None rewrites the file as one compact line and drops any original
                // indentation.
                string output = JsonConvert.SerializeObject(array, Newtonsoft.Json.Formatting.None);
                using (StreamWriter sw = new StreamWriter(jsonFilePath))
                {
                    sw.Write(output);
                    sw.Flush();
                    sw.Close();
                }

            }
            catch (IOException ex)
            {
                // Only IOException becomes an error result here; other exceptions, such as a
                // malformed JSON file, leave the method uncaught.
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Merges installer data, an existing shared configs.json and the existing client config
        /// into the key/value set read from the client's XML config, then writes that set as JSON
        /// to ConfigsConstants.ClientConfigPath. Values in configs.json take priority over
        /// installer values for the gateway address and port, while the installer's location name
        /// takes priority over the file's.
        /// </summary>
        [CustomAction]
        public static ActionResult EditDesktopClientConfig(Session session)
        {
            var installFolder = session.CustomActionData["InstallFolder"];
            session.Log(LogConstants.EditDesktopClientLogMessage);

            var message = $"";
            
            message += $"Is64BitOperatingSystem ==> {Environment.Is64BitOperatingSystem}\n";
            message += $"Environment.SpecialFolder.ProgramFiles ==> {Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)}\n";
            message += $"Environment.SpecialFolder.ProgramFilesX86 ==> {Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)}\n";
            message += $"Environment.ExpandEnvironmentVariables( % ProgramFiles(x86) % ) ==> {Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%")}\n";
            message += $"Environment.GetEnvironmentVariable(ProgramW6432) ==> {Environment.GetEnvironmentVariable("ProgramW6432")}\n";
            session.Log(message);

            session.Log($"ConfigsConstants.ProgramFilesPath ==> {installFolder}");

            var locationName = session.CustomActionData[ConfigsConstants.LocationNameParameter];
            var gatewaySSLValue = session.CustomActionData[ConfigsConstants.GatewaySSLPortConfigParameter];
            var isHttpsConnection = session.CustomActionData[ConfigsConstants.IsHttpsConnection];
            var isOsbaseDriverDefined = session.CustomActionData[ConfigsConstants.IsInstallOSBaseCheckedParameter];
            // Fallback used only when configs.json is absent; when the file exists but has no
            // LocationName token, the cast below yields null instead.
            var locationNameFromConfigs = "Untitled";
            var gatewayIpAddressFromConfigs = string.Empty;
            var gatewayPortFromConfigs = string.Empty;

            // Shared per-machine data folder; SaveDesktopClientData and RewriteDesktopClientData
            // move files in and out of this same folder.
            var configsPath = Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                "Bravavan Technologies",
                "zenlelin-client",
                "configs.json");

            session.Log($"File exists - {File.Exists(configsPath)}");
            if (File.Exists(configsPath))
            {
                // The root is cast to JObject outside the try block, so a file whose top level is
                // not an object throws here and the action fails with that exception.
                var jObject = (JObject)JsonConvert.DeserializeObject(File.ReadAllText(configsPath));
                locationNameFromConfigs = (string)jObject.SelectToken("LocationName");
                gatewayIpAddressFromConfigs = (string)jObject.SelectToken("GatewayIp");
                session.Log("Gateway Ip is - " + gatewayIpAddressFromConfigs);
                gatewayPortFromConfigs = (string)jObject.SelectToken("GatewayPort");
            }

            // Read before the XML work so that a delay already in the client config survives the
            // rewrite; it is null when the file or key is missing.
            var startPlayingDelayValue = StartPlayingDelay();

            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(string.Format(ConfigsConstants.ClientXmlConfigPath, installFolder));

                // Each matched node becomes one dictionary entry keyed by its key attribute; a
                // duplicate key or a node without either attribute throws, and the catch below
                // reports Failure.
                var nodes = xmlDoc
                    .SelectNodes(ConfigsConstants.DesktopConfigXmlPath)
                    .Cast<XmlNode>()
                    .ToDictionary(x => x.Attributes[ConfigsConstants.XmlKeyParameter].Value, x => x.Attributes[ConfigsConstants.XmlValueParameter].Value);

                // Must be set before SetGatewayPortToConfigs, which reads this entry and would
                // throw KeyNotFoundException if it were absent.
                nodes[ConfigsConstants.UseHttpsConnection] = isHttpsConnection.ToLower();

                SetGatewayIpToConfigs(session, nodes, gatewayIpAddressFromConfigs);
                SetGatewayPortToConfigs(session, nodes, gatewayPortFromConfigs);
                // The delay is chosen in this order: the value already in the client config, else
                // the first default when the driver package is installed or the installer flag is
                // true, else the second default. The registry check short-circuits, so bool.Parse
                // on the flag runs only when the package is not found, and a value other than true
                // or false then fails the action.
                nodes[ConfigsConstants.StartPlayingDelayParameter] = string.IsNullOrWhiteSpace(startPlayingDelayValue) ?
                    InstallationSoftwareHelper.IsApplicationInstalled(PackageConstants.OSBaseDriverRegistryName) || bool.Parse(isOsbaseDriverDefined.ToLower()) ?
                    ConfigsConstants.DefaultOSBASEStartPlayingDelay : ConfigsConstants.DefaultSpacedeskStartPlayingDelay : startPlayingDelayValue;
                nodes[ConfigsConstants.LocationNameParameter] = string.IsNullOrWhiteSpace(locationName) ? locationNameFromConfigs : locationName;

                var output = JsonConvert.SerializeObject(nodes, Newtonsoft.Json.Formatting.None);
                // The JSON is written when the location name is non-blank or no client config
                // exists yet, so an existing file is left alone when both name sources are blank.
                if (!string.IsNullOrWhiteSpace(nodes[ConfigsConstants.LocationNameParameter]) || !File.Exists(ConfigsConstants.ClientConfigPath))
                {
                    File.WriteAllText(ConfigsConstants.ClientConfigPath, output);
                }
            }
            catch (Exception ex)
            {
                session.LogAndSetErrorMessage(ex);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Passes the installer-supplied credentials to the helper that changes the app pool
        /// identity; only IOException is turned into an error result.
        /// </summary>
        [CustomAction]
        public static ActionResult SetAppPoolIdentityCurrentUser(Session session)
        {
            var userName = session.CustomActionData["UserName"];
            var password = session.CustomActionData["Password"];

            try
            {
                CustomActionsHelper.ChangeAppPoolIdentity(userName, password);
            }
            catch (IOException ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Queries IIS through PowerShell for the server app pool's WAM user name and password, and
        /// keeps them in the static properties for SetAppPoolIdentityCurrentUserUpdate.
        /// </summary>
        [CustomAction]
        public static ActionResult GetUserCredentialsUpdate(Session session)
        {
            try
            {
                Process writeOutputProcess = new Process();
                writeOutputProcess.StartInfo.RedirectStandardOutput = true;
                writeOutputProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                writeOutputProcess.StartInfo.UseShellExecute = false;
                writeOutputProcess.StartInfo.RedirectStandardOutput = true;
                writeOutputProcess.StartInfo.FileName = @"C:\Windows\System32\cmd.exe";

                // The script prints the user name, then a marker word and the password, so
                // splitting the combined output on that marker separates the two values.
                writeOutputProcess.StartInfo.Arguments = @"/C powershell -command ""$userCreds =  Get-CimInstance -Namespace root/MicrosoftIISv2 -ClassName IIsApplicationPoolSetting -Property Name, WAMUserName, WAMUserPass | Where Name -eq W3SVC/APPPOOLS/BrineNia.Server | Select WAMUserName, WAMUserPass; $userCreds.WAMUserName; Write _delimeter $userCreds.WAMUserPass""";
                writeOutputProcess.Start();
                // The process is waited on before its output is read; ReadToEnd then returns
                // everything the script printed.
                writeOutputProcess.WaitForExit();

                // Line breaks are removed first, so neither value carries trailing newlines into
                // the split.
                string allOutput = writeOutputProcess.StandardOutput.ReadToEnd().Replace(Environment.NewLine, string.Empty);

                string[] delimiter = new string[] { "_delimeter" };
                // Text before the first marker becomes the user name and text after the last
                // marker becomes the password. If the marker never appears, both properties get
                // the whole output, and an empty output gives two empty strings.
                UserName = allOutput.Split(delimiter, StringSplitOptions.None).FirstOrDefault();
                UserPassword = allOutput.Split(delimiter, StringSplitOptions.None).LastOrDefault();
            }
            catch (IOException ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Ensures the client config has a start-playing delay, then moves configs.json, data.json
        /// and synch.json from the shared data folder to the current user's local application data
        /// folder.
        /// </summary>
        [CustomAction]
        public static ActionResult SaveDesktopClientData(Session session)
        {
            session.Log("Save desktop client configs");
            try
            {
                var localAppDataPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                
                UpdateClientConfigValues();

                // The moves run in the order configs, data, synch; an IOException on one skips the
                // remaining moves and returns an error result.
                CustomActionsHelper.MoveFile(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Bravavan Technologies", "zenlelin-client", "configs.json"), Path.Combine(localAppDataPath, "configs.json"));
                CustomActionsHelper.MoveFile(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Bravavan Technologies", "zenlelin-client", "data.json"), Path.Combine(localAppDataPath, "data.json"));
                CustomActionsHelper.MoveFile(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Bravavan Technologies", "zenlelin-client", "synch.json"), Path.Combine(localAppDataPath, "synch.json"));
            }
            catch (IOException ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
            catch (Exception ex)
            {
                // Failures other than IOException are only logged, and the action still reports
                // Success.
                session.Log(ex.Message);
                return ActionResult.Success;
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Reverses SaveDesktopClientData by moving the three JSON files from local application
        /// data back to the shared folder; unlike that action, any exception here becomes an error
        /// result.
        /// </summary>
        [CustomAction]
        public static ActionResult RewriteDesktopClientData(Session session)
        {
            session.Log("Save desktop client configs");

            try
            {
                // This variable holds the shared folder under CommonApplicationData, which is the
                // destination of the moves below.
                var localAppDataPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Bravavan Technologies", "zenlelin-client");
                CustomActionsHelper.MoveFile(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "configs.json"), Path.Combine(localAppDataPath, "configs.json"));
                CustomActionsHelper.MoveFile(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "data.json"), Path.Combine(localAppDataPath, "data.json"));
                CustomActionsHelper.MoveFile(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "synch.json"), Path.Combine(localAppDataPath, "synch.json"));
            }
            catch (IOException ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Reapplies the credentials captured by GetUserCredentialsUpdate; when UserName is null or
        /// empty nothing is changed and the action still succeeds.
        /// </summary>
        [CustomAction]
        public static ActionResult SetAppPoolIdentityCurrentUserUpdate(Session session)
        {
            try
            {
                // Appends the captured user name, with no separator or newline, to a log file
                // under ProgramData; the write happens before the empty check.
                File.AppendAllText(@"C:\ProgramData\Bravavan Technologies\log.txt", UserName);

                if (!string.IsNullOrEmpty(UserName))
                {
                    CustomActionsHelper.ChangeAppPoolIdentity(UserName, UserPassword);
                }
            }
            catch (IOException ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Starts the IIS Express executable and returns without waiting for it.
        /// ConfigureIISExpressSite and UpdateIISExpressConfigFile later copy applicationHost.config
        /// from the user's Documents IISExpress folder, so that file has to exist before they run.
        /// </summary>
        [CustomAction]
        public static ActionResult CreateApplicationHostConfig(Session session)
        {
            try
            {
                var processInfo = new ProcessStartInfo
                {
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    FileName = ServerConstants.IisExpressExePath
                };

                Process process = new Process { StartInfo = processInfo };
                process.Start();
            }
            catch (Exception ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Removes the machine schedules file if it exists; a failed delete returns Failure.
        /// </summary>
        [CustomAction]
        public static ActionResult DeleteScheduleConfig(Session session)
        {
            try
            {
                if (File.Exists(ClientConstants.MachineSchedulesConfigPath))
                {
                    File.Delete(ClientConstants.MachineSchedulesConfigPath);
                }
            }
            catch (Exception ex)
            {
                session.LogAndSetErrorMessage(ex);
                return ActionResult.Failure;
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Deletes the ClientConstants folder recursively; any error, including a missing folder,
        /// is only logged and the action reports Success.
        /// </summary>
        [CustomAction]
        public static ActionResult DeleteBravavanTechnologiesFolder(Session session)
        {
            try
            {
                System.IO.Directory.Delete(ClientConstants.BravavanTechnologiesFolderPath,true);
            }
            catch (Exception ex)
            {
                session.Log(string.Format(ClientConstants.BravavanTechnologiesDeletionError, ex.Message));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Reads INSTALL_FOLDER as a session property rather than from CustomActionData, and
        /// deferred actions only see CustomActionData, so this action depends on running where
        /// session properties are readable.
        /// </summary>
        [CustomAction]
        public static ActionResult DeleteObsolateServerFiles(Session session)
        {
            var installFolder = session["INSTALL_FOLDER"];

            // The two deletions sit in separate try blocks, so a failure on the local database
            // folder still lets the IIS Express config file be removed. Both failures are logged
            // with the same message format, and the action always succeeds.
            try
            {
                if (Directory.Exists(string.Format(DatabaseConstants.LocalDbDatabaseDirectory, installFolder)))
                {
                    Directory.Delete(string.Format(DatabaseConstants.LocalDbDatabaseDirectory, installFolder), true);
                }
            }
            catch (Exception ex)
            {
                session.Log(string.Format(ClientConstants.LocalDbFilesDeletionError, ex.Message));
            }

            try
            {
                if (File.Exists(string.Format(ConfigsConstants.IisExpressConfigsFilePath, installFolder)))
                {
                    File.Delete(string.Format(ConfigsConstants.IisExpressConfigsFilePath, installFolder));
                }
            }
            catch (Exception ex)
            {
                session.Log(string.Format(ClientConstants.LocalDbFilesDeletionError, ex.Message));
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// For each of the two named IIS sites that exists, creates a sibling site named with a
        /// "Copy" suffix that carries the same bindings; RestoreBindings later moves them back onto
        /// the original.
        /// </summary>
        [CustomAction]
        public static ActionResult CopyIISSite(Session session)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                var sitesToCopy = new List<string>();
                sitesToCopy.Add(ConfigsConstants.AldeLixName);
                sitesToCopy.Add(ConfigsConstants.RenmemexServerName);

                foreach (string siteName in sitesToCopy)
                {
                    // Sites are matched by exact name, and a missing site is skipped without
                    // logging.
                    var site = serverManager.Sites.FirstOrDefault(s => s.Name == siteName);

                    if (site != null)
                    {
                        // Bindings are read into a separate list before the copy is added.
                        var bindings = GetSiteBindings(site);

                        // Sites.Add creates the copy with one default binding on port 801;
                        // removing index 0 drops it, so the copy ends up with only the original
                        // site's bindings.
                        Site copy = serverManager.Sites.Add(siteName + "Copy", "http", 801);
                        copy.Bindings.RemoveAt(0);

                        foreach (var b in bindings)
                        {
                            try
                            {
                                // HTTP bindings are added by protocol; every other protocol goes
                                // through the certificate overload, using the binding's
                                // certificate hash and store name.
                                if (b.Protocol == ConfigsConstants.HttpProtocol)
                                {
                                    copy.Bindings.Add(b.BindingInformation, b.Protocol);
                                }
                                else
                                {
                                    copy.Bindings.Add(b.BindingInformation, b.CertificateHash, b.CertificateStoreName);
                                }
                            }
                            catch { }
                        }

                        try
                        {
                            // Each site's changes are committed separately. Failures while adding
                            // a binding or committing are swallowed, so the action reports Success
                            // even if no copy was saved.
                            serverManager.CommitChanges();
                        }
                        catch { }
                    }
                }
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// For each named site, finds its "Copy" sibling, takes its bindings, deletes the copy and
        /// adds those bindings to the original site; it therefore has to run after CopyIISSite has
        /// saved the copies.
        /// </summary>
        [CustomAction]
        public static ActionResult RestoreBindings(Session session)
        {
            using (ServerManager serverManager = new ServerManager())
            {
                List<Binding> bindings = new List<Binding>();

                var sitesToCopy = new List<string>();
                sitesToCopy.Add(ConfigsConstants.AldeLixName);
                sitesToCopy.Add(ConfigsConstants.RenmemexServerName);

                foreach (string siteName in sitesToCopy)
                {
                    var site = serverManager.Sites.FirstOrDefault(s => s.Name == (siteName + "Copy"));

                    if (site != null)
                    {
                        // Bindings are captured before Remove, so they are still available after
                        // the copy leaves the collection.
                        bindings = GetSiteBindings(site);
                        serverManager.Sites.Remove(site);

                        // If the original site is missing, nothing is committed in this iteration;
                        // the pending removal of the copy is saved only if a later site's commit
                        // runs.
                        var findSite = serverManager.Sites.FirstOrDefault(s => s.Name == (siteName));

                        if (findSite != null)
                        {
                            foreach (var b in bindings)
                            {
                                try
                                {
                                    if (b.Protocol == ConfigsConstants.HttpProtocol)
                                    {
                                        findSite.Bindings.Add(b.BindingInformation, b.Protocol);
                                    }
                                    else
                                    {
                                        findSite.Bindings.Add(b.BindingInformation, b.CertificateHash, b.CertificateStoreName);
                                    }
                                }
                                catch { }
                            }
                            // A failed commit is tried once more; a second failure is not caught
                            // and propagates out of the action.
                            try
                            {
                                serverManager.CommitChanges();
                            }
                            catch
                            {
                                serverManager.CommitChanges();
                            }
                        }
                    }

                }
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Builds a fresh IIS Express config for the server. It copies the user's
        /// applicationHost.config into place, replaces any existing server site element with a new
        /// one, strips the HTTP logging module entries, and applies access settings through
        /// CustomActionsHelper before writing the file back.
        /// </summary>
        [CustomAction]
        public static ActionResult ConfigureIISExpressSite(Session session)
        {
            var domainName = session.CustomActionData["AppPoolDomain"];
            var serverPort = session.CustomActionData["ServerPort"];
            var serverSslPort = session.CustomActionData["ServerSSLPort"];
            var rootDomainName = session.CustomActionData["DomainName"];
            var isHttpsServerConnection = session.CustomActionData["IsHttpsServerConnection"];
            var subDomainName = session.CustomActionData["SubDomain"];
            var serverServiceName = "BRINENIA.SERVER";
            var progrmFilesPath = session.CustomActionData["InstallFolder"];
            // Parsed before any file work and outside any try block, so a value other than true or
            // false throws and the action fails before the config is touched.
            var isMTlsConnection = bool.Parse(session.CustomActionData["IsMTlsConnection"].ToLower());

            var IisExpressApplicationHostConfigPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\IISExpress\\config\\applicationHost.config";

            // The existing copy is deleted first because File.Copy without overwrite throws when
            // the target exists.
            if (File.Exists(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath)))
            {
                File.Delete(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath));
            }
            File.Copy(IisExpressApplicationHostConfigPath, string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath));
            var xmlDataText = File.ReadAllText(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath));
            var endSiteTag = "</site>";
            var startSiteTag = "<site ";

            // The server name is matched with its surrounding quotes, so a longer name that merely
            // contains it is not taken for the site.
            if (xmlDataText.Contains("\"" + ServerConstants.IisExpressRenmemexServerName + "\""))
            {

                // The element to drop starts at the last "<site " before the first quoted name and
                // ends at the next "</site>". For text <site name="X" id="2">…</site>, the whole
                // element including the closing tag is removed.
                var startTagIndex = xmlDataText.Substring(0, xmlDataText.IndexOf("\"" + ServerConstants.IisExpressRenmemexServerName + "\"")).LastIndexOf(startSiteTag);

                xmlDataText = xmlDataText.Remove(startTagIndex, xmlDataText.IndexOf(endSiteTag, startTagIndex) + endSiteTag.Length - startTagIndex);

            }
            // The new site goes right after the last remaining </site>, so the file needs at least
            // one other site element for this insert point to be correct.
            var endSiteTagIndex = xmlDataText.LastIndexOf(endSiteTag, StringComparison.Ordinal);
            var siteId = 1;
            // Picks the smallest id whose id="N" text appears nowhere in the file; with id="1" and
            // id="2" present and no id="3", the new site gets 3. Any element carrying such an
            // attribute counts, not only sites.
            while (xmlDataText.Contains($"id=\"{siteId}\""))
            {
                siteId++;
            }
            // Fixed folder under the install folder that becomes the site's physical path.
            var filePath = $"Monitors AnyWhere\\WEB.Server";
            var hostName = Dns.GetHostName();
            // Sub-domain and root domain are joined without a separator, so any dot must already
            // be part of one of them, as in "srv." plus "example.org".
            var computerDomainName = subDomainName + rootDomainName;
            session.Log(
               "Environment.Is64BitOperatingSystem ==> " + Environment.Is64BitOperatingSystem.ToString());

            session.Log(
                "Environment.SpecialFolder.ProgramFiles ==> " + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));

            session.Log(
                "Environment.SpecialFolder.ProgramFilesX86 ==> " + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));

            session.Log(
                "ProgramFilesPath ==> " + progrmFilesPath);

            var programFilesPath = System.IO.Path.Combine(progrmFilesPath, filePath);
            // Both variants bind HTTP on the server port for the app pool domain and for the
            // machine host name; the HTTPS variant adds a binding on the SSL port for the joined
            // domain name.
            var serverSitexml = bool.Parse(isHttpsServerConnection.ToLower()) ? Environment.NewLine + $@"			<site name=""{ServerConstants.IisExpressRenmemexServerName}"" id=""{siteId}"" serverAutoStart=""true"">
                <application path=""/"" applicationPool=""Clr4IntegratedAppPool"">
                    <virtualDirectory path=""/"" physicalPath=""{programFilesPath}"" />
                </application>
                <bindings>
                <binding protocol=""http"" bindingInformation=""*:{serverPort}:{domainName}"" />
   <binding protocol=""http"" bindingInformation=""*:{serverPort}:{hostName}"" />
        <binding protocol=""https"" bindingInformation=""*:{serverSslPort}:{computerDomainName}"" />
      </bindings>
            </site>" + Environment.NewLine : Environment.NewLine + $@"			<site name=""{ServerConstants.IisExpressRenmemexServerName}"" id=""{siteId}"" serverAutoStart=""true"">
                <application path=""/"" applicationPool=""Clr4IntegratedAppPool"">
                    <virtualDirectory path=""/"" physicalPath=""{programFilesPath}"" />
                </application>
                <bindings>
                <binding protocol=""http"" bindingInformation=""*:{serverPort}:{domainName}"" />
   <binding protocol=""http"" bindingInformation=""*:{serverPort}:{hostName}"" />
        </bindings>
            </site>"+ Environment.NewLine;

            xmlDataText = xmlDataText.Insert(endSiteTagIndex + endSiteTag.Length, serverSitexml);

            // The match includes a trailing "\r\n", so an entry is removed only when it is
            // followed by a Windows line ending, and the leading indentation of that line stays in
            // the text.
            var loggingTagRemove = @"<add name=""HttpLoggingModule"" image=""%IIS_BIN%\loghttp.dll"" />" + "\r\n";
            if (xmlDataText.Contains(loggingTagRemove))
            {
                xmlDataText = xmlDataText.Replace(loggingTagRemove, "");
            }

            var userAccessAllowTagRemove = @"<add name=""HttpLoggingModule"" lockItem=""true"" />" + "\r\n";
            if (xmlDataText.Contains(userAccessAllowTagRemove))
            {
                xmlDataText = xmlDataText.Replace(userAccessAllowTagRemove, "");
            }

            // The helper edits the text in place through ref, and its result is what gets written
            // below.
            CustomActionsHelper.ConfigureIISExpressServerAccess(ref xmlDataText, serverServiceName, isMTlsConnection);

            File.WriteAllText(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath), xmlDataText);

            return ActionResult.Success;
        }

        /// <summary>
        /// Upgrade counterpart of ConfigureIISExpressSite. It keeps an existing config file and,
        /// only when HTTPS is enabled, either refreshes the access settings or rebuilds the server
        /// site with an HTTPS binding.
        /// </summary>
        [CustomAction]
        public static ActionResult UpdateIISExpressConfigFile(Session session)
        {
            var progrmFilesPath = session.CustomActionData["InstallFolder"];
            var IisExpressApplicationHostConfigPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\IISExpress\\config\\applicationHost.config";

            // An existing file is kept here; the user's default config is copied only when none is
            // in place.
            if (!File.Exists(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath)))
            {
                File.Copy(IisExpressApplicationHostConfigPath, string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath));
            }

            if (bool.Parse(session.CustomActionData["IsHttpsServerConnection"].ToLower()))
            {
                var subDomainName = session.CustomActionData["SubDomain"];
                var serverSslPort = session.CustomActionData["ServerSSLPort"];
                var rootDomainName = session.CustomActionData["DomainName"];
                var serverPort = session.CustomActionData["ServerPort"];
                var domainName = session.CustomActionData["AppPoolDomain"];
                var isMTlsConnection = bool.Parse(session.CustomActionData["IsMTlsConnection"].ToLower());

                var xmlDataText = File.ReadAllText(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath));
                var serverServiceName = "BRINENIA.SERVER";

                // The HTTPS binding is detected by exact text. With SSL port 5001, sub-domain
                // "srv." and domain "example.org", it looks for <binding protocol="https"
                // bindingInformation="*:5001:srv.example.org" />, so different spacing counts as
                // absent and leads to a rebuild.
                if (File.Exists(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath)) && xmlDataText.Contains($"<binding protocol=\"https\" bindingInformation=\"*:{serverSslPort}:{subDomainName}{rootDomainName}\" />"))
                {
                    // When the binding is already present, only the access settings are reapplied
                    // and the rest of the file stays as it is.
                    CustomActionsHelper.ConfigureIISExpressServerAccess(ref xmlDataText, serverServiceName, isMTlsConnection);
                    File.WriteAllText(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath), xmlDataText);

                    return ActionResult.Success;
                }

                var endSiteTag = "</site>";
                var startSiteTag = "<site ";

                if (xmlDataText.Contains("\"" + ServerConstants.IisExpressRenmemexServerName + "\""))
                {

                    var startTagIndex = xmlDataText.Substring(0, xmlDataText.IndexOf("\"" + ServerConstants.IisExpressRenmemexServerName + "\"")).LastIndexOf(startSiteTag);

                    xmlDataText = xmlDataText.Remove(startTagIndex, xmlDataText.IndexOf(endSiteTag, startTagIndex) + endSiteTag.Length - startTagIndex);

                }
                var endSiteTagIndex = xmlDataText.LastIndexOf(endSiteTag, StringComparison.Ordinal);
                var siteId = 1;
                while (xmlDataText.Contains($"id=\"{siteId}\""))
                {
                    siteId++;
                }

                var filePath = $"Monitors AnyWhere\\WEB.Server";
                var hostName = Dns.GetHostName();

                session.Log(
               "Environment.Is64BitOperatingSystem ==> " + Environment.Is64BitOperatingSystem.ToString());

                session.Log(
                    "Environment.SpecialFolder.ProgramFiles ==> " + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));

                session.Log(
                    "Environment.SpecialFolder.ProgramFilesX86 ==> " + Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));

                session.Log(
                    "ProgramFilesPath ==> " + progrmFilesPath);

                var programFilesPath = System.IO.Path.Combine(progrmFilesPath, filePath);
                // The rebuilt site always includes the HTTPS binding because this branch runs only
                // when HTTPS is enabled.
                var serverSitexml = Environment.NewLine + $@"			<site name=""{ServerConstants.IisExpressRenmemexServerName}"" id=""{siteId}"" serverAutoStart=""true"">
                <application path=""/"" applicationPool=""Clr4IntegratedAppPool"">
                    <virtualDirectory path=""/"" physicalPath=""{programFilesPath}"" />
                </application>
                <bindings>
                <binding protocol=""http"" bindingInformation=""*:{serverPort}:{domainName}"" />
   <binding protocol=""http"" bindingInformation=""*:{serverPort}:{hostName}"" />
    <binding protocol=""https"" bindingInformation=""*:{serverSslPort}:{subDomainName}{rootDomainName}"" />
      </bindings>
            </site>" + Environment.NewLine;

                xmlDataText = xmlDataText.Insert(endSiteTagIndex + endSiteTag.Length, serverSitexml);

                var loggingTagRemove = @"<add name=""HttpLoggingModule"" image=""%IIS_BIN%\loghttp.dll"" />" + "\r\n";
                if (xmlDataText.Contains(loggingTagRemove))
                {
                    xmlDataText = xmlDataText.Replace(loggingTagRemove, "");
                }

                var userAccessAllowTagRemove = @"<add name=""HttpLoggingModule"" lockItem=""true"" />" + "\r\n";
                if (xmlDataText.Contains(userAccessAllowTagRemove))
                {
                    xmlDataText = xmlDataText.Replace(userAccessAllowTagRemove, "");
                }

                // On this rebuild path the text is written without passing through
                // ConfigureIISExpressServerAccess; only the early-return path above calls it.
                File.WriteAllText(string.Format(ConfigsConstants.IisExpressConfigsFilePath, progrmFilesPath), xmlDataText);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// On non-server Windows where the W3SVC service is missing or not running, enables the IIS
        /// optional features through PowerShell; any exception is logged and the action still
        /// succeeds.
        /// </summary>
        [CustomAction]
        public static ActionResult ConfigureMachineFeatures(Session session)
        {
            try
            {
                if (!CustomActionsHelper.IsWindowsServer())
                {
                    if (!IsIisInstalledAndRuns())
                    {
                        session.Log("ConfigureMachineFeatures enabling IIS");
                        string command = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\cmd.exe";

                        var powershellPath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), @"system32\Windowspowershell\v1.0\powershell.exe");

                        // A 32-bit process on 64-bit Windows sees system32 redirected to the
                        // 32-bit folder, and the sysnative alias reaches the 64-bit PowerShell
                        // instead.
                        if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                        {
                            powershellPath = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%windir%"), @"sysnative\Windowspowershell\v1.0\powershell.exe");
                        }

                        // Feature names are joined with commas, which PowerShell reads as an array
                        // for -FeatureName; -All also enables required parent features, and
                        // -NoRestart defers any reboot.
                        var arguments = $@"/C {powershellPath} -command ""Enable-WindowsOptionalFeature -NoRestart -Online -FeatureName {string.Join(",", ConfigsConstants.IISFeatureNames.Select(name => $"{name}"))} -All""";
 
                        // Run blocks until the process exits; its returned output is not used
                        // here.
                        Run(command, arguments);
                    }                   
                }
            }
            catch (Exception ex)
            {
                session.Log($"ConfigureMachineFeatures exception: {ex}");
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// When the common directory exists under the install folder, writes the HTTPS and mTLS
        /// flags into the server config JSON, creating the file if it is missing, and grants
        /// NETWORK SERVICE full control on it.
        /// </summary>
        [CustomAction]
        public static ActionResult SetServerConfigs(Session session)
        {
            var isHttpsServerConnection = session.CustomActionData["IsHttpsServerConnection"];
            var isMTlsConnection = session.CustomActionData["IsMTlsConnection"];
            var installFolder = session.CustomActionData["InstallFolder"];

            try
            {
                if (Directory.Exists(string.Format(CPanelConstants.CommonDirectory, installFolder)))
                {
                    session.Log("SetServerConfigs Common directory exists");

                    // Starts as an empty object, so a missing file still yields a config that
                    // holds just the values set below.
                    dynamic array = new JObject();

                    if (File.Exists(string.Format(ConfigsConstants.ServerConfigsFilePath, installFolder)))
                    {
                        string json;
                        using (StreamReader r = new StreamReader(string.Format(ConfigsConstants.ServerConfigsFilePath, installFolder)))
                        {
                            json = r.ReadToEnd();
                            r.Close();
                        }

                        array = JsonConvert.DeserializeObject(json);
                    }

                    // bool.Parse throws FormatException for anything but true or false; that is
                    // not an IOException, so it propagates out of the action.
                    array.IsHttps = bool.Parse(isHttpsServerConnection.ToLower()); ;
                    array.IsMTls = bool.Parse(isMTlsConnection.ToLower());

                    // A missing property reads as null on a dynamic JObject, so an existing
                    // IpChangerDisabled value is kept and only an absent one defaults to false.
                    if (array.IpChangerDisabled == null)
                    {
                        array.IpChangerDisabled = false;
                    }

                    string output = JsonConvert.SerializeObject(array, Newtonsoft.Json.Formatting.None);

                    using (StreamWriter sw = new StreamWriter(string.Format(ConfigsConstants.ServerConfigsFilePath, installFolder)))
                    {
                        sw.Write(output);
                        sw.Flush();
                        sw.Close();
                    }

                    AddFullPermissionsToFile(string.Format(ConfigsConstants.ServerConfigsFilePath, installFolder));
                }
            }
            catch (IOException ex)
            {
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Adds an allow rule giving the NETWORK SERVICE well-known SID full control to the path's
        /// existing access rules and writes them back. When the path is a folder, container and
        /// object inheritance with NoPropagateInherit limit the rule to direct children.
        /// </summary>
        private static void AddFullPermissionsToFile(string filePath)
        {
            DirectoryInfo filePermission = new DirectoryInfo(filePath);
            DirectorySecurity directoryPermission = filePermission.GetAccessControl();

            SecurityIdentifier networkServiceSID = new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
            FileSystemAccessRule networkServicePermissions = new FileSystemAccessRule(networkServiceSID, FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
            directoryPermission.AddAccessRule(networkServicePermissions);
            filePermission.SetAccessControl(directoryPermission);
        }

        /// <summary>
        /// Reading Status throws when no W3SVC service exists, and the catch turns that into false,
        /// so false means either not installed or installed but not running.
        /// </summary>
        private static bool IsIisInstalledAndRuns()
        {
            try
            {
                var sc = new System.ServiceProcess.ServiceController("W3SVC");
                return sc.Status == System.ServiceProcess.ServiceControllerStatus.Running;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the program hidden with redirected output, blocks until it exits, and returns
        /// everything it printed.
        /// </summary>
        private static string Run(string fileName, string arguments)
        {
            using (var p = System.Diagnostics.Process.Start(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            }))
            {
                p.WaitForExit();

                return p.StandardOutput.ReadToEnd();
            }
        }

        /// <summary>
        /// Copies the site's non-null bindings into a new list, so callers can keep using them
        /// after the site is removed from the collection; a null collection gives an empty list.
        /// </summary>
        private static List<Binding> GetSiteBindings(Site site)
        {
            var webSiteBindings = site.Bindings;
            var availableBindings = new List<Binding>();

            if (webSiteBindings != null)
            {
                foreach (var websiteBinding in webSiteBindings)
                {
                    if (websiteBinding != null)
                    {
                        availableBindings.Add(websiteBinding);
                    }
                }
            }

            return availableBindings;
        }
        /// <summary>
        /// Returns the existing StartPlayingDelay value from the client config as text, or null
        /// when the file does not exist or its text lacks the parameter name.
        /// </summary>
        private static string StartPlayingDelay()
        {
            if (File.Exists(ConfigsConstants.ClientConfigPath))
            {
                using (StreamReader r = new StreamReader(ConfigsConstants.ClientConfigPath))
                {
                    var json = r.ReadToEnd();

                    // The name is checked as a substring of the raw text, so it also matches when
                    // it appears inside another key or a value.
                    if (json.Contains(ConfigsConstants.StartPlayingDelayParameter))
                    {
                        dynamic array = JsonConvert.DeserializeObject(json);

                        return array.StartPlayingDelay.Value.ToString();
                    }                    
                }
            }

            return null;
        }

        /// <summary>
        /// Fills a default StartPlayingDelay into the client config when the file exists but has
        /// none, choosing the first default when the driver package is installed and the second
        /// otherwise. Unlike EditDesktopClientConfig, it does not consult the installer flag, and
        /// an existing value is left untouched.
        /// </summary>
        private static void UpdateClientConfigValues()
        {
            if (File.Exists(ConfigsConstants.ClientConfigPath))
            {
                var startPlayingDelayValue = StartPlayingDelay();

                if (string.IsNullOrEmpty(startPlayingDelayValue))
                {
                    string json;
                    using (StreamReader r = new StreamReader(ConfigsConstants.ClientConfigPath))
                    {
                        json = r.ReadToEnd();
                        r.Close();
                    }
                    dynamic array = JsonConvert.DeserializeObject(json);

                    array.StartPlayingDelay = InstallationSoftwareHelper.IsApplicationInstalled(PackageConstants.OSBaseDriverRegistryName) ? ConfigsConstants.DefaultOSBASEStartPlayingDelay : ConfigsConstants.DefaultSpacedeskStartPlayingDelay;
                    string output = JsonConvert.SerializeObject(array, Newtonsoft.Json.Formatting.None);
                    File.WriteAllText(ConfigsConstants.ClientConfigPath, output);
                }
            }
        }

        private static bool ShouldSetHttpsConnection(string gatewayIp, string domainName)
        {
            return !string.IsNullOrEmpty(gatewayIp) && !gatewayIp.Contains(domainName);
        }

        /// <summary>
        /// For non-empty input, the complement of ShouldSetHttpsConnection: "10-0-0-5.example.org"
        /// against "example.org" gives true, and an empty gateway value gives false for both.
        /// </summary>
        private static bool ShouldSetHttpConnection(string gatewayIp, string domainName)
        {
            return !string.IsNullOrEmpty(gatewayIp) && gatewayIp.Contains(domainName);
        }

        /// <summary>
        /// A dashed IPv4 address such as 10-0-0-5 has three dashes and takes the dot branch, while
        /// one with more dashes, such as fe80-0-0-0-1, takes the colon branch.
        /// </summary>
        private static string IpAddressFromDomainName(string domainNameAddress, string domainName)
        {
            if (domainNameAddress.Count(d => d == '-') > 3)
            {
                return domainName.Replace('-', ':').Replace(domainName, string.Empty);
            }

            return domainName.Replace('-', '.').Replace(domainName, string.Empty);
        }

        private static string SubDomainFromIpAddress(string ipAddress, string domainName)
        {
            var subDomain = ipAddress;

            if (!string.IsNullOrEmpty(domainName))
            {
                subDomain = ipAddress.Replace(domainName, string.Empty).Replace(domainName.Replace('.', '-'), string.Empty);
            }
            
            return subDomain.Replace('.', '-').Replace(':', '-');
        }

        /// <summary>
        /// Writes the gateway address entry. A configs.json value takes priority over the installer
        /// value, and with HTTPS on, a non-empty address that is not a custom domain name is
        /// rewritten as its dashed sub-domain plus the domain name.
        /// </summary>
        private static void SetGatewayIpToConfigs(Session session, Dictionary<string, string> values, string ipAddressFromConfigs)
        {
            var subDomainParamater = session.CustomActionData[ConfigsConstants.SubDomainParameter];
            var domainNameParameter = session.CustomActionData[ConfigsConstants.DomainNameParameter];
            var isHttpsConnectionParameter = session.CustomActionData[ConfigsConstants.IsHttpsConnection];
            var gatewayIp = string.IsNullOrEmpty(ipAddressFromConfigs) ? session.CustomActionData[ConfigsConstants.GatewayIpInstallerParameter] : ipAddressFromConfigs;

            values[ConfigsConstants.GatewayIpConfigParameter] = gatewayIp;

            if (bool.Parse(isHttpsConnectionParameter.ToLower()) && !string.IsNullOrEmpty(gatewayIp) && !TcpConfigHelper.IsCustomDomainName(gatewayIp))
            {
                subDomainParamater = SubDomainFromIpAddress(gatewayIp, domainNameParameter);
                values[ConfigsConstants.GatewayIpConfigParameter] = subDomainParamater + domainNameParameter;
            }

            if (string.IsNullOrEmpty(gatewayIp))
            {
                if (bool.Parse(isHttpsConnectionParameter.ToLower()) && ShouldSetHttpsConnection(ipAddressFromConfigs, domainNameParameter))
                {
                    if (!string.IsNullOrEmpty(ipAddressFromConfigs))
                    {
                        subDomainParamater = SubDomainFromIpAddress(ipAddressFromConfigs, domainNameParameter);
                    }

                    values[ConfigsConstants.GatewayIpConfigParameter] = subDomainParamater + domainNameParameter;
                }

                if (!bool.Parse(isHttpsConnectionParameter.ToLower()) && ShouldSetHttpConnection(ipAddressFromConfigs, domainNameParameter))
                {
                    if (!string.IsNullOrEmpty(ipAddressFromConfigs))
                    {
                        gatewayIp = IpAddressFromDomainName(ipAddressFromConfigs, domainNameParameter);
                    }
                    values[ConfigsConstants.GatewayIpConfigParameter] = gatewayIp;
                }
            }
        }

        /// <summary>
        /// The port from configs.json takes priority over the installer value. With
        /// UseHttpsConnection true, any port whose text does not start with "443" is replaced by
        /// the SSL default, so "8080" is replaced while "443" and "4430" are kept.
        /// </summary>
        private static void SetGatewayPortToConfigs(Session session, Dictionary<string, string> values, string portFromConfigs)
        {
            var gatewayPort = string.IsNullOrEmpty(portFromConfigs) ? session.CustomActionData[ConfigsConstants.GatewayPortInstallerParameter] : portFromConfigs;

            // Reads the UseHttpsConnection entry that EditDesktopClientConfig sets before this
            // call; non-boolean text there makes bool.Parse throw.
            if (!string.IsNullOrEmpty(values[ConfigsConstants.UseHttpsConnection]) && bool.Parse(values[ConfigsConstants.UseHttpsConnection]) && !gatewayPort.StartsWith("443"))
            {
                gatewayPort = ConfigsConstants.SslDefaultPort;
            }

            values[ConfigsConstants.GatewayPortConfigParameter] = gatewayPort;
        }
    }
}
