/*
 * Tracks which machine screens are currently reporting, by holding one MemoryCache entry per
 * physical address and screen id, and pushes SignalR notifications to the users linked to those
 * screens. Screen reports come in through Set, SetAll, CacheScreens and CacheScreenImage; these
 * add keys with sliding expiration and pass images on to ImageCacheService. Adding a key notifies
 * listeners directly. When an entry leaves the cache, CacheRemovedCallback sends
 * ScreenCacheRemoved if it expired and ScreenCacheChanged for any other reason. The filter and
 * IsMachineActive methods treat a key's presence as proof that a machine or monitor is active. A
 * separate dictionary caches, per key, whether anonymous access is allowed, filled from the
 * repository on a miss.
 */
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Helpers;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Zenlelin.Services.Constants;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;
using Zenlelin.Domain.Core.Enumerations;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Services.Cache
{
    public class MonitorCacheService : IMonitorCache
    {
        /// <summary>
        /// SignalR hub context; group names passed to it are user ids collected from the
        /// repositories.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Only the keys matter; every entry stores the constant string "value", and an entry's
        /// presence means its screen reported recently.
        /// </summary>
        private readonly MemoryCache _monitorCacheInstance;
        /// <summary>
        /// A plain Dictionary that is read and written under a lock on itself and never expires.
        /// </summary>
        private readonly Dictionary<string, bool> _authCache = new Dictionary<string, bool>();
        /// <summary>
        /// Guards most reads and the add path of Set; DeleteNotActiveMonitors also takes it so its
        /// key scan and removals happen as one step.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Each service instance creates its own cache named "Monitors", so keys are not shared
        /// between instances.
        /// </summary>
        public MonitorCacheService(IUnitOfWork unitOfWork, IHubContext gatewayHubContext)
        {
            _monitorCacheInstance = new MemoryCache("Monitors");
            _unitOfWork = unitOfWork;
            _gatewayHubContext = gatewayHubContext;
        }

        public int GetMonitorKeysCount()
        {
            lock (_lockObject)
            {
                return _monitorCacheInstance.Count();
            }
        }

        public List<string> GetAllMonitorKeys()
        {
            lock (_lockObject)
            {
                return _monitorCacheInstance.Select(x => x.Key).ToList();
            }
        }

        /// <summary>
        /// Re-adds every entry whose key starts with physicalAddress so its sliding window becomes
        /// twice the interval, e.g. interval 15 gives 30 seconds. Replacing an entry with
        /// MemoryCache.Set removes the old one with reason Removed, so each re-added key also goes
        /// through OnCacheChanged.
        /// </summary>
        public void ChangeCachePolicy(int interval, string physicalAddress)
        {
            var monitorKeys = GetAllMonitorKeys();
            // No cached keys means there is nothing to re-time.
            if (monitorKeys is null || !monitorKeys.Any())
            {
                return;
            }

            monitorKeys.ForEach(key =>
            {
                if (key.StartsWith(physicalAddress))
                {
                    CacheItem cacheItem = _monitorCacheInstance.GetCacheItem(key);
                    var cacheItemPolicy = new CacheItemPolicy()
                    {
                        RemovedCallback = CacheRemovedCallback,
                        SlidingExpiration = TimeSpan.FromSeconds(interval + interval)
                    };
                    _monitorCacheInstance.Set(cacheItem, cacheItemPolicy);
                }
            });
        }

        /// <summary>
        /// Adds the key only when it is absent, notifying listeners at once; an existing entry is
        /// left as it is, though reading it through GetCacheItem counts as an access and restarts
        /// its sliding window.
        /// </summary>
        public void Set(string id, string physicalAddress)
        {
            lock (_lockObject)
            {
                IEnumerable<Monitor> monitors = _unitOfWork.MonitorsRepository.GetFullscreen();
                string key = MonitorKey.CreateFormattedString(physicalAddress, id);
                CacheItem cacheItem = _monitorCacheInstance.GetCacheItem(key);
                if (cacheItem == null)
                {
                    // With fewer than three fullscreen monitors the window is the file value plus
                    // ImageCacheDelay; otherwise it is fixed at 40 seconds.
                    int seconds = CacheFileHelper.ReadFile(StringConstants.CacheCheckerFile);
                    seconds += ValueConstants.ImageCacheDelay;
                    var cacheItemPolicy = new CacheItemPolicy()
                    {
                        RemovedCallback = CacheRemovedCallback,
                        SlidingExpiration = monitors.Count() < 3 ? TimeSpan.FromSeconds(seconds) : TimeSpan.FromSeconds(40.0)
                    };
                    cacheItem = new CacheItem(key, "value");
                    _monitorCacheInstance.Set(cacheItem, cacheItemPolicy);
                    OnCacheChanged(key);
                }
            }
        }

        /// <summary>
        /// Adds each reported screen that is not yet cached, recording the machine's last-seen date
        /// for each one added, and sends a single OnCacheAdded pass for all new keys after the
        /// loop.
        /// </summary>
        public void SetAll(List<ClientScreen> monitors, string physicalAddress)
        {
            var cacheAdded = new List<string>();

            foreach (var client in monitors)
            {
                var key = MonitorKey.CreateFormattedString(physicalAddress, client.ScreenId);
                CacheItem cacheItem = _monitorCacheInstance.GetCacheItem(key);
                if (cacheItem is null)
                {
                    var seconds = CacheFileHelper.ReadFile(StringConstants.CacheCheckerFile);
                    seconds += ValueConstants.ImageCacheDelay;
                    seconds = 80;
                    _unitOfWork.MachinesRepository.UpdateLastSeenDate(physicalAddress, DateTime.Now);
                    IEnumerable<Monitor> monitorsFeature = _unitOfWork.MonitorsRepository.GetFullscreen();
                    // The window is 80 seconds when fewer than three fullscreen monitors exist,
                    // otherwise 40 seconds.
                    var cacheItemPolicy = new CacheItemPolicy()
                    {
                        RemovedCallback = CacheRemovedCallback,
                        SlidingExpiration = monitorsFeature.Count() < 3 ? TimeSpan.FromSeconds(seconds) : TimeSpan.FromSeconds(40.0)
                    };
                    cacheItem = new CacheItem(key, "value");
                    _monitorCacheInstance.Set(cacheItem, cacheItemPolicy);

                    cacheAdded.Add(key);
                }
            }

            // Screens that were already cached add nothing here, so no notification is sent when
            // every screen was known.
            if (cacheAdded.Any())
            {
                OnCacheAdded(cacheAdded);
            }

        }

        /// <summary>
        /// Keys are registered first, so new screens are announced before their images are stored;
        /// screens without an image keep their key but store no image.
        /// </summary>
        public void CacheScreens(ScreenFramesContainer screensInfo)
        {
            SetAll(screensInfo.Screens, screensInfo.MachinePhysicalAddress);
            foreach (var screen in screensInfo.Screens.Where(screen => !string.IsNullOrEmpty(screen.Image)))
            {
                ImageCacheService.Instance.SetImage(screensInfo.MachinePhysicalAddress, screen.ScreenId, screen.ScreenIndex, Convert.FromBase64String(screen.Image));
            }
        }

        /// <summary>
        /// A single-image report always uses screen index 0, and an empty image string is passed on
        /// as null rather than decoded.
        /// </summary>
        public void CacheScreenImage(ClientScreenImage screenImage)
        {
            Set(screenImage.Handler, screenImage.MachinePhysicalAddress);
            ImageCacheService.Instance.SetImage(screenImage.MachinePhysicalAddress, screenImage.Handler, 0,
                string.IsNullOrEmpty(screenImage.Image) ? null : Convert.FromBase64String(screenImage.Image));
        }

        /// <summary>
        /// The image key joins address, screen id and index with underscores, e.g. "addr", "7", 0
        /// gives "addr_7_0".
        /// </summary>
        public byte[] GetScreenImage(string physicalAddress, string screenId, int screenIndex)
        {
            return ImageCacheService.Instance.GetImage($"{physicalAddress}_{screenId}_{screenIndex}");
        }

        public List<Monitor> FilterActiveMonitors(List<Monitor> rawList)
        {
            var monitors = new List<Monitor>();
            for (var i = 0; i < rawList.Count(); i++)
            {
                var key = MonitorKey.CreateFormattedString(rawList[i].MachinePhysicalAddress,
                    rawList[i].MonitorHandler);
                // A prefix match is used, so any cached key beginning with the monitor's key marks
                // it active.
                if (_monitorCacheInstance.Any(y => y.Key.StartsWith(key)))
                {
                    monitors.Add(rawList[i]);
                }
            }
            return monitors;
        }

        public IEnumerable<Machine> FilterActiveMachines(IEnumerable<Machine> rawList)
        {
            lock (_lockObject)
            {
                // A machine counts as active when any cached key begins with its physical address.
                return rawList.Where(x => _monitorCacheInstance.Any(y => y.Key.StartsWith(x.PhysicalAddress)));
            }
        }

        public void DeleteNotActiveMonitors(ScreenFramesContainer screensInfo)
        {
            lock (_lockObject)
            {
                var keyParticles = screensInfo.Screens.Select(screen =>
                    MonitorKey.CreateFormattedString(screensInfo.MachinePhysicalAddress, screen.ScreenId)).ToList();
                // Every cached key of this machine that is not one of its reported screens is
                // removed. Each removal runs CacheRemovedCallback with
                // a reason other than Expired, so listeners get ScreenCacheChanged, not
                // ScreenCacheRemoved.
                var cacheToDelete = _monitorCacheInstance.Select(monitorCache => monitorCache.Key)
                    .Where(cacheKey => ((MonitorKey)cacheKey).MachinePhysicalAddress == screensInfo.MachinePhysicalAddress)
                    .ToList().Except(keyParticles).ToList();
                cacheToDelete.ForEach(x => _monitorCacheInstance.Remove(x));
            }
        }

        public bool IsMachineActive(string physicalAddress)
        {
            lock (_lockObject)
            {
                return _monitorCacheInstance.Any(pair => pair.Key.StartsWith(physicalAddress));
            }
        }

        /// <summary>
        /// Records the machine as seen, merges the users linked to the monitor with those linked to
        /// the machine, removes duplicates, trims each id and sends ScreenCacheChanged to those
        /// groups.
        /// </summary>
        public void OnCacheChanged(string groupName)
        {
            var key = (MonitorKey)groupName;
            _unitOfWork.MachinesRepository.UpdateLastSeenDate(key.MachinePhysicalAddress, DateTime.Now);
            List<string> applicationUsers = _unitOfWork.MonitorsRepository.SelectUsersRelatedToMonitor(key.MachinePhysicalAddress,
                key.MonitorHandler, true).ToList();
            List<string> applicationUsers2 =
                _unitOfWork.MachinesRepository.SelectUsersRelatedToMachine(key.MachinePhysicalAddress, true).ToList();
            applicationUsers.AddRange(applicationUsers2);
            applicationUsers = applicationUsers.Distinct().Select(userId => userId.Trim()).ToList();
            _gatewayHubContext.Clients.Groups(applicationUsers).ScreenCacheChanged();
        }

        /// <summary>
        /// A null or empty list sends nothing; otherwise ids are deduplicated and trimmed before
        /// the awaited broadcast.
        /// </summary>
        public async Task OnCacheChangedNotifyUsers(List<string> applicationUsers)
        {
            if (applicationUsers != null && applicationUsers.Any())
            {
                var distinctElements = applicationUsers.Distinct();
                applicationUsers = distinctElements.Select(userId => userId.Trim()).ToList();

                await _gatewayHubContext.Clients.Groups(applicationUsers).ScreenCacheChanged();
            }
        }

        /// <summary>
        /// Keys with fewer than three underscore-separated parts get "_0" appended, e.g. "a_b" is
        /// stored as "a_b_0"; the last write for a key wins.
        /// </summary>
        public void SetAnonymous(string key, bool isAnonymousAllowed)
        {
            if (key.Split('_').Count() < 3)
            {
                key += "_0";
            }

            if (!string.IsNullOrEmpty(key))
            {
                lock (this._authCache)
                {
                    this._authCache[key] = isAnonymousAllowed;
                }
            }
        }

        /// <summary>
        /// The cache is checked under its lock, but the repository call runs outside it, so two
        /// concurrent misses may both query and both store.
        /// </summary>
        public async Task<bool> IsAnonymousAllowedAsync(string key)
        {
            lock (this._authCache)
            {
                bool cached;
                if (this._authCache.TryGetValue(key, out cached))
                {
                    return cached;
                }
            }

            // The first two underscore-separated parts are passed to the repository, so the key
            // needs at least two parts.
            var arrValue = key.Split('_');
            var isAllowed = await this._unitOfWork.MonitorsRepository.IsAllowedAnonymousHandlerAsync(arrValue[0], arrValue[1]);

            this.SetAnonymous(key, isAllowed);
            return isAllowed;
        }

        /// <summary>
        /// Expiry means the screen stopped reporting and is announced as removed; any other removal
        /// reason is announced as a change.
        /// </summary>
        private void CacheRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            var key = arguments.CacheItem?.Key;
            if (arguments.RemovedReason != CacheEntryRemovedReason.Expired)
            {
                OnCacheChanged(key);
            }
            else
            {
                OnCacheRemoved(key);
            }
        }

        /// <summary>
        /// Recipients are the users linked to the monitor and machine plus all administrators, and
        /// each message carries the key and the monitor record from the repository.
        /// </summary>
        private void OnCacheAdded(IEnumerable<string> groupNames)
        {
            foreach (var groupName in groupNames)
            {
                // Each key is handled in its own try so that a failure for one key does not stop
                // notifications for the rest.
                try
                {
                    var key = (MonitorKey)groupName;
                    var applicationUsers = _unitOfWork.MonitorsRepository.SelectUsersRelatedToMonitorAndMachine(key.MachinePhysicalAddress, key.MonitorHandler, true, true).ToList();
                    var administrators = _unitOfWork.UserRepository
                        .GetUsersByRole(Convert.ToInt32(UserRole.Administrator));
                    applicationUsers.AddRange(administrators);

                    Monitor monitor = _unitOfWork.MonitorsRepository.GetOne(key.MonitorHandler, key.MachinePhysicalAddress);
                    _gatewayHubContext.Clients
                    .Groups(applicationUsers.Distinct().ToList())
                    .ScreenCacheAdded(groupName, monitor);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Sends ScreenCacheRemoved to the linked users and administrators after updating the
        /// machine's last-seen date; any exception is swallowed, so the notification is silently
        /// dropped.
        /// </summary>
        private void OnCacheRemoved(string groupName)
        {
            try
            {
                var key = (MonitorKey)groupName;
                List<string> applicationUsers = _unitOfWork.MonitorsRepository.SelectUsersRelatedToMonitorAndMachine(key.MachinePhysicalAddress,
                    key.MonitorHandler, true, true).ToList();
                _unitOfWork.MachinesRepository.UpdateLastSeenDate(key.MachinePhysicalAddress, DateTime.Now);
                var administrators = _unitOfWork.UserRepository.GetUsersByRole(Convert.ToInt32(UserRole.Administrator));
                applicationUsers.AddRange(administrators);

                _gatewayHubContext.Clients
                    .Groups(applicationUsers.Distinct().ToList())
                    .ScreenCacheRemoved(groupName);

            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
