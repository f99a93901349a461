/*
 * Applies a MonitorAdjustment to one monitor: each public property other than MonitorHandler is
 * written to the registry through the registry service, then copied by name onto the matching
 * monitor of the last saved preset. The preset is read once before the loop, changed in memory for
 * each property, and written back once after the loop. A cancellation thrown mid-loop therefore
 * leaves the registry values already set, while the preset file keeps its old contents.
 */
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Interfaces;
using Zenlelin.Common.Domain.Models.WallsModels;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace AldeLix.Walls.Services.SpaceWallServices
{
    public class MonitorAdjustmentService : IMonitorAdjustmentService
    {
        private readonly ISpaceWallRegistryService _registryService;

        public MonitorAdjustmentService(ISpaceWallRegistryService registryService)
        {
            _registryService = registryService;
        }

        public async Task ApplyMonitorAdjustmentAsync(MonitorAdjustment monitorAdjustment, CancellationToken cancellationToken)
        {
            // Reflection picks up every public property of the runtime type; MonitorHandler is
            // left out because its value is passed as the monitor id instead.
            var propertiesToApply = monitorAdjustment
                .GetType()
                .GetProperties()
                .Where(p => p.Name != nameof(monitorAdjustment.MonitorHandler));

            var lastPreset = PresetReaderWriter.ReadLastPreset();

            foreach (var propertyInfo in propertiesToApply)
            {
                cancellationToken.ThrowIfCancellationRequested();

                await ApplyAdjustmentAsync(lastPreset, monitorAdjustment.MonitorHandler, propertyInfo.Name, propertyInfo.GetValue(monitorAdjustment));
            }

            PresetReaderWriter.WriteLastPreset(lastPreset);
        }

        private async Task ApplyAdjustmentAsync(Preset preset, string monitorId, string adjustmentName, object adjustment)
        {
            // The property name serves as the registry value name, and the boxed property value is
            // handed over as it is.
            _registryService.SetDwordToMonitor(monitorId, adjustmentName, adjustment);

            await SavePropertyToPresetAsync(preset, monitorId, adjustmentName, adjustment);

        }

        private async Task SavePropertyToPresetAsync(Preset preset, string monitorId,
            string adjustmentName, object adjustment)
        {
            // The preset monitor is looked up by the same handler string that addressed the
            // registry.
            var monitor = preset.GetMonitorByMonitorHandler(monitorId);

            await SavePropertyByPropertyNameAsync(monitor, adjustmentName, adjustment);
        }

        private async Task SavePropertyByPropertyNameAsync(object obj, string propertyName, object value)
        {
            // A property the monitor type lacks, or cannot write, is skipped silently, so a
            // registry value can be set with no matching preset field updated.
            await Task.Run(() =>
            {
                var property = obj.GetType()
                    .GetProperty(propertyName,
                        BindingFlags.Public |
                        BindingFlags.Instance);

                if (property != null && property.CanWrite)
                {
                    property.SetValue(obj, value);
                }
            });
        }
    }
}
