using System;
using BRINENIA.Utilities.Extensions;
using BRINENIA.WPFWizard.Constants;
using BRINENIA.WPFWizard.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Backend.Tests.Installer
{
    public class InstallerHelperTests
    {
        [Fact]
        public void ConsoleOutputAndExitCodeAreCaptured()
        {
            // echo prints its argument, so both output and exit code can be checked.
            Assert.True(WindowConsoleExtension.CaptureConsoleAppOutput("echo", "netsh", 5000, out var exitCode, out var output));
            Assert.Equal(0, exitCode);
            Assert.Equal("netsh", output.Trim());
        }

        [Fact]
        public void ConsoleAppStillRunningAfterTheTimeoutGivesNoExitCode()
        {
            // sleep 2 outlasts the 100 ms timeout, so the call returns false and exitCode stays
            // -1.
            Assert.False(WindowConsoleExtension.CaptureConsoleAppOutput("sleep", "2", 100, out var exitCode, out _));
            Assert.Equal(-1, exitCode);
        }

        [Fact]
        public void OsbaseDriverCountsAsInstalledOnlyWhileItIsListedAmongInstalledPrograms()
        {
            var entryName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Backend.Tests." + Guid.NewGuid();
            // Precondition: no matching entry exists yet, otherwise the later true proves nothing.
            Assert.False(InstallationSoftwareHelper.IsApplicationInstalled(PackageConstants.OSBaseDriverRegistryName));
            try
            {
                using (var entry = Registry.LocalMachine.CreateSubKey(entryName))
                {
                    // An Uninstall entry with this DisplayName is what makes the driver count as
                    // installed.
                    entry.SetValue("DisplayName", "OSBASE iDisplay driver");
                }

                Assert.True(InstallationSoftwareHelper.IsApplicationInstalled(PackageConstants.OSBaseDriverRegistryName));
            }
            finally
            {
                // false keeps the cleanup from throwing when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(entryName, false);
            }
        }

        [Fact]
        public void OnlyHostNamesCountAsCustomDomainNames()
        {
            Assert.True(TcpConfigHelper.IsCustomDomainName("signage.example.org"));
            // IP addresses, IPv4 or IPv6, are not custom domain names.
            Assert.False(TcpConfigHelper.IsCustomDomainName("192.168.1.5"));
            Assert.False(TcpConfigHelper.IsCustomDomainName("fe80::1"));
        }
    }
}
