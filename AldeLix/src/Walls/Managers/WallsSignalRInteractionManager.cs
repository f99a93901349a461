using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using log4net;

using Microsoft.Win32;

using AldeLix.Constants;
using AldeLix.Helpers;
using AldeLix.Services.Auth;
using AldeLix.Services.Singletones;
using AldeLix.Services.Singletones.SettingsService;
using AldeLix.Services.UIworkers;
using AldeLix.Walls.Constants;
using AldeLix.Walls.Helpers;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.Services.SpaceWallServices;
using AldeLix.Walls.Services.UsbWallServices;

using Zenlelin.Common.Domain.Models.WallsModels;
using Zenlelin.Domain.Core.Constants.Common;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.RealtimeInteraction.Notifications;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels;

using Newtonsoft.Json;

using Formatting = Newtonsoft.Json.Formatting;

namespace AldeLix.Walls.Managers
{
	/// <summary>
	/// Handlers with a catch-all show, log and report their own failures instead of rethrowing.
	/// </summary>
	public static class WallsSignalRInteractionManager
	{
		private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Source for the newest ApplyMonitorAdjustmentAsync call; null when no call is in
		/// progress.
		/// </summary>
		private static CancellationTokenSource _cancellationTokenSource;
		public static async Task RecognizeWallsApplicationAsync(string userId)
		{
			try
			{
				// Setup runs again on every recognition, replacing the services the other handlers
				// fetch.
				WallsSettingsManager.SetupWallSettings();

				string applicationName = WallsSettingsManager.GetApplicationName();
				await WallsServerInteractionManager.SendWallsApplicationNameAsync(userId, applicationName);
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.GettingDriverOnMachineError,
					ReportErrorMessages.GettingDriverOnMachine);
			}
		}

