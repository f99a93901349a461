using Zenlelin.Domain.Core.RealtimeInteraction.ReceivedDataModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zenlelin.Domain.Core.Entities;

namespace Zenlelin.Services.Interfaces
{
    /// <summary>
    /// Keeps track of active monitors and machines, keyed by physical address.
    /// </summary>
    public interface IMonitorCache
    {
        int GetMonitorKeysCount();
        List<string> GetAllMonitorKeys();
        /// <summary>
        /// Changes how the cache behaves for one machine by an int interval.
        /// </summary>
        void ChangeCachePolicy(int interval, string physicalAddress);
        void Set(string id, string physicalAddress);
        void SetAll(List<ClientScreen> monitors, string physicalAddress);
        /// <summary>
        /// Gets the raw list and returns only the monitors the cache counts as active.
        /// </summary>
        List<Monitor> FilterActiveMonitors(List<Monitor> rawList);
        IEnumerable<Machine> FilterActiveMachines(IEnumerable<Machine> rawList);
        void DeleteNotActiveMonitors(ScreenFramesContainer screensInfo);
        bool IsMachineActive(string physicalAddress);
        void OnCacheChanged(string groupName);
        Task OnCacheChangedNotifyUsers(List<string> applicationUsers);
        /// <summary>
        /// Anonymous access is stored per key; reading it back is async while setting it is not.
        /// </summary>
        void SetAnonymous(string key, bool isAnonymousAllowed);
        Task<bool> IsAnonymousAllowedAsync(string key);
    
        /// <summary>
        /// Takes the screens an agent reports (ImageCache/Post): marks them online and keeps each
        /// screen's snapshot.
        /// </summary>
        void CacheScreens(ScreenFramesContainer screensInfo);
        /// <summary>Keeps one snapshot an agent sends (ImageCache/PostImage).</summary>
        void CacheScreenImage(ClientScreenImage screenImage);
        /// <summary>The last snapshot of a screen as JPEG bytes; null when none was sent.</summary>
        byte[] GetScreenImage(string physicalAddress, string screenId, int screenIndex);
    }
}
