using System;
using System.Collections.Generic;
using RenmeMex.Service.AutoShutdown;
using Xunit;
using Zenlelin.Domain.Core.Enumerations.ScheduleEnums;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;

namespace Backend.Tests.RenmeMex
{
    [Collection(ScheduleFileCollection.Name)]
    public class SchedulesWorkerTests : ScheduleFileTest
    {
        /// <summary>
        /// 2024-05-06 is a Monday, so Monday actions fire on it and one day later is a Tuesday.
        /// </summary>
        private static readonly DateTime Monday = new DateTime(2024, 5, 6);

        [Fact]
        public void SimpleScheduleFiresDuringItsMinuteOnly()
        {
            var schedule = new Schedule { ShutdownTimeHour = 22, ShutdownTimeMinute = 30, RestartTimeHour = 3, RestartTimeMinute = 5 };

            // Any second within 22:30 fires, here 22:30:50; 22:31 no longer does.
            Assert.Equal("Shutdown", Check(schedule, Monday.AddHours(22).AddMinutes(30).AddSeconds(50)));
            Assert.Equal("Reboot", Check(schedule, Monday.AddHours(3).AddMinutes(5)));
            Assert.Equal("", Check(schedule, Monday.AddHours(22).AddMinutes(31)));
            Assert.Equal("", Check(schedule, Monday.AddHours(10).AddMinutes(30)));
        }

        [Fact]
        public void SimpleTimeWithoutMinuteNeverFires()
        {
            // An hour without a minute is not a time, so nothing fires at midnight.
            var schedule = new Schedule { RestartAppTimeHour = 0 };

            Assert.Equal("", Check(schedule, Monday));
        }

        [Fact]
        public void SimpleDisplaysTurnOffOnlyWhenOnAndTheStateIsSaved()
        {
            var schedule = new Schedule { DisplaysOffTimeHour = 20, DisplaysOffTimeMinute = 0, DisplaysOnTimeHour = 7, DisplaysOnTimeMinute = 0 };

            // Turning displays off saves IsDisplaysStateOff to the schedules file, which the next
            // check reads.
            Assert.Equal("MonitorsOff", Check(schedule, Monday.AddHours(20)));
            Assert.True(SchedulesWorker.GetSchedules().IsDisplaysStateOff);
            // The same minute again gives nothing because the displays are already off.
            Assert.Equal("", Check(schedule, Monday.AddHours(20)));
            Assert.Equal("MonitorsOn", Check(schedule, Monday.AddDays(1).AddHours(7)));
            Assert.False(SchedulesWorker.GetSchedules().IsDisplaysStateOff);
        }

        [Fact]
        public void DailyScheduleFiresOnItsWeekdayAndMinuteOnly()
        {
            var schedule = Daily(DayOfWeek.Monday, ScheduleActionType.RestartApp, 8, 15);
            // A Daily schedule ignores the simple time fields: this 8:15 shutdown never fires,
            // only the daily RestartApp.
            schedule.ShutdownTimeHour = 8;
            schedule.ShutdownTimeMinute = 15;

            Assert.Equal("RestartApp", Check(schedule, Monday.AddHours(8).AddMinutes(15)));
            // The same minute on Tuesday fires nothing.
            Assert.Equal("", Check(schedule, Monday.AddDays(1).AddHours(8).AddMinutes(15)));
            Assert.Equal("", Check(schedule, Monday.AddHours(8).AddMinutes(16)));
        }

        [Fact]
        public void DailyMonitorsOffActionFiresOnlyWhenDisplaysAreOn()
        {
            var schedule = Daily(DayOfWeek.Monday, ScheduleActionType.MonitorsOff, 21, 0);

            Assert.Equal("MonitorsOff", Check(schedule, Monday.AddHours(21)));
            // On the daily path the flag is set on the schedule passed in, not only in the file.
            Assert.True(schedule.IsDisplaysStateOff);
            Assert.Equal("", Check(schedule, Monday.AddHours(21)));
        }

        private static Schedule Daily(DayOfWeek dayOfWeek, ScheduleActionType actionType, int hour, int minute)
        {
            var day = new MachineDailyScheduleViewModel { DayOfWeek = dayOfWeek };
            day.ScheduleActions.Add(new MachineScheduleActionViewModel { ScheduleActionType = actionType, ActionHour = hour, ActionMinute = minute });
            var schedule = new Schedule { ScheduleType = MachineScheduleType.Daily };
            schedule.MachineDailySchedules.Add(day);
            return schedule;
        }

        /// <summary>
        /// Gets the actions the worker runs at the given time, comma-separated.
        /// </summary>
        private static string Check(Schedule schedule, DateTime dateTime)
        {
            // An empty string means nothing fired; several actions in one check are joined in call
            // order.
            var worker = new RecordingWorker();
            worker.CheckSchedules(schedule, dateTime);
            return string.Join(",", worker.States);
        }

        /// <summary>
        /// The worker with its actions recorded instead of run.
        /// </summary>
        private sealed class RecordingWorker : SchedulesWorker
        {
            public List<ComputerStateType> States { get; } = new List<ComputerStateType>();

            protected override void SetState(ComputerStateType computerState)
            {
                States.Add(computerState);
            }
        }
    }
}