		public static async Task StartPresetPackageCreationAsync(string userId)
		{
			try
			{
				IPresetService presetService = WallsSettingsManager.GetPresetService();
				// With no wall application the preset service is null; the NullReferenceException
				// thrown inside the task is reported like any other failure.
				Preset preset = await Task.Run(() => presetService.GetCurrentPreset());

				await WallsServerInteractionManager.SendCurrentPresetAsync(userId, preset);
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.GettingCurrentPresetError,
					ReportErrorMessages.GettingCurrentPreset);
			}
		}

		public static async Task RefreshPresetAsync(string userId)
		{
			try
			{
				IPresetService presetService = WallsSettingsManager.GetPresetService();
				// Monitor activity is refreshed before the preset is read; services of other types
				// skip the refresh.
				if (presetService is ISpaceWallPresetService spaceWallPresetService)
				{
					spaceWallPresetService.UpdateActivityStatusOfMonitors();
				}
				else if (presetService is IUSBWallPresetService wallPresetService)
				{
					wallPresetService.UpdateActivityStatusOfMonitors();
				}

				Preset preset = await Task.Run(() => presetService.GetCurrentPreset());

				await WallsServerInteractionManager.SendCurrentPresetAsync(userId, preset);
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.RefreshingPresetError,
					ReportErrorMessages.RefreshingCurrentPreset);
			}
		}

		/// <summary>
		/// Only the first call (callCount 0) sends the success notice or reports an error; later
		/// calls apply silently. No notice is sent when the preset was not updated.
		/// </summary>
		public static async Task ApplyPresetAsync(string presetJson, string userId, int callCount)
		{
			try
			{
				Preset preset = JsonConvert.DeserializeObject<Preset>(presetJson);

				IPresetService presetService = WallsSettingsManager.GetPresetService();
				presetService.ApplyPreset(preset);

				if (preset.IsUpdated)
				{
					string message = GetNotificationMessageAboutMachine(NotificationMessageConstants.SuccessfulApply);

					if (callCount == 0)
						await WallsServerInteractionManager.SendNotificationAsync(userId, message);
				}
			}
			catch (Exception exception)
			{
				if (callCount == 0)
				{
					await ShowErrorNotificationAsync(
						exception,
						TrayIconNotificationConstants.ApplyingPresetError,
						ReportErrorMessages.ApplyingCurrentPreset);
				}
			}
		}

		private static string GetNotificationMessageAboutMachine(string templateMessage)
		{
			// The template's {0} takes the configured location name, so "Applied on {0}" with
			// "Lobby" becomes "Applied on Lobby".
			string name = SettingsService.Instance.Config.LocationName;
			string message = string.Format(templateMessage, name);

			return message;
		}

		public static async Task ApplyMonitorAdjustmentAsync(MonitorAdjustment monitorAdjustment)
		{
			Exception exception = default(Exception);
			IMonitorAdjustmentService monitorAdjustmentService = WallsSettingsManager.GetMonitorAdjustmentService();

			// Make sure any currently running operation is canceled before starting a new one
			if (_cancellationTokenSource != null)
				_cancellationTokenSource.Cancel();

			// Immediately create new token source
			CancellationTokenSource newCancellationTokenSource = new CancellationTokenSource();
			_cancellationTokenSource = newCancellationTokenSource;
			try
			{
				int errorCatcherId = 0;
				try
				{
					await monitorAdjustmentService.ApplyMonitorAdjustmentAsync(monitorAdjustment, _cancellationTokenSource.Token);
				}
				catch (OperationCanceledException)
				{
					_logger.Info($"{nameof(ApplyMonitorAdjustmentAsync)} method called more, than once. Continuing... Running only last call of the method.");
				}
				catch (Exception ex)
				{
					exception = ex;
					errorCatcherId = 1;
				}

				if (errorCatcherId == 1)
				{
					await ShowErrorNotificationAsync(
						exception,
						TrayIconNotificationConstants.AdjustingMonitorError,
						ReportErrorMessages.AdjustingMonitor);
				}
			}
			finally
			{
				// Clear the field only if it still holds this call's source, so a newer call's
				// source is not dropped.
				if (_cancellationTokenSource == newCancellationTokenSource)
				{
					_cancellationTokenSource = null;
				}
			}
		}

		public static async Task CalibrateWallAsync(Wall wall)
		{
			try
			{
				ISpaceWallRegistryService registryService = WallsSettingsManager.GetRegistryService() as ISpaceWallRegistryService;
				// SaveMonitorGroups takes a list, so the single wall is wrapped.
				List<Wall> monitorsGroup = new List<Wall>(1) { wall };

				// Nothing happens when the wall has no monitors or the registry service is not the
				// Spacedesk one.
				if (wall.Monitors.Any() && registryService != null)
				{
					registryService.SaveMonitorGroups(monitorsGroup);
					CalibrationHelper.SetBackgroundImage(wall.IsCalibrated, wall.WallIndex, false);
				}
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.WallCalibrationError,
					ReportErrorMessages.WallCalibration);
			}
		}

		public static async Task TurnOnScreenIdentificationAsync()
		{
			try
			{
				IScreenIdentifierService screenIdentifierService = WallsSettingsManager.GetScreenIdentifierService();
				// A null service here throws and is reported; turning identification off skips a
				// null service silently.
				await Task.Run(() => screenIdentifierService.TurnOnIdentifyScreens());
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.TurningOnIdentifyScreensError,
					ReportErrorMessages.TurningOnIdentifyScreens);
			}
		}

		public static async Task TurnOffScreenIdentificationAsync()
		{
			try
			{
				IScreenIdentifierService screenIdentifierService = WallsSettingsManager.GetScreenIdentifierService();
				await Task.Run(() =>
					screenIdentifierService?.TurnOffIdentifyScreens());
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.TurningOffIdentifyScreensError,
					ReportErrorMessages.TurningOffIdentifyScreens);
			}
		}
		public static async Task RestartDesktopClientWithAdminRightsAsync(string userId)
		{
			try
			{
				bool isRestarted = ClientControlManager.RestartDesktopClientWithAdminRights(userId);
				if (!isRestarted)
				{
					await WallsServerInteractionManager.SendIsClientWasRestartedAsync(userId, false);
				}
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.RestartingDesktopClientError,
					ReportErrorMessages.RestartingDesktopClient);
			}
		}

		public static async Task CheckIfClientIsRunningAsAdminAsync(string userId)
		{
			try
			{
				bool isAdmin = ClientControlManager.IsCurrentUserAdmin();

				await WallsServerInteractionManager.SendIsCurrentApplicationIsRunningAsAdminAsync(userId, isAdmin);
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.CheckingDesktopClientRightsError,
					ReportErrorMessages.CheckingDesktopClientRights);
			}
		}

		public static async Task ResetAsync(string userId)
		{
			try
			{
				IPresetService presetService = WallsSettingsManager.GetPresetService();
				await presetService?.SetAdjustedMonitorsAsExtended();

				string message = GetNotificationMessageAboutMachine(NotificationMessageConstants.SuccessfulReset);
				await WallsServerInteractionManager.SendNotificationAsync(userId, message);
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.ResettingMonitorsError,
					ReportErrorMessages.ResettingMonitors);
			}
		}

		public static async Task CheckIfClientIsAbleForUsageAsync(string userId)
		{
			try
			{
				bool isContentRunning = DraroLio.ScreenManager.ScreenManager.CheckIsPlaylistsRunning();

				await WallsServerInteractionManager.SendIsCurrentApplicationReadyForUsageAsync(userId, isContentRunning);
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.CheckingDesktopClientIsReadyToUseageError,
					ReportErrorMessages.CheckingDesktopClientReadyToUsage);
			}
		}

		public static async Task StopAllContentAsync()
		{
			try
			{
				DraroLio.ScreenManager.ScreenManager.StopAllContent();
			}
			catch (Exception exception)
			{
				await ShowErrorNotificationAsync(
					exception,
					TrayIconNotificationConstants.CheckingDesktopClientIsReadyToUseageError,
					ReportErrorMessages.CheckingDesktopClientReadyToUsage);
			}
		}
		/// <summary>
		/// webMessage is a format template whose {0} receives the exception message; the same text
		/// goes to the log and to the server as a ClientError.
		/// </summary>
		private static async Task ShowErrorNotificationAsync(Exception exception, string trayIconTitle, string webMessage)
		{
			TrayIconService.Instance.ShowNotification(
				trayIconTitle,
				exception.Message,
				5,
				ToolTipIcon.Error);

			string errorMessage = string.Format(webMessage, exception.Message);
			_logger.Error(errorMessage, exception);

			await ServerInteractionProvider.ReportErrorAsync(errorMessage, null, exception, ErrorType.ClientError);
		}

		public static async void GenerateOSBaseLicenseValues(string machineAddress, string userId)
		{
			bool isOsBaseRunning = OsBaseHelper.IsOSBaseRunning();
			// The OSBase state is always sent first; nothing else runs when OSBase is not running.
			await WallsServerInteractionManager.SendNotificationOSBaseStateAsync(userId, isOsBaseRunning);
			if (!isOsBaseRunning)
				return;

			Process myProcess = new Process
			{
				StartInfo =
				{
					FileName = "GetDeviceList.exe",
					UseShellExecute = false,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				}
			};
			myProcess.Start();

			myProcess.WaitForExit();
			string result = myProcess.StandardOutput.ReadToEnd();
			// Each non-empty output line becomes one key, e.g. "A\r\nB\r\n\r\n" gives ["A", "B"].
			var lines = result.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

			string serializedPackage = JsonConvert.SerializeObject(
				new GenerateOSBaseLicenseFileViewModel
				{
					Keys = lines,
					FileName = string.Format(DesktopConstants.OSBaseLicenseFileName, machineAddress)
				});

			string packageName = DesktopConstants.OSBaseLicensePackageName;
			string remoteUrl = WallsServerInteractionManager.ServerUrl + "/api/licenses/generate-osbase-license-keys-file";
			await WallsServerInteractionManager.SendPackageToServerAsync(serializedPackage, remoteUrl, packageName);
		}

		public static async void ActivateOSBaseLicense(string fileName, string userId)
		{
			try
			{
				bool isOsBaseRunning = OsBaseHelper.IsOSBaseRunning();
				await WallsServerInteractionManager.SendNotificationOSBaseStateAsync(userId, isOsBaseRunning);
				if (!isOsBaseRunning)
				{
					return;
				}
				string file = ServerInteractionProvider.DownloadOSBaseLicenseFile(fileName);
				if (file == null)
				{
					throw new ArgumentNullException(nameof(file), ExceptionMessagesDesktopConstants.PathToFileWithRegistryValuesNull);
				}
				RegistryKey localRegKey;
				// The view follows the OS bitness, so a 32-bit process on 64-bit Windows writes to
				// the 64-bit view rather than the redirected WOW6432Node one.
				if (Environment.Is64BitOperatingSystem)
				{
					localRegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				}
				else
				{
					localRegKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
				}
				string currentKey = string.Empty;
				var lines = File.ReadLines(file).Where(line => !string.IsNullOrWhiteSpace(line)).Select(line => line.Trim()).ToList();
				foreach (var line in lines)
				{
					// A bracketed header selects the key for the lines that follow: the
					// HKEY_LOCAL_MACHINE prefix and the brackets are removed, leaving a path
					// relative to LocalMachine.
					if (line.StartsWith(GeneralConstants.OpenSquareBracketStringEntry))
					{
						string lineWithoutBaseAndLastKey = line.Replace(
							RegistryConstants.HkeyLocalMachineEntry + RegistryConstants.BackSlashSplitter,
							string.Empty);
						currentKey = lineWithoutBaseAndLastKey.Substring(
							OSBaseLicenseContants.LicenseFileFirstIndexToRemoveSquareBrackets,
							lineWithoutBaseAndLastKey.Length - OSBaseLicenseContants.LicenseFileSecondIndexToRemoveSquareBrackets);
					}
					else if (!string.IsNullOrEmpty(currentKey))
					{
						// Quotes are stripped and the line split on the equality symbol; a line
						// whose part count differs from LicenseLineValuesCount, such as a value
						// containing that symbol, is skipped.
						var data = line.Replace(GeneralConstants.QuotesStringEntry, string.Empty).Split(GeneralConstants.EqualitySymbol);
						if (data.Length == OSBaseLicenseContants.LicenseLineValuesCount)
						{
							string licKey = data[OSBaseLicenseContants.LicenseFileRegistryEntryNameIndex];
							string licValue = data[OSBaseLicenseContants.LicenseFileRegistryEntryValueIndex];

							// CreateSubKey opens the key when it already exists, so existing
							// values are overwritten; every value is stored as a string.
							var finalKey = localRegKey.CreateSubKey(currentKey, true);
							using (finalKey)
							{
								finalKey.SetValue(licKey, licValue);
							}
						}
					}
				}
				WindowsServiceHelper.RestartService("ddmgr");
			}
			catch (ArgumentNullException exception)
			{
				_logger.Error(exception.Message);
			}
			catch (Exception exception)
			{
				_logger.Error(exception.Message);
			}
		}
	}
}
