/*
 * Handles monitor (screen) requests for the web side: it lists a user's monitors, checks machine
 * and screen access through the repositories, saves changes through the unit of work, and pushes
 * commands over SignalR. Most write methods follow the same order: check access, write through
 * MonitorsRepository, reload the screen with GetOneAsync, then notify. The notices go to the
 * machine's group (named by its physical address) and to the group named by the formatted
 * MonitorKey. Handlers that parse as a GUID are treated as single monitors and get screen-level
 * checks; other handler strings get only machine-level checks. State shared between calls is the
 * static ImageCompressHelper.HasZoomed flag and the anonymous flags kept in the monitor cache.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.Identity;
using System.Data.Entity;
using System.Linq;
using System.Web;
using Zenlelin.Common.Licensing;
using Zenlelin.Common.Registry;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.ViewModels.MonitorViewModels;
using Zenlelin.Infrastructure.Interfaces;
using CommandPackage = Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Interfaces;
using System.Collections.Generic;
using Zenlelin.Common;
using Zenlelin.Common.Domain.Models.MonitorModels;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Common.Domain.Enums.Licensing;
using Zenlelin.Common.Extensions;
using Zenlelin.Common.ScheduleTasks;
using Zenlelin.Services.Helpers;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Services.Enums;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;

namespace Zenlelin.Services.Business
{
	/// <summary>
	/// Several methods read HttpContext.Current and need an active request; most others read
	/// _currentUserDataService.UserId.Value with no check, so a current user must be present.
	/// </summary>
	public class MonitorService : IMonitorService
	{
		#region Fields

		private readonly ICurrentUserDataService _currentUserDataService;
		/// <summary>
		/// Hub context whose groups are keyed by machine physical address, formatted monitor key,
		/// user id, or the fixed names "Web", "Desktop" and "Android".
		/// </summary>
		private readonly IHubContext _gatewayHubContext;
		private readonly log4net.ILog _log;
		/// <summary>
		/// Filters the active monitors and stores each monitor's anonymous-access flag under the
		/// key "address_handler".
		/// </summary>
		private readonly IMonitorCache _monitorCache;
		private readonly IUnitOfWork _unitOfWork;
		private readonly IDirectoriesCheckerService _directoriesCheckerService;
		private readonly UserManager<ApplicationUser> _userManager;
		private readonly ILicenseService _licenseService;

		#endregion
        #region Constructors

        public MonitorService(IUnitOfWork unitOfWork,
			log4net.ILog log,
			IMonitorCache monitorCache,
			ICurrentUserDataService currentUserDataService,
			IHubContext gatewayHubContext,
			UserManager<ApplicationUser> userManager,
			ILicenseService licenseService,
			IDirectoriesCheckerService directoriesCheckerService)
		{
			_unitOfWork = unitOfWork;
			_log = log;
			_gatewayHubContext = gatewayHubContext;
			_monitorCache = monitorCache;
			_currentUserDataService = currentUserDataService;
			_userManager = userManager;
			_licenseService = licenseService;
			_directoriesCheckerService = directoriesCheckerService;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Members of the Administrator role pass null instead of their user id to GetByUserAsync;
		/// everyone else passes their own id. The active list is made unique by MonitorHandler and
		/// then capped by the licensed monitor count.
		/// </summary>
		public async Task<List<Monitor>> GetActiveMonitorsByUserAsync(bool isShortModel = false)
		{
			//Fetch by current user
			var userId = _userManager.GetRoles(_currentUserDataService.UserId.Value).ToList().Contains("Administrator") ? null : _currentUserDataService.UserId.Value;
			var monitorsEntities = await _unitOfWork.MonitorsRepository.GetByUserAsync(userId, true, true, isShortModel);
			var monitors = monitorsEntities.ToList();

			// The argument true is passed straight to GetLicenseStatusAsync; the result only
			// decides whether the evaluation job below is scheduled.
			var licenseStatus = await _licenseService.GetLicenseStatusAsync(true);
			if (!licenseStatus.IsLicensed)
			{
				// When the status is unlicensed, registers a scheduled job that runs the daily
				// evaluation validation, whose action pushes TriggerEvaluationRestriction to every
				// client in the "Web" group.
				ScheduleTaskManager.IntervalInDays(21, 18, 1, () =>
				{
					LicenseManager.DailyEvaluationValidation(SoftwareTypes.Server, new Action[]
					{
						async () => await _gatewayHubContext.Clients.Group("Web").TriggerEvaluationRestriction()
					});
				});
			}
			// A null count means no cap is applied and the whole filtered list is returned.
			var evaluationScreensCount = LicenseRegistryManager.GetLicensedMonitorsCount();
			var listOrigin = _monitorCache.FilterActiveMonitors(monitors).DistinctBy(x => x.MonitorHandler);
			var list = listOrigin.ToList();
			if (evaluationScreensCount != null)
			{
				var count = evaluationScreensCount;
				// Example: a count of 3 with 5 active monitors keeps the first 3; a count of 7
				// with 5 monitors fails this test and leaves all 5. When count equals the list
				// size, Take returns the same items.
				if (evaluationScreensCount <= list.Count())
				{
					list = list.DistinctBy(x => x.MonitorHandler).Take((int)count).ToList();
				}
			}
			return list;
		}

		/// <summary>
		/// Mark all monitors of the machine as confirmed registred or create new records for monitors which currently doesn't exists 
		/// </summary>
		/// <param name="machine"></param>
		public async Task RegisterNewMonitorsAsync(Machine machine)
		{
			// Needs the current identity to carry a "UserId" claim; that value is written onto the
			// machine before its monitors are compared.
			machine.UserId = ((ClaimsIdentity)HttpContext.Current.User.Identity)?.FindFirst("UserId").Value;
			var oldMonitors = (await _unitOfWork.MonitorsRepository.GetByUserAsync(machine.UserId, true, true, false)).ToList();
			foreach (var monitor in machine.Monitors)
			{
				// A reported monitor counts as known only when both ScreenUniqueId and
				// DuplicatedDeviceId match a stored monitor. Only unmatched monitors go to
				// RefreshAsync.
				if (!oldMonitors.Any(oldMonitor => oldMonitor.ScreenUniqueId == monitor.ScreenUniqueId &&
													oldMonitor.DuplicatedDeviceId == monitor.DuplicatedDeviceId))
				{
					await _unitOfWork.MonitorsRepository.RefreshAsync(machine, monitor);
				}
			}
		}

		/// <summary>
		/// If the monitor is marked as allowed for anonymous access, all checks are skipped.
		/// Otherwise the caller must be authenticated and have machine access, and also screen
		/// access when the handler is a GUID. Any failed check returns silently.
		/// </summary>
		public async Task ChangeImageResolutionAsync(UpdateMonitorImageResolutionViewModel model, bool isToDecreaseResolutionForScreensExceptFullScreen = true)
		{
			var user = HttpContext.Current.User;
			bool isAllowedAnonymousHandler = await _unitOfWork.MonitorsRepository.IsAllowedAnonymousHandlerAsync(model.MachinePhysicalAddress, model.MonitorHandler);

			if (!isAllowedAnonymousHandler)
			{
				if (user == null || !user.Identity.IsAuthenticated)
				{
					return;
				}

				bool hasMachinePermission = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(
					_currentUserDataService.UserId.Value, model.MachinePhysicalAddress);

				if (!hasMachinePermission)
				{
					return;
				}

				// Non-GUID handlers skip the per-screen check, so machine access alone is enough
				// for them.
				if (IsGuid(model.MonitorHandler))
				{
					bool hasScreenPermission = await _unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync(
						_currentUserDataService.UserId.Value, model.MachinePhysicalAddress, model.MonitorHandler);

					if (!hasScreenPermission)
					{
						return;
					}
				}
			}

			var imageResolutionModel = new UpdateMonitorImageResolution
			{
				ScreenId = model.MonitorHandler,
                ImageResolutionWidth = model.ImageResolutionWidth,
				ImageResolutionHeight = model.ImageResolutionHeight
			};

			// HasZoomed is a static flag shared across requests; ResetImageResolutionAsync sets it
			// back to false.
			if (ImageCompressHelper.HasZoomed == false)
			{
				ImageCompressHelper.HasZoomed = true;
			}

			//Update also logged in user
			await
				_gatewayHubContext.Clients.Group(model.MachinePhysicalAddress)
					.ChangeScreenImageResolution(imageResolutionModel, isToDecreaseResolutionForScreensExceptFullScreen);

			// User ids are loaded even when the flag below is false; they are used only to notify
			// each user's group.
			var userIds = await _unitOfWork.MonitorsRepository.SelectUsersRelatedToMonitorAsync(model.MachinePhysicalAddress, 
				model.MonitorHandler, true);

			if (isToDecreaseResolutionForScreensExceptFullScreen)
			{
				// Every related user's group gets the same formatted key for this machine and
				// monitor.
				var monitorKey = MonitorKey.CreateFormattedString(model.MachinePhysicalAddress, model.MonitorHandler);

				foreach (var uId in userIds)
				{
					await
						_gatewayHubContext.Clients.Group(uId)
							.ResolutionChanged(monitorKey);
				}
			}
		}

		/// <summary>
		/// Shares the access rules of ChangeImageResolutionAsync, except that the non-anonymous
		/// path does not check authentication first. The fullscreen state is saved only for GUID
		/// handlers, but the refresh rate and size are sent to the machine for any handler that
		/// passes the checks.
		/// </summary>
		public async Task SetFullscreenParametersAsync(SetFullscreenParametersViewModel model)
		{
			bool isMonitorHandler = IsGuid(model.Handler);

			bool isAllowedAnonymousHandler = await _unitOfWork.MonitorsRepository.IsAllowedAnonymousHandlerAsync(
				model.PhysicalAddress, model.Handler);

			if (isAllowedAnonymousHandler)
			{
				if (isMonitorHandler)
				{
					//Try Save monitor resolution
					await _unitOfWork.MonitorsRepository.SetFullscreenAsync(
						model.PhysicalAddress, model.Handler, model.IsFullscreen);
				}
				// The SetRefreshRate call is not awaited, so the method returns without waiting
				// for the send to finish.
				_gatewayHubContext.Clients.Group(model.PhysicalAddress)
					.SetRefreshRate(model.Handler, model.RefreshRateMiliseconds, model.Width, model.Height);
				return;
			}

			//Check if admin has access to machine save
			bool hasMachinePermission = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(
				_currentUserDataService.UserId.Value, model.PhysicalAddress);

			// A missing machine permission returns quietly without saving or notifying anything.
			if (!hasMachinePermission)
			{
				return;
			}

			if (isMonitorHandler)
			{
				//Check if user has access to screen save
				bool hasScreenPermission = await _unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync(
					_currentUserDataService.UserId.Value, model.PhysicalAddress, model.Handler);
				if (!hasScreenPermission)
				{
					return;
				}

				//Try Save monitor resolution
				await _unitOfWork.MonitorsRepository.SetFullscreenAsync(
					model.PhysicalAddress, model.Handler, model.IsFullscreen);
			}
			_gatewayHubContext.Clients.Group(model.PhysicalAddress)
				.SetRefreshRate(model.Handler, model.RefreshRateMiliseconds, model.Width, model.Height);
		}

		/// <summary>
		/// Unlike the read paths, this method throws AccessRestrictedException instead of returning
		/// quietly when a check fails. The screen check runs only for GUID handlers.
		/// </summary>
		public async Task<bool> SetAnonymousAsync(SetFullscreenAnonymousViewModel model)
		{
			_log.Info("SetAnonymousAsync - Setting by user " + _currentUserDataService.UserName.Value);
			bool hasMachinePermission = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync
				(_currentUserDataService.UserId.Value, model.PhysicalAddress);

			if (!hasMachinePermission)
			{
				throw new AccessRestrictedException(ExceptionMessagesWebConstants.YouHaveNotPermissionToAccessMachine);
			}

			if (IsGuid(model.Handler))
			{
				bool hasScreenPermission = await _unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync(
				_currentUserDataService.UserId.Value, model.PhysicalAddress, model.Handler);

				if (!hasScreenPermission)
				{
					throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
				}
			}

			// Same key format the cache uses: address "A1" and handler "H" give "A1_H".
			var cacheKey = model.PhysicalAddress + "_" + model.Handler;
			// The database is written first, then the cache, so a failed repository call leaves
			// the cache unchanged.
			if (model.IsAllowed)
			{
				await _unitOfWork.MonitorsRepository.SetAnonymousHandlerAsync(model.PhysicalAddress, model.Handler);
				_monitorCache.SetAnonymous(cacheKey, true);
			}
			else
			{
				await _unitOfWork.MonitorsRepository.RemoveAnonymousHandlerAsync(model.PhysicalAddress, model.Handler);
				_monitorCache.SetAnonymous(cacheKey, false);
			}

			_log.Info("SetAnonymousAsync - Set by user " + _currentUserDataService.UserName.Value);
			return model.IsAllowed;
		}

		public async Task<bool> GetAnonymousAllowedAsync(string physicalAddress, string handler)
		{
			return await _unitOfWork.MonitorsRepository.IsAllowedAnonymousHandlerAsync(physicalAddress, handler);
		}

		public async Task<IEnumerable<Monitor>> GetFullscreenAsync()
		{
			return await _unitOfWork.MonitorsRepository.GetFullscreenAsync();
		}

		public async Task<IEnumerable<Monitor>> GetAvailableUserMonitorsAsync(string userId)
		{
			var monitors = await _unitOfWork.MonitorsRepository.GetByUserAsync(userId, true, true, false);

			return monitors;
		}

		/// <summary>
		/// Null input is logged and raised as ArgumentException. Otherwise HasZoomed is cleared and
		/// each machine is told to reset only those handlers that are not currently fullscreen.
		/// </summary>
		public async Task ResetImageResolutionAsync(IEnumerable<ResetMonitorImageResolutionViewModel> models)
		{
			// Loaded once and reused for every model. The comparison below uses only
			// MonitorHandler, not the machine address.
			var screenIds = await _unitOfWork.MonitorsRepository.GetFullscreenAsync();

			if (models != null)
			{
				ImageCompressHelper.HasZoomed = false;

				foreach (var model in models)
				{
					// Copied into a list so that removing fullscreen handlers does not change the
					// model. Example: handlers [a, b, c] with a fullscreen leaves [b, c] to reset.
					List<string> shrinkedScreenIds = model.MonitorHandlers.ToList();

					foreach (var screenId in screenIds)
					{
						if (shrinkedScreenIds.Contains(screenId.MonitorHandler))
						{
							// List.Remove drops only the first matching entry, so a handler listed
							// twice keeps one copy.
							shrinkedScreenIds.Remove(screenId.MonitorHandler);
						}

						// Stops scanning as soon as every requested handler has turned out to be
						// fullscreen.
						if (shrinkedScreenIds.Count == 0)
						{
							break;
						}
					};

					// If nothing is left, no message is sent to that machine.
					if (shrinkedScreenIds.Count > 0)
					{
						await
							_gatewayHubContext.Clients.Group(model.MachinePhysicalAddress)
								.ResetScreensImageResolution(shrinkedScreenIds);
					}
				}
			}
			else
			{
				_log.Error(ExceptionMessagesWebConstants.UnableToResetImageResolution);
				throw new ArgumentException(ExceptionMessagesWebConstants.UnableToResetImageResolution);
			}
		}

		#region System monitors

		public async Task<IEnumerable<Monitor>> GetMonitorsByCurrentUserAsync()
		{
			// Same Administrator rule as GetActiveMonitorsByUserAsync, but the list is not
			// filtered or capped.
			var roles = _userManager.GetRoles(_currentUserDataService.UserId.Value).ToList();
			var monitorsEntities = await _unitOfWork.MonitorsRepository.GetByUserAsync(
				roles.Contains("Administrator") ? null : _currentUserDataService.UserId.Value,
				true, true, false);

			return monitorsEntities;
		}

		public async Task<Monitor> GetMonitorByHandlerAsync(string physicalAddress, string handler)
		{
			// Non-GUID handlers never resolve to a monitor here, whoever the caller is.
			if (!IsGuid(handler))
			{
				return null;
			}

			// Anonymous callers get the monitor only when its handler is marked as allowed for
			// anonymous access; otherwise they get null rather than an exception.
			if (HttpContext.Current.User == null || !HttpContext.Current.User.Identity.IsAuthenticated)
			{
				bool isAllowedAnonymousHandler = await _unitOfWork.MonitorsRepository.IsAllowedAnonymousHandlerAsync(physicalAddress, handler);
				if (isAllowedAnonymousHandler)
				{
					return await _unitOfWork.MonitorsRepository.GetOneAsync(handler, physicalAddress);
                }
				return null;
			}

			// Authenticated callers need both machine and screen access; either one missing throws
			// AccessRestrictedException.
			bool hasMachinePermission = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync
				(_currentUserDataService.UserId.Value, physicalAddress);

			if (!hasMachinePermission)
			{
				throw new AccessRestrictedException(ExceptionMessagesWebConstants.YouHaveNotPermissionToAccessMachine);
			}

			bool hasScreenPermission = await _unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync(
				_currentUserDataService.UserId.Value,
				physicalAddress, handler);

			if (!hasScreenPermission)
			{
				throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
			}

			return await (_unitOfWork.MonitorsRepository.GetOneAsync(handler, physicalAddress));
		}

		#endregion

		/// <summary>
		/// A null IdPlaylist dismisses the current assignment. Otherwise the caller must have
		/// access to the playlist and the playlist must exist. Each target then needs either screen
		/// or machine permission; targets without either are skipped silently.
		/// </summary>
		public async Task AssignPlaylistToMonitorsAsync(PluralAssignment assignments)
		{
			_log.Info($"AssignPlaylistToMonitorsAsync - assigning playlist {assignments?.IdPlaylist} " +
					  $"to monitors by user {_currentUserDataService.UserName.Value}");
			Playlist playlist = null;
			bool isPlaylistLocalAndroid = false;
			if (assignments.IdPlaylist != null)
			{
				var isUserHasPlaylistEditAccess = await _unitOfWork.PlaylistsRepository
					.CheckUserPlaylistAccessAsync(_currentUserDataService.UserId.Value, assignments.IdPlaylist.Value);

				if (!isUserHasPlaylistEditAccess)
				{
					throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);
				}
				playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(assignments.IdPlaylist.Value);

				if (playlist == null)
				{
					throw new RecordNotFoundException(ExceptionMessagesWebConstants.PlaylistNotFound);
				}

				// An Android playlist with any local item counts as local Android. For such a
				// playlist no ChangeScreen command is sent, and the directory paths are updated
				// after the loop instead.
				isPlaylistLocalAndroid = playlist.IsAndroid && playlist.PlaylistItems.Any(p => p.IsLocal);
			}

			foreach (var target in assignments.MonitorKeys)
			{
				_log.Info($"AssignPlaylistToMonitorsAsync - assigning playlist {assignments?.IdPlaylist} to monitor {target.MonitorHandler}");
				var hasScreenPermission = await _unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync(
					_currentUserDataService.UserId.Value, target.MachinePhysicalAddress, target.MonitorHandler);

				var hasMachinePermission = await
					_unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(
						_currentUserDataService.UserId.Value, target.MachinePhysicalAddress);

				if (hasScreenPermission || hasMachinePermission)
				{
					// A playlist tied to one machine cannot go to a monitor on another machine.
					// The throw stops the loop, and targets already handled stay assigned.
					if (playlist != null 
						&& playlist.MachinePhysicalAddress != null 
						&& target.MachinePhysicalAddress != playlist.MachinePhysicalAddress)
					{
						throw new ArgumentException("Unable to assign a local playlist to a wrong location!");
					}

					bool isAndroid = await _unitOfWork.MachinesRepository.IsAndroidMachineAsync(target.MachinePhysicalAddress);

					// A platform mismatch between the playlist and the machine skips the target
					// without an error. Dismissal (null playlist) always passes this test.
					if (playlist != null && playlist.IsAndroid != isAndroid)
					{
						continue;
					}
					await _unitOfWork.MonitorsRepository
						.AssignPlaylistAsync(target.MonitorHandler, target.MachinePhysicalAddress, assignments.IdPlaylist);

					var screen = await _unitOfWork.MonitorsRepository
					.GetOneAsync(target.MonitorHandler, target.MachinePhysicalAddress);

					// Only non-Android machines get the MonitorProfileUpdated push on the
					// monitor-key group; the machine command below does not depend on the
					// platform.
					if (!isAndroid)
					{
						//notify web administrators that playlist changed
						_gatewayHubContext.Clients
							.Group(MonitorKey.CreateFormattedString(target.MachinePhysicalAddress, target.MonitorHandler))
							.MonitorProfileUpdated(screen);

					}

					//Notify client that playlist assigned/dismissed
					if (!isPlaylistLocalAndroid)
					{
						CommandPackage.ChangeScreenCommandPackage package =
							new CommandPackage.ChangeScreenCommandPackage
							{
								NotifyIconTitle = assignments.IdPlaylist == null
									? "Assigned playlist dismissed"
									: "Assigned playlist changed",
								NotifyIconText = "Screen Id: " + screen.MonitorHandler,
								Screen = screen,
								ScreenId = screen.MonitorHandler
							};

						// ChangeScreen is not awaited here, while
						// AssignPlaylistToMonitorsAndPlayAsync awaits its HandlePlaylist send.
						_gatewayHubContext.Clients
							.Group(screen.MachinePhysicalAddress)
							.ChangeScreen(package);
					}
				}
			}

            // Runs for all of assignments.MonitorKeys, including targets skipped above for
            // permission or platform reasons.
            if (isPlaylistLocalAndroid || assignments.IdPlaylist == null)
			{
				await _directoriesCheckerService.UpdatePathsAsync(true, assignments.MonitorKeys);
			}
		}


		/// <summary>
		/// Sends update command to devices
		/// </summary>
		/// <param name="assignments"></param>
		/// <returns></returns>
		public async Task AssignPlaylistToMonitorsAndPlayAsync(PluralAssignment assignments)
		{
			_log.Info($"AssignPlaylistToMonitorsAndPlayAsync - assigning playlist " +
					  $"{string.Format("{0} to monitors by user {1}", assignments?.IdPlaylist, _currentUserDataService.UserName.Value)}");
			// A missing playlist id is rejected before any access check or log of individual
			// targets.
			if (assignments.IdPlaylist == null)
			{
			    throw new ArgumentException($"Playlist was not specified");
			}

			var isUserHasPlaylistEditAccess = await _unitOfWork.PlaylistsRepository
				.CheckUserPlaylistAccessAsync(_currentUserDataService.UserId.Value, assignments.IdPlaylist.Value);

			if (!isUserHasPlaylistEditAccess)
			{
				throw new AccessRestrictedException("You have no access to this playlist");
			}

			var playlist = await _unitOfWork.PlaylistsRepository.GetOneAsync(assignments.IdPlaylist.Value);

			if (playlist == null)
			{
				throw new RecordNotFoundException("Requested playlist is not found");
			}

			foreach (var target in assignments.MonitorKeys)
			{
				_log.Info($"AssignPlaylistToMonitorsAndPlayAsync - assigning playlist {assignments?.IdPlaylist} " +
						  $"to monitor " + target.MonitorHandler + " by user " + _currentUserDataService.UserName.Value);
				var hasScreenPermission = await _unitOfWork.MonitorsRepository
					.CheckUserMonitorAccessAsync(_currentUserDataService.UserId.Value, target.MachinePhysicalAddress, target.MonitorHandler);

				if (hasScreenPermission)
				{
					// Same local-playlist location rule as AssignPlaylistToMonitorsAsync; a throw
					// leaves earlier targets assigned and started.
					if (playlist.MachinePhysicalAddress != null && target.MachinePhysicalAddress != playlist.MachinePhysicalAddress)
					{
						throw new ArgumentException("Unable to assign a local playlist to a wrong location!");
					}

					await _unitOfWork.MonitorsRepository
						.AssignPlaylistAsync(target.MonitorHandler, target.MachinePhysicalAddress, assignments.IdPlaylist);

					var screen = await _unitOfWork.MonitorsRepository
						.GetOneAsync(target.MonitorHandler, target.MachinePhysicalAddress);

					var isAndroid = await _unitOfWork.MachinesRepository.IsAndroidMachineAsync(target.MachinePhysicalAddress);

					if (!isAndroid)
					{
						//notify web administrators that playlist changed
						_gatewayHubContext.Clients
							.Group(MonitorKey.CreateFormattedString(target.MachinePhysicalAddress, target.MonitorHandler))
							.MonitorProfileUpdated(screen);
					}

					//Notify client that playlist assigned/dismissed
					CommandPackage.PlayerActionsCommandPackage package =
						new CommandPackage.PlayerActionsCommandPackage
						{
							NotifyIconTitle = $"'{playlist.PlaylistTitle}' starts on screen #{screen.MonitorTitle}",
							NotifyIconText = playlist.PlaylistDescription ?? playlist.PlaylistTitle,
							ScreenId = target.MonitorHandler,
							Playlist = playlist,
							PlayerHandlingType = PlayerHandlingType.Start
						};

					await _gatewayHubContext.Clients
							.Group(target.MachinePhysicalAddress)
							.HandlePlaylist(package);
				}
			}
		}

		/// <summary>
		/// Saves the title, reloads the screen so the pushed package carries the stored state,
		/// tells the machine, then tells the monitor-key group. Without screen access it throws and
		/// changes nothing.
		/// </summary>
		public async Task UpdateMonitorTitleAsync(UpdateMonitorTitleViewModel model)
		{
			_log.Info($"UpdateMonitorTitleAsync - updating monitor {model?.MachinePhysicalAddress} {model?.MonitorHandler} to title {model?.Title} by user " + _currentUserDataService.UserName.Value);
			var hasAccessToScreen = await _unitOfWork.MonitorsRepository
				.CheckUserMonitorAccessAsync(_currentUserDataService.UserId.Value, model.MachinePhysicalAddress, model.MonitorHandler);

			if (hasAccessToScreen)
			{
				await _unitOfWork.MonitorsRepository
					.UpdateMonitorTitleAsync(model.MonitorHandler, model.MachinePhysicalAddress, model.Title);

				var screen = await _unitOfWork.MonitorsRepository
					.GetOneAsync(model.MonitorHandler, model.MachinePhysicalAddress);

				//Notify client that title changed
				CommandPackage.ChangeScreenCommandPackage package =
					new CommandPackage.ChangeScreenCommandPackage
					{
						NotifyIconTitle = $"Screen renamed to '{model.Title}'",
						NotifyIconText = $"Screen Id: {model.MonitorHandler}.",
						Screen = screen,
						ScreenId = screen.MonitorHandler
					};

				await _gatewayHubContext.Clients
					.Group(model.MachinePhysicalAddress)
					.ChangeScreen(package);

				var screenKey = MonitorKey.CreateFormattedString(model.MachinePhysicalAddress, model.MonitorHandler);

				//notify web administrators that title changed
				_gatewayHubContext.Clients
					.Group(screenKey)
					.MonitorProfileUpdated(screen);
			}
			else
			{
				throw new AccessRestrictedException("You have no permission to edit this screen");
			}
		}

		/// <summary>
		/// Items are handled in order, and the first item without screen access throws. Earlier
		/// items stay saved and notified.
		/// </summary>
		public async Task UpdateMonitorStartOptionsAsync(List<UpdateMonitorStartOptionsViewModel> model)
		{
			foreach (var item in model)
			{
				_log.Info($"UpdateMonitorStartOptionsAsync - updating monitor {item.MachinePhysicalAddress} {item.MonitorHandler} {string.Format("start option to {0} by user {1}", item?.StartOptions, _currentUserDataService.UserName.Value)}");
				var hasAccessToScreen = await _unitOfWork.MonitorsRepository
					.CheckUserMonitorAccessAsync(_currentUserDataService.UserId.Value, item.MachinePhysicalAddress, item.MonitorHandler);

				if (hasAccessToScreen)
				{
					await _unitOfWork.MonitorsRepository
						.UpdateMonitorStartOptionsAsync(item.MonitorHandler, item.MachinePhysicalAddress, item.StartOptions);

					var screen = await _unitOfWork.MonitorsRepository
						.GetOneAsync(item.MonitorHandler, item.MachinePhysicalAddress);

					//Notify client about changes
					CommandPackage.ChangeScreenCommandPackage package =
						new CommandPackage.ChangeScreenCommandPackage
						{
							NotifyIconTitle = $"Screen`s start options changed to '{(item.StartOptions == StartOptions.Default ? "Default" : "Playlist")}'",
							NotifyIconText = $"Screen Id: {item.MonitorHandler}.",
							Screen = screen,
							ScreenId = screen.MonitorHandler
						};

					await _gatewayHubContext.Clients
						.Group(item.MachinePhysicalAddress)
						.ChangeScreen(package);

					//notify web administrators 
					_gatewayHubContext.Clients
						.Group(MonitorKey.CreateFormattedString(item.MachinePhysicalAddress, item.MonitorHandler))
						.MonitorProfileUpdated(screen);
				}
				else
				{
					throw new AccessRestrictedException("You have no permission to edit this screen");
				}
			}
		}

		/// <summary>
		/// When the device reports that the playlist assignment failed, the assignment is cleared
		/// to null before the profile is pushed. Only the monitor-key group is notified; no command
		/// goes to the machine.
		/// </summary>
		public async Task UpdateMonitorProfileAsync(UpdateMonitorProfileViewModel updateMonitorProfile)
		{
			var currentUserMonitors = await _unitOfWork.MonitorsRepository
				.CheckUserMonitorAccessAsync(_currentUserDataService.UserId.Value, updateMonitorProfile.MachinePhysicalAddress,
					updateMonitorProfile.MonitorHandler);

			if (currentUserMonitors)
			{
				if (!updateMonitorProfile.PlaylistAssignedSuccessfully)
				{
					await _unitOfWork.MonitorsRepository
						.AssignPlaylistAsync(updateMonitorProfile.MonitorHandler, updateMonitorProfile.MachinePhysicalAddress, null);
				}

				var screen = await _unitOfWork.MonitorsRepository
					.GetOneAsync(updateMonitorProfile.MonitorHandler, updateMonitorProfile.MachinePhysicalAddress);

				//notify web administrators that profile changed
				_gatewayHubContext.Clients
					.Group(MonitorKey.CreateFormattedString(updateMonitorProfile.MachinePhysicalAddress, updateMonitorProfile.MonitorHandler))
					.MonitorProfileUpdated(screen);
			}
			else
			{
				throw new AccessRestrictedException("You have no permission to edit this screen");
			}
		}

		/// <summary>
		/// Keys without screen access are dropped silently. The rest are grouped per machine so
		/// each machine gets one message. Example: (M1,a), (M1,b), (M2,c) become M1:[a,b] and
		/// M2:[c].
		/// </summary>
		public async Task EnableIdentifyScreensAsync(MonitorKey[] uncheckedKeys, bool showScreenNameOnly)
		{
			_log.Info("EnableIdentifyScreensAsync by user " + _currentUserDataService.UserName.Value);
			var checkedKeys = new List<MonitorKey>();
			foreach (var key in uncheckedKeys)
			{
				var isChecked = await _unitOfWork.MonitorsRepository.CheckUserMonitorAccessAsync
					(_currentUserDataService.UserId.Value, key.MachinePhysicalAddress, key.MonitorHandler);
				if (isChecked)
				{
					checkedKeys.Add(key);
				}
			}

			var groups = checkedKeys
				.GroupBy(p => p.MachinePhysicalAddress, p => p.MonitorHandler, (key, g) => new
				{
					MachinePhysicalAddress = key,
					ScreenIds = g.ToList()
				});

			foreach (var model in groups)
			{
				await
					_gatewayHubContext.Clients.Group(model.MachinePhysicalAddress)
						.EnableIdentifyScreens(model.ScreenIds, showScreenNameOnly);
			}
		}

		/// <summary>
		/// Dashboard requests ask each machine for a snapshot at once; other requests set a
		/// temporary snapshot interval, passing the Playlist trigger as the string of its hash
		/// code.
		/// </summary>
		public async Task ConnectedToWebMonitorGroupAsync(List<string> machineAddresses, bool isFromDashboard = false)
		{
			foreach (var machineAddress in machineAddresses)
			{
				if (isFromDashboard)
				{
					await _gatewayHubContext.Clients
						.Group(machineAddress)
						.GetSnapshotImmediately();
				}
				else
				{
					await _gatewayHubContext.Clients
						.Group(machineAddress)
						.SetTemporarySnapshotInterval(SnapshotIntervalTrigger.Playlist.GetHashCode().ToString());
                }
			}
		}

		/// <summary>
		/// Sent to the whole "Desktop" and "Android" groups, not to selected machines; the two
		/// sends run one after the other.
		/// </summary>
		public async Task DisableIdentifyScreensAsync()
		{
			_log.Info("DisableIdentifyScreensAsync by user " + _currentUserDataService.UserName.Value);
			await
				_gatewayHubContext.Clients.Group("Desktop")
					.DisableIdentifyScreens();
			await
				_gatewayHubContext.Clients.Group("Android")
					.DisableIdentifyScreens();
		}

		/// <summary>
		/// Every item is written even after a failure. The result is 0 if any repository call
		/// returned 0, otherwise 1; empty input gives 1.
		/// </summary>
		public async Task<int> AddActualMonitors(IEnumerable<AddActualMonitorsInput> input)
		{
			var responseResult = new List<int>();
			foreach (var item in input)
			{
				int result = await _unitOfWork.MonitorsRepository.AddActualMonitors(item.MonitorUniqueKey, item.BoundX, item.BoundY);
				responseResult.Add(result);
			}

			return responseResult.Contains(0) ? 0 : 1;
		}

		/// <summary>
		/// Null or malformed input gives false. Callers use this to decide whether a handler names
		/// a single monitor, which turns on screen-level access checks.
		/// </summary>
		private bool IsGuid(string input)
		{
			Guid result;

            return Guid.TryParse(input, out result);
		}

		#endregion
	}
}
