/*
 * Frame report for one monitor: an image URL, the monitor handler, the machine's MAC address and
 * name, the primary flag, content status and mode, and the ids, titles and progress of any running
 * schedule, playlist or application. Unlike ClientScreen, each frame names its own machine.
 */
using Zenlelin.Domain.Enumerations;
using System;

namespace Zenlelin.Models.SignalRCommunicationModels.ReceivedDataModels
{
    public class ScreenFrame
    {
        public string ImageUrl { get; set; }
        public string MonitorHandler { get; set; }
        public string MachineMacAddress { get; set; }
        public string MachineName { get; set; }
        public bool IsPrimary { get; set; }
        public ScreenContentStatus ScreenContentStatus { get; set; }
        public ScreenContentMode ScreenContentMode { get; set; }
        public int? ScheduleId { get; set; }
        public int? PlaylistId { get; set; }
        public int? ApplicationId { get; set; }
        public string PlaylistTitle { get; set; }
        public string ApplicationTitle { get; set; }
        public int? AppPercentProgress { get; set; }
        public TimeSpan? AppTimeLeft { get; set; }
    }
}
