using System;
using System.Collections.Generic;
using AldeLix.DraroLio.Content_manager.ScheduleFactory;
using AldeLix.DraroLio.Content_manager.ScheduleFactory.Actions;
using AldeLix.DraroLio.Util;
using Xunit;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Exceptions;

namespace Backend.Tests.Agent
{
    /// <summary>
    /// When a screen's schedules next start and stop. Times are chosen far from the current time
    /// of day (00:00 and 23:59:59), so the tests hold whenever they run.
    /// </summary>
    public class SchedulerTests
    {
        /// <summary>
        /// Midnight as an end time has always passed by the time a test runs, and LastSecond only
        /// passes in the day's final second.
        /// </summary>
        private static readonly TimeSpan Morning = new TimeSpan(8, 0, 0);
        private static readonly TimeSpan Midnight = TimeSpan.Zero;
        private static readonly TimeSpan LastSecond = new TimeSpan(23, 59, 59);

        [Fact]
        public void DailyScheduleWhoseEndHasPassedRunsTomorrow()
        {
            // The end has passed, so both triggers move a day ahead: start tomorrow at 08:00 and
            // stop tomorrow at 00:00.
            var triggers = new DailyScheduler().CreateNextTriggers(new Schedule { StartTime = Morning, EndTime = Midnight });

            var tomorrow = DateTime.Today.AddDays(1);
            Assert.Equal(tomorrow + Morning, triggers.Item1.TriggerTime);
            Assert.Equal(TokenEvent.Start, triggers.Item1.TokenEvent);
            Assert.Equal(tomorrow, triggers.Item2.TriggerTime);
            Assert.Equal(TokenEvent.Stop, triggers.Item2.TokenEvent);
        }

        [Fact]
        public void DailyScheduleStillRunningTodayStopsToday()
        {
            // The start stays today at 08:00 even after that hour has gone. Only the end still to
            // come keeps the window on today.
            var triggers = new DailyScheduler().CreateNextTriggers(new Schedule { StartTime = Morning, EndTime = LastSecond });

            Assert.Equal(DateTime.Today + Morning, triggers.Item1.TriggerTime);
            Assert.Equal(DateTime.Today + LastSecond, triggers.Item2.TriggerTime);
        }

