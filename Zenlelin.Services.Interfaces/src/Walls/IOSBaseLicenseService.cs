using Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels;
using System.IO;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces.Walls
{
    /// <summary>
    /// Handles licence keys and licence files for a machine's OS base, from generating keys to
    /// activating the file.
    /// </summary>
    public interface IOSBaseLicenseService
    {
        Task GenerateOsBaseKeysAsync(string physicalAddress);
        /// <summary>
        /// Opens a licence keys file of the OSBase folder by its bare name; the caller disposes it.
        /// </summary>
        FileStream DownloadOsBaseLicenseFile(string fileName);
        /// <summary>
        /// Returns a string that CallFrontEndToDownloadLicenseFileAsync can take as its fileName.
        /// </summary>
        Task<string> GenerateOsBaseLicenseFileAsync(GenerateOSBaseLicenseFileViewModel generateOsBaseLicenseFileViewModel);
        Task CallFrontEndToDownloadLicenseFileAsync(string fileName);
        Task ActivateLicenseFileAsync(string physicalAddress);
    }
}
