/*
 * Relays wall display commands to a machine over SignalR. Each public method awaits the
 * wall-feature check, checks that the machine with the given physical address is active, maps the
 * incoming view model to a domain entity with AutoMapper, and pushes the entity to the hub group
 * named by that physical address. The service holds no state beyond its injected dependencies,
 * which both methods share.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Zenlelin.Domain.Core.Entities.WallEntities;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallMonitorViewModels;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.WallViewModels;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Interfaces.Walls;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Zenlelin.Services.Business.Walls
{
    public class SpaceWallManagementService : ISpaceWallManagementService
    {
        private readonly IMapper _mapper;
        private readonly IHubContext _gatewayHubContext;
        private readonly IValidationService _validationService;
        private readonly ICurrentUserDataService _currentUserDataService;

        public SpaceWallManagementService(
            IMapper mapper,
            IHubContext gatewayHubContext,
            IValidationService validationService,
            ICurrentUserDataService currentUserDataService)
        {
            _mapper = mapper;
            _gatewayHubContext = gatewayHubContext;
            _validationService = validationService;
            _currentUserDataService = currentUserDataService;
        }

        public async Task AdjustMonitorAsync(string physicalAddress, MonitorAdjustmentViewModel monitorAdjustmentViewModel)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);

            var monitorAdjustment = _mapper.Map<MonitorAdjustment>(monitorAdjustmentViewModel);

            // Clients.Group returns a dynamic proxy, so the client method name
            // ApplyMonitorAdjustment is bound only at runtime, and every connection joined to the
            // group named by the physical address receives the mapped adjustment.
            await _gatewayHubContext.Clients.Group(physicalAddress).ApplyMonitorAdjustment(monitorAdjustment);
        }

        public async Task CalibrateWallAsync(string physicalAddress, WallCalibrationViewModel wallCalibrationViewModel)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);

            var wallClient = _mapper.Map<Wall>(wallCalibrationViewModel);

            // The same dynamic dispatch applies here: clients in the group must handle a method
            // named CalibrateWall.
            await _gatewayHubContext.Clients.Group(physicalAddress).CalibrateWall(wallClient);
        }
    }
}
