using System.Windows.Forms;

using AldeLix.Services.UIworkers;
using AldeLix.Walls.Constants;
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.Services.SpaceWallServices;
using AldeLix.Walls.Services.UsbWallServices;

namespace AldeLix.Walls.Managers
{
	/// <summary>
	/// Holds the services of the detected wall application. Every getter returns null until
	/// SetupWallSettings runs, and also when neither Spacedesk nor OsBase is found.
	/// </summary>
	public static class WallsSettingsManager
	{
		private static string _applicationName = ValueConstants.NoWallApplicationName;

		private static IPresetService _presetService;
		private static IRegistryService _registryService;
		private static IStartWallService _startWallService;
		private static IMonitorAdjustmentService _monitorAdjustmentService;
		private static IScreenIdentifierService _screenIdentifierService;

		public static void SetupWallSettings()
		{
			bool isSpacedeskInstalled = SpacedeskHelper.CheckIsSpaceDeskServiceRunOrExists();
			// Both checks always run, but Spacedesk takes precedence when both are present.
			bool isOsBaseInstalled = OsBaseHelper.CheckIsAppInstalled();

			if (isSpacedeskInstalled)
			{
				PresetReaderWriter.SetPresetFilePath(ValueConstants.SpaceWallProfilesFolder);
				_registryService = new SpaceWallRegistryService();
				_presetService = new SpaceWallPresetService(_registryService);
				// These casts need the Spacedesk services to implement the Spacedesk-specific
				// interfaces, or an InvalidCastException is thrown.
				_startWallService = new StartSpaceWallService((ISpaceWallPresetService)_presetService);
				_screenIdentifierService = new SpaceWallScreenIdentifierService();
				_monitorAdjustmentService = new MonitorAdjustmentService((ISpaceWallRegistryService)_registryService);
				_applicationName = ValueConstants.SpaceWallApplicationName;
				// OnStart runs only after every field above is assigned.
				_startWallService.OnStart();
			}
			else if (isOsBaseInstalled)
			{
				PresetReaderWriter.SetPresetFilePath(ValueConstants.USBWallProfilesFolder);
				// No start or monitor adjustment service is created for the USB wall.
				_registryService = new USBWallRegistryService();
				_presetService = new UsbWallPresetService(_registryService);
				_applicationName = ValueConstants.UsbWallApplicationName;
				_screenIdentifierService = new UsbWallScreenIdentifierService();
			}
			else
			{
				// If Spacedesk and OsBase are not installed
				_applicationName = ValueConstants.NoWallApplicationName;
				_presetService = null;
				_registryService = null;
				_startWallService = null;
				_screenIdentifierService = null;
				_monitorAdjustmentService = null;
			}
		}

		public static IPresetService GetPresetService()
		{
			return _presetService;
		}

		public static IMonitorAdjustmentService GetMonitorAdjustmentService()
		{
			return _monitorAdjustmentService;
		}

		public static IRegistryService GetRegistryService()
		{
			return _registryService;
		}

		public static string GetApplicationName()
		{
			return _applicationName;
		}

		public static IScreenIdentifierService GetScreenIdentifierService()
		{
			return _screenIdentifierService;
		}
	}
}
