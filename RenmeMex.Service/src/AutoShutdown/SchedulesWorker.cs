/*
 * Runs a polling loop that reloads the machine schedule from an XML file every ten seconds. It
 * fires the shutdown, reboot, app-restart or display actions whose hour and minute match the
 * current time, and relaunches the client process when it is not running. The file is the shared
 * state: AddSchedule writes it under a lock, and GetSchedules reads it, falling back to an older
 * layout or an empty schedule. Display actions write the file back so that their on/off flag
 * survives the next reload. Start creates the file if needed and enters the loop; Stop ends it
 * from another thread.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MachineScheduleType = Zenlelin.Domain.Core.Enumerations.ScheduleEnums.MachineScheduleType;
using ScheduleActionType = Zenlelin.Domain.Core.Enumerations.ScheduleEnums.ScheduleActionType;
using RenmeMex.Service.Extensions;

namespace RenmeMex.Service.AutoShutdown
{
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// The Thread worker.
    /// </summary>
    internal class SchedulesWorker
    {
        /// <summary>
        /// While this is true, each worker pass relaunches the client if its process is not
        /// running. Start sets it, and because it is static and volatile, every pass reads its
        /// current value from any thread.
        /// </summary>
        public static volatile bool RunClient;

        /// <summary>
        /// verify the volatile
        /// </summary>
        private volatile bool _runWorker;
        /// <summary>
        /// obj to lock read/write file access
        /// </summary>
        private static readonly object _lockFileAccess = new object();


        /// <summary>
        /// Start theW worker.
        /// </summary>
        public void Start()
        {
            // Writes a default schedule when no file exists, so later reads find a document rather
            // than an absent file.
            if (!File.Exists(StaticData.ScheduleFilePath))
                AddSchedule(new Schedule());

            RunClient = true;
            _runWorker = true;

            // Worker runs on the calling thread, so Start returns only after Stop clears the flag
            // and the current pass, including its sleep, finishes.
            Worker();
        }


        /// <summary>
        /// Stops the thread
        /// </summary>
        public void Stop()
        {
            // Clears the volatile flag, which the loop reads at its next condition check, up to
            // ten seconds later.
            _runWorker = false;
        }

        /// <summary>
        /// Saves the schedule to file, replacing the existing one
        /// </summary>
        public static void AddSchedule(Schedule schedules)
        {
            // Errors are swallowed, so the caller gets no signal that saving failed.
            try
            {
                // The lock keeps writers in this process from interleaving their delete and write
                // steps, for example a display-state save from the worker and a save from another
                // caller.
                lock (_lockFileAccess)
                {
                    if (File.Exists(StaticData.ScheduleFilePath))
                    {
                        // The old file is deleted first because FileMode.OpenOrCreate does not
                        // truncate. Writing a shorter document over a longer one would leave the
                        // old tail behind and make the XML unreadable.
                        File.Delete(StaticData.ScheduleFilePath);
                    }

                    var xmlSerializer = new XmlSerializer(typeof(Schedule));
                    using (var fileStream = new FileStream(StaticData.ScheduleFilePath, FileMode.OpenOrCreate))
                    {
                        xmlSerializer.Serialize(fileStream, schedules);
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Gets the schedules from file or creates a new one
        /// </summary>
        public static Schedule GetSchedules()
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(Schedule));
                // OpenOrCreate creates an empty file when none exists. Deserializing that empty
                // file throws, which leads through both fallbacks to a fresh default schedule.
                using (var fileStream = new FileStream(StaticData.ScheduleFilePath, FileMode.OpenOrCreate))
                {
                    return (Schedule)xmlSerializer.Deserialize(fileStream);
                }
            }
            catch
            {
                // Reached when the file is not in the current layout. It is reread in the older
                // form, whose root element is named Schedules and which holds each action as a
                // full DateTime.
                try
                {// legacy backward compatibility
                    var xmlSerializer = new XmlSerializer(typeof(ScheduleOutdated), new XmlRootAttribute("Schedules"));
                    using (var fileStream = new FileStream(StaticData.ScheduleFilePath, FileMode.OpenOrCreate))
                    {
                        var schedules = (ScheduleOutdated)xmlSerializer.Deserialize(fileStream);
                        // A DateTime left at its default means the action was not set, so it maps
                        // to a null hour and minute. For example, a Restart at 22:15 on any date
                        // becomes hour 22, minute 15. The converted schedule is not written back,
                        // so the conversion repeats on every read until something saves the file.
                        return new Schedule
                        {
                            ScheduleType = MachineScheduleType.Simple,
                            RestartTimeHour = schedules.Restart != default(DateTime) ? schedules.Restart.Hour : (int?)null,
                            RestartTimeMinute = schedules.Restart != default(DateTime) ? schedules.Restart.Minute : (int?)null,
                            ShutdownTimeHour = schedules.Shutdown != default(DateTime) ? schedules.Shutdown.Hour : (int?)null,
                            ShutdownTimeMinute = schedules.Shutdown != default(DateTime) ? schedules.Shutdown.Minute : (int?)null,
                            DisplaysOffTimeHour = schedules.DisplaysOff != default(DateTime) ? schedules.DisplaysOff.Hour : (int?)null,
                            DisplaysOffTimeMinute = schedules.DisplaysOff != default(DateTime) ? schedules.DisplaysOff.Minute : (int?)null,
                            DisplaysOnTimeHour = schedules.DisplaysOn != default(DateTime) ? schedules.DisplaysOn.Hour : (int?)null,
                            DisplaysOnTimeMinute = schedules.DisplaysOn != default(DateTime) ? schedules.DisplaysOn.Minute : (int?)null,
                            PhysicalAddress = schedules.PhysicalAddress
                        };
                    }
                }
                catch
                {
                    // Neither layout could be read, so an empty schedule is returned and no action
                    // will match.
                    return new Schedule();
                }
            }
        }

        /// <summary>
        /// The Thread worker which verifies the schedules
        /// </summary>
        private void Worker()
        {
            while (_runWorker)
            {
                // The file is reread on every pass, so a schedule saved by another caller takes
                // effect within one pass.
                CheckSchedules(GetSchedules(), DateTime.Now);

                if (RunClient)
                    if (!ClientControl.AldeLix.IsClientProcessRunning)
                    {
                        AldeLix.Service.Service.EventLogger.WriteEntry("In worker.");
                        ClientControl.AldeLix.Run();
                    }

                // Ten-second passes mean each minute is checked about six times. The saved display
                // flag keeps the display actions from repeating within that minute.
                Thread.Sleep(10000);
            }
        }

        /// <summary>
        /// Runs the actions of the schedules that fall on the minute of the given time
        /// </summary>
        internal void CheckSchedules(Schedule schedules, DateTime dateTime)
        {
            // Only the time of day is compared, cut to hours and minutes by the format. For
            // example, 14:30:45 becomes 14:30, so a match holds for every pass in that minute.
            var now = dateTime.TimeOfDay;

            // Simple schedules use one time per action for every day. Each action is checked on
            // its own, so several can fire in the same pass when their times coincide.
            if (schedules.ScheduleType == MachineScheduleType.Simple)
            {
                if (schedules.ShutdownTimeHour.HasValue && schedules.ShutdownTimeMinute.HasValue)
                    if (now.ToString(StaticData.TimeSpanFormat) == TimeSpanExtension.FormatToGeneralString(schedules.ShutdownTimeHour.Value, schedules.ShutdownTimeMinute.Value))
                        SetState(ComputerStateType.Shutdown);

                if (schedules.RestartTimeHour.HasValue && schedules.RestartTimeMinute.HasValue)
                    if (now.ToString(StaticData.TimeSpanFormat) == TimeSpanExtension.FormatToGeneralString(schedules.RestartTimeHour.Value, schedules.RestartTimeMinute.Value))
                        SetState(ComputerStateType.Reboot);

                if (schedules.RestartAppTimeHour.HasValue && schedules.RestartAppTimeMinute.HasValue)
                    if (now.ToString(StaticData.TimeSpanFormat) == TimeSpanExtension.FormatToGeneralString(schedules.RestartAppTimeHour.Value, schedules.RestartAppTimeMinute.Value))
                        SetState(ComputerStateType.RestartApp);

                // Display-off is considered only while the saved flag says the displays are on,
                // and display-on only while it says they are off, so each fires once per
                // transition.
                if (!schedules.IsDisplaysStateOff && schedules.DisplaysOffTimeHour.HasValue && schedules.DisplaysOffTimeMinute.HasValue)
                    if (now.ToString(StaticData.TimeSpanFormat) == TimeSpanExtension.FormatToGeneralString(schedules.DisplaysOffTimeHour.Value, schedules.DisplaysOffTimeMinute.Value))
                        SetMonitorsOff(schedules);

                if (schedules.IsDisplaysStateOff && schedules.DisplaysOnTimeHour.HasValue && schedules.DisplaysOnTimeMinute.HasValue)
                    if (now.ToString(StaticData.TimeSpanFormat) == TimeSpanExtension.FormatToGeneralString(schedules.DisplaysOnTimeHour.Value, schedules.DisplaysOnTimeMinute.Value))
                        SetMonitorsOn(schedules);
            }
            else if (schedules.ScheduleType == MachineScheduleType.Daily)
            {
                // Daily schedules use only the first entry for today's weekday, and later entries
                // for the same day are ignored. A day with no entry or no actions does nothing.
                if (schedules.MachineDailySchedules?.Any() == true)
                {
                    var scheduleDay = schedules.MachineDailySchedules.FirstOrDefault(s => s.DayOfWeek == dateTime.DayOfWeek);
                    if (scheduleDay != null)
                    {
                        if (scheduleDay.ScheduleActions?.Any() == true)
                        {
                            foreach (var scheduleAction in scheduleDay.ScheduleActions)
                            {
                                // Each action's hour and minute become a TimeSpan formatted the
                                // same way as now, so both sides compare as equal strings. For
                                // example, 7 and 5 give 07:05.
                                if (now.ToString(StaticData.TimeSpanFormat) == new TimeSpan(scheduleAction.ActionHour, scheduleAction.ActionMinute, 0).ToString(StaticData.TimeSpanFormat))
                                {
                                    // The chain runs one action per entry. Display actions are
                                    // skipped when the saved flag already matches the target
                                    // state, and unlisted types do nothing.
                                    if (scheduleAction.ScheduleActionType == ScheduleActionType.Shutdown)
                                        SetState(ComputerStateType.Shutdown);
                                    else if (scheduleAction.ScheduleActionType == ScheduleActionType.Restart)
                                        SetState(ComputerStateType.Reboot);
                                    else if (scheduleAction.ScheduleActionType == ScheduleActionType.RestartApp)
                                        SetState(ComputerStateType.RestartApp);
                                    else if (scheduleAction.ScheduleActionType == ScheduleActionType.MonitorsOff && !schedules.IsDisplaysStateOff)
                                        SetMonitorsOff(schedules);
                                    else if (scheduleAction.ScheduleActionType == ScheduleActionType.MonitorsOn && schedules.IsDisplaysStateOff)
                                        SetMonitorsOn(schedules);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the displays off
        /// </summary>
        private void SetMonitorsOff(Schedule schedule)
        {
            SetState(ComputerStateType.MonitorsOff);
            // The flag is set and saved after the action so that the next reload sees the displays
            // as off. Without the save, the reloaded flag would let the off action run again
            // within the same minute.
            schedule.IsDisplaysStateOff = true;
            AddSchedule(schedule);
        }

        /// <summary>
        /// Sets the displays on
        /// </summary>
        private void SetMonitorsOn(Schedule schedule)
        {
            SetState(ComputerStateType.MonitorsOn);
            // Saved for the same reason as in SetMonitorsOff, so that the on action does not
            // repeat after the reload.
            schedule.IsDisplaysStateOff = false;
            AddSchedule(schedule);
        }

        /// <summary>
        /// Sets the computer state
        /// </summary>
        protected virtual void SetState(ComputerStateType computerState)
        {
            // Virtual, so a subclass can replace the real state change. Together with the time
            // parameter of CheckSchedules, this lets the matching logic run without acting on the
            // machine.
            ComputerState.SetState(computerState);
        }

    }
}
