using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Zenlelin.Domain.Core.Constants.Desktop;

namespace RenmeMex.Service.Helpers
{
    /// <summary>
    /// Starts programs in the session of the user logged on at the console, from a service that
    /// runs in session 0.
    /// </summary>
    internal static class RunProcessHelper
    {
        /// <summary>
        /// WTSGetActiveConsoleSessionId returns this when no session is attached to the console.
        /// </summary>
        private const uint InvalidSessionId = 0xFFFFFFFF;
        /// <summary>
        /// CreateEnvironmentBlock builds a Unicode block, and without this flag CreateProcessAsUser
        /// would read it as ANSI.
        /// </summary>
        private const uint CreateUnicodeEnvironment = 0x00000400;
        private const uint CreateNewConsole = 0x00000010;
        /// <summary>
        /// Without this flag, wShowWindow is ignored.
        /// </summary>
        private const int StartfUseShowWindow = 0x00000001;
        private const short SwShow = 5;
        /// <summary>
        /// DuplicateTokenEx is asked for a primary token, the kind CreateProcessAsUser needs.
        /// </summary>
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;

        /// <summary>
        /// Starts the program (an .exe or a .bat) as the user logged on at the console.
        /// </summary>
        /// <param name="appPath"> The path of the program. </param>
        public static void ExecuteAppAsLoggedOnUser(string appPath)
        {
            // Only a missing DLL or entry point falls back to Process.Start; any other failure,
            // such as no user being logged on, reaches the caller.
            try
            {
                StartProcessAsCurrentUser(appPath);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // A system without the Windows session API has no session 0 either: the
                // program is started from the service's own session.
                Process.Start(appPath);
            }
        }

        private static void StartProcessAsCurrentUser(string appPath)
        {
            // Handles start at zero, so the finally block releases only what was actually
            // obtained, even after an early throw.
            var userToken = IntPtr.Zero;
            var environment = IntPtr.Zero;
            var processInformation = new ProcessInformation();

            try
            {
                if (!GetSessionUserToken(ref userToken))
                {
                    throw new Exception(ExceptionMessagesDesktopConstants.GetSessionUserTokenFailed);
                }

                if (!CreateEnvironmentBlock(ref environment, userToken, false))
                {
                    throw new Exception(ExceptionMessagesDesktopConstants.CreateEnvironmentBlockFailed);
                }

                // winsta0\default is the interactive desktop; without it the window would open on
                // the service's desktop and the user would not see it.
                var startupInfo = new StartupInfo
                {
                    cb = Marshal.SizeOf(typeof(StartupInfo)),
                    lpDesktop = @"winsta0\default",
                    dwFlags = StartfUseShowWindow,
                    wShowWindow = SwShow
                };

                // The path is quoted because applicationName is null, so the command line is
                // parsed and a path with spaces would otherwise be split.
                if (!CreateProcessAsUser(userToken, null, "\"" + appPath + "\"", IntPtr.Zero, IntPtr.Zero, false,
                        CreateUnicodeEnvironment | CreateNewConsole, environment, null, ref startupInfo, out processInformation))
                {
                    // The error code is still valid here because the import sets SetLastError and
                    // nothing runs between the call and the read.
                    throw new Exception(ExceptionMessagesDesktopConstants.CreateProcessAsUserFailed + Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (userToken != IntPtr.Zero)
                    CloseHandle(userToken);
                if (environment != IntPtr.Zero)
                    DestroyEnvironmentBlock(environment);
                // Closing the child's handles does not end it; the started program keeps running
                // without being waited on.
                if (processInformation.hThread != IntPtr.Zero)
                    CloseHandle(processInformation.hThread);
                if (processInformation.hProcess != IntPtr.Zero)
                    CloseHandle(processInformation.hProcess);
            }
        }

        /// <summary>
        /// Gets the primary token of the user logged on at the console.
        /// </summary>
        private static bool GetSessionUserToken(ref IntPtr userToken)
        {
            var impersonationToken = IntPtr.Zero;
            var sessionId = WTSGetActiveConsoleSessionId();

            // Both no console session and no logged-on user make the caller throw
            // GetSessionUserTokenFailed.
            if (sessionId == InvalidSessionId || !WTSQueryUserToken(sessionId, ref impersonationToken))
            {
                return false;
            }

            try
            {
                // A desired access of 0 asks for the same access rights as the source token.
                return DuplicateTokenEx(impersonationToken, 0, IntPtr.Zero, SecurityImpersonation, TokenPrimary, ref userToken);
            }
            finally
            {
                // The queried token is closed whether or not the duplication succeeds; only the
                // duplicate goes back to the caller.
                CloseHandle(impersonationToken);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, ref IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes,
            int impersonationLevel, int tokenType, ref IntPtr newToken);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(ref IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, uint creationFlags,
            IntPtr environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Field order and the Unicode char set must match the wide STARTUPINFO that the Unicode
        /// CreateProcessAsUser expects, and cb tells it the size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInformation
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }
    }
}
