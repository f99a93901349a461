using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;
using AldeLix.DraroLio.Info_classes;

namespace AldeLix.DraroLio.Data_management
{
    /// <summary>
    /// Everything the agent's local store holds.
    /// </summary>
    public class DataSource
    {
        /// <summary>
        /// Each list starts empty, so a DataSource built with new has no null collections.
        /// </summary>
        public List<ApplicationInfo> ApplicationInfoCollection { get; set; } = new List<ApplicationInfo>();

        public List<Schedule> SchedulesCollection { get; set; } = new List<Schedule>();

        public List<ScreenInfo1> ScreensCollection { get; set; } = new List<ScreenInfo1>();
    }
}
