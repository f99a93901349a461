/*
 * Input describing one monitor on a wall: identity and labels, grid cell, size, position, angle,
 * image settings, optional locked coordinates and size, grouping, and function type. On nullable
 * fields, Required rejects null while Range lets null pass. So optional numbers may be left out,
 * but they must fall within range when present.
 */
namespace Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels
{
    using Enumerations.WallsEnums;
    using LockedCoordinatesViewModels;
    using System.ComponentModel.DataAnnotations;
    using ArtisticOwnSizeViewModels;

    public class CreateWallMonitorViewModel
    {
        [Required]
        public string MonitorHandler { get; set; }

        /// <summary>
        /// When WallIndex is given, it must be between 0 and 31 inclusive.
        /// </summary>
        [Range(0, 31)]
        public int? WallIndex { get; set; }

        [Required]
        [MaxLength(50)]
        public string DisplayText { get; set; }

        /// <summary>
        /// ClientIP may be null but is capped at 21 characters.
        /// </summary>
        [MaxLength(21)]
        public string ClientIP { get; set; }

        [Required]
        [MaxLength(50)]
        public string ScreenName { get; set; }

        public int? MonitorIndex { get; set; }

        [Range(0, int.MaxValue)]
        public int? Row { get; set; }

        [Range(0, int.MaxValue)]
        public int? Column { get; set; }

        /// <summary>
        /// Width, Height and Angle must be present and non-negative, so a value of -1 fails.
        /// </summary>
        [Required]
        [Range(0, int.MaxValue)]
        public int? Width { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int? Height { get; set; }

        /// <summary>
        /// The positions must be present but may be negative, since no Range is set.
        /// </summary>
        [Required]
        public int? LeftPosition { get; set; }

        [Required]
        public int? TopPosition { get; set; }

        [Required]
        [Range(0, int.MaxValue)]
        public int? Angle { get; set; }

        [Range(0, 100)]
        public int? CompressionQuality { get; set; }

        /// <summary>
        /// Sub-sampling allows only 0, 1 or 2, and the other image settings allow 0 to 100.
        /// </summary>
        [Range(0, 2)]
        public int? CompressionSubSampling { get; set; }

        [Range(0, 100)]
        public int? Brightness { get; set; }

        [Range(0, 100)]
        public int? Contrast { get; set; }

        public bool IsActive { get; set; }

        public CreateLockedCoordinatesViewModel LockedCoordinates { get; set; }

        public CreateArtisticOwnSizeViewModel ArtisticOwnSize { get; set; }

        public bool IsRotated { get; set; }

        public int? GroupId { get; set; }

        public string IdMappingValue { get; set; }

        /// <summary>
        /// Required never fails on a non-nullable enum. Range converts the enum to its underlying
        /// number, so only 0, 1 and 2 pass.
        /// </summary>
        [Required]
        [Range(0, 2)]
        public FunctionType FunctionType { get; set; }
    }
}
