using System.Reflection;
using System.Timers;
using log4net;
using Zenlelin.Domain.Core.Constants.Desktop;
using AldeLix.Services.Singletones;

namespace AldeLix.Helpers
{
    /// <summary>
    /// Counts down to the next attempt to reach the server once it was lost, and then reloads the
    /// agent; a failed reload starts the countdown again.
    /// </summary>
    public static class ReconnectionTimerHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object _lock = new object();

        private static Timer _timer;

        /// <summary>
        /// Seconds left until the next attempt.
        /// </summary>
        public static int CurrentTime { get; private set; }

        public static void StartTimer()
        {
            lock (_lock)
            {
                CurrentTime = DesktopConstants.SignalRReconnectDelayInSeconds;
                if (_timer != null)
                {
                    return;
                }

                _timer = new Timer(DesktopConstants.ReconnectionTimerInterval);
                _timer.Elapsed += Timer_Elapsed;
                _timer.Start();
            }
        }

        /// <summary>
        /// Stops the countdown and reloads the agent at once.
        /// </summary>
        public static void StopTimerAndReloadClient()
        {
            lock (_lock)
            {
                _timer?.Stop();
                _timer?.Dispose();
                _timer = null;
            }

            _logger.Info("Trying to reconnect to the server");
            SetupService.IsServerEnable = true;
            SetupService.Instance.ForceReload();
        }

        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (--CurrentTime <= 0)
            {
                StopTimerAndReloadClient();
            }
        }
    }
}
