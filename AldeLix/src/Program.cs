using log4net;

using AldeLix.Forms;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Auth;
using AldeLix.Services.Singletones;
using AldeLix.Walls.Helpers;

using Zenlelin.Domain.Core.Constants.Desktop;
using AldeLix.Constants;
using AldeLix.Walls.Managers;

using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace AldeLix
{
    using AldeLix.Services.ClientControl;

    internal static class Program
    {
        private static Mutex mutex;

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static object lockObject = new object();

        static Program()
        {
            log4net.Config.XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }

        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            _logger.Info("Program:Main. Agent version is " + ClientService.GetClientVersion());

            Application.ThreadException += ExceptionHandler.HandleMainThreadException;
            // Must run before any control is created, or Windows Forms throws.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += ExceptionHandler.HandleNotMainThreadException;

            bool createdNew;
            // Static so the named mutex lives as long as the process; createdNew is false when
            // another instance created it first.
            mutex = new Mutex(true, DesktopConstants.ClientMutexName, out createdNew);
            log4net.Config.XmlConfigurator.Configure();
            ClientService.OnClient();
            _logger.Info("Renmemex server restarting :)");
            try
            {
                // A failed restart is only logged, and startup continues.
                WindowsServiceHelper.RestartService("RenmeMex Service");
                _logger.Info("Renmemex server restarted");
            }
            catch (Exception e)
            {
                _logger.Info("Renmemex server couldn't restarted: " + e.Message);
            }

            var isRestarted = args.Contains(GeneralConstants.RestartArgument);
            if (isRestarted)
            {
                // Not awaited, so startup goes on meanwhile. Reads args[1], so a restart needs a
                // second argument.
                WallsServerInteractionManager.SendIsClientWasRestartedAsync(args[1], true).ContinueWith(task => { _logger.Info("Agent restarted with admin rights"); });
            }

            // A restart skips the single-instance check even when the mutex already exists.
            if (!createdNew && !isRestarted)
            {
                MessageBox.Show(DesktopConstants.DesktopClientName + " is already working");
                return;
            }

            _logger.Info(DesktopConstants.DesktopClientName + " starting");

            var tokenManager = new TokenManager();
            if (tokenManager.Token == null)
            {
                _logger.Info("Show login form");
                var isLogined = LoginBox.Show();
                if (!isLogined.HasValue)
                {
                    return;
                }

                if (isLogined != DialogResult.OK)
                {
                    _logger.Info("Login form closing without being logined");
                    // A fresh TokenManager rereads the token, so a token saved during the dialog
                    // still lets startup continue.
                    if (new TokenManager().Token == null)
                    {
                        Application.Exit();
                        return;
                    }
                }
            }

            Thread.Sleep(15000);
            SetupService.Instance.Init(isRestarted);
            // With no main form, the message loop runs until Application.Exit is called.
            Application.Run();
        }

    }
}
