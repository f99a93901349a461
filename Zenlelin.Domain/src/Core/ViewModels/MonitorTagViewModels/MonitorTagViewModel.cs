/*
 * Read model of a monitor tag: its text and color, sharing flags, creator, optional playlist and
 * start delay, and the users and monitors linked to it.
 */
namespace Zenlelin.Domain.Core.ViewModels.MonitorTagViewModels
{
    using AccountViewModels.UserModels;
    using Common.MonitorKey;
    using System;
    using System.Collections.Generic;

    public class MonitorTagViewModel
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Color { get; set; }

        public bool IsShared { get; set; }

        public bool IsSharedWithAllUsers { get; set; }

        public string CreatorUserId { get; set; }

        /// <summary>
        /// IdAssignedPdfPlaylist and StartDelay are null when they are not set.
        /// </summary>
        public int? IdAssignedPdfPlaylist { get; set; }

        public int? StartDelay { get; set; }

        public DateTime CreationDateTime { get; set; }

        /// <summary>
        /// Both collections start empty rather than null.
        /// </summary>
        public IEnumerable<GeneralUserInfoViewModel> SharedUsers { get; set; } = new List<GeneralUserInfoViewModel>();

        public IEnumerable<MonitorKey> AssignedMonitorKeys { get; set; } = new List<MonitorKey>();
    }
}
