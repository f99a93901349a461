using System;
using Xunit;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Enumerations.ScheduleEnums;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;
using Zenlelin.Services.Helpers;

namespace Backend.Tests.Services
{
    public class ScheduleRulesTests
    {
        /// <summary>
        /// The id tells the checked schedule apart from others in overlap checks.
        /// </summary>
        private static Schedule Daily(int id, int fromHour, int toHour, bool on = true) => new Schedule
        {
            Id = id, ScheduleType = (int)ScheduleType.Daily, On = on,
            StartTime = TimeSpan.FromHours(fromHour), EndTime = TimeSpan.FromHours(toHour)
        };

        /// <summary>
        /// Always 08:00 to 10:00 on the chosen days.
        /// </summary>
        private static Schedule Weekly(int id, bool monday, bool friday, bool allDay = false) => new Schedule
        {
            Id = id, ScheduleType = (int)ScheduleType.Weekly, On = true, AllDay = allDay, Monday = monday, Friday = friday,
            StartTime = TimeSpan.FromHours(8), EndTime = TimeSpan.FromHours(10)
        };

        /// <summary>
        /// The start time applies to the start date and the end time to the end date, so a range
        /// spans full moments.
        /// </summary>
        private static Schedule ByDate(int id, DateTime from, DateTime to, int fromHour = 8, int toHour = 10) => new Schedule
        {
            Id = id, ScheduleType = (int)ScheduleType.ByDate, On = true, StartDate = from, EndDate = to,
            StartTime = TimeSpan.FromHours(fromHour), EndTime = TimeSpan.FromHours(toHour)
        };

        private static void AssertInvalid(Schedule schedule, string message)
        {
            // Rules fail with ArgumentException, and the message must equal the constant exactly.
            Assert.Equal(message, Assert.Throws<ArgumentException>(() => ScheduleValidator.ValidateScheduleModel(schedule)).Message);
        }

        [Fact]
        public void ValidSchedulesPass()
        {
            ScheduleValidator.ValidateScheduleModel(Daily(1, 8, 10));
            ScheduleValidator.ValidateScheduleModel(Weekly(1, true, false));
            // 22:00 to 06:00 is valid because it runs from 2024-01-01 22:00 to 2024-01-02 06:00.
            ScheduleValidator.ValidateScheduleModel(ByDate(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 2), 22, 6));
            // An all-day schedule needs no times.
            ScheduleValidator.ValidateScheduleModel(new Schedule { ScheduleType = (int)ScheduleType.Daily, AllDay = true });
        }

