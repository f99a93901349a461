/*
 * Relays wall-application messages between machines and users over a SignalR hub context,
 * addressing machine groups by physical address and user groups by user id. Each method first
 * awaits the wall feature check before sending anything. The start method sends the current user's
 * id to the machine group, and the other two methods push to a group named by a user id.
 */
using System.Threading.Tasks;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Interfaces.Walls;
using Microsoft.AspNet.SignalR;

namespace Zenlelin.Services.Business.Walls
{
    public class WallDriversService : IWallDriversService
    {
        private readonly IHubContext _gatewayHubContext;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IValidationService _validationService;

        public WallDriversService(
            IHubContext gatewayHubContext,
            ICurrentUserDataService currentUserDataService,
            IValidationService validationService)
        {
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
            _validationService = validationService;
        }

        public async Task StartWallsApplicationNameRecognitionAsync(string physicalAddress)
        {
            // Both checks run before the hub call, so nothing is sent unless they complete.
            await _validationService.ValidateIsWallFeatureAllowed(false);
            _validationService.ValidateMachineIsActive(physicalAddress);

            // Read only after both checks, just before the id is sent to the machine.
            var userId = _currentUserDataService.UserId.Value;

            // SignalR resolves the client method name at runtime, so a misspelled name here still
            // compiles.
            await _gatewayHubContext.Clients.Group(physicalAddress)
                .RecognizeWallsApplication(userId);
        }

        /// <summary>
        /// Notify the designated user about the currently detected walls application
        /// </summary>
        public async Task NotifyUserWithApplicationNameAsync(string applicationName, string userId)
        {
            await _validationService.ValidateIsWallFeatureAllowed(false);

            await _gatewayHubContext.Clients.Group(userId)
                .SendApplicationNameToFrontend(applicationName);
        }

        /// <summary>
        /// Notify the designated user of whether the OS base service is running or not
        /// </summary>
        public async Task NotifyUserOSBaseStateAsync(string userId, bool isRunning)
        {
            await _validationService.ValidateIsWallFeatureAllowed(false);

            // The flag is forwarded unchanged.
            await _gatewayHubContext.Clients.Group(userId)
                .NotifyOSBaseServiceIsNotRunning(isRunning);
        }
    }
}
