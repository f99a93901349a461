using System.Collections.Generic;
using Microsoft.AspNet.Identity.EntityFramework;
using Zenlelin.Domain.Core.Entities;

namespace BRINENIA.CustomAction.ResourcesChecks
{
    /// <summary>
    /// The rows of the product's tables as CustomActionsHelper.GetData reads them, one list per
    /// table.
    /// </summary>
    public class DataBase
    {
        /// <summary>
        /// No list is created here; each stays null until assigned, so readers must check before
        /// iterating.
        /// </summary>
        public List<Company> Companies { get; set; }

        public List<File> Files { get; set; }

        public List<LauncherPath> LauncherPaths { get; set; }

        public List<Launcher> Launcher { get; set; }

        public List<Machine> Machine { get; set; }

        public List<MonitorTag> MonitorTags { get; set; }

        public List<MonitorTagMonitorRelation> MonitorTagMonitors { get; set; }

        public List<Monitor> Monitor { get; set; }

        public List<PlaylistItem> PlaylistItem { get; set; }

        public List<Playlist> Playlist { get; set; }

        public List<Schedule> Schedule { get; set; }

        /// <summary>
        /// Role, User, UserClaim, UserLogin and UserRole hold the ASP.NET Identity tables; the
        /// other lists hold the product's own entities and their user relations.
        /// </summary>
        public List<IdentityRole> Role { get; set; }

        public List<ApplicationUser> User { get; set; }

        public List<IdentityUserClaim> UserClaim { get; set; }

        public List<IdentityUserLogin> UserLogin { get; set; }

        public List<IdentityUserRole> UserRole { get; set; }

        public List<UserMonitorRelation> UserMonitor { get; set; }

        public List<UserMonitorTagRelation> UserMonitorTags { get; set; }

        public List<UserMachineRelation> UserMachine { get; set; }

        public List<UserPlaylistRelation> UserPlaylist { get; set; }
    }
}