        [Fact]
        public void ScheduleModelRulesFailWithTheirMessage()
        {
            AssertInvalid(new Schedule { ScheduleType = (int)ScheduleType.Daily, EndTime = TimeSpan.FromHours(1) }, ScheduleValidatorMessagesConstants.StartTimeNotSpecified);
            AssertInvalid(new Schedule { ScheduleType = (int)ScheduleType.Daily, StartTime = TimeSpan.FromHours(1) }, ScheduleValidatorMessagesConstants.EndTimeNotSpecified);
            // On one date, 10:00 to 08:00 puts the start after the end.
            AssertInvalid(ByDate(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 1), 10, 8), ScheduleValidatorMessagesConstants.StartTimeGreaterThanEndTime);
            AssertInvalid(Weekly(1, false, false), ScheduleValidatorMessagesConstants.WeekDayNotSpecified);
            // A by-date schedule without a start date reports StartTimeNotSpecified, even when
            // all-day.
            AssertInvalid(new Schedule { ScheduleType = (int)ScheduleType.ByDate, AllDay = true, EndDate = DateTime.Today }, ScheduleValidatorMessagesConstants.StartTimeNotSpecified);
            // A start date after the end date gives the same message as a start time after the end
            // time.
            AssertInvalid(ByDate(1, new DateTime(2024, 1, 2), new DateTime(2024, 1, 1)), ScheduleValidatorMessagesConstants.StartTimeGreaterThanEndTime);
        }

        [Fact]
        public void MachineActionsAtTheSameTimeOnOtherDaysPass()
        {
            var machineSchedule = new MachineScheduleViewModel { ScheduleType = MachineScheduleType.Daily };
            foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Tuesday })
            {
                var daily = new MachineDailyScheduleViewModel { DayOfWeek = day };
                // The same action at 8 on two different days is no clash; Validate gets a null
                // context.
                daily.ScheduleActions.Add(new MachineScheduleActionViewModel { ScheduleActionType = ScheduleActionType.Shutdown, ActionHour = 8 });
                machineSchedule.MachineDailySchedules.Add(daily);
            }

            Assert.Empty(machineSchedule.Validate(null));
        }

        [Fact]
        public void OverlappingActiveScheduleIsRefused()
        {
            var exception = Assert.Throws<ScheduleTimeOverlappingException>(() => ScheduleValidator.ValidateTimeOverlapping(Daily(1, 8, 10), new[] { Daily(2, 9, 11) }));
            Assert.Equal(ScheduleValidatorMessagesConstants.TimePeriodOverlapping, exception.Message);
        }

        [Fact]
        public void NoConflictWithNothingItselfInactiveOrTouchingSchedules()
        {
            // A null list and an empty list both pass.
            ScheduleValidator.ValidateTimeOverlapping(Daily(1, 8, 10), null);
            ScheduleValidator.ValidateTimeOverlapping(Daily(1, 8, 10), new Schedule[0]);
            // An entry with the same Id is the schedule itself and is skipped.
            ScheduleValidator.ValidateTimeOverlapping(Daily(1, 8, 10), new[] { Daily(1, 9, 11) });
            // An inactive schedule cannot clash.
            ScheduleValidator.ValidateTimeOverlapping(Daily(1, 8, 10), new[] { Daily(2, 9, 11, on: false) });
            // 10-12 and 8-10 meet at 10:00 without overlapping.
            ScheduleValidator.ValidateTimeOverlapping(Daily(1, 10, 12), new[] { Daily(2, 8, 10) });
        }

        [Fact]
        public void AllDayDailyConflictsWithAnyActiveSchedule()
        {
            var allDay = new Schedule { Id = 1, ScheduleType = (int)ScheduleType.Daily, AllDay = true };
            // An all-day daily schedule clashes with any active schedule, even a Friday one from 8
            // to 10.
            Assert.Throws<ScheduleTimeOverlappingException>(() => ScheduleValidator.ValidateTimeOverlapping(allDay, new[] { Weekly(2, false, true) }));
        }

        [Fact]
        public void WeeklySchedulesConflictOnlyOnSharedDays()
        {
            // Monday against Friday passes; Monday and Friday against Friday clashes on Friday.
            ScheduleValidator.ValidateTimeOverlapping(Weekly(1, true, false), new[] { Weekly(2, false, true) });
            Assert.Throws<ScheduleTimeOverlappingException>(() => ScheduleValidator.ValidateTimeOverlapping(Weekly(1, true, true), new[] { Weekly(2, false, true) }));
        }

        [Fact]
        public void AllDayWeeklyConflictsWithDateRangeCoveringItsDay()
        {
            // 2024-01-01 is a Monday, 2024-01-02 a Tuesday.
            var mondays = Weekly(1, true, false, allDay: true);
            ScheduleValidator.ValidateTimeOverlapping(mondays, new[] { ByDate(2, new DateTime(2024, 1, 2), new DateTime(2024, 1, 3)) });
            // A range starting 2024-01-01 includes a Monday, so it clashes.
            Assert.Throws<ScheduleTimeOverlappingException>(() => ScheduleValidator.ValidateTimeOverlapping(mondays, new[] { ByDate(2, new DateTime(2024, 1, 1), new DateTime(2024, 1, 3)) }));
        }

        [Fact]
        public void TimedWeeklyAndDateSchedulesConflictOnlyOnSharedDays()
        {
            // 2024-01-02 and 2024-01-03 are a Tuesday and a Wednesday; the weekly schedules run on Mondays.
            ScheduleValidator.ValidateTimeOverlapping(Weekly(1, true, false), new[] { ByDate(2, new DateTime(2024, 1, 2), new DateTime(2024, 1, 3)) });
            // Both directions of the weekly and by-date comparison are checked.
            ScheduleValidator.ValidateTimeOverlapping(ByDate(1, new DateTime(2024, 1, 2), new DateTime(2024, 1, 3)), new[] { Weekly(2, true, false) });
        }

        [Fact]
        public void DateSchedulesCompareFullMoments()
        {
            // Runs from 2024-01-01 22:00 to 2024-01-02 06:00; 07-09 on the 2nd is after it, while
            // 05-09 overlaps from 05:00 to 06:00.
            var overnight = ByDate(1, new DateTime(2024, 1, 1), new DateTime(2024, 1, 2), 22, 6);
            ScheduleValidator.ValidateTimeOverlapping(overnight, new[] { ByDate(2, new DateTime(2024, 1, 2), new DateTime(2024, 1, 2), 7, 9) });
            Assert.Throws<ScheduleTimeOverlappingException>(() => ScheduleValidator.ValidateTimeOverlapping(overnight, new[] { ByDate(2, new DateTime(2024, 1, 2), new DateTime(2024, 1, 2), 5, 9) }));
        }

        [Fact]
        public void ScheduleIsStartedWithinItsDaysAndWindow()
        {
            // From 00:00 to the last tick of today covers any moment today.
            var wholeDay = new Schedule { StartTime = TimeSpan.Zero, EndTime = TimeSpan.FromDays(1) - TimeSpan.FromTicks(1), StartDate = DateTime.Today, EndDate = DateTime.Today };
            Assert.True(ScheduleHelper.IsSecheduleStarted(wholeDay));
            // All-day with a past start date and no end date counts as started.
            Assert.True(ScheduleHelper.IsSecheduleStarted(new Schedule { AllDay = true, StartDate = new DateTime(1970, 1, 1) }));

            var today = DateTime.Now.DayOfWeek;
            // Only today's weekday flag is set, so the test passes on any day.
            Assert.True(ScheduleHelper.IsSecheduleStarted(new Schedule { AllDay = true, Sunday = today == DayOfWeek.Sunday, Monday = today == DayOfWeek.Monday, Tuesday = today == DayOfWeek.Tuesday, Wednesday = today == DayOfWeek.Wednesday, Thursday = today == DayOfWeek.Thursday, Friday = today == DayOfWeek.Friday, Saturday = today == DayOfWeek.Saturday }));
        }

        [Fact]
        public void DailyScheduleIsNotStartedOutsideItsWindow()
        {
            var later = DateTime.Now.TimeOfDay + TimeSpan.FromHours(1);
            // The start date is long past, but the window opens an hour from now.
            Assert.False(ScheduleHelper.IsSecheduleStarted(new Schedule { StartDate = new DateTime(1970, 1, 1), StartTime = later, EndTime = later + TimeSpan.FromHours(1) }));
        }

        [Fact]
        public void ScheduleIsNotStartedOutsideItsDatesOrWithoutThem()
        {
            // All-day without a start date never counts as started.
            Assert.False(ScheduleHelper.IsSecheduleStarted(new Schedule { AllDay = true }));
            // A date range that begins tomorrow has not started.
            Assert.False(ScheduleHelper.IsSecheduleStarted(new Schedule { AllDay = true, StartDate = DateTime.Today.AddDays(1), EndDate = DateTime.Today.AddDays(2) }));
        }
    }
}
