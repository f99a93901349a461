/*
 * Snapshot of one display on a client machine: its identity and index, primary and splash flags,
 * content status and mode, the schedule, playlist or application tied to it with titles and
 * progress, an image string and a snapshot flag.
 */
using Zenlelin.Domain.Core.Enumerations;
using System;

namespace Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels
{
    public class ClientScreen
    {
        public string ScreenId { get; set; }                               // DeviceName
        public int ScreenIndex { get; set; }                               // Display Number!
        public string ScreenName { get; set; }                             // DeviceString
        public bool IsPrimary { get; set; }
        public bool IsSplashEnabled { get; set; }
        public bool IsSimplifiedSplashEnabled { get; set; }
        public ScreenContentStatus ScreenContentStatus { get; set; }
        public ScreenContentMode ScreenContentMode { get; set; }
        public string Image { get; set; }
        public bool SchedulerRunning { get; set; }
        /// <summary>
        /// These ids are nullable, so a screen can report none, one or several of them at once.
        /// </summary>
        public int? ScheduleId { get; set; }
        public int? PlaylistId { get; set; }
        public int? PdfPlaylistId { get; set; }
        public PlaylistItemType PlaylistItemType { get; set; }
        public int? ApplicationId { get; set; }
        public string PlaylistTitle { get; set; }
        public string ApplicationTitle { get; set; }
        /// <summary>
        /// Progress and time left are nullable too, so they can stay empty when no application
        /// progress is reported.
        /// </summary>
        public int? AppPercentProgress { get; set; }
        public TimeSpan? AppTimeLeft { get; set; }
        public bool ToDecreaseSnapshot { get; set; }
    }
}
