/*
 * Manages wall presets by sending commands over a SignalR hub to machines, users or desktop
 * clients, and by storing and reading presets through the unit of work's repository. Each public
 * method first awaits the wall-feature check. Methods that command a machine also check that the
 * machine is active, then address a hub group named by its physical address. The storage methods
 * map view models to preset entities with AutoMapper, call the repository, and map the results
 * back into view models.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutoMapper;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.PresetViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Services.Enums;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Interfaces.Walls;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;

namespace Zenlelin.Services.Business.Walls
{
    /// <summary>
    /// Service for managing presets
    /// </summary>
    public class PresetsService : IPresetService
    {
        /// <summary>
        /// Hub context used to push commands to clients; its groups are addressed by a machine's
        /// physical address, by a user id, or by the fixed name "Desktop".
        /// </summary>
        private readonly IHubContext _gatewayHubContext;
        private readonly ICurrentUserDataService _currentUserDataService;
        private readonly IUnitOfWork _unitOfWork;
        private readonly IMapper _mapper;
        private readonly IValidationService _validationService;

        /// <summary>
        /// DI constructor
        /// </summary>
        public PresetsService(IHubContext gatewayHubContext, ICurrentUserDataService currentUserDataService, IUnitOfWork unitOfWork, IMapper mapper, IValidationService validationService)
        {
            _gatewayHubContext = gatewayHubContext;
            _currentUserDataService = currentUserDataService;
            _unitOfWork = unitOfWork;
            _mapper = mapper;
            _validationService = validationService;
        }

        /// <summary>
        /// Asks the machine to start creating the screen packages for preset capture.
        /// </summary>
        public async Task StartPresetPackageCreationAsync(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);

            // The current user's id is sent with the command, so the machine side receives who
            // requested the package creation.
            var currentUserId = _currentUserDataService.UserId.Value;

            await _gatewayHubContext.Clients.Group(physicalAddress).StartPresetPackageCreation(currentUserId);
        }

        /// <summary>
        /// Refreshes preset packages
        /// </summary>
        public async Task RefreshPresetAsync(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);

            var currentUserId = _currentUserDataService.UserId.Value;

            // Refresh is sent first, then the snapshot interval is switched to the preset trigger,
            // sent as the enum's integer value in text form.
            await _gatewayHubContext.Clients.Group(physicalAddress).RefreshPreset(currentUserId);
            await _gatewayHubContext.Clients.Group(physicalAddress).SetTemporarySnapshotInterval(((int)SnapshotIntervalTrigger.Preset).ToString());
        }

        /// <summary>
        /// Notifies the user that a preset has been created and what it's contents are
        /// </summary>
        public async Task NotifyUserWithPresetAsync(string userId, PresetViewModel preset)
        {
            // There is no machine-active check here because the target is a group named by a user
            // id, not a machine.
            await _validationService.ValidateIsWallFeatureAllowed();

            await _gatewayHubContext.Clients.Group(userId).NotifyUserWithPreset(preset);
        }

        /// <summary>
        /// Applies a preset to a machine group
        /// </summary>
        public async Task ApplyPresetAsync(string physicalAddress, PresetViewModel preset)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            _validationService.ValidateMachineIsActive(physicalAddress);

            // Screen identification is turned off on the machine and on the "Desktop" group before
            // the preset is sent, so that both steps come before the apply command.
            await _gatewayHubContext.Clients.Group(physicalAddress).TurnOffScreensIdentification();
            await _gatewayHubContext.Clients.Group("Desktop").DisableIdentifyScreens();

            // The preset is serialized to JSON once, and that string is what the machine receives
            // rather than the view model object.
            var presetJson = JsonConvert.SerializeObject(preset);
            var currentUserId = _currentUserDataService.UserId.Value;

            for (int i = 0; i < 1; i++)
            {
                await _gatewayHubContext.Clients.Group(physicalAddress).ApplyPresetOnMachine(presetJson, currentUserId, i);
            }

            // As in RefreshPresetAsync, the snapshot interval is switched to the preset trigger
            // after the apply command has been sent.
            await _gatewayHubContext.Clients.Group(physicalAddress).SetTemporarySnapshotInterval(((int)SnapshotIntervalTrigger.Preset).ToString());
        }

        /// <summary>
        /// Creates a preset
        /// </summary>
        public async Task<PresetViewModel> CreatePresetAsync(CreatePresetViewModel createPresetViewModel)
        {
            await _validationService.ValidateIsWallFeatureAllowed();

            // create preset
            var preset = _mapper.Map<Domain.Core.Entities.WallEntities.Preset>(createPresetViewModel);
            // The entity returned by the repository, not the input entity, is mapped back, so the
            // caller gets whatever the repository returns after creation.
            var createdPreset = await _unitOfWork.PresetRepository.CreatePresetAsync(preset);
            return _mapper.Map<PresetViewModel>(createdPreset);
        }

        /// <summary>
        /// Creates a batch of presets
        /// </summary>
        /// <param name="createPresetViewModels"></param>
        /// <returns></returns>
        public async Task<IEnumerable<PresetViewModel>> CreatePresetsAsync(IEnumerable<CreatePresetViewModel> createPresetViewModels)
        {
            await _validationService.ValidateIsWallFeatureAllowed();

            // create presets
            var presets = _mapper.Map<IEnumerable<Domain.Core.Entities.WallEntities.Preset>>(createPresetViewModels);

            var createdPresetViewModels = new List<PresetViewModel>();
            // Presets are created one at a time, each awaited before the next, so the returned
            // list keeps the input order; empty input gives an empty list.
            foreach (var preset in presets)
            {
                var createdPreset = await _unitOfWork.PresetRepository.CreatePresetAsync(preset);

                var createdPresetViewModel = _mapper.Map<PresetViewModel>(createdPreset);
                createdPresetViewModels.Add(createdPresetViewModel);
            }

            return createdPresetViewModels;
        }

        /// <summary>
        /// Retrieves a specific preset by it's id
        /// </summary>
        public async Task<PresetViewModel> GetPresetById(int id)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            // The repository result is passed straight to the mapper with no existence check in
            // this method.
            var preset = await _unitOfWork.PresetRepository.GetPresetByIdAsync(id);
            return _mapper.Map<PresetViewModel>(preset);
        }

        /// <summary>
        /// Retrieves the presets of a machine (machine sequence <see cref="Domain.Core.Entities.WallEntities.MachineLayout.Sequence"/>)
        /// </summary>
        public async Task<IEnumerable<PresetViewModel>> GetPresetsByMachine(string physicalAddress)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            // The physical address is handed to the repository unchanged; unlike the command
            // methods, this path has no machine-active check.
            var presets = await _unitOfWork.PresetRepository.GetPresetsByMachineAsync(physicalAddress);
            return _mapper.Map<IEnumerable<PresetViewModel>>(presets);
        }

        /// <summary>
        /// Removes a preset based on its Id
        /// </summary>
        public async Task DeletePresetByIdAsync(int id)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            // Only the feature check is applied before deletion; the id is passed to the
            // repository as given.
            await _unitOfWork.PresetRepository.DeletePresetByIdAsync(id);
        }

        /// <summary>
        /// Updates the title of a preset
        /// </summary>
        public async Task UpdatePresetTitleAsync(int id, string title)
        {
            await _validationService.ValidateIsWallFeatureAllowed();
            // The title is passed to the repository unchanged, with no validation of its content
            // in this method.
            await _unitOfWork.PresetRepository.UpdatePresetTitleAsync(id, title);
        }
    }
}
