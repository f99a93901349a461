using Zenlelin.Common.Domain.Enums.Walls;

namespace Zenlelin.Common.Domain.Models.WallsModels
{
    /// <summary>
    /// One physical monitor inside a group. Most layout and image values are nullable, so null
    /// means "not set" and is distinct from zero.
    /// </summary>
    public class WallMonitor
    {
        public string MonitorHandler { get; set; }

        /// <summary>
        /// Must match the Id of the group that lists this monitor.
        /// </summary>
        public int MonitorGroupId { get; set; }

        public int? WallIndex { get; set; }

        public string DisplayText { get; set; }

        /// <summary>
        /// represent the unique Id of this monitor host(using during the auto retrieve session)
        /// </summary>
        public string ClientIP { get; set; }

        /// <summary>
        /// Stores the Device name of the monitor
        /// </summary>
        public string ScreenName { get; set; }

        /// <summary>
        /// Represnt the Displayed number of the Monitor
        /// </summary>
        public int? MonitorIndex { get; set; }

        /// <summary>
        /// Row and Column place the monitor in a wall grid; they stay null outside a wall.
        /// </summary>
        public int? Row { get; set; }

        public int? Column { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        /// <summary>
        /// LeftPosition and TopPosition are set independently of Row and Column; nothing here keeps
        /// the two in step.
        /// </summary>
        public int? LeftPosition { get; set; }

        public int? TopPosition { get; set; }

        public int? Angle { get; set; }

        /// <summary>
        /// These four image values have the same names as the ones in MonitorAdjustment.
        /// </summary>
        public int? CompressionQuality { get; set; }

        public int? CompressionSubSampling { get; set; }

        public int? Brightness { get; set; }

        public int? Contrast { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Null when the monitor has no locked position.
        /// </summary>
        public LockedCoordinates LockedCoordinates { get; set; }

        public bool IsRotated { get; set; }

        public int? GroupId { get; set; }

        public string IdMappingValue { get; set; }

        public FunctionType FunctionType { get; set; }
    }
}
