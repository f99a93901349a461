/*
 * Creates a data archive with an optional media flag and a password, resolves export file names to
 * full paths, imports from a backup with a password, and clears the export folder.
 */
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IBackupService
    {
        Task<string> CreateDataArchiveAsync(bool isMediaIncluded, string password);
        Task<string> GetFullPathToBackupExportFileAsync(string fileName);
        /// <summary>
        /// Takes only the password, so the backup file to import is not passed here.
        /// </summary>
        Task ImportDataFromBackupFile(string password);
        Task ClearExportBackupFolder();
    }
}
