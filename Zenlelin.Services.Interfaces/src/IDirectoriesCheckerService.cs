/*
 * Offers a Start call and an async path refresh whose two parameters are optional, with
 * isAssignment false and monitorKeys null by default.
 */
using Zenlelin.Domain.Core.Common.MonitorKey;
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces
{
    public interface IDirectoriesCheckerService
    {
        void Start();
        Task UpdatePathsAsync(bool isAssignment = false, MonitorKey[] monitorKeys = null);
    }
}
