/*
 * Schedule entity tying a monitor and a playlist to a time window, date range and weekday flags,
 * with GetDaysOfWeek turning the flags into day numbers.
 */
using Zenlelin.Domain.Common;
using Zenlelin.Domain.Enumerations;
using System;
using System.Collections.Generic;

namespace Zenlelin.Domain.Entities
{
    public class Schedule
    {
        /// <summary>
        /// Every new schedule starts at ScheduleState.None; an object initializer runs after this
        /// constructor and can replace it.
        /// </summary>
        public Schedule()
        {
            ScheduleStatus = ScheduleState.None;
        }
        public int Id { get; set; }
        public string MonitorHandler { get; set; }
        public string MachineMacAddress { get; set; }
        public int PlaylistId { get; set; }
        public int ScheduleType { get; set; }
        public bool On { get; set; }
        /// <summary>
        /// Times and dates are nullable, so an unset value stays null instead of becoming midnight
        /// or DateTime.MinValue.
        /// </summary>
        public Nullable<TimeSpan> StartTime { get; set; }
        public Nullable<TimeSpan> EndTime { get; set; }
        public bool AllDay { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thuersday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        public Nullable<DateTime> StartDate { get; set; }
        public Nullable<DateTime> EndDate { get; set; }

        public ScheduleState ScheduleStatus { get; set; }
        [DatabaseIgnore]
        public virtual Playlist Playlist { get; set; }
        [DatabaseIgnore]
        public virtual Monitor Monitor { get; set; }

        /// <summary>
        /// Sunday maps to 0 through Saturday to 6, the numbering of System.DayOfWeek, and days come
        /// out in ascending order; Monday and Friday set give [1, 5], and no flags give an empty
        /// list. A fresh list is built on each call.
        /// </summary>
        public List<int> GetDaysOfWeek()
        {
            List<int> DaysOfWeek = new List<int>();
            if (Sunday)
                DaysOfWeek.Add(0);
            if (Monday)
                DaysOfWeek.Add(1);
            if (Tuesday)
                DaysOfWeek.Add(2);
            if (Wednesday)
                DaysOfWeek.Add(3);
            if (Thuersday)
                DaysOfWeek.Add(4);
            if (Friday)
                DaysOfWeek.Add(5);
            if (Saturday)
                DaysOfWeek.Add(6);
            return DaysOfWeek;
        }
    }
}
