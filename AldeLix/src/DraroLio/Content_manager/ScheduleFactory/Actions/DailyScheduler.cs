/*
 * Produces the next Start and Stop trigger pair for a schedule that repeats every day. An all-day
 * schedule gets a single Start trigger at the current moment and no Stop trigger. Any other
 * schedule gets both triggers on one date, today or tomorrow, using the time parts of StartTime
 * and EndTime.
 */
using Zenlelin.Domain.Core.Entities;
using AldeLix.DraroLio.Content_manager.ScheduleFactory.Interfaces;
using AldeLix.DraroLio.Util;
using System;

namespace AldeLix.DraroLio.Content_manager.ScheduleFactory.Actions
{
    public class DailyScheduler : IScheduler
    {
        public Tuple<ScheduleTrigger, ScheduleTrigger> CreateNextTriggers(Schedule item)
        {
            if (item.AllDay)
            {
                ScheduleTrigger allDayTrigger = new ScheduleTrigger
                {
                    Schedule = item,
                    TokenEvent = TokenEvent.Start,
                    TriggerTime = DateTime.Now,
                };

                return new Tuple<ScheduleTrigger, ScheduleTrigger>
                    (
                        item1: allDayTrigger,
                        item2: null
                    );
            }

            DateTime now = DateTime.Now;
            DateTime endTime;

            // Once today's EndTime has passed, the window moves to tomorrow. With a 09:00–17:00
            // schedule, at 18:30 both triggers fall tomorrow; at 10:00 they fall today, and the
            // Start trigger already lies in the past. A null EndTime makes this test false, and
            // the .Value read below then throws.
            if (now.TimeOfDay > item.EndTime)
            {
                endTime = now.AddDays(1);
            }
            else
            {
                endTime = now;
            }

            ScheduleTrigger startTrigger = new ScheduleTrigger
            {
                Schedule = item,
                TokenEvent = TokenEvent.Start,
                TriggerTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, item.StartTime.Value.Hours, item.StartTime.Value.Minutes, item.StartTime.Value.Seconds)
            };

            ScheduleTrigger endTrigger = new ScheduleTrigger
            {
                Schedule = item,
                TokenEvent = TokenEvent.Stop,
                TriggerTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, item.EndTime.Value.Hours, item.EndTime.Value.Minutes, item.EndTime.Value.Seconds)
            };

            return new Tuple<ScheduleTrigger, ScheduleTrigger>
                    ( 
                        item1: startTrigger,
                        item2: endTrigger); 
        }
    }
}
