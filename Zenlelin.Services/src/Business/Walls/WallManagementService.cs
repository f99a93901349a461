/*
 * Relays wall-control commands and their answers between callers and desktop clients through a
 * SignalR hub context, addressing clients by group name. Each method first awaits the wall-feature
 * check. Commands aimed at a machine also check that the machine is active, then call a client
 * method on the group named by its physical address. Some of these commands carry the current
 * user's id, and the Notify methods send answers to a group named by a user id.
 */
using System.Threading.Tasks;

using log4net;

using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Enums;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Interfaces.Walls;

using Microsoft.AspNet.SignalR;

namespace Zenlelin.Services.Business.Walls
{
    public class WallManagementService : IWallManagementService
    {
        /// <summary>
        /// Used only to send to groups; a group name is either a machine's physical address or a
        /// user id string.
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IValidationService _validationService;
        private readonly ILog _logger;
        private readonly IUnitOfWork _unitOfWork;

        public WallManagementService(IHubContext gatewayHubContext, ICurrentUserDataService currentUserDataService, IValidationService validationService, ILog logger, IUnitOfWork unitOfWork)
        {
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
            _validationService = validationService;
            _logger = logger;
            _unitOfWork = unitOfWork;
        }
        
        public async Task TurnOnScreensIdentificationAsync(string physicalAddress)
        {
            // The feature check is awaited before the machine check and the send, so a check that
            // throws stops the command before any client receives it.
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);

            // Clients.Group returns a dynamic proxy, so the method name is bound only at run time
            // and must match a handler the client registers; a misspelled name still compiles.
            await _gatewayHubContext.Clients.Group(physicalAddress).TurnOnScreensIdentification();
        }

        public async Task TurnOffScreensIdentificationAsync(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);

            await _gatewayHubContext.Clients.Group(physicalAddress).TurnOffScreensIdentification();
        }

        public async Task RestartClientWithAdministratorRightsAsync(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);
            // Reading Value assumes a current user id is present at this point.
            var userId = _currentUserDataService.UserId.Value;

            // The user id travels with the command, matching the user-id groups that the Notify
            // methods send to.
            await _gatewayHubContext.Clients.Group(physicalAddress).RestartWithAdminRights(userId);
        }

        /// <summary>
        /// No machine-active check here, because the target is a user's group rather than a
        /// machine.
        /// </summary>
        public async Task NotifyUserIsRunningAsAdminAsync(string userId, bool isRunningAsAdmin)
        {
            await _validationService.ValidateIsWallFeatureAllowed();

            await _gatewayHubContext.Clients.Group(userId).NotifyIsClientRunningAsAdmin(isRunningAsAdmin);
        }

        public async Task StartDesktopClientRightsRecognitionAsync(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);
            var userId = _currentUserDataService.UserId.Value;

            await _gatewayHubContext.Clients.Group(physicalAddress).CheckIfClientIsRunningAsAdmin(userId);
        }

        public async Task StartDesktopClientReadyForUsageValidationAsync(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);
            var userId = _currentUserDataService.UserId.Value;

            await _gatewayHubContext.Clients.Group(physicalAddress).CheckIfClientIsAbleForUsage(userId);
        }

        public async Task NotifyUserIsClientRestartedAsync(string userId, bool isRestarted)
        {
            await _validationService.ValidateIsWallFeatureAllowed();

            await _gatewayHubContext.Clients.Group(userId).NotifyIsClientRestarted(isRestarted);
        }

        public async Task NotifyUserIsClientReadyToUsageAsync(string userId, bool isContentRunning)
        {
            await _validationService.ValidateIsWallFeatureAllowed();

            await _gatewayHubContext.Clients.Group(userId).NotifyIsClientReadyToUsage(isContentRunning);
        }

        public async Task ResetAsync(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);
            var userId = _currentUserDataService.UserId.Value;

            // Both sends go to the same group and are awaited in order, so Reset is dispatched
            // before the interval change.
            await _gatewayHubContext.Clients.Group(physicalAddress).Reset(userId);
            // An enum's GetHashCode yields its underlying integer value, so this sends that number
            // as text; a Preset value of 2 would be sent as "2".
            await _gatewayHubContext.Clients.Group(physicalAddress).SetTemporarySnapshotInterval(SnapshotIntervalTrigger.Preset.GetHashCode().ToString());
        }
    }
}
