/*
 * Sets out PDF playlist work. It uploads and lists recent PDF files, creates, reads, updates and
 * deletes PDF playlists for the current user, rebuilds playlists for tags, groups monitors by tag,
 * and assigns a playlist to a monitor tag. It also downloads a file by material, cell and physical
 * address, tests a connection with a username and password, and keeps settings. File here is not
 * System.IO.File, since System.IO is not imported.
 */
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.MonitorViewModels;
using Zenlelin.Domain.Core.ViewModels.PdfPlaylistViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IPdfAssignerService
    {
        Task<IEnumerable<MonitorsGroupedByTagsViewModel>> GetMonitorsGroupedByTagsAsync();
        /// <summary>
        /// Takes no argument, so the uploaded PDF is not passed in by the caller.
        /// </summary>
        Task<File> UploadPdfFileAsync();
        Task<IEnumerable<File>> GetRecentPdfFilesAsync();
        /// <summary>
        /// Returns a model of monitors that were missed while the playlists were being rebuilt.
        /// </summary>
        Task<MissedMonitorsWhileRecreatingPlaylistsViewModel> RecreatePlaylistsForTagsAsync(UpdateMonitorsPlaylistViewModel updateMonitorsPlaylistViewModel);
        Task<IEnumerable<PdfPlaylistViewModel>> GetAllPdfPlaylistsByCurrentUserAsync();
        Task<PdfPlaylistViewModel> CreatePdfPlaylistAsync(CreatePdfPlaylistViewModel createPdfPlaylistViewModel);
        Task DeletePdfPlaylistAsync(int id);
        /// <summary>
        /// The file id is a string here, while playlists are found by int id.
        /// </summary>
        Task<string> GetFileTitleByFileIdAsync(string id);
        Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress);
        /// <summary>
        /// Update takes the playlist id separately from the update model.
        /// </summary>
        Task<PdfPlaylistViewModel> UpdatePdfPlaylistAsync(int id, UpdatePdfPlaylistViewModel updatePdfPlaylistViewModel);
        Task<string> SAPApiDownloadFile(string material, string cell, string physicalAddress);
        Task<bool> TestSAPConnection(string username, string password);
        Task UpdateSettings(PdfAssignerSettings settings);
        Task<PdfAssignerSettings> GetSettings();
        Task AssignPlaylistToMonitorTagAsync(MonitorTagPlaylistAssignmentViewModel assignments);
    }
}
