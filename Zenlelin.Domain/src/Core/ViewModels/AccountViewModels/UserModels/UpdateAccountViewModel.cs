using Zenlelin.Domain.Core.Common.MonitorKey;

namespace Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels
{
    /// <summary>
    /// Another user's account as edited by an administrator or a category manager. OldPassword is
    /// the target user's current password, checked when the Administrator role is taken away.
    /// </summary>
    public class UpdateAccountViewModel
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string OldPassword { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Language { get; set; }

        public bool? ShouldPasswordExpire { get; set; }

        public bool? ShouldAcceptLegalConsent { get; set; }

        public bool? TwoFactorEnabled { get; set; }

        public bool? IsMainDashboardAllowed { get; set; }

        public bool? HasAccessToRemoteControl { get; set; }

        public bool? HasAccessToDisconnectAgents { get; set; }

        public string[] Roles { get; set; }

        public MonitorKey[] AvailableScreenKeys { get; set; }

        public string[] AvailableMachines { get; set; }

        public int[] AvailableCategories { get; set; }

        public int[] SharedPlaylistsIds { get; set; }

        public int[] SharedMonitorTagsIds { get; set; }

        public string[] UserIdsSharedAllPlaylists { get; set; }
    }
}
