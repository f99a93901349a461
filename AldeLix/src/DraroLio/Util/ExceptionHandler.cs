using System;
using System.Reflection;
using System.Threading;
using log4net;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// Logs the exceptions nothing else caught, on the UI thread and on the others.
    /// </summary>
    public static class ExceptionHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The UI thread goes on after the exception is logged.
        /// </summary>
        public static void HandleMainThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _logger.Error("Unhandled exception on the main thread", e.Exception);
        }

        /// <summary>
        /// The runtime still ends the process when IsTerminating is set.
        /// </summary>
        public static void HandleNotMainThreadException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Fatal($"Unhandled exception on another thread (terminating: {e.IsTerminating})", e.ExceptionObject as Exception);
        }
    }
}
