using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using BRINENIA.CustomAction.Constants;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.Installer
{
    /// <summary>
    /// The installer's actions run as the installer runs them: RunCustomAction hands each one a DTF
    /// session over the msi.dll stand-in, and the results are read from disk.
    /// </summary>
    public class CustomActionRunTests
    {
        [Fact]
        public void DesktopClientConfigWritesTheAgentsConfigsJsonWithTheHttpsGateway()
        {
            var installFolder = NewInstallFolder();
            File.WriteAllText(Path.Combine(installFolder, "Monitors AnyWhere", "Desktop.Client", "AldeLix.exe.config"), "<configuration><appSettings /></configuration>");
            var configsPath = ConfigsConstants.ClientConfigPath;
            // The configs file is at a fixed machine path outside the install folder; its content
            // is saved here and put back in finally.
            var saved = File.Exists(configsPath) ? File.ReadAllText(configsPath) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(configsPath));
            // Deleting it first makes sure the file read below is the one the action wrote.
            File.Delete(configsPath);
            try
            {
                // CustomActionData is semicolon-separated key=value pairs; an empty SubDomain is
                // still passed as a key.
                Assert.Equal(0, Run(out _, "EditDesktopClientConfig", "InstallFolder=" + installFolder + "/;LocationName=Lobby;GatewaySSLPort=44338;IsHttpsConnection=true;"
                    + "IsInstallOSBaseChecked=false;SubDomain=;DomainName=.service.example;DesktopDomain=192.168.1.5;DesktopPort=8080"));

                var configs = JObject.Parse(File.ReadAllText(configsPath));
                Assert.Equal("192-168-1-5.service.example", (string)configs["GatewayIp"]);
                // With IsHttpsConnection true the port is SslDefaultPort, neither GatewaySSLPort
                // 44338 nor DesktopPort 8080.
                Assert.Equal(ConfigsConstants.SslDefaultPort, (string)configs["GatewayPort"]);
                Assert.Equal("Lobby", (string)configs["LocationName"]);
            }
            finally
            {
                Directory.Delete(installFolder, true);
                File.Delete(configsPath);
                if (saved != null)
                {
                    File.WriteAllText(configsPath, saved);
                }
            }
        }

        [Fact]
        public void OsbaseDelayTimeIsWrittenAsAnUnlimitedDword()
        {
            // The 64-bit view reads the key where a 64-bit process sees it, whatever the bitness
            // of the test process.
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // The key is removed afterwards only if this test created it, so an existing one
                // is left in place.
                var existed = machine.OpenSubKey(RegistryConstants.OsbaseIDisplayKeyName) != null;
                try
                {
                    Assert.Equal(0, Run(out _, "SetOsbaseDelayTime", ""));

                    using (var key = machine.OpenSubKey(RegistryConstants.OsbaseIDisplayKeyName))
                    {
                        // GetValue returns a DWORD as Int32, so all bits set reads back as -1.
                        Assert.Equal(-1, key.GetValue(RegistryConstants.OsbaseDelayTimeValueName));
                        Assert.Equal(RegistryValueKind.DWord, key.GetValueKind(RegistryConstants.OsbaseDelayTimeValueName));
                    }
                }
                finally
                {
                    if (!existed)
                    {
                        machine.DeleteSubKey(RegistryConstants.OsbaseIDisplayKeyName, false);
                    }
                }
            }
        }

        [Fact]
        public void ExportedCertificateEntersBothStoresLeavesNoFileAndIsRemovedOnUninstall()
        {
            var installFolder = NewInstallFolder();
            var pfxPath = Path.Combine(installFolder, "Monitors AnyWhere", "Desktop.Client", "certificate.pfx");
            // Makes a self-signed certificate with CN CertificateName and exports it with password
            // "secret"; the 3DES and SHA-1 options give the older PKCS#12 encryption instead of
            // newer OpenSSL defaults.
            var openssl = Process.Start(new ProcessStartInfo("sh", "-c \"openssl req -x509 -newkey rsa:2048 -nodes -subj '/CN=" + CertificateConstants.CertificateName
                + "' -days 1 -keyout key.pem -out cert.pem && openssl pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1"
                + " -inkey key.pem -in cert.pem -passout pass:secret -out '" + pfxPath + "'\"") { WorkingDirectory = installFolder, UseShellExecute = false });
            // The pfx must be complete before the action runs.
            openssl.WaitForExit();
            Assert.True(File.Exists(pfxPath));
            try
            {
                Assert.Equal(0, Run(out _, "ConfigureCertificateExport", "CertificatePassword=secret;InstallFolder=" + installFolder + "/"));

                // After importing, the action must delete the pfx so no key file stays on disk.
                Assert.False(File.Exists(pfxPath));
                Assert.Equal(1, StoredCertificates(StoreLocation.LocalMachine));
                Assert.Equal(1, StoredCertificates(StoreLocation.CurrentUser));
            }
            finally
            {
                Directory.Delete(installFolder, true);
                // The uninstall action runs even when an assertion failed, so no test certificate
                // stays in either store; the check below proves it cleared both.
                Run(out _, "RemoveCertificateConfigurations", "");
            }

            Assert.Equal(0, StoredCertificates(StoreLocation.LocalMachine) + StoredCertificates(StoreLocation.CurrentUser));
        }

        [Fact]
        public void UninstallWithoutTheCommonFolderRemovesNothingAndSucceeds()
        {
            var installFolder = NewInstallFolder();
            try
            {
                // INSTALL_FOLDER is given after the empty CustomActionData; the folder holds only
                // Desktop.Client, so there is nothing to remove.
                Assert.Equal(0, Run(out _, "RemoveCommonDirectory", "", "INSTALL_FOLDER=" + installFolder + "/"));
            }
            finally
            {
                Directory.Delete(installFolder, true);
            }
        }

        [Fact]
        public void ActionMissingACustomActionDataKeyFailsWithItsLoggedMessage()
        {
            // CustomActionData lacks ConnectionString; the missing key is logged as an error and
            // the run ends with Failure and exit code 1.
            Assert.Equal(1, Run(out var output, "RegisterUser", "CreateDatabase=x"));

            Assert.Contains("Error: The given key 'ConnectionString' was not present in the dictionary.", output);
            Assert.EndsWith("Failure", output.Trim());
        }

        private static int Run(out string output, params string[] args)
        {
            // Each argument is quoted so values with spaces or semicolons stay one argument.
            var run = Process.Start(new ProcessStartInfo("mono", "RunCustomAction.exe \"" + string.Join("\" \"", args) + "\"")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });
            // Output is read to the end before waiting; waiting first can deadlock once the pipe
            // buffer fills.
            output = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            return run.ExitCode;
        }

        private static string NewInstallFolder()
        {
            var installFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The folder layout the actions expect under InstallFolder.
            Directory.CreateDirectory(Path.Combine(installFolder, "Monitors AnyWhere", "Desktop.Client"));
            return installFolder;
        }

        private static int StoredCertificates(StoreLocation location)
        {
            using (var store = new X509Store(StoreName.My, location))
            {
                store.Open(OpenFlags.ReadOnly);
                // FindBySubjectName also matches part of a name; validOnly false lets the
                // self-signed certificate count.
                return store.Certificates.Find(X509FindType.FindBySubjectName, CertificateConstants.CertificateName, false).Count;
            }
        }
    }
}
