using Zenlelin.Domain.Core.Common.MonitorKey;

namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// A new user and what the user may reach. Each nullable flag counts as false when left
    /// null; a list left out (as the agent's registration leaves them) is empty.
    /// </summary>
    public class RegisterAccountViewModel
    {
        public string Email { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Language { get; set; }

        public bool? EmailConfirmed { get; set; }

        public bool? ShouldConfirmEmail { get; set; }

        public bool? ShouldPasswordExpire { get; set; }

        public bool? ShouldAcceptLegalConsent { get; set; }

        public bool? TwoFactorEnabled { get; set; }

        public bool? IsMainDashboardAllowed { get; set; }

        public bool? HasAccessToRemoteControl { get; set; }

        public bool? HasAccessToDisconnectAgents { get; set; }

        public string[] Roles { get; set; } = new string[0];

        public MonitorKey[] AvailableScreenKeys { get; set; } = new MonitorKey[0];

        /// <summary>
        /// Physical addresses of the machines the user may reach.
        /// </summary>
        public string[] AvailableMachines { get; set; } = new string[0];

        public int[] AvailableCategories { get; set; } = new int[0];

        public int[] SharedPlaylistsIds { get; set; } = new int[0];

        public int[] SharedMonitorTagsIds { get; set; } = new int[0];

        /// <summary>
        /// Ids of the users whose playlists are all shared with this user.
        /// </summary>
        public string[] UserIdsSharedAllPlaylists { get; set; } = new string[0];
    }
}
