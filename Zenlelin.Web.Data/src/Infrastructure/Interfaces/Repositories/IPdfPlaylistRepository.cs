using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Infrastructure.Interfaces.Repositories
{
    /// <summary>
    /// Returns one playlist from GetPdfPlaylistsByIdAsync, not a sequence. UpdatePdfPlaylistAsync
    /// takes the id apart from the entity.
    /// </summary>
    public interface IPdfPlaylistRepository
    {
        Task<PdfPlaylist> AddPdfPlaylistAsync(PdfPlaylist entity);
        Task DeletePdfPlaylistByIdAsync(int id);
        Task<IEnumerable<PdfPlaylist>> GetPdfPlaylistsByUserIdAsync(string userId);
        Task<PdfPlaylist> GetPdfPlaylistsByIdAsync(int id);
        Task<string> GetFileTitleByFileIdAsync(string id);
        Task<string> GetLocationNameByPhysicalAddressAsync(string physicalAddress);
        Task<PdfPlaylist> UpdatePdfPlaylistAsync(int id, PdfPlaylist pdfPlaylist);
        Task<IEnumerable<File>> GetRecentPdfFilesAsync(string userId);
        Task UpdatePdfSettings(PdfAssignerSettings settings);
        Task<PdfAssignerSettings> GetPdfSettings();
    }
}
