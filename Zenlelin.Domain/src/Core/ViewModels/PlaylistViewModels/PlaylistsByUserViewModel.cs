/*
 * Pairs a user's personal data with two lists of short playlist rows, one for each property name.
 * Each row gives the playlist id, title, user id, machine address and machine title.
 */
using System.Collections.Generic;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.AccountViewModels.UserModels;

namespace Zenlelin.Domain.Core.ViewModels.PlaylistViewModels
{
    public class PlaylistsByUserShortViewModel
    {
        public PersonalDataViewModel User { get; set; }
        public IEnumerable<EditUserPlaylistViewModel> OwnedPlaylists { get; set; }
        public IEnumerable<EditUserPlaylistViewModel> SharedPlaylists { get; set; }
    }

    public class EditUserPlaylistViewModel
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string PlaylistTitle { get; set; }
        public string MachinePhysicalAddress { get; set; }
        public string MachineTitle { get; set; }
    }
}
