/*
 * Computes the Start/Stop trigger pair for a schedule bounded by StartDate and EndDate, and yields
 * null once EndDate is before today. All-day schedules, and Weekly-typed schedules still in range,
 * get one window that spans the whole date range. Any other schedule gets a single-day window on
 * today or on StartDate, whichever is later. That window is null once today's end time has passed.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using AldeLix.DraroLio.Content_manager.ScheduleFactory.Interfaces;
using AldeLix.DraroLio.Util;
using System;

namespace AldeLix.DraroLio.Content_manager.ScheduleFactory.Actions
{
    public class DateScheduler : IScheduler
    {
        public Tuple<ScheduleTrigger, ScheduleTrigger> CreateNextTriggers(Schedule item)
        {
            DateTime startDate;

            // The comparison uses dates only, so a schedule ending today still passes; a null
            // EndDate throws here.
            if (item.EndDate.Value.Date < DateTime.Now.Date) return null;

            startDate = item.StartDate.Value;

            // The all-day window runs from midnight of StartDate to 23:59:00 of EndDate as one
            // span, not one window per day.
            if (item.AllDay)
            {
                ScheduleTrigger allDayStartTrigger = new ScheduleTrigger
                {
                    Schedule = item,
                    TokenEvent = TokenEvent.Start,
                    TriggerTime = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0)
                };
                ScheduleTrigger allDayEndTrigger = new ScheduleTrigger
                {
                    Schedule = item,
                    TokenEvent = TokenEvent.Stop,
                    TriggerTime = new DateTime(item.EndDate.Value.Year, item.EndDate.Value.Month, item.EndDate.Value.Day, 23, 59, 0)
                };
                return new Tuple<ScheduleTrigger, ScheduleTrigger>
                    (
                        item1: allDayStartTrigger,
                        item2: allDayEndTrigger
                    ); 
            }


            // This branch holds while now is before EndDate, or is on EndDate before EndTime. Both
            // comparisons use the full EndDate value, so the equality only matches when EndDate
            // holds midnight. Items that fail the test fall through to the single-day logic below.
            if (item.ScheduleType == (int)ScheduleType.Weekly && (DateTime.Now.Date < item.EndDate || (DateTime.Now.Date == item.EndDate && DateTime.Now.TimeOfDay < item.EndTime)))
            {
                // The Start trigger sits on StartDate at StartTime and the Stop trigger on EndDate
                // at EndTime, so one window covers the entire range.
                ScheduleTrigger weeklyGeneral1
                = new ScheduleTrigger
                {
                    Schedule = item,
                    TokenEvent = TokenEvent.Start,
                    TriggerTime = new DateTime(item.StartDate.Value.Year, item.StartDate.Value.Month, item.StartDate.Value.Day, item.StartTime.Value.Hours, item.StartTime.Value.Minutes, item.StartTime.Value.Seconds)
                };

                ScheduleTrigger weeklyGeneral2 = new ScheduleTrigger
                {
                    Schedule = item,
                    TokenEvent = TokenEvent.Stop,
                    TriggerTime = new DateTime(item.EndDate.Value.Year, item.EndDate.Value.Month, item.EndDate.Value.Day, item.EndTime.Value.Hours, item.EndTime.Value.Minutes, item.EndTime.Value.Seconds)
                };
                return new Tuple<ScheduleTrigger, ScheduleTrigger>
                    (
                        item1: weeklyGeneral1,
                        item2: weeklyGeneral2
                    );
            }

            // For other items, today's window is used, or StartDate's window while StartDate lies
            // ahead. Once today's end time has passed, nothing is returned for today.
            DateTime windowDate = startDate.Date > DateTime.Now.Date ? startDate.Date : DateTime.Now.Date;
            // Example: StartDate yesterday, now 18:00 and EndTime 17:00 give null. With StartDate
            // tomorrow, this check is skipped and both triggers fall tomorrow.
            if (windowDate == DateTime.Now.Date && item.EndTime < DateTime.Now.TimeOfDay)
            {
                return null;
            }

            // Both triggers fall on that window's date, taking only the time parts of StartTime and
            // EndTime.
            ScheduleTrigger startTrigger = new ScheduleTrigger
            {
                Schedule = item,
                TokenEvent = TokenEvent.Start,
                TriggerTime = new DateTime(windowDate.Year, windowDate.Month, windowDate.Day, item.StartTime.Value.Hours, item.StartTime.Value.Minutes, item.StartTime.Value.Seconds)
            };
            ScheduleTrigger endTrigger = new ScheduleTrigger
            {
                Schedule = item,
                TokenEvent = TokenEvent.Stop,
                TriggerTime = new DateTime(windowDate.Year, windowDate.Month, windowDate.Day, item.EndTime.Value.Hours, item.EndTime.Value.Minutes, item.EndTime.Value.Seconds)
            };
            return new Tuple<ScheduleTrigger, ScheduleTrigger>
                   (
                        item1: startTrigger,
                        item2: endTrigger
                    ); 
        }
    }
}
