/*
 * Declares starting application name recognition on a machine and notifying a user id of that name
 * or of OSBase running state.
 */
using System.Threading.Tasks;

namespace Zenlelin.Services.Interfaces.Walls
{
    public interface IWallDriversService
    {
        Task StartWallsApplicationNameRecognitionAsync(string physicalAddress);
        Task NotifyUserWithApplicationNameAsync(string applicationName, string userId);
        Task NotifyUserOSBaseStateAsync(string userId, bool isRunning);
    }
}
