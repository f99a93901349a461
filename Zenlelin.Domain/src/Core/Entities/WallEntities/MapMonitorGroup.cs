/*
 * Flat form of a monitor group that carries the fields of AdjustedMonitorsGroups and Wall together
 * in one record, with MonitorGroupType alongside them.
 */
using Zenlelin.Domain.Core.Enumerations.WallsEnums;

namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class MapMonitorGroup
    {
        public int Id { get; set; }
        public int PresetId { get; set; }
        public MonitorGroupTypes MonitorGroupType { get; set; }
        public int? GroupId { get; set; }
        public int? WallIndex { get; set; }
        public string Title { get; set; }
        public int? ResolutionWidth { get; set; }
        public int? ResolutionHeight { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public bool? IsInit { get; set; }
        public int? Rows { get; set; }
        public int? Columns { get; set; }
        public bool? IsAligned { get; set; }
        public int? BeselCorrectionWidth { get; set; }
        public int? BeselCorrectionHeight { get; set; }
        public double? Zoom { get; set; }
        /// <summary>
        /// IsSizeLocked and IsGridVisible are non-nullable here while the other Wall fields are
        /// nullable, so they read false when never set.
        /// </summary>
        public bool IsSizeLocked { get; set; }
        public bool IsGridVisible { get; set; }
        public bool? IsCalibrated { get; set; }
    }
}
