/*
 * Relays license-key requests between the signed-in web user and devices over SignalR hub groups,
 * where each device's group is named by its physical address, and keeps license files in the
 * OSBase folder. Keys sent back by a device are written one per line to a file. The web group is
 * then told the file name, and it can read the file back as a stream. Activation first stops
 * screen identification and content, then saves the single uploaded file and tells the device its
 * name together with the current user id.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using log4net;
using Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels;
using Zenlelin.Services.Constants;
using Zenlelin.Services.Helpers;
using Zenlelin.Services.Interfaces;
using Zenlelin.Services.Interfaces.Walls;
using Microsoft.AspNet.SignalR;
using GenerateOSBaseLicenseFileViewModel =
	Zenlelin.Domain.Core.ViewModels.WallsViewModels.OSBaseViewModels.GenerateOSBaseLicenseFileViewModel;

namespace Zenlelin.Services.Business.Walls
{
	public class OSBaseLicenseService : IOSBaseLicenseService
	{
		private readonly IHubContext _gatewayHubContext;
		private readonly ILog _logger;
		private readonly ICurrentUserDataService _currentUserDataService;

		public OSBaseLicenseService(
			IHubContext gatewayHubContext, ILog logger,
			ICurrentUserDataService currentUserDataService)
		{
			_gatewayHubContext = gatewayHubContext;
			_logger = logger;
			_currentUserDataService = currentUserDataService;
		}

		public async Task GenerateOsBaseKeysAsync(string physicalAddress)
		{
			var userId = _currentUserDataService.UserId.Value;
			// Clients calls are dynamic, so the method name is bound at runtime and the result is
			// awaited as the send task.
			dynamic generatePtvSensorKeysTask =
				_gatewayHubContext.Clients.Group(physicalAddress)
					.GenerateOSBaseLicenseFile(physicalAddress, userId);

			await generatePtvSensorKeysTask;
		}

		public async Task<string> GenerateOsBaseLicenseFileAsync(
			GenerateOSBaseLicenseFileViewModel generateOsBaseLicenseFileViewModel)
		{
			Directory.CreateDirectory(
				Path.Combine(PathHelper.GetPathToFilesFolder(), StringConstants.OSBaseFolderName));
			// Strips any directory part, so "a/b/keys.txt" becomes "keys.txt", and the returned
			// name is what later download calls use.
			string fileName = Path.GetFileName(generateOsBaseLicenseFileViewModel.FileName);
			string path = Path.Combine(PathHelper.GetPathToOSBaseFolder(), fileName);
			// FileMode.Create replaces an existing file with the same name instead of appending to
			// it.
			using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
			using (StreamWriter streamWriter = new StreamWriter(fileStream))
			{
				foreach (string key in generateOsBaseLicenseFileViewModel.Keys)
				{
					await streamWriter.WriteLineAsync(key);
				}
			}

			return fileName;
		}

		public FileStream DownloadOsBaseLicenseFile(string fileName)
		{
			// Path.GetFileName keeps the read inside the OSBase folder, as the write above does.
			return new FileStream(Path.Combine(PathHelper.GetPathToOSBaseFolder(), Path.GetFileName(fileName)), FileMode.Open, FileAccess.Read);
		}

		public async Task CallFrontEndToDownloadLicenseFileAsync(string fileName)
		{
			dynamic notifyUserWithLicenseKeysDownloadTask =
				_gatewayHubContext.Clients.Group("Web")
					.NotifyUserWithLicenseKeysDownload(fileName);

			await notifyUserWithLicenseKeysDownloadTask;
		}

		public async Task ActivateLicenseFileAsync(string physicalAddress)
		{
			// The uploaded files are read from this request after the hub calls below finish.
			HttpRequest httpRequest = HttpContext.Current.Request;
			dynamic turnOffScreenIdentificationTask =
				_gatewayHubContext.Clients.Group(physicalAddress).TurnOffScreensIdentification();

			await turnOffScreenIdentificationTask;

			dynamic stopAllDesktopContentTask =
				_gatewayHubContext.Clients.Group("Desktop").DisableIdentifyScreens();

			await stopAllDesktopContentTask;

			dynamic stopContentTask = _gatewayHubContext.Clients.Group(physicalAddress).StopAllContent();

			await stopContentTask;

			var licenseKeysFolderRoute = PathHelper.GetPathToOSBaseFolder() + "/";
			Directory.CreateDirectory(licenseKeysFolderRoute);
			// The device's screens and content are already stopped when this check throws, so a
			// rejected upload still leaves them stopped.
			if (httpRequest.Files.Count != ValueConstants.ExpectedFilesCount)
			{
				_logger.Error(ExceptionMessages.NotExpectedOSBaseLicenseFileCount);
				throw new ArgumentException(ExceptionMessages.NotExpectedOSBaseLicenseFileCount);
			}

			HttpPostedFile postedLicenseKeysFile = httpRequest.Files.Get(ValueConstants.FirstAttachedFileIndex);
			if (postedLicenseKeysFile == null)
			{
				_logger.Error(ExceptionMessages.NotExpectedOSBaseLicenseFileCount);
				throw new ArgumentException(ExceptionMessages.NotExpectedOSBaseLicenseFileCount);
			}

			var licenseKeysFileName = Path.GetFileName(postedLicenseKeysFile.FileName);
			var licenseKeysFilePath = Path.Combine(licenseKeysFolderRoute, licenseKeysFileName);
			postedLicenseKeysFile.SaveAs(licenseKeysFilePath);

			var userId = _currentUserDataService.UserId.Value;
			// The device receives only the file name, not a path, and the user id from the current
			// session.
			dynamic activateLicenseFileTask = _gatewayHubContext.Clients.Group(physicalAddress)
				.ActivateLicenseFile(licenseKeysFileName, userId);

			await activateLicenseFileTask;
		}
	}
}
