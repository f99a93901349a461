/*
 * Exports and imports password-protected zip backups of the application database and its media
 * folder. Export has the repository write a SQL script into the export folder, zips it with a JSON
 * version record and, optionally, the files folder, then deletes the script and returns the zip
 * name. Import saves the single uploaded file to the import folder and writes a reserve SQL script
 * of the current database. It then checks the zip password and version compatibility, replaces
 * table data with the backup script (falling back to the reserve script), restores media and
 * normalizes records. Temporary files are removed through a delete helper that waits while a file
 * is locked.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Web;
using System.Threading.Tasks;
using Ionic.Zip;
using log4net;
using Newtonsoft.Json;
using Microsoft.AspNet.SignalR;
using Zenlelin.Common.Domain;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Helpers;
using Zenlelin.Services.Interfaces;
using File = System.IO.File;
using Zenlelin.Common.Registry;

namespace Zenlelin.Services.Business
{
    /// <summary>
    /// Most folder paths here are the base directory joined with a folder constant, and file paths
    /// are appended by plain string concatenation, so a result lands inside the folder only when
    /// the constant ends with a directory separator.
    /// </summary>
    public class BackupService : IBackupService
    {
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILog _log;
        /// <summary>
        /// Used after a successful import to notify clients in the "Desktop" group.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;

        public BackupService(ICurrentUserDataService currentUserDataService, IUnitOfWork unitOfWork, ILog log, IHubContext gatewayHubContext)
        {
            _currentUserDataService = currentUserDataService;
            _unitOfWork = unitOfWork;
            _log = log;
            _gatewayHubContext = gatewayHubContext;
        }

        /// <summary>
        /// The password is validated before any file is written. The returned value is only the zip
        /// file name; callers resolve it to a full path through GetFullPathToBackupExportFileAsync.
        /// </summary>
        public async Task<string> CreateDataArchiveAsync(bool isMediaIncluded, string password)
        {
            try
            {
                _log.Info($"{nameof(CreateDataArchiveAsync)} - Creating archive. " +
                    $"Media included - {isMediaIncluded} " +
                    $"by user {_currentUserDataService.UserName.Value}");
                ValidatePassword(password);

                string pathToBackupsFolder = GetPathToBackupsFolder(StringConstants.BackupsExportFolderPath);
                CreateDirectoryIfDoesNotExist(pathToBackupsFolder);

                // Taken once so the SQL script name here and the one rebuilt inside
                // CreateZippedBackupAsync are identical; two separate clock reads could differ and
                // the zip step would not find the script.
                string currentTime = DateTime.Now.ToString(StringConstants.CurrentTimeFormat);
                string sqlScriptFileName = GetFileNameWithExtensionAndCurrentTime(currentTime, StringConstants.ExportSqlScriptFileNamePrefix, StringConstants.ExportSqlScriptFileExtension);
                string pathToSqlScript = pathToBackupsFolder + sqlScriptFileName;
                await _unitOfWork.BackupsRepository.CreateSqlScriptAsync(pathToSqlScript);

                string zipFileName = await CreateZippedBackupAsync(pathToBackupsFolder, isMediaIncluded, password, currentTime);

                // Runs after CreateZippedBackupAsync has disposed its script stream; while that
                // stream is open, IsFileLocked would report the script as locked and the delete
                // would retry.
                await DeleteFileByPathAsync(pathToSqlScript);

                _log.Info($"{nameof(CreateDataArchiveAsync)} - Created archive by user {_currentUserDataService.UserName.Value}");
                return zipFileName;
            }
            catch (Exception exception)
            {
                // Only the message is logged; the bare throw rethrows the same exception to the
                // caller.
                _log.Error(exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Maps a client-supplied file name to a path in the export folder. A name such as "..\x"
        /// that resolves outside the folder gets the same not-found message as a missing file, so
        /// the two cases look alike to the caller.
        /// </summary>
        public async Task<string> GetFullPathToBackupExportFileAsync(string fileName)
        {
            return await Task.Run(() =>
            {
                var pathToBackupsFolder = GetPathToBackupsFolder(StringConstants.BackupsExportFolderPath);
                var fullPath = pathToBackupsFolder + fileName;
                if (!IsPathInsideFolder(fullPath, pathToBackupsFolder))
                {
                    var errorMessage = string.Format(ExceptionMessagesWebConstants.FileNotFoundMessage, fileName);
                    _log.Error(errorMessage);
                    throw new ArgumentException(errorMessage);
                }
                ThrowIfFileDoesNotExist(fullPath);

                return fullPath;
            });
        }

        /// <summary>
        /// Order matters: the upload and the reserve script exist before the database is touched,
        /// so a failed script run can fall back to the reserve; media are restored only after the
        /// script succeeded.
        /// </summary>
        public async Task ImportDataFromBackupFile(string password)
        {
            try
            {
                _log.Info($"{nameof(ImportDataFromBackupFile)} - Importing data from backup file " +
                    $"by user {_currentUserDataService.UserName.Value}");
                // Returns just the file name; the full path is rebuilt below from the import
                // folder.
                string filePath = UploadBackupFile();

                string pathToBackupsFolder = GetPathToBackupsFolder(StringConstants.BackupsImportFolderPath);
                CreateDirectoryIfDoesNotExist(pathToBackupsFolder);
                string fullPathToFile = pathToBackupsFolder + filePath;

                // The reserve script captures the current database before anything is deleted;
                // ExecuteSqlScript replays it if the imported script fails. It is not deleted
                // afterwards.
                string pathToReserveBackupsFolder = GetPathToBackupsFolder(StringConstants.ReserveBackupsFolderPath);
                CreateDirectoryIfDoesNotExist(pathToReserveBackupsFolder);
                string pathToReserveSqlScript = pathToReserveBackupsFolder + StringConstants.ReserveSqlScriptFileName;
                await _unitOfWork.BackupsRepository.CreateSqlScriptAsync(pathToReserveSqlScript);

                ThrowIfFileDoesNotExist(fullPathToFile);
                // Starts empty so the finally block can run even when ExportFilesAsync throws
                // before any script is extracted; the delete helper then finds no file and only
                // logs.
                string pathToSqlScript = string.Empty;

                try
                {
                    pathToSqlScript = await ExportFilesAsync(fullPathToFile, password);
                    await ExecuteSqlScript(pathToSqlScript, pathToReserveSqlScript);
                    await RestoreFilesFromArchiveAsync(fullPathToFile, password);
                }
                finally
                {
                    // Both the extracted script and the uploaded zip are removed whether the
                    // import succeeded or not.
                    await DeleteFileByPathAsync(pathToSqlScript);
                    await DeleteFileByPathAsync(fullPathToFile);
                }

                // Skipped when any step above threw, because the exception leaves the method
                // before reaching this line.
                await NormalizeDatabaseAfterRestore();
                // Dynamic SignalR call; each connected client in the group receives
                // CheckTokenAfterImportNewBackup.
                await _gatewayHubContext.Clients.Group("Desktop").CheckTokenAfterImportNewBackup();
                _log.Info($"{nameof(ImportDataFromBackupFile)} - Imported data from backup file by user {_currentUserDataService.UserName.Value}");
            }
            catch (Exception exception)
            {
                _log.Error(exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Deletes only the top-level files of the export folder; subfolders stay, and nothing
        /// happens when the folder does not exist. One log line is written per deleted file.
        /// </summary>
        public async Task ClearExportBackupFolder()
        {
            _log.Info($"ClearExportBackupFolder - Cleaning export backup file by user " +
                $"{_currentUserDataService.UserName.Value}");

            string pathToBackupsFolder = GetPathToBackupsFolder(StringConstants.BackupsExportFolderPath);

            if (Directory.Exists(pathToBackupsFolder))
            {
                var files = Directory.GetFiles(pathToBackupsFolder);

                foreach (var file in files)
                {
                    await DeleteFileByPathAsync(file);
                    _log.Info($"ClearExportBackupFolder - Cleaned export backup file by user " +
                        $"{_currentUserDataService.UserName.Value}");
                }
            }
        }

        /// <summary>
        /// Reads the current HTTP request, so it only works inside a request. Exactly the expected
        /// number of files must be attached. Path.GetFileName strips any directory part the client
        /// sent, keeping the saved file inside the import folder.
        /// </summary>
        private string UploadBackupFile()
        {
            string pathToBackupsFolder = GetPathToBackupsFolder(StringConstants.BackupsImportFolderPath);
            CreateDirectoryIfDoesNotExist(pathToBackupsFolder);

            var filesStorage = HttpContext.Current.Request;
            if (filesStorage.Files.Count != ValueConstants.ExpectedFilesCount)
            {
                _log.Error(ExceptionMessages.NotExpectedFilesCount);
                throw new ArgumentException(ExceptionMessages.NotExpectedFilesCount);
            }

            HttpPostedFile file = filesStorage.Files.Get(ValueConstants.FirstAttachedFileIndex);
            if (file == null)
            {
                _log.Error(ExceptionMessages.NotExpectedFilesCount);
                throw new ArgumentException(ExceptionMessages.NotExpectedFilesCount);
            }

            string fileName = Path.GetFileName(file.FileName);
            string fullPath = Path.Combine(pathToBackupsFolder, fileName);
            file.SaveAs(fullPath);

            return fileName;
        }

        /// <summary>
        /// Launchers are normalized per company with the application root path, then positions,
        /// general records and user roles are set across the whole database.
        /// </summary>
        private async Task NormalizeDatabaseAfterRestore()
        {
            var companies = await _unitOfWork.BackupsRepository.GetAllCompaniesIdsAsync();

            foreach (var companyId in companies)
            {
                await _unitOfWork.BackupsRepository.NormalizeDefaultLaunchersAsync(companyId, GetApplicationPath());
            }

            await _unitOfWork.BackupsRepository.SetLaunchersPositionsAsync();
            await _unitOfWork.BackupsRepository.NormalizeDatabaseRecords();
            await _unitOfWork.BackupsRepository.SetActualUserRolesIntoDatabase();
        }

        /// <summary>
        /// Used on export only; on import the password is checked against the archive by
        /// ValidateZipPassword instead of by length.
        /// </summary>
        private void ValidatePassword(string password)
        {
            ValidationHelper.ValidateDoesItemExist(password, ExceptionMessages.PasswordCannotBeNull);

            if (password.Length != ValueConstants.PasswordLength)
            {
                throw new ArgumentException(ExceptionMessages.IncorrectPasswordLength);
            }
        }

        private string GetPathToFilesFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringConstants.FilesFolderPath);
        }

        /// <summary>
        /// Path.Combine returns the second argument alone when it is rooted, so an absolute
        /// constant would ignore the base directory.
        /// </summary>
        private string GetPathToBackupsFolder(string concreteFolder)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, concreteFolder);
        }

        /// <summary>
        /// Rebuilds the script path from the shared timestamp instead of receiving it, so the
        /// prefix and extension constants must match those used in CreateDataArchiveAsync.
        /// </summary>
        private async Task<string> CreateZippedBackupAsync(string pathToBackupsFolder, bool isMediaIncluded, string password, string currentTime)
        {
            string pathToFilesFolder = GetPathToFilesFolder();
            CreateDirectoryIfDoesNotExist(pathToFilesFolder);

            string zipFileName = GetFileNameWithExtensionAndCurrentTime(currentTime, StringConstants.ZipFilenamePrefix, StringConstants.ZipFileExtension);
            string zipPath = pathToBackupsFolder + zipFileName;

            // FileMode.Create truncates a zip with the same name if one already exists.
            using (var zipFileStream = File.Open(zipPath, FileMode.Create))
            {
                string sqlScriptFileName = GetFileNameWithExtensionAndCurrentTime(currentTime, StringConstants.ExportSqlScriptFileNamePrefix, StringConstants.ExportSqlScriptFileExtension);
                string pathToSqlScript = pathToBackupsFolder + sqlScriptFileName;

                using (ZipFile zip = new ZipFile())
                {
                    // UTF-8 is used for entry names only when the default encoding cannot
                    // represent them.
                    zip.AlternateEncoding = Encoding.UTF8;
                    zip.AlternateEncodingUsage = ZipOption.AsNecessary;
                    // Set before any entry is added, so every entry is encrypted with this
                    // password. Zip64 is forced so large media folders do not hit the classic zip
                    // size limits.
                    zip.Password = password;
                    zip.UseZip64WhenSaving = Zip64Option.Always;
                    var versionModel = await GetVersionModel();
                    var versionModelString = JsonConvert.SerializeObject(versionModel);

                    // The version record lets the importing machine reject a backup whose database
                    // schema differs, in CheckVersionsCompatibility.
                    zip.AddEntry(StringConstants.VersionFileName, versionModelString);

                    if (isMediaIncluded)
                    {
                        // RestoreFilesFromArchiveAsync selects entries by prefix FilesFolderPath,
                        // so this in-archive directory name has to agree with that prefix for
                        // media to be restored.
                        zip.AddDirectory(pathToFilesFolder, StringConstants.FilesDirectoryName);
                    }

                    // The script stream stays open until Save, because the zip library reads entry
                    // streams when saving, not when AddEntry is called.
                    using (var sqlScriptStream = new System.IO.FileStream(pathToSqlScript, System.IO.FileMode.Open))
                    {
                        zip.AddEntry(StringConstants.SqlScriptFileNameInArchive, sqlScriptStream);
                        zip.Save(zipFileStream);
                    }
                }
            }

            return zipFileName;
        }

        /// <summary>
        /// Both the installed version and the last version without database changes must parse as
        /// System.Version, for example "2.5.0"; a failure in either throws before any archive is
        /// written or checked.
        /// </summary>
        private async Task<VersionControl> GetVersionModel()
        {
            if (!Version.TryParse(LicenseRegistryManager.GetAppVersion(), out Version currentVersion))
            {
                throw new ArgumentException(ExceptionMessages.CurrentVersionParseError);
            }

            if (!Version.TryParse(await _unitOfWork.BackupsRepository.GetLastVersionWithoutDatabaseChangesAsync(), out Version lastVersionWithoutDatabasesChanges))
            {
                throw new ArgumentException(ExceptionMessages.LastVersionWithoutDatabaseChangesParseError);
            }

            return new VersionControl() { CurrentVersion = currentVersion, LastVersionWithoutDatabaseChanges = lastVersionWithoutDatabasesChanges };
        }

        private void CreateDirectoryIfDoesNotExist(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Concatenates with no separator, e.g. prefix "a", time "1200" and extension ".b" give
        /// "a1200.b".
        /// </summary>
        private string GetFileNameWithExtensionAndCurrentTime(string currentTime, string prefix, string extension)
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(prefix);
            stringBuilder.Append(currentTime);
            stringBuilder.Append(extension);

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Every table is emptied before the script runs, so the script is expected to insert
        /// complete data. On failure the tables are emptied again and the reserve script restores
        /// the prior state, then the original exception is rethrown; if the reserve script also
        /// fails, its exception propagates instead.
        /// </summary>
        private async Task ExecuteSqlScript(string pathToImportSqlScript, string pathToReserveSqlScript)
        {
            try
            {
                await _unitOfWork.BackupsRepository.DeleteDataFromAllTablesAsync();
                await _unitOfWork.BackupsRepository.ExecuteSqlScriptAsync(pathToImportSqlScript);
            }
            catch (Exception exception)
            {
                _log.Error(ExceptionMessagesWebConstants.ErrorWhileExecutingScript, exception);
                await _unitOfWork.BackupsRepository.DeleteDataFromAllTablesAsync();
                await _unitOfWork.BackupsRepository.ExecuteSqlScriptAsync(pathToReserveSqlScript);
                throw;
            }
        }

        /// <summary>
        /// Removes only top-level files; files in subfolders stay and may block re-extraction in
        /// RestoreFilesFromArchiveAsync.
        /// </summary>
        private async Task ClearFilesFolder()
        {
            var pathToFilesFolder = GetPathToFilesFolder();
            CreateDirectoryIfDoesNotExist(pathToFilesFolder);

            var files = Directory.GetFiles(pathToFilesFolder);
            foreach (var file in files)
            {
                await DeleteFileByPathAsync(file);
            }
        }

        /// <summary>
        /// Extracts the version record to the base directory, checks compatibility, deletes it,
        /// then extracts the SQL script into the import folder and returns its path. The password
        /// check comes first so a wrong password fails before any extraction.
        /// </summary>
        private async Task<string> ExportFilesAsync(string filePath, string password)
        {
            ValidateZipPassword(filePath, password);
            var currentDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;

            using (ZipFile zip = ZipFile.Read(filePath))
            {
                zip.Password = password;

                ZipEntry versionFile = zip.FirstOrDefault(entry => entry.FileName == StringConstants.VersionFileName);

                if (versionFile == null)
                {
                    throw new ArgumentException(ExceptionMessages.VersionFileWasNotFound);
                }

                var pathToVersionFile = currentDirectoryPath + StringConstants.VersionFileName;
                using (FileStream stream = File.Create(pathToVersionFile))
                {
                    versionFile.Extract(stream);
                }
                var versionModel = File.ReadAllText(pathToVersionFile);

                await CheckVersionsCompatibility(versionModel);

                await DeleteFileByPathAsync(pathToVersionFile);

                string sqlScriptDestinationPath = currentDirectoryPath + StringConstants.BackupsImportFolderPath;
                // Matched by prefix rather than exact name, and only an entry whose resolved path
                // stays inside the import folder is accepted, so names like "script/../../x" are
                // skipped.
                ZipEntry sqlScriptFile = zip.FirstOrDefault(entry => entry.FileName.StartsWith(StringConstants.SqlScriptFileNameInArchive)
                    && IsPathInsideFolder(sqlScriptDestinationPath + entry.FileName, sqlScriptDestinationPath));

                if (sqlScriptFile == null)
                {
                    _log.Error(ExceptionMessagesWebConstants.ArchiveDoesNotContainScript);
                    throw new ArgumentException(ExceptionMessagesWebConstants.ArchiveDoesNotContainScript);
                }
                string scriptPath = sqlScriptDestinationPath + sqlScriptFile.FileName;
                // Clears a copy left by an earlier import so extraction writes the file from this
                // archive.
                await DeleteFileByPathAsync(scriptPath);
                sqlScriptFile.Extract(sqlScriptDestinationPath);

                return sqlScriptDestinationPath + sqlScriptFile.FileName;
            }
        }

        /// <summary>
        /// Empties the files folder, then extracts each entry under FilesFolderPath relative to the
        /// base directory, keeping its archive path. Entries resolving outside the base directory
        /// are skipped, and so are files that already exist, such as ones in subfolders that
        /// ClearFilesFolder did not remove.
        /// </summary>
        private async Task RestoreFilesFromArchiveAsync(string filePath, string password)
        {
            var currentDirectoryPath = AppDomain.CurrentDomain.BaseDirectory;

            using (ZipFile zip = ZipFile.Read(filePath))
            {
                zip.Password = password;

                await ClearFilesFolder();

                foreach (var file in zip.Where(entry => entry.FileName.StartsWith(StringConstants.FilesFolderPath)))
                {
                    if (!IsPathInsideFolder(currentDirectoryPath + file.FileName, currentDirectoryPath))
                    {
                        continue;
                    }

                    if (!File.Exists(currentDirectoryPath + file.FileName))
                    {
                        file.Extract(currentDirectoryPath);
                    }
                }
            }
        }

        private void ValidateZipPassword(string filePath, string password)
        {
            if (!ZipFile.CheckZipPassword(filePath, password))
            {
                _log.Error(ExceptionMessages.WrongPassword);
                throw new ArgumentException(ExceptionMessages.WrongPassword);
            }
        }

        /// <summary>
        /// Equal current versions always pass. When CompareTo yields FirstVersionIsHigher (machine
        /// newer), the backup is rejected if the machine's last version without database changes is
        /// also higher than the backup version: machine 3.0 with 2.5 rejects backup 2.0 but accepts
        /// 2.7. In the other direction, backup 4.0 whose last unchanged version is 3.5 is rejected
        /// on machine 3.0.
        /// </summary>
        private async Task CheckVersionsCompatibility(string versionControlJson)
        {
            var backupVersionControlModel = JsonConvert.DeserializeObject<VersionControl>(versionControlJson);
            var machineVersionControlModel = await GetVersionModel();

            if (backupVersionControlModel.CurrentVersion != machineVersionControlModel.CurrentVersion)
            {
                var versionsComparison = machineVersionControlModel.CurrentVersion.CompareTo(backupVersionControlModel.CurrentVersion);

                if (versionsComparison == ValueConstants.FirstVersionIsHigher && machineVersionControlModel.LastVersionWithoutDatabaseChanges.CompareTo(backupVersionControlModel.CurrentVersion) == ValueConstants.FirstVersionIsHigher)
                {
                    var compatibilityError = GetVersionsCompatibilityErrorMessage(machineVersionControlModel.CurrentVersion, machineVersionControlModel.LastVersionWithoutDatabaseChanges,
                        backupVersionControlModel.CurrentVersion, backupVersionControlModel.LastVersionWithoutDatabaseChanges);
                    _log.Error(compatibilityError);
                    throw new ArgumentException(compatibilityError);
                }

                if (versionsComparison == ValueConstants.SecondVersionIsHigher && backupVersionControlModel.LastVersionWithoutDatabaseChanges.CompareTo(machineVersionControlModel.CurrentVersion) == ValueConstants.FirstVersionIsHigher)
                {
                    var compatibilityError = GetVersionsCompatibilityErrorMessage(machineVersionControlModel.CurrentVersion, machineVersionControlModel.LastVersionWithoutDatabaseChanges,
                        backupVersionControlModel.CurrentVersion, backupVersionControlModel.LastVersionWithoutDatabaseChanges);
                    _log.Error(compatibilityError);
                    throw new ArgumentException(compatibilityError);
                }
            }
        }

        /// <summary>
        /// Each side is shown as a single version when both its values are equal, otherwise as a
        /// range from last unchanged version to current, e.g. 2.5 and 3.0 for the machine.
        /// </summary>
        private string GetVersionsCompatibilityErrorMessage(Version machineVersion, Version machineLastVersionWithoutChanges, Version backupVersion, Version backupLastVersionWithoutChanges)
        {
            string machineErrorMessage;
            if (machineVersion == machineLastVersionWithoutChanges)
            {
                machineErrorMessage = string.Format(ExceptionMessages.MachineVersion, machineVersion);
            }
            else
            {
                machineErrorMessage = string.Format(ExceptionMessages.MachineVersions, machineLastVersionWithoutChanges, machineVersion);
            }

            string backupErrorMessage;
            if (backupVersion == backupLastVersionWithoutChanges)
            {
                backupErrorMessage = string.Format(ExceptionMessages.BackupVersion, backupVersion);
            }
            else
            {
                backupErrorMessage = string.Format(ExceptionMessages.BackupVersions, backupLastVersionWithoutChanges, backupVersion);
            }

            return string.Format(ExceptionMessages.DatabaseVersionsAreNotCompatible, machineErrorMessage, backupErrorMessage);
        }

        /// <summary>
        /// A missing file is only logged. While the file is locked the thread sleeps, doubling the
        /// wait each time: with wait W it sleeps W, 2W, 4W and so on, and throws after
        /// MaxAttemptsToDeleteFile + 1 sleeps, about W times (2^(Max+1) − 1) in total. Task.Run
        /// keeps the blocking sleeps off the caller's context.
        /// </summary>
        private async Task DeleteFileByPathAsync(string path)
        {
            await Task.Run(() =>
            {
                if (!File.Exists(path))
                {
                    _log.Info(string.Format(ExceptionMessagesWebConstants.FileNotFoundMessage, path));
                    return;
                }

                var attemptNumber = 0;
                var waitingTime = ValueConstants.DefaultWaitingTimeForDeletingUsedProcess;

                while (IsFileLocked(path))
                {
                    attemptNumber++;
                    System.Threading.Thread.Sleep(waitingTime);
                    _log.Info(ExceptionMessagesWebConstants.FileIsUsedByAnotherProcess);

                    if (attemptNumber > ValueConstants.MaxAttemptsToDeleteFile)
                    {
                        var errorMessage = string.Format(ExceptionMessagesWebConstants.UnableToDeleteFile, path);
                        _log.Error(errorMessage);
                        throw new InvalidOperationException(errorMessage);
                    }

                    waitingTime *= 2;
                }

                _log.Info(ExceptionMessagesWebConstants.ScriptWasDeletedInfo);
                File.Delete(path);
            });
        }

        /// <summary>
        /// Opening with FileShare.None fails with IOException while another handle is open.
        /// FileNotFoundException also derives from IOException, so a file that vanishes after the
        /// existence check is reported as locked too; other exceptions propagate.
        /// </summary>
        private bool IsFileLocked(string path)
        {
            FileInfo file = new FileInfo(path);

            try
            {
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                var errorMessage = string.Format(ExceptionMessages.FileUsedByAnotherProcess, path);
                _log.Error(errorMessage);
                return true;
            }

            return false;
        }

        private void ThrowIfFileDoesNotExist(string filePath)
        {
            if (!File.Exists(filePath))
            {
                var errorMessage = string.Format(ExceptionMessagesWebConstants.FileNotFoundMessage, filePath);
                _log.Error(errorMessage);
                throw new ArgumentException(errorMessage);
            }
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath, which collapses ".." segments, and the folder
        /// gets a trailing separator so "C:\app\imp2\x" does not count as inside "C:\app\imp".
        /// Comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(folder);
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetApplicationPath()
        {
            var directoryPath = AppContext.BaseDirectory;

            return GetRootDirectoryPath(directoryPath);
        }

        /// <summary>
        /// Walks up parent directories until the path ends with the fixed folder name and returns
        /// that ancestor, or the start path itself if it already matches.
        /// </summary>
        private static string GetRootDirectoryPath(string path)
        {
            const string startsFolderName = "Monitors AnyWhere";

            while (!path.EndsWith(startsFolderName, StringComparison.OrdinalIgnoreCase))
            {
                path = Directory.GetParent(path)?.FullName;
            }

            return path;
        }
    }
}
