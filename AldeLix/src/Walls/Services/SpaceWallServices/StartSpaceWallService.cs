/*
 * Prepares the video wall at start: it makes sure the main registry subkeys and the connection
 * delay values exist, and restarts the service named by SpacedeskServiceName if the display
 * settings flag is unset. It then starts a background loop that re-enables the video wall whenever
 * the registry key checked by IsSpacedeskRegistryKeyExist is missing. Finally it refreshes the
 * monitors' activity status through the preset service.
 */
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Interfaces;
using static AldeLix.Walls.Constants.ValueConstants;
using System.Threading.Tasks;
using System.Threading;

namespace AldeLix.Walls.Services.SpaceWallServices
{
    public class StartSpaceWallService : IStartWallService
    {
        private readonly ISpaceWallPresetService _spaceWallPresetService;

        public StartSpaceWallService(ISpaceWallPresetService spaceWallPresetService)
        {
            _spaceWallPresetService = spaceWallPresetService;
        }

        public void OnStart()
        {
            SpaceWallRegistryService.CreateMainSubKeys();
            SpaceWallRegistryService.SetConnectionCloseDelay();
            SpaceWallRegistryService.SetConnectionLossDelayMs();

            RestartSpacedeskIfDisplaySettingsCleared();
            StartPeriodicallyEnablingVideoWall();

            _spaceWallPresetService.UpdateActivityStatusOfMonitors();
        }

        private void StartPeriodicallyEnablingVideoWall()
        {
            // The loop has no exit and runs on a pool thread for the life of the process; every
            // DelayBetweenEnablingVideoWall it checks the key, and when the key is missing it sets
            // the flag again and deletes the last preset.
            Task.Run(() => {

                while (true)
                {
                    Thread.Sleep(DelayBetweenEnablingVideoWall);

                    if (!SpaceWallRegistryService.IsSpacedeskRegistryKeyExist())
                    {
                        SpaceWallRegistryService.IsVideoWallEnabled = true;                               
                        PresetReaderWriter.DeleteLastPreset();
                    }
                }

            });
        }

        public void RestartSpacedeskIfDisplaySettingsCleared()
        {
            // The registry setup is repeated here before the restart, and setting the flag means a
            // later call made while it is still set skips this branch.
            if (!SpaceWallRegistryService.IsDisplaySettingsSet)
            {   
                PresetReaderWriter.DeleteLastPreset();

                SpaceWallRegistryService.CreateMainSubKeys();
                SpaceWallRegistryService.SetConnectionCloseDelay();
                SpaceWallRegistryService.SetConnectionLossDelayMs();

                SpaceWallRegistryService.IsDisplaySettingsSet = true;
                WindowsServiceHelper.RestartService(SpacedeskServiceName);
            }
        }
    }
}
