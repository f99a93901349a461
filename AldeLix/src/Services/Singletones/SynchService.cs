/*
 * Keeps a local copy of the machine's synchronization package from the server and downloads any
 * playlist files missing from disk. SynchWithServer fetches the package and stores it in the JSON
 * file through the inherited WriteInstance. It then passes playlist items that link to files on to
 * SynchFiles, and finally replaces every schedule in the repository. SynchFiles runs under a
 * static lock, may fetch the package again, and downloads the missing files in parallel. The
 * properties read the stored package back, and DeleteAllPlaylistData empties the playlist data
 * folder.
 */
using Zenlelin.Domain.Core;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.MachineViewModels;
using AldeLix.DraroLio.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using System.Reflection;
using File = System.IO.File;

namespace AldeLix.Services.Singletones
{
    public class SynchService : JSONActions<MachineSynchPackage>
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// The private constructor means the static field below holds the only instance.
        /// </summary>
        private SynchService() { }

        #region Properties

        protected override string ConfigFilename => "synch.json";        

        /// <summary>
        /// Built once when the type initializes, so the lock in Instance only guards returning a
        /// reference that already exists.
        /// </summary>
        private static readonly SynchService instance = new SynchService();
        private static readonly object padlock = new object();

        public static SynchService Instance
        {
            get
            {
                lock (padlock)
                {
                    return instance;
                }
            }
        }

        /// <summary>
        /// Returns null when the file is absent or ReadInstance yields null.
        /// </summary>
        public List<Schedule> SynchronizedSchedules => File.Exists(ConfigFilename) ? instance.ReadInstance()?.ActiveSchedules : null;

        public List<Monitor> SynchronizedScreens =>  FileExist() ? instance.ReadInstance()?.MonitorProfiles : null;
 
        #endregion

        #region FromServer

        public static void SynchWithServer()
        {
            var machinePackageFromServer = ServerInteractionProvider.SynchMachineWithServer();

            // A null reply leaves the stored package and the repository untouched.
            if (machinePackageFromServer == null)
                return;

            instance.WriteInstance(machinePackageFromServer);

            // Keeps items with at least one link carrying a File, and treats a null playlist or
            // item list as empty.
            var playlistForSync = machinePackageFromServer.ActiveSchedules.SelectMany(p => p.Playlist?.PlaylistItems?.Where(i => i?.PlaylistItemLinks?.Any(l => l?.File != null) == true) ?? Enumerable.Empty<PlaylistItem>()).ToList();


            if (playlistForSync != null)
                SynchFiles(playlistForSync);

            var unitOfWork = new AldeLix.DraroLio.Data_management.UnitOfWork();
            // SynchFiles blocks until its parallel downloads end, so the schedules are rewritten
            // only after the files are fetched.
            unitOfWork.SchedulesRepository.ReWriteAll(machinePackageFromServer.ActiveSchedules);
        }


        /// <summary>
        /// Shared by every caller, so only one file synchronization runs at a time.
        /// </summary>
        private static readonly object _synchRoot = new object();
        public static void SynchFiles(IEnumerable<PlaylistItem> items)
        {
            lock (_synchRoot)
            {
                if (items == null)
                {
                    return;
                }

                // If any item has null links, the package is fetched again and the items are
                // rebuilt from links marked IsFile; if that fetch returns null, the original items
                // are kept.
                if (items != null && items.Any() && items.Any(i => i.PlaylistItemLinks == null))
                {
                    var machinePackageFromServer = ServerInteractionProvider.SynchMachineWithServer();

                    if (machinePackageFromServer != null)
                    {
                        instance.WriteInstance(machinePackageFromServer);
                        items = machinePackageFromServer.ActiveSchedules.SelectMany(p => p.Playlist?.PlaylistItems?.Where(i => i?.PlaylistItemLinks?.Any(l => l.IsFile) == true) ?? Enumerable.Empty<PlaylistItem>());
                    }
                }

                var folder = DirectoryHelper.GetPlaylistDataFilesPath();

                // The folder must exist before the files in it are checked or downloaded.
                DirectoryHelper.EnsurePath(folder);

                if (items != null && items.Any())
                {
                    var itemsWithAbsentFiles = new List<PlaylistItem>();

                    // Selects items with a linked file or an RSS config file.
                    var playlistItemsWithFiles = items.Where(x => x.PlaylistItemLinks?.Any(l => l.File != null) == true || x.RssConfigs?.File != null);

                    foreach (var itemWithFiles in playlistItemsWithFiles)
                    {
                        if (itemWithFiles.PlaylistItemLinks != null)
                        foreach (var file in itemWithFiles.PlaylistItemLinks)
                        {
                            if (file.File != null)
                            {
                                var fileExists = File.Exists(Path.Combine(folder, file.File.FileName));
                                // Queues the item only if its file is missing and no queued item
                                // already links the same FileId. For example, two items both
                                // linking a missing FileId 5 queue only the first. Queued items
                                // with null links never block a match.
                                if (itemsWithAbsentFiles.All(x => x.PlaylistItemLinks?.All(pil => pil.FileId != file.FileId) != false) && !fileExists)
                                {
                                    itemsWithAbsentFiles.Add(itemWithFiles);
                                }
                            }
                        }
                        if (itemWithFiles.RssConfigs?.File != null)
                        {
                            if (itemWithFiles.RssConfigs.File.FileName != null)
                            {
                                var fileExists = File.Exists(Path.Combine(folder, itemWithFiles.RssConfigs.File.FileName));
                                // Stops an item already queued for a missing link file from being
                                // added a second time.
                                if (!itemsWithAbsentFiles.Contains(itemWithFiles) && !fileExists)
                                {
                                    itemsWithAbsentFiles.Add(itemWithFiles);
                                }
                            }
                        }
                    }

                    try
                    {
                        // Failures from any fetch are gathered by Parallel.ForEach into one
                        // exception, which is logged and not rethrown.
                        Parallel.ForEach(itemsWithAbsentFiles, item => ServerInteractionProvider.FetchFileFromServer(item));
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Error while fetching files from server", ex);
                    }
                }
            }
        }

        public static void DeleteAllPlaylistData()
        {
            var folder = DirectoryHelper.GetPlaylistDataFilesPath();
            try
            {
                // Only top-level files are listed, so subfolders remain; a missing folder throws,
                // and that exception is logged.
                var fileList = Directory.GetFiles(folder);
                foreach (var filePath in fileList)
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Error while getting playlist data", e);
            }
        }

        #endregion
    }
}
