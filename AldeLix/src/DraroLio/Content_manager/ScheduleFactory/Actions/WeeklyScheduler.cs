/*
 * Finds the next day of the week on which the schedule is active and returns its Start/Stop
 * trigger pair for that date. Today counts only while its EndTime has not passed. All-day
 * schedules get a 00:00 to 23:59:00 window; others use the time parts of StartTime and EndTime.
 * Any exception yields null instead of a pair.
 */
using Zenlelin.Domain.Core.Entities;
using AldeLix.DraroLio.Content_manager.ScheduleFactory.Interfaces;
using AldeLix.DraroLio.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLix.DraroLio.Content_manager.ScheduleFactory.Actions
{
    public class WeeklyScheduler : IScheduler
    {
        public Tuple<ScheduleTrigger, ScheduleTrigger> CreateNextTriggers(Schedule item)
        {
            try
            {
                DateTime date = DateTime.Now;
                // Day numbers are compared with (int)DayOfWeek, where Sunday is 0 and Saturday is
                // 6.
                List<int> activeDays = item.GetDaysOfWeek();
                bool isTodayOver = date.TimeOfDay > item.EndTime;

                // isTodayOver forces today to be skipped once and is cleared after the first step.
                // Example: active days {1, 3}, now Monday 18:00, EndTime 17:00. Monday is skipped,
                // Tuesday is inactive, and Wednesday is chosen.
                while (!activeDays.Contains((int)date.DayOfWeek) || isTodayOver)
                {
                    date = date.AddDays(1);
                    isTodayOver = false;
                }

                if (item.AllDay)
                {
                    ScheduleTrigger allDayStartTrigger = new ScheduleTrigger
                    {
                        Schedule = item,
                        TokenEvent = TokenEvent.Start,
                        TriggerTime = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0)
                    };
                    ScheduleTrigger allDayEndTrigger = new ScheduleTrigger
                    {
                        Schedule = item,
                        TokenEvent = TokenEvent.Stop,
                        TriggerTime = new DateTime(date.Year, date.Month, date.Day, 23, 59, 0)
                    };
                    return new Tuple<ScheduleTrigger, ScheduleTrigger>
                        (
                            item1: allDayStartTrigger,
                            item2: allDayEndTrigger
                        ); 
                }

                ScheduleTrigger weeklyGeneralTrigger1 = new ScheduleTrigger
                {
                    Schedule = item,
                    TokenEvent = TokenEvent.Start,
                    TriggerTime = new DateTime(date.Year, date.Month, date.Day, item.StartTime.Value.Hours, item.StartTime.Value.Minutes, item.StartTime.Value.Seconds)
                };
                ScheduleTrigger weeklyGeneralTrigger2 = new ScheduleTrigger
                {
                    Schedule = item,
                    TokenEvent = TokenEvent.Stop,
                    TriggerTime = new DateTime(date.Year, date.Month, date.Day, item.EndTime.Value.Hours, item.EndTime.Value.Minutes, item.EndTime.Value.Seconds)
                };
                return new Tuple<ScheduleTrigger, ScheduleTrigger>
                    (
                        item1: weeklyGeneralTrigger1,
                        item2: weeklyGeneralTrigger2
                    ); 
            }
            catch (Exception)
            {
                // On the timed path, a null StartTime or EndTime read through .Value throws
                // InvalidOperationException and ends here as null.
                return null;
            }
        }
    }
}
