/*
 * Names the installer parameters, config keys, file-path templates, browser policy settings and
 * Windows feature list for client and server configuration. XML config entries are found with the
 * //appSettings/add XPath and read through their key and value attributes. Path templates start
 * with a {0} slot whose value must end in a backslash. Defaults are kept as strings, ready to be
 * written into config values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BRINENIA.CustomAction.Constants
{
    public class ConfigsConstants
    {
        public static readonly string DefaultGatewayPort = "0";
        public static readonly string DefaultLocationName = "Untitled";
        /// <summary>
        /// Matches every add element under any appSettings element in the document, not only under
        /// the top-level one.
        /// </summary>
        public static readonly string DesktopConfigXmlPath = "//appSettings/add";
        public static readonly string XmlKeyParameter = "key";
        public static readonly string XmlValueParameter = "value";

        public static readonly string LocationNameParameter = "LocationName";
        public static readonly string GatewayPortConfigParameter = "GatewayPort";

        public static readonly string GatewayIpConfigParameter = "GatewayIp";

        /// <summary>
        /// The installer-side names differ from the config keys next to them: DesktopPort and
        /// DesktopDomain stand against GatewayPort and GatewayIp.
        /// </summary>
        public static readonly string GatewayPortInstallerParameter = "DesktopPort";

        public static readonly string GatewayIpInstallerParameter = "DesktopDomain";
        public static readonly string AldeLixName = "BrineNia.Client";

        public static readonly string RenmemexServerName = "BrineNia.Server";

        public static readonly string StartPlayingDelayParameter = "StartPlayingDelay";
        public static readonly string IsInstallOSBaseCheckedParameter = "IsInstallOSBaseChecked";

        public static readonly string SubDomainParameter = "SubDomain";
        /// <summary>
        /// Delays are strings, like every default here: "0" is the Spacedesk default and "30" the
        /// OSBASE default.
        /// </summary>
        public static readonly string DefaultSpacedeskStartPlayingDelay = "0";
        public static readonly string DefaultOSBASEStartPlayingDelay = "30";
        public static readonly string HttpProtocol = "http";
        public static readonly string GatewaySSLPortConfigParameter = "GatewaySSLPort";
        public static readonly string DomainNameParameter = "DomainName";
        public static readonly string IsHttpsConnection = "IsHttpsConnection";
        public static readonly string IsHttpsServerConnection = "IsHttpsServerConnection";
        public static readonly string UseHttpsConnection = "UseHttpsConnection";
        /// <summary>
        /// Kept as a string like the other defaults, so it can be written straight into a config
        /// value without conversion.
        /// </summary>
        public static readonly string SslDefaultPort = "44338";

        /// <summary>
        /// Resolves under the machine-wide application data folder, usually C:\ProgramData. The
        /// file sits inside the folder named by ClientConstants.BravavanTechnologiesFolderPath.
        /// </summary>
        public static readonly string ClientConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Bravavan Technologies", "zenlelin-client", "configs.json");

        public static readonly string ClientXmlConfigPath = "{0}Monitors AnyWhere\\Desktop.Client\\AldeLix.exe.config";
        /// <summary>
        /// The WEB.Server and Web.Server spellings in these paths name the same directory, because
        /// Windows paths are case-insensitive.
        /// </summary>
        public static readonly string WebConfigPath = "{0}Monitors AnyWhere\\WEB.Server\\web.config";
        public static readonly string BrineNiaDataConfigPath = "{0}Monitors AnyWhere\\WEB.Server\\bin\\Zenlelin.Web.Data.dll.config";
        public static readonly string BrineNiaDataCommonPath = "{0}Monitors AnyWhere\\Common";
        public static readonly string ServerConfigsFilePath = "{0}Monitors AnyWhere\\Web.Server\\ServerConfigs.json";
        public static readonly string IisExpressConfigsFilePath = "{0}Monitors AnyWhere\\Web.Server\\applicationHost.config";

        /// <summary>
        /// These key paths are relative and name no hive. The caller picks the root key they are
        /// opened under.
        /// </summary>
        public static readonly string EdgePolicyRegistryPath = "SOFTWARE\\Policies\\Microsoft\\Edge\\AutoSelectCertificateForUrls";
        public static readonly string ChromePolicyRegistryPath = "SOFTWARE\\Policies\\Google\\Chrome\\AutoSelectCertificateForUrls";
        /// <summary>
        /// Each value under an AutoSelectCertificateForUrls policy key is a JSON rule. For URLs
        /// that match the pattern, where [*.] covers the domain and all its subdomains, the browser
        /// picks without a prompt a client certificate whose subject CN matches. This CN must stay
        /// equal to CertificateConstants.CertificateName.
        /// </summary>
        public static readonly string BrowserPatternRegistrySettings = "{\"pattern\":\"https://[*.]service.example\",\"filter\":{\"SUBJECT\":{\"CN\":\"*.service.example\"}}}";

        /// <summary>
        /// Windows optional-feature names, grouped by the comments below. The field is a single
        /// mutable list and is not readonly, so any code that changes it alters what every later
        /// reader sees.
        /// </summary>
        public static List<string> IISFeatureNames = new List<string>
            {
                "IIS-WebServerRole",
                "IIS-WebServer",
                "IIS-CommonHttpFeatures",
                "IIS-StaticContent",
                "IIS-URLAuthorization",
                "IIS-WebDAV",
                "IIS-DefaultDocument",
                "IIS-DirectoryBrowsing",
                "IIS-HttpErrors",
                "IIS-FTPExtensibility",
                "IIS-FTPServer",
                "IIS-FTPSvc",

                /* For Asp.Net Core */
                "IIS-HostableWebCore",

                /* For Asp.Net */
                "IIS-ApplicationDevelopment",
                "NetFx4Extended-ASPNET45",
                "IIS-NetFxExtensibility",
                "IIS-NetFxExtensibility45",
                "IIS-ISAPIExtensions",
                "IIS-ASP",
                "IIS-ISAPIFilter",
                "IIS-LegacyScripts",
                "IIS-ASPNET",
                "IIS-ASPNET45",

                /* Security */
                "IIS-BasicAuthentication",
                "IIS-CGI",

                /* Health and Diagnostics */
                "IIS-HealthAndDiagnostics",
                "IIS-HttpCompressionDynamic",
                "IIS-HttpLogging",
                "IIS-HttpRedirect",
                "IIS-LoggingLibraries",
                "IIS-RequestMonitor",
                "IIS-HttpTracing",

                /* Management Tools */
                "IIS-IIS6ManagementCompatibility",
                "IIS-CustomLogging",
                "IIS-Security",
                "IIS-ServerSideIncludes",
                "IIS-WMICompatibility",
                "IIS-RequestFiltering",
                "IIS-IPSecurity",
                "IIS-Performance",
                "IIS-HttpCompressionStatic",
                "IIS-WebServerManagementTools",
                "IIS-ManagementConsole",
                "IIS-ManagementScriptingTools",
                "IIS-ManagementService",
                "IIS-Metabase",

                /* Windows Activation Service */
                "WAS-WindowsActivationService",
                "WAS-ProcessModel",
                "WAS-NetFxEnvironment",
                "WAS-ConfigurationAPI",
                "NetFx3"
            };
    }
}
