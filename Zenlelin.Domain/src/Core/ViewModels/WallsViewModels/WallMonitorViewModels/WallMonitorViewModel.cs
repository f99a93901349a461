/*
 * Read model of a wall monitor with the same fields as CreateWallMonitorViewModel, plus
 * MonitorGroupId. It uses read models for the nested locked coordinates and size, and carries no
 * validation attributes.
 */
using Zenlelin.Domain.Core.Enumerations.WallsEnums;

namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels
{
    using LockedCoordinatesViewModels;
    using ArtisticOwnSizeViewModels;

    public class WallMonitorViewModel
    {
        public string MonitorHandler { get; set; }

        /// <summary>
        /// MonitorGroupId is a plain int and GroupId is a separate nullable int. Both are kept.
        /// </summary>
        public int MonitorGroupId { get; set; }

        /// <summary>
        /// The nullable numbers are null when not set. No defaults are assigned.
        /// </summary>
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

        public int? CompressionQuality { get;set; }

        public int? CompressionSubSampling { get; set; }

        public int? Brightness { get; set; }

        public int? Contrast { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// LockedCoordinates and ArtisticOwnSize have no initializer and stay null until set.
        /// </summary>
        public LockedCoordinatesViewModel LockedCoordinates { get; set; }

        public ArtisticOwnSizeViewModel ArtisticOwnSize { get; set; }

        public bool IsRotated { get; set; }

        public int? GroupId { get; set; }

        public string IdMappingValue { get; set; }

        public FunctionType FunctionType { get; set; }
    }
}
