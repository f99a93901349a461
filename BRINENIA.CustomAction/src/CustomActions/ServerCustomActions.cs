/*
 * Installer custom action that removes HTTP.sys URL reservations and SSL certificate bindings for
 * the server and client endpoints by running netsh. It reads ports, an API host, domain parts and
 * the computer name from CustomActionData, which Windows Installer supplies to deferred custom
 * actions. It then builds the matching URLs and ip:port pairs and issues one delete command for
 * each.
 */
using BRINENIA.Utilities.Extensions;
using Zenlelin.Common;
using Zenlelin.Common.Domain.Constants.Licensing;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Encryption;
using Zenlelin.Common.Licensing;
using Zenlelin.Common.Registry;
using Microsoft.Deployment.WindowsInstaller;
using BRINENIA.CustomAction.Extensions;
using BRINENIA.CustomAction.Helpers;
using Microsoft.Win32;
using System;
using System.IO;
using System.Management;
using System.Management.Instrumentation;
using Zenlelin.Domain.Core.Constants.Common;

namespace BRINENIA.CustomAction.CustomActions
{
    public static class ServerCustomActions
    {
        [CustomAction]
        public static ActionResult PrepareInstallServer(Session session)
        {
            try
            {
                var serverPort = session.CustomActionData["ServerPort"];
                var clientPort = session.CustomActionData["ClientPort"];
                var serverSSLPort = session.CustomActionData["ServerSSLPort"];
                var clientSSLPort = session.CustomActionData["ClientSSLPort"];
                var apiUrl = session.CustomActionData["ApiUrl"];

                var domain = session.CustomActionData["DomainName"];
                var subDomain = session.CustomActionData["SubDomain"];
                var computerName = session.CustomActionData["ComputerName"];

                // Subdomain and domain are joined with no separator, so any dot between them must
                // already be part of one of the values.
                var domainUrl = subDomain + domain;
                var urlPathHttpServer = "http://" + apiUrl + ":" + serverPort + "/";
                var urlPathHttpClient = "http://" + apiUrl + ":" + clientPort + "/";
                var urlPathHttpsServer = "https://" + domainUrl + ":" + serverSSLPort + "/";
                var urlPathHttpsClient = "https://" + domainUrl + ":" + clientSSLPort + "/";

                var ipPortHttpServer = apiUrl + ":" + serverSSLPort;
                // Dashes in the subdomain become colons inside brackets, the bracketed IPv6
                // literal form: "fe80--1" gives "[fe80::1]:" plus the port. Both sslcert pairs use
                // the server SSL port.
                var ipPortHttpClient = "[" + subDomain.Replace('-', ':') + "]" + ":" + serverSSLPort;

                var urlPathHttpServerLocalhost = "http://" + computerName + ":" + serverPort + "/";
                var urlPathHttpClientLocalhost = "http://" + computerName + ":" + clientPort + "/";

                string stdout;
                int exitCode;
                // Exit codes and output are ignored and overwritten by each call, so a delete that
                // fails because nothing was registered does not stop the commands after it.
                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete urlacl url=" + urlPathHttpServer, 200, out exitCode, out stdout);
                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete urlacl url=" + urlPathHttpClient, 200, out exitCode, out stdout);

                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete urlacl url=" + urlPathHttpsServer, 200, out exitCode, out stdout);
                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete urlacl url=" + urlPathHttpsClient, 200, out exitCode, out stdout);
                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete sslcert ipport=" + ipPortHttpServer, 200, out exitCode, out stdout);
                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete sslcert ipport=" + ipPortHttpClient, 200, out exitCode, out stdout);

                // The computer-name URLs cover only the plain HTTP server and client ports; no
                // HTTPS reservation is removed for them.
                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete urlacl url=" + urlPathHttpServerLocalhost, 200, out exitCode, out stdout);
                WindowConsoleExtension.CaptureConsoleAppOutput("netsh.exe", "http delete urlacl url=" + urlPathHttpClientLocalhost, 200, out exitCode, out stdout);
            }
            catch (IOException ex)
            {
                // Only IOException is turned into a logged error result here; any other exception
                // propagates out of the action.
                return session.LogAndSetErrorMessage(ex);
            }

            return ActionResult.Success;
        }
    }
}
