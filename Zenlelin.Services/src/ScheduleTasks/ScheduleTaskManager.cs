using System;
using System.Collections.Generic;
using System.Threading;

namespace Zenlelin.Common.ScheduleTasks
{
    /// <summary>
    /// Runs a task at a time of day and again every given number of days. The timers live as long
    /// as the process; a second request for the same time and interval keeps the first task.
    /// </summary>
    public static class ScheduleTaskManager
    {
        private static readonly Dictionary<string, Timer> Timers = new Dictionary<string, Timer>();

        public static void IntervalInDays(int hour, int minutes, double intervalInDays, Action task)
        {
            var key = $"{hour}:{minutes}/{intervalInDays}";

            lock (Timers)
            {
                if (Timers.ContainsKey(key))
                {
                    return;
                }

                var now = DateTime.Now;
                var firstRun = now.Date.AddHours(hour).AddMinutes(minutes);

                if (firstRun < now)
                {
                    firstRun = firstRun.AddDays(1);
                }

                Timers[key] = new Timer(state => task(), null, firstRun - now, TimeSpan.FromDays(intervalInDays));
            }
        }
    }
}
