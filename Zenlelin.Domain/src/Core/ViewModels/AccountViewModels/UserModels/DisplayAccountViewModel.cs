using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.DeviceCategoriesViewModels;

namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// A user's personal data together with the roles, categories, machines, monitors, monitor
    /// tags and playlists the user may reach.
    /// </summary>
    public class DisplayAccountViewModel : PersonalDataViewModel
    {
        public IEnumerable<string> Roles { get; set; }

        public IEnumerable<DeviceCategory> AvailableCategories { get; set; }

        public IEnumerable<Machine> AvailableMachines { get; set; }

        public IEnumerable<Monitor> AvailableMonitors { get; set; }

        public IEnumerable<MonitorTag> SharedMonitorTags { get; set; }

        public IEnumerable<Playlist> SharedPlaylists { get; set; }
    }
}