        [Fact]
        public void AllDayDailyScheduleStartsNowAndNeverStops()
        {
            // An all-day daily schedule starts at the moment of the call, and no stop trigger is
            // made. The one-minute range allows for time between the call and the assertion.
            var triggers = new DailyScheduler().CreateNextTriggers(new Schedule { AllDay = true });

            Assert.Equal(TokenEvent.Start, triggers.Item1.TokenEvent);
            Assert.InRange(triggers.Item1.TriggerTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Null(triggers.Item2);
        }

        [Fact]
        public void WeeklyScheduleWaitsForItsNextDay()
        {
            // Two days ahead is never today, so the scheduler must find the next enabled weekday.
            var inTwoDays = DateTime.Today.AddDays(2);
            var schedule = OnDays(new Schedule { StartTime = Morning, EndTime = LastSecond }, inTwoDays.DayOfWeek);

            var triggers = new WeeklyScheduler().CreateNextTriggers(schedule);

            Assert.Equal(inTwoDays + Morning, triggers.Item1.TriggerTime);
            Assert.Equal(inTwoDays + LastSecond, triggers.Item2.TriggerTime);
        }

        [Fact]
        public void WeeklyScheduleOverForTodaySkipsAWeek()
        {
            // Only today is enabled and its end has passed, so the next run falls on the same
            // weekday 7 days on.
            var schedule = OnDays(new Schedule { StartTime = Morning, EndTime = Midnight }, DateTime.Today.DayOfWeek);

            var triggers = new WeeklyScheduler().CreateNextTriggers(schedule);

            Assert.Equal(DateTime.Today.AddDays(7) + Morning, triggers.Item1.TriggerTime);
        }

        [Fact]
        public void AllDayWeeklyScheduleCoversTheWholeDay()
        {
            // All day runs from 00:00 to 23:59:00. The stop drops the seconds, even with EndTime
            // given as 23:59:59.
            var schedule = OnDays(new Schedule { AllDay = true, EndTime = LastSecond }, DateTime.Today.DayOfWeek);

            var triggers = new WeeklyScheduler().CreateNextTriggers(schedule);

            Assert.Equal(DateTime.Today, triggers.Item1.TriggerTime);
            Assert.Equal(DateTime.Today.AddHours(23).AddMinutes(59), triggers.Item2.TriggerTime);
        }

        [Fact]
        public void WeeklyScheduleWithoutTimesGivesNoTriggers()
        {
            // Start and end both default to 00:00 and AllDay is false. That gives null rather than
            // an empty window.
            Assert.Null(new WeeklyScheduler().CreateNextTriggers(OnDays(new Schedule(), DateTime.Today.DayOfWeek)));
        }

        [Fact]
        public void DateScheduleThatEndedGivesNoTriggers()
        {
            // The last date was yesterday, so no further run exists.
            var schedule = new Schedule { StartDate = DateTime.Today.AddDays(-5), EndDate = DateTime.Today.AddDays(-1), StartTime = Morning, EndTime = LastSecond };

            Assert.Null(new DateScheduler().CreateNextTriggers(schedule));
        }

        [Fact]
        public void AllDayDateScheduleRunsFromItsFirstToItsLastDay()
        {
            // The stop is 23:59 on the last date, so the three days form one span, not one window
            // per day.
            var schedule = new Schedule { AllDay = true, StartDate = DateTime.Today.AddDays(1), EndDate = DateTime.Today.AddDays(3) };

            var triggers = new DateScheduler().CreateNextTriggers(schedule);

            Assert.Equal(DateTime.Today.AddDays(1), triggers.Item1.TriggerTime);
            Assert.Equal(DateTime.Today.AddDays(3).AddHours(23).AddMinutes(59), triggers.Item2.TriggerTime);
        }

        [Fact]
        public void DateScheduleRunsTodaysWindowUntilItsEnd()
        {
            // Today lies within the dates, so today's 08:00 to 23:59:59 window is returned.
            var schedule = new Schedule { ScheduleType = (int)ScheduleType.ByDate, StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(1), StartTime = Morning, EndTime = LastSecond };

            var triggers = new DateScheduler().CreateNextTriggers(schedule);

            Assert.Equal(DateTime.Today + Morning, triggers.Item1.TriggerTime);
            Assert.Equal(DateTime.Today + LastSecond, triggers.Item2.TriggerTime);
        }

        [Fact]
        public void DateScheduleWaitsForItsStartDate()
        {
            // The start date is ahead, so only its first day's window is returned.
            var schedule = new Schedule { ScheduleType = (int)ScheduleType.ByDate, StartDate = DateTime.Today.AddDays(2), EndDate = DateTime.Today.AddDays(4), StartTime = Morning, EndTime = LastSecond };

            var triggers = new DateScheduler().CreateNextTriggers(schedule);

            Assert.Equal(DateTime.Today.AddDays(2) + Morning, triggers.Item1.TriggerTime);
            Assert.Equal(DateTime.Today.AddDays(2) + LastSecond, triggers.Item2.TriggerTime);
        }

        [Fact]
        public void WeeklyTypedDateScheduleIsOneSpanFromStartToEnd()
        {
            // Typed Weekly, the date scheduler makes one span from yesterday at 08:00 to the day
            // after tomorrow at 23:59:59, with its start already past.
            var schedule = new Schedule { ScheduleType = (int)ScheduleType.Weekly, StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddDays(2), StartTime = Morning, EndTime = LastSecond };

            var triggers = new DateScheduler().CreateNextTriggers(schedule);

            Assert.Equal(DateTime.Today.AddDays(-1) + Morning, triggers.Item1.TriggerTime);
            Assert.Equal(DateTime.Today.AddDays(2) + LastSecond, triggers.Item2.TriggerTime);
        }

        [Theory]
        [InlineData(ScheduleType.Daily, typeof(DailyScheduler))]
        [InlineData(ScheduleType.Weekly, typeof(WeeklyScheduler))]
        [InlineData(ScheduleType.ByDate, typeof(DateScheduler))]
        public void FactoryPicksTheSchedulerOfTheType(ScheduleType type, Type scheduler)
        {
            // ScheduleType is stored as an int on Schedule.
            Assert.IsType(scheduler, ScheduleFactory.Create(new Schedule { ScheduleType = (int)type }));
        }

        [Fact]
        public void FactoryRefusesAnUnknownType()
        {
            // The factory throws for a type value it doesn't map, instead of falling back to a
            // default.
            Assert.Throws<UnsupportedScheduleTypeException>(() => ScheduleFactory.Create(new Schedule { ScheduleType = 9 }));
        }

        /// <summary>
        /// All seven flags are assigned, so a day not listed is cleared even if it was set before.
        /// </summary>
        private static Schedule OnDays(Schedule schedule, params DayOfWeek[] days)
        {
            var set = new HashSet<DayOfWeek>(days);
            schedule.Sunday = set.Contains(DayOfWeek.Sunday);
            schedule.Monday = set.Contains(DayOfWeek.Monday);
            schedule.Tuesday = set.Contains(DayOfWeek.Tuesday);
            schedule.Wednesday = set.Contains(DayOfWeek.Wednesday);
            schedule.Thursday = set.Contains(DayOfWeek.Thursday);
            schedule.Friday = set.Contains(DayOfWeek.Friday);
            schedule.Saturday = set.Contains(DayOfWeek.Saturday);
            return schedule;
        }
    }
}
