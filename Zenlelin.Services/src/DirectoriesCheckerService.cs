/*
 * Keeps database file records in step with the files in shared playlist directories. The folder
 * list and, for each folder, a snapshot of full file path to last write time are seeded from the
 * repositories at construction. A timer then rescans every folder each 20 seconds, diffs the disk
 * against the snapshot, inserts, deletes or re-dates records, and sends a ChangeScreen command
 * over the SignalR hub to monitors assigned to a changed folder. UpdatePathsAsync reconciles the
 * folder list with the database, and the timer is stopped when the list empties and restarted when
 * a folder is added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenlelin.Common.Domain.Constants;
using Zenlelin.Common.Helpers;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Interfaces;
using log4net;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using CommonConstants = Zenlelin.Common.Domain.Constants.CommonConstants;

namespace Zenlelin.Services
{
    public class DirectoriesCheckerService : IDirectoriesCheckerService
    {
        private Timer _timer;
        /// <summary>
        /// Lets AddFolderToCheckAsync restart the timer after Stop emptied the list.
        /// </summary>
        private bool _isTimerRunning;
        /// <summary>
        /// 1 while a scan runs and 0 otherwise, swapped with Interlocked so only one scan runs at a
        /// time.
        /// </summary>
        private int _isChecking;
        private readonly List<string> _folderPaths = new List<string>();

        /// <summary>
        /// Outer key is the folder path; inner key is the full file path, as returned by
        /// Directory.GetFiles or built as directory + "\\" + name.
        /// </summary>
        private Dictionary<string, Dictionary<string, DateTime>> _dbSnapshots = new Dictionary<string, Dictionary<string, DateTime>>();

        private readonly ILog _log;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IHubContext _gatewayHubContext;

        /// <summary>
        /// Guards _folderPaths and _dbSnapshots between timer scans and path updates.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Database loading in InitFoldersToCheck is synchronous, so construction blocks until the
        /// snapshots exist. The timer starts only if at least one folder was found.
        /// </summary>
        public DirectoriesCheckerService(ILog log, IUnitOfWork unitOfWork, IHubContext gatewayHubContext)
        {
            _log = log;
            _unitOfWork = unitOfWork;
            _gatewayHubContext = gatewayHubContext;

            InitFoldersToCheck();
            Start();
        }

        public void Start()
        {
            lock (_lock)
            {
                // With no folders no timer is created; adding a folder later starts it.
                if (_folderPaths.Any())
                {
                    // A due time of zero runs the first check at once. The async lambda makes the
                    // callback async void, so a tick can start while an earlier one is still
                    // running; CheckChangesAsync then returns at once.
                    _timer = new Timer(async _ => await CheckChangesAsync(), null, TimeSpan.Zero, TimeSpan.FromSeconds(20));
                    _isTimerRunning = true;
                }
            }
        }

        /// <summary>
        /// Set differences drive the update. With tracked {A, B} and database {B, C}, C is added
        /// and A removed. A folder whose directory does not exist is not added, so it is tried
        /// again on the next call.
        /// </summary>
        public async Task UpdatePathsAsync(bool isAssignment = false, MonitorKey[] monitorKeys = null)
        {
            var actualPaths = (await _unitOfWork.PlaylistsRepository.GetSharedPlaylistDirectoriesAsync()).ToList(); // Reload from DB

            var pathsToAdd = actualPaths.Except(_folderPaths).ToList();
            foreach (var path in pathsToAdd)
            {
                await AddFolderToCheckAsync(path);
            }

            // Computed after the additions; the added paths are in actualPaths and so never land
            // here.
            var pathsToDelete = _folderPaths.Except(actualPaths).ToList();
            foreach (var path in pathsToDelete)
            {
                await RemoveFolderToCheckAsync(path);
            }

            if (isAssignment)
            {
                // monitorKeys must be non-null when isAssignment is true, since the loop reads
                // every key.
                await NotifyAgentAboutChangesInAssignedPlaylistAsync(monitorKeys);
            }
        }

        /// <summary>
        /// Every file already in a newly tracked folder gets a database record before its snapshot
        /// is stored. As a result, the first scan finds no changes there.
        /// </summary>
        private async Task AddFolderToCheckAsync(string path)
        {
            if (Directory.Exists(path))
            {
                if (!_folderPaths.Contains(path))
                {
                    lock (_lock)
                    {
                        _folderPaths.Add(path);
                    }
                    var filesToAdd = Snapshot(path);
                    if (filesToAdd?.Any() == true)
                    {
                        foreach (var file in filesToAdd.Keys)
                        {
                            await AddFileAsync(file);
                        }
                    }
                    lock (_lock)
                    {
                        // Stored as a copy of the snapshot used for the inserts.
                        _dbSnapshots[path] = filesToAdd.ToDictionary(f => f.Key, f => f.Value);
                    }
                }

                // Also runs when the path was already tracked, so a stopped timer is restarted.
                if (!_isTimerRunning)
                {
                    Start();
                }
            }
        }

        private async Task RemoveFolderToCheckAsync(string path)
        {
            lock (_lock)
            {
                if (_folderPaths.Contains(path))
                {
                    _folderPaths.Remove(path);
                }

                if (!_folderPaths.Any()) // nothing left to track
                {
                    Stop();
                }
            }

            // Deletes the folder's records and then drops its snapshot.
            await RemoveFilesByFolderPathAsync(path);
        }

        private async Task CheckChangesAsync()
        {
            // Sets the flag to 1 only if it was 0; otherwise a scan is already running and this
            // tick does nothing.
            if (Interlocked.CompareExchange(ref _isChecking, 1, 0) != 0)
            {
                return;
            }
            try
            {
                List<string> paths;
                lock (_lock)
                {
                    // Copied under the lock so updates to the list cannot disturb this loop.
                    paths = _folderPaths.ToList();
                }
                foreach (var path in paths)
                {
                    // An unreadable or missing directory gives an empty snapshot, so the diff
                    // treats every known file in it as deleted.
                    var currentSnapshot = Snapshot(path);
                    Dictionary<string, DateTime> previousSnapshot;
                    lock (_lock)
                    {
                        // This is the same dictionary object as _dbSnapshots[path], and the edits
                        // below change it in place. A folder with no entry throws here, and the
                        // outer catch ends the pass for the remaining folders.
                        previousSnapshot = _dbSnapshots[path];
                    }

                    var added = currentSnapshot.Keys.Except(previousSnapshot.Keys);
                    var deleted = previousSnapshot.Keys.Except(currentSnapshot.Keys);
                    var modified = currentSnapshot.Keys.Intersect(previousSnapshot.Keys)
                        .Where(f => !DateTimeEqualsToMinites(currentSnapshot[f], previousSnapshot[f])).ToList();
                    // Evaluated before the snapshot is changed, because the added and deleted
                    // queries are deferred and would read the edited dictionary.
                    var isToNotifyAgents = added.Any() || deleted.Any() || modified.Any();

                    if (added.Any())
                    {
                        foreach (var file in added)
                        {
                            await AddFileAsync(file);
                            _dbSnapshots[path].Add(file, System.IO.File.GetLastWriteTime(file));
                            _log.Info("CheckChangesAsync " + path + " Added: " + file);
                        }
                    }
                    // Materialized first, because removing from the snapshot while lazily reading
                    // its keys would change the collection during enumeration.
                    foreach (var file in deleted.ToList())
                    {
                        await RemoveFilesByFileNameAsync(file);
                        _dbSnapshots[path].Remove(file);
                        _log.Info("CheckChangesAsync " + path + " Removed: " + file);
                    }
                    foreach (var file in modified)
                    {
                        var directory = Path.GetDirectoryName(file);
                        var fileName = Path.GetFileName(file);
                        var newUpdateDate = currentSnapshot[file];

                        // The record is found by directory and file name, split from the full
                        // path.
                        await _unitOfWork.FilesRepository.SetDateUpdatedAsync(directory, fileName, newUpdateDate);
                        _dbSnapshots[path].Remove(file);
                        _dbSnapshots[path].Add(file, newUpdateDate);
                        _log.Info("CheckChangesAsync " + path + " Modified: " + file);
                    }

                    // One notification per folder per pass, however many files changed.
                    if (isToNotifyAgents)
                    {
                        await NotifyDesktopAboutChangesInAssignedPlaylistAsync(path); 
                    }                   
                }
            }
            catch (Exception e)
            {
                _log.Error("CheckChangesAsync: ", e);
            }
            finally
            {
                Interlocked.Exchange(ref _isChecking, 0);
            }
        }
        
        /// <summary>
        /// For each monitor assigned to the folder, the command goes to the SignalR group named by
        /// that monitor's machine physical address.
        /// </summary>
        private async Task NotifyDesktopAboutChangesInAssignedPlaylistAsync(string directoryPath)
        {
            (await _unitOfWork.MonitorsRepository.GetByAssignedSharedPlaylistPathAsync(directoryPath)).ToList().ForEach(monitor =>
            {
                var jsonToSend = new ChangeScreenCommandPackage
                {
                    NotifyIconTitle = "Assigned playlist`s content or metadata changed",
                    NotifyIconText = "Screen Id: " + monitor.MonitorHandler,
                    Screen = monitor,
                    ScreenId = monitor.MonitorHandler
                };
                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).ChangeScreen(jsonToSend);
            });
        }

        /// <summary>
        /// Each key is looked up by handler and physical address, and its machine's group then gets
        /// the same command as a folder change.
        /// </summary>
        private async Task NotifyAgentAboutChangesInAssignedPlaylistAsync(MonitorKey[] monitorKeys)
        {
            foreach (var monitorKey in monitorKeys)
            {
                var monitor = await _unitOfWork.MonitorsRepository.GetOneAsync(monitorKey.MonitorHandler, monitorKey.MachinePhysicalAddress);
                var jsonToSend = new ChangeScreenCommandPackage
                {
                    NotifyIconTitle = "Assigned playlist`s content or metadata changed",
                    NotifyIconText = "Screen Id: " + monitor.MonitorHandler,
                    Screen = monitor,
                    ScreenId = monitor.MonitorHandler
                };
                _gatewayHubContext.Clients.Group(monitor.MachinePhysicalAddress).ChangeScreen(jsonToSend);
            }
        }

        /// <summary>
        /// Maps each filtered file to its last write time. On error, the problem is logged and an
        /// empty map is returned.
        /// </summary>
        private Dictionary<string, DateTime> Snapshot(string path)
        {
            try
            {
                return GetFilteredFiles(path).ToDictionary(f => f, f => System.IO.File.GetLastWriteTime(f));
            }
            catch (Exception ex)
            {
                _log.Error($"Error scanning path '{path}': {ex.Message}");
                return new Dictionary<string, DateTime>();
            }
        }

        private void Stop()
        {
            // The timer is disposed but the field is kept; Start replaces it.
            _timer?.Dispose();
            _isTimerRunning = false;
        }

        /// <summary>
        /// Seeds the snapshots from database records rather than from the disk, so the first scan
        /// diffs the disk against the database. A record with no DateUpdated gets the current time.
        /// That file is then reported as modified on the first scan, unless its write time falls in
        /// the same minute.
        /// </summary>
        private void InitFoldersToCheck()
        {
            List<string> paths = _unitOfWork.PlaylistsRepository.GetSharedPlaylistDirectories().ToList();

            if (paths != null && paths.Any())
            {
                foreach (var path in paths)
                {
                    if (!_folderPaths.Contains(path))
                    {
                        _folderPaths.Add(path);
                        lock (_lock)
                        {
                            var dbFiles = _unitOfWork.FilesRepository.GetFilesBySharedDirectory(path);
                            if (!_dbSnapshots.ContainsKey(path))
                            {
                                _dbSnapshots[path] = dbFiles.ToDictionary(f => f.SharedDirectoryPath + "\\" + f.FileName, f => (DateTime)(f.DateUpdated == null ? DateTime.Now : f.DateUpdated));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists only the top level of the folder and matches extensions case-insensitively through
        /// ToLower. Any error yields an empty list.
        /// </summary>
        private List<string> GetFilteredFiles(string directoryPath)
        {
            var dataExtensions = new string[] { ".jpg", ".jpeg", ".png", ".gif", ".webm", ".pdf", ".mp4" };

            try
            {
                return Directory.GetFiles(directoryPath)
                .ToList()
                .Where(file => dataExtensions.Contains(Path.GetExtension(file).ToLower()))
                .ToList();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        private bool IsVideoFile(string fileName)
        {
            // GIFs count as video so that they get a duration. This check ignores case, so
            // ".MP4" also gets a duration.
            var videoFilesExtensions = new string[] { ".gif", ".webm", ".mp4" };
            foreach (var extension in videoFilesExtensions)
            {
                if (fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }            

            return false;
        }

        /// <summary>
        /// Inserts an inactive record with a new GUID id. Size is in kilobytes rounded to two
        /// places, so 1536 bytes becomes 1.5. Errors are logged, not rethrown.
        /// </summary>
        private async Task AddFileAsync(string path)
        {
            try
            {
                _log.Info($"AddFile - Adding file");

                var fileName = Path.GetFileName(path);
                var fileInfo = new FileInfo(path);
                var duration = IsVideoFile(fileName) ? GetFileDuration(path) : null;

                await _unitOfWork.FilesRepository.AddAsync(new Zenlelin.Domain.Core.Entities.File
                {
                    Id = Guid.NewGuid().ToString(),
                    IsActive = false,
                    Title = fileName,
                    FileName = fileName,
                    SharedDirectoryPath = Path.GetDirectoryName(path),
                    DateUpdated = System.IO.File.GetLastWriteTime(path),
                    Size = Math.Round(fileInfo.Length / 1024.0, 2),
                    Duration = duration
                });
                _log.Info($"AddFile - File {fileName} added to the Database");
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// If the delete throws, the snapshot entry stays.
        /// </summary>
        private async Task RemoveFilesByFolderPathAsync(string path)
        {
            try
            {
                _log.Info($"RemoveFilesByFolderPathAsync - Removing files");
                await _unitOfWork.FilesRepository.DeleteFilesBySharedFolderAsync(path);
                _log.Info($"RemoveFilesByFolderPathAsync - Files removed tfrom the Database");
                lock (_lock)
                {
                    _dbSnapshots.Remove(path);
                }
            }
            catch (Exception ex)
            {
                _log.Error("RemoveFilesByFolderPathAsync", ex);
            }
        }

        /// <summary>
        /// Splits the full path into directory and file name, the key the repository deletes by.
        /// </summary>
        private async Task RemoveFilesByFileNameAsync(string path)
        {
            try
            {
                var directoryPath = Path.GetDirectoryName(path);
                var fileName = Path.GetFileName(path);
                _log.Info($"RemoveFilesByFolderPathAsync - Removing files");
                await _unitOfWork.FilesRepository.DeleteFileByNameAsync(directoryPath, fileName);
                _log.Info($"RemoveFilesByFolderPathAsync - Files removed from the Database");
            }
            catch (Exception ex)
            {
                _log.Error("RemoveFilesByFileNameAsync: ", ex);
            }
        }

        /// <summary>
        /// File transfer to remote folders can change assets aknowledgement
        /// </summary>
        /// <param name="dt1">Asset Modified time</param>
        /// <param name="dt2">Asset Modified time</param>
        /// <returns>Equal/Not equal</returns>
        private bool DateTimeEqualsToMinites(DateTime dt1, DateTime dt2)
        {
            // Seconds and smaller units are ignored, so 10:15:02 and 10:15:59 count as equal while
            // 10:15:59 and 10:16:00 do not.
            return dt1.Year == dt2.Year && dt1.Month == dt2.Month && dt1.Day == dt2.Day && dt1.Hour == dt2.Hour && dt1.Minute == dt2.Minute;
        }

        /// <summary>
        /// Runs the executable with -i on the file and reads its standard error for a "Duration:
        /// HH:MM:SS.ff" line. Substring(0, 8) drops the fraction, so 00:01:05.47 gives 00:01:05.
        /// The result is null when no such line is found. Standard error is read to its end before
        /// WaitForExit.
        /// </summary>
        private TimeSpan? GetFileDuration(string path)
        {
            ExtractFfmpegIfNotExists();
            using (var process = Process.Start(new ProcessStartInfo
            {
                FileName = CommonConstants.FfmpegFilePath,
                Arguments = $"-i \"{path}\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            }))
            {
                var stderr = process.StandardError.ReadToEnd();
                process.WaitForExit();

                var match = System.Text.RegularExpressions.Regex.Match(stderr, @"Duration:\s(?<duration>\d{2}:\d{2}:\d{2}\.\d{2})");
                if (match.Success && TimeSpan.TryParse(match.Groups["duration"].Value.Substring(0, 8), out var duration))
                {
                    return duration;
                }
            }
            return null;
        }

        /// <summary>
        /// Unpacks the archive found under the application root when the executable is absent.
        /// </summary>
        private void ExtractFfmpegIfNotExists()
        {
            if (!System.IO.File.Exists(CommonConstants.FfmpegFilePath))
            {
                ZipHelper.TryExtractArchive(CommonConstants.FfmpegInstallationDirectoryName, GetApplicationPath() + CommonConstants.FfmpegZipFilePath);
            }
        }

        private static string GetApplicationPath()
        {
            return GetRootDirectoryPath(AppContext.BaseDirectory);
        }

        /// <summary>
        /// Walks up parent directories until the path ends with the given folder name, compared
        /// case-insensitively, and returns that directory.
        /// </summary>
        private static string GetRootDirectoryPath(string path)
        {
            while (!path.EndsWith("Monitors AnyWhere", StringComparison.OrdinalIgnoreCase))
            {
                var parentDirectory = Directory.GetParent(path);
                path = parentDirectory?.FullName;
            }

            return path;
        }
    }
}
