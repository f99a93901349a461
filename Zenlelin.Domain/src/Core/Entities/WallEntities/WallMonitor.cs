/*
 * Places one monitor within a group: its grid cell, pixel size and position, angle and image
 * settings, plus whether it is active and its FunctionType.
 */
using Zenlelin.Domain.Core.Enumerations.WallsEnums;

namespace Zenlelin.Domain.Core.Entities.WallEntities
{
    public class WallMonitor
    {
        public string MonitorHandler { get; set; }
        public int MonitorGroupId { get; set; }
        public int? WallIndex { get; set; }
        public string DisplayText { get; set; }
        public string ClientIP { get; set; }
        public string ScreenName { get; set; }
        public int? MonitorIndex { get; set; }
        public int? Row { get; set; }
        public int? Column { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? LeftPosition { get; set; }
        public int? TopPosition { get; set; }
        public int? Angle { get; set; }
        /// <summary>
        /// These four image settings repeat those of MonitorAdjustment, which is keyed by the same
        /// MonitorHandler.
        /// </summary>
        public int? CompressionQuality { get; set; }
        public int? CompressionSubSampling { get; set; }
        public int? Brightness { get; set; }
        public int? Contrast { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Both nested objects repeat MonitorHandler and MonitorGroupId; nothing here keeps those
        /// copies equal to this monitor's own values.
        /// </summary>
        public LockedCoordinates LockedCoordinates { get; set; }
        public ArtisticOwnSize ArtisticOwnSize { get; set; }
        public bool IsRotated { get; set; }
        public int? GroupId { get; set; }
        public string IdMappingValue { get; set; }
        public FunctionType FunctionType { get; set; }
    }
}
