/*
 * Builds calendar and timeline views of schedules for monitors, and creates, updates, toggles and
 * deletes schedules for the current user. Each write goes through the same steps: check the user's
 * access to the machine (and usually the playlist), validate the schedule, delete expired by-date
 * schedules on that monitor, reload the monitor's schedules and check for time overlaps, persist,
 * then push notifications. Notifications go to two SignalR groups: one named by the machine's
 * physical address, and one per monitor named by the formatted monitor key for web clients. The
 * only shared state is the injected unit of work, logger, current-user service and hub context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using log4net;
using Zenlelin.Domain.Core.Common.MonitorKey;
using Zenlelin.Domain.Core.Constants.Web;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using Zenlelin.Domain.Core.Exceptions;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using Zenlelin.Domain.Core.ViewModels.ScheduleViewModels;
using Zenlelin.Infrastructure.Interfaces;
using Zenlelin.Models.RealTimeInteraction.CommandPackages;
using Zenlelin.Services.Helpers;
using Zenlelin.Services.Interfaces;
using Microsoft.AspNet.SignalR;

namespace Zenlelin.Services.Business
{
    public class ScheduleService : IScheduleService
    {
        private readonly ICurrentUserDataService _currentUserDataService;
        /// <summary>
        /// One hub context serves two kinds of group: machine groups keyed by physical address,
        /// which receive ScheduleUpdated and StopContent, and per-monitor web groups reached
        /// through NotfyWebScheduleChanged.
        /// </summary>
        private readonly IHubContext _hubContext;
        private readonly ILog _log;
        private readonly IUnitOfWork _unitOfWork;

        public ScheduleService(IUnitOfWork unitOfWork, ILog log, ICurrentUserDataService currentUserDataService,
            IHubContext gatewayHubContext)
        {
            _currentUserDataService = currentUserDataService;
            _unitOfWork = unitOfWork;
            _log = log;
            _hubContext = gatewayHubContext;
        }

        /// <summary>
        /// Returns one item per calendar day from now through the mode's end day. Each day holds
        /// one entry per requested monitor, filled with daily schedules, weekly schedules whose
        /// weekdays include that day, and by-date schedules whose range covers that day.
        /// </summary>
        public async Task<ScheduleRequestResult> GetScheduleByScheduleRequestAsync(ScheduleRequestParameters parameters)
        {
            _log.Info("GetScheduleByScheduleRequestAsync - getting schedule");

            // Local time, time of day included. Every generated date keeps this time of day, so
            // the last step lands exactly on timestampLastDay and the loop includes it.
            var now = DateTime.Now;
            DateTime timestampLastDay;
            // Worked counts: Day gives 1 date, Week gives 8 (now through now+7). Month starting on
            // the 15th of a 31-day month runs to the 15th of the next month, giving 32 dates.
            switch (parameters.ScheduleCalendarMode)
            {
                case ScheduleCalendarMode.Day:
                    timestampLastDay = now;
                    break;
                case ScheduleCalendarMode.Week:
                    timestampLastDay = now.AddDays(7);
                    break;
                case ScheduleCalendarMode.Month:
                    timestampLastDay = now.AddMonths(1);
                    break;
                default:
                    // Any mode other than the three handled ones makes the request fail with
                    // ArgumentException.
                    throw new ArgumentException(ExceptionMessagesWebConstants.UnexpectedScheduleType);
            }

            var dateRange = new List<DateTime>();
            for (var currTimestamp = now; currTimestamp <= timestampLastDay; currTimestamp = currTimestamp.AddDays(1)) dateRange.Add(currTimestamp);

            var screens = new List<Monitor>();
            // Monitors are loaded in the order of MonitorKeys, one repository call per key.
            foreach (var key in parameters.MonitorKeys) screens.Add(await _unitOfWork.MonitorsRepository.GetOneAsync(key.MonitorHandler, key.MachinePhysicalAddress));

            // The full date × monitor grid is built with empty lists before any schedule is read.
            // This lets the loops below find each monitor's slot with First, which throws
            // InvalidOperationException if no monitor in a day satisfies BelongsToMonitor.
            var result = new ScheduleRequestResult
            {
                ScheduleCalendarMode = parameters.ScheduleCalendarMode,
                ScheduleRequestItems = dateRange.Select(x => new ScheduleRequestResult.ScheduleRequestItem
                {
                    Date = x,
                    MonitorSchedulesItems = screens.Select(y => new ScheduleRequestResult.MonitorSchedulesItem
                    {
                        Monitor = y,
                        ScheduleItems = new List<Schedule>()
                    }).ToList()
                }).ToList()
            };

            foreach (var key in parameters.MonitorKeys)
            {
                // All schedules of this monitor are fetched once and then split by ScheduleType in
                // memory.
                var schedules = await _unitOfWork.SchedulesRepository.SelectByMonitorAsync(key.MonitorHandler, key.MachinePhysicalAddress);

                // Daily schedules carry no date filter, so the same list is added to every day in
                // the range.
                var daySchedules = schedules.Where(x => x.ScheduleType == (int)ScheduleType.Daily).ToList();

                foreach (var scheduleRequestItem in result.ScheduleRequestItems)
                    scheduleRequestItem
                        .MonitorSchedulesItems.First(x => key.BelongsToMonitor(x.Monitor))
                        .ScheduleItems.AddRange(daySchedules);

                var weekSchedules = schedules.Where(x => x.ScheduleType == (int)ScheduleType.Weekly).ToList();
                foreach (var dateItem in result.ScheduleRequestItems)
                {
                    // DayOfWeek is cast to int, where Sunday is 0 and Saturday is 6. A weekly
                    // schedule only matches if GetDaysOfWeek uses that same numbering.
                    var schedulesForDateItem = weekSchedules.Where(x => x.GetDaysOfWeek().Contains((int)dateItem.Date.Date.DayOfWeek)).ToList();
                    dateItem
                        .MonitorSchedulesItems.First(x => key.BelongsToMonitor(x.Monitor))
                        .ScheduleItems.AddRange(schedulesForDateItem);
                }

                var monthSchedules = schedules.Where(x => x.ScheduleType == (int)ScheduleType.ByDate).ToList();
                foreach (var dateItem in result.ScheduleRequestItems)
                {
                    // StartDate is compared by date, while EndDate is compared with its time
                    // intact against midnight of the day. An EndDate of 18:00 on some day
                    // therefore still includes that day. A ByDate schedule with a null StartDate
                    // or EndDate throws InvalidOperationException on .Value.
                    var schedulesForDateItem = monthSchedules.Where(x => x.StartDate.Value.Date <= dateItem.Date.Date && x.EndDate.Value >= dateItem.Date.Date);
                    dateItem
                        .MonitorSchedulesItems.First(x => key.BelongsToMonitor(x.Monitor))
                        .ScheduleItems.AddRange(schedulesForDateItem);
                }
            }

            _log.Info("GetScheduleByScheduleRequestAsync - got schedule");
            return result;
        }

        /// <summary>
        /// Returns one entry per monitor key, each pairing the monitor with its active schedules
        /// for the given date.
        /// </summary>
        public async Task<TimelineRequestResult> GetByTimelineRequestAsync(TimelineRequestParameters parameters)
        {
            var timelineRequestResult = new TimelineRequestResult
            {
                Date = parameters.Date
            };

            foreach (var monitorKey in parameters.MonitorKeys)
            {
                // includeInactive is false, so schedules that are turned off are not part of the
                // timeline.
                var finalSchedules = await _unitOfWork.SchedulesRepository.SelectByDatetimeAndMonitorAsync(parameters.Date, monitorKey.MonitorHandler, monitorKey.MachinePhysicalAddress, includeInactive: false);
                // Drops schedules created after the requested day. For example, a schedule created
                // on the 10th is left out of a timeline for the 9th.
                var activeSchedules = finalSchedules.Where(schedule => schedule.DateCreated.Date <= parameters.Date.Date).ToList();

                timelineRequestResult.TimelineRequestItems.Add(new TimelineRequestResult.TimelineRequestItem
                {
                    Monitor = await _unitOfWork.MonitorsRepository.GetOneAsync(monitorKey.MonitorHandler, monitorKey.MachinePhysicalAddress),
                    ScheduleItems = activeSchedules
                });
            }

            return timelineRequestResult;
        }

        /// <summary>
        /// onlyActive is negated before it reaches the repository, so the default of true passes
        /// false.
        /// </summary>
        public async Task<List<Schedule>> GetSchedulesByMachineAsync(string physicalAddress, bool onlyActive = true)
        {
            var schedules = await _unitOfWork.SchedulesRepository.SelectByMachineAsync(physicalAddress, !onlyActive);

            return schedules.ToList();
        }

        public async Task<List<Schedule>> GetAllSchedulesByDateAsync(DateTime? date = null)
        {
            // A null date falls back to the current local time.
            date = date ?? DateTime.Now;

            // onlyCurrent is false, so the repository is not asked to narrow the results to
            // current schedules.
            var schedules = await _unitOfWork.SchedulesRepository.SelectByDatetimeAsync((DateTime) date, onlyCurrent: false);

            return schedules.ToList();
        }

        public async Task<Schedule> GetScheduleByIdAsync(int id)
        {
            var schedule = await _unitOfWork.SchedulesRepository.GetOneAsync(id);

            return schedule;
        }

        public async Task AddScheduleAsync(CreateScheduleDTO modell)
        {
            _log.Info($"AddScheduleAsync - adding schedule for { modell?.MachinePhysicalAddress } by user { _currentUserDataService.UserName.Value }");

            // Both access checks run before the entity is built. A failure throws
            // AccessRestrictedException, and nothing is deleted or saved.
            var machinesHasAccess = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, modell.MachinePhysicalAddress);
            if (!machinesHasAccess) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);

            var playlistsHasAccess = await _unitOfWork.PlaylistsRepository.CheckUserPlaylistAccessAsync(_currentUserDataService.UserId.Value, modell.PlaylistId);
            if (!playlistsHasAccess) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);

            // A new schedule always starts switched on, whatever the DTO says.
            var target = new Schedule
            {
                MonitorHandler = modell.MonitorHandler,
                MachinePhysicalAddress = modell.MachinePhysicalAddress,
                PlaylistId = modell.PlaylistId,
                ScheduleType = modell.ScheduleType,
                On = true,
                StartTime = modell.StartTime,
                EndTime = modell.EndTime,
                AllDay = modell.AllDay,
                Monday = modell.Monday,
                Tuesday = modell.Tuesday,
                Wednesday = modell.Wednesday,
                Thursday = modell.Thursday,
                Friday = modell.Friday,
                Saturday = modell.Saturday,
                Sunday = modell.Sunday,
                StartDate = modell.StartDate,
                EndDate = modell.EndDate
            };

            // validate
            ScheduleValidator.ValidateScheduleModel(target);
            // obsolate schedules should be deleted prior to time overalpping validation
            await RemoveObsolateSchedules(target);

            // Re-queried rather than reused from RemoveObsolateSchedules, so the overlap check
            // sees the list after expired schedules were deleted.
            var currentSchedules = await _unitOfWork.SchedulesRepository.SelectByMonitorAsync(target.MonitorHandler, target.MachinePhysicalAddress);
            ScheduleValidator.ValidateTimeOverlapping(target, currentSchedules);

            // The entity returned by AddAsync is what the notification reads. Its Playlist
            // navigation must be populated, because the title and text are taken from it below.
            target = await _unitOfWork.SchedulesRepository.AddAsync(target);

            // notify monitor
            var notifyModel = new ScheduleActionsCommandPackage
            {
                NotifyIconTitle = $"'{ target.Playlist.PlaylistTitle }' scheduled on screen #{ target.MonitorHandler }",
                NotifyIconText = target.Playlist.PlaylistDescription ?? target.Playlist.PlaylistTitle,
                Schedule = target,
                ScheduleActionType = ScheduleActionType.Created,
                ScreenId = target.MonitorHandler
            };
            // The group name is the machine's physical address. The null-conditional skips the
            // call when Group yields null.
            _hubContext.Clients.Group(target.MachinePhysicalAddress)
                                ?.ScheduleUpdated(notifyModel);
            // Web clients get a refresh signal without a schedule payload, since the optional
            // argument is left at null.
            NotfyWebScheduleChanged(target.MonitorHandler, target.MachinePhysicalAddress);

            _log.Info($"AddScheduleAsync - added schedule for { modell?.MachinePhysicalAddress } by user { _currentUserDataService.UserName.Value }");
        }

        /// <summary>
        /// Creates the same schedule on every listed monitor, one entity per monitor.
        /// </summary>
        public async Task AddScheduleForListOfMonitorsAsync(CreateSheduleForListOfMonitorDTO model)
        {
            _log.Info($"AddScheduleForListOfMonitorsAsync - adding schedule for monitors by user { _currentUserDataService.UserName.Value }");

            // Machine access is checked for every monitor before anything is created, so one
            // forbidden machine aborts the whole call with no schedule added.
            foreach (var monitor in model.Monitors)
            {
                var machinesHasAccess = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, monitor.MachinePhysicalAddress);
                if (!machinesHasAccess) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            }

            var playlistsHasAccess = await _unitOfWork.PlaylistsRepository.CheckUserPlaylistAccessAsync(_currentUserDataService.UserId.Value, model.PlaylistId);
            if (!playlistsHasAccess) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);

            // Validation, overlap checking and saving happen one monitor at a time. An overlap on
            // a later monitor throws after earlier monitors have already been added and notified.
            foreach (var monitor in model.Monitors)
            {
                var target = new Schedule
                {
                    MonitorHandler = monitor.MonitorHandler,
                    MachinePhysicalAddress = monitor.MachinePhysicalAddress,
                    PlaylistId = model.PlaylistId,
                    ScheduleType = model.ScheduleType,
                    On = true,
                    StartTime = model.StartTime,
                    EndTime = model.EndTime,
                    AllDay = model.AllDay,
                    Monday = model.Monday,
                    Tuesday = model.Tuesday,
                    Wednesday = model.Wednesday,
                    Thursday = model.Thursday,
                    Friday = model.Friday,
                    Saturday = model.Saturday,
                    Sunday = model.Sunday,
                    StartDate = model.StartDate,
                    EndDate = model.EndDate
                };

                // validate
                ScheduleValidator.ValidateScheduleModel(target);
                // obsolate schedules should be deleted prior to time overalpping validation
                await RemoveObsolateSchedules(target);

                var currentSchedules = await _unitOfWork.SchedulesRepository.SelectByMonitorAsync(target.MonitorHandler, target.MachinePhysicalAddress);
                ScheduleValidator.ValidateTimeOverlapping(target, currentSchedules);

                target = await _unitOfWork.SchedulesRepository.AddAsync(target);

                var notifyModel = new ScheduleActionsCommandPackage
                {
                    NotifyIconTitle = $"'{ target.Playlist.PlaylistTitle }' scheduled on screen #{ target.MonitorHandler }",
                    NotifyIconText = target.Playlist.PlaylistDescription ?? target.Playlist.PlaylistTitle,
                    Schedule = target,
                    ScheduleActionType = ScheduleActionType.Created,
                    ScreenId = target.MonitorHandler
                };
                _hubContext.Clients.Group(target.MachinePhysicalAddress)
                                   ?.ScheduleUpdated(notifyModel);
                NotfyWebScheduleChanged(target.MonitorHandler, target.MachinePhysicalAddress);
            }

            _log.Info($"AddScheduleForListOfMonitorsAsync - added schedule for monitors by user { _currentUserDataService.UserName.Value }");
        }

        /// <summary>
        /// Only timing and type fields are copied from the model. The monitor, machine, playlist
        /// and On flag keep their stored values.
        /// </summary>
        public async Task UpdateScheduleAsync(UpdateScheduleDTO model)
        {
            _log.Info($"UpdateScheduleAsync - updating schedule { model?.Id } by user { _currentUserDataService.UserName.Value }");

            // Access is checked against the stored schedule's machine and playlist, not against
            // anything in the model.
            var target = await _unitOfWork.SchedulesRepository.GetOneAsync(model.Id);

            var machinesHasAccess = await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, target.MachinePhysicalAddress);
            if (!machinesHasAccess) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);
            var playlistsHasAccess = await _unitOfWork.PlaylistsRepository.CheckUserPlaylistAccessAsync(_currentUserDataService.UserId.Value, target.PlaylistId);
            if (!playlistsHasAccess) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToPlaylist);

            target.ScheduleType = model.ScheduleType;
            target.StartTime = model.StartTime;
            target.EndTime = model.EndTime;
            target.AllDay = model.AllDay;
            target.Monday = model.Monday;
            target.Tuesday = model.Tuesday;
            target.Wednesday = model.Wednesday;
            target.Thursday = model.Thursday;
            target.Friday = model.Friday;
            target.Saturday = model.Saturday;
            target.Sunday = model.Sunday;
            target.StartDate = model.StartDate;
            target.EndDate = model.EndDate;

            // validate
            ScheduleValidator.ValidateScheduleModel(target);
            // obsolate schedules should be deleted prior to time overalpping validation
            await RemoveObsolateSchedules(target);

            // Unlike TurnOnScheduleAsync, this list is not filtered by id, so the stored row for
            // this schedule is passed to the overlap check alongside the edited target.
            var currentSchedules = await _unitOfWork.SchedulesRepository.SelectByMonitorAsync(target.MonitorHandler, target.MachinePhysicalAddress);
            ScheduleValidator.ValidateTimeOverlapping(target, currentSchedules);

            // The entity returned by UpdateAsync is used for the notification, so its Playlist
            // must be loaded.
            target = await _unitOfWork.SchedulesRepository.UpdateAsync(target);

            // notify monitor
            var notifyModel = new ScheduleActionsCommandPackage
            {
                NotifyIconTitle = $"'{target.Playlist.PlaylistTitle}' schedule changed on screen #{target.MonitorHandler}",
                NotifyIconText = target.Playlist.PlaylistDescription ?? target.Playlist.PlaylistTitle,
                Schedule = target,
                ScheduleActionType = ScheduleActionType.Updated,
                ScreenId = target.MonitorHandler
            };
            _hubContext.Clients.Group(target.MachinePhysicalAddress)
                                ?.ScheduleUpdated(notifyModel);
            NotfyWebScheduleChanged(target.MonitorHandler, target.MachinePhysicalAddress);

            _log.Info($"UpdateScheduleAsync - updated schedule { model?.Id } " +
                $"by user { _currentUserDataService.UserName.Value }");
        }

        /// <summary>
        /// Re-enables a stored schedule after the same validation and overlap checks as a new one.
        /// Only machine access is checked here, not playlist access.
        /// </summary>
        public async Task TurnOnScheduleAsync(int id)
        {
            _log.Info($"TurnOnScheduleAsync - turning on schedule { id } by user { _currentUserDataService.UserName.Value }");

            var target = await _unitOfWork.SchedulesRepository.GetOneAsync(id);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, target.MachinePhysicalAddress)) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);

            // validate
            ScheduleValidator.ValidateScheduleModel(target);
            // obsolate schedules should be deleted prior to time overalpping validation
            await RemoveObsolateSchedules(target);

            var currentSchedules = await _unitOfWork.SchedulesRepository.SelectByMonitorAsync(target.MonitorHandler, target.MachinePhysicalAddress);
            // The schedule's own row is removed from the list so it cannot be reported as
            // overlapping itself.
            ScheduleValidator.ValidateTimeOverlapping(target, currentSchedules.Where(x => x.Id != id).ToList());

            await _unitOfWork.SchedulesRepository.TurnScheduleOn(id);

            // Reloaded after TurnScheduleOn so the notification carries the schedule's state after
            // the change.
            target = await _unitOfWork.SchedulesRepository.GetOneAsync(id);

            // notify monitor
            var notifyModel = new ScheduleActionsCommandPackage
            {
                NotifyIconTitle = $"'{ target.Playlist.PlaylistTitle }' scheduled on screen #{ target.MonitorHandler }",
                NotifyIconText = target.Playlist.PlaylistDescription ?? target.Playlist.PlaylistTitle,
                Schedule = target,
                ScheduleActionType = ScheduleActionType.TurnedOn,
                ScreenId = target.MonitorHandler
            };
            _hubContext.Clients.Group(target.MachinePhysicalAddress)
                                ?.ScheduleUpdated(notifyModel);
            NotfyWebScheduleChanged(target.MonitorHandler, target.MachinePhysicalAddress);

            _log.Info($"TurnOnScheduleAsync - turned on schedule { id } by user { _currentUserDataService.UserName.Value }");
        }

        /// <summary>
        /// Switching off needs only machine access. There is no validation or overlap check,
        /// because disabling cannot create a conflict.
        /// </summary>
        public async Task TurnOffScheduleAsync(int id)
        {
            _log.Info($"TurnOffScheduleAsync - turning off schedule { id } by user { _currentUserDataService.UserName.Value }");

            var target = await _unitOfWork.SchedulesRepository.GetOneAsync(id);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, target.MachinePhysicalAddress)) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);

            await _unitOfWork.SchedulesRepository.TurnScheduleOff(id);

            // Reloaded so the pushed schedule reflects the state after TurnScheduleOff.
            target = await _unitOfWork.SchedulesRepository.GetOneAsync(id);

            // notify monitor
            var notifyModel = new ScheduleActionsCommandPackage
            {
                NotifyIconTitle = $"'{ target.Playlist.PlaylistTitle }' schedule removed from screen #{ target.MonitorHandler }",
                NotifyIconText = target.Playlist.PlaylistDescription ?? target.Playlist.PlaylistTitle,
                Schedule = target,
                ScheduleActionType = ScheduleActionType.TurnedOff,
                ScreenId = target.MonitorHandler
            };
            _hubContext.Clients.Group(target.MachinePhysicalAddress)
                                ?.ScheduleUpdated(notifyModel);
            NotfyWebScheduleChanged(target.MonitorHandler, target.MachinePhysicalAddress);

            _log.Info($"TurnOffScheduleAsync - turned off schedule { id } by user { _currentUserDataService.UserName.Value }");
        }

        /// <summary>
        /// Deletes a schedule, stops the monitor's content if that schedule is what is playing,
        /// then notifies the machine and web clients.
        /// </summary>
        public async Task RemoveScheduleAsync(int id)
        {
            _log.Info($"RemoveScheduleAsync - removing schedule { id } by user { _currentUserDataService.UserName.Value }");

            var target = await _unitOfWork.SchedulesRepository.GetOneAsync(id);

            if (!await _unitOfWork.MachinesRepository.CheckUserMachineAccessAsync(_currentUserDataService.UserId.Value, target.MachinePhysicalAddress)) throw new AccessRestrictedException(ExceptionMessagesWebConstants.NoAccessToScreen);

            // The notification is built before the delete, from the loaded entity, so its playlist
            // data is still at hand. Removal is reported with the TurnedOff action type.
            var notifyModel = new ScheduleActionsCommandPackage
            {
                NotifyIconTitle = $"'{ target.Playlist.PlaylistTitle }' schedule removed from screen #{ target.MonitorHandler }",
                NotifyIconText = target.Playlist.PlaylistDescription ?? target.Playlist.PlaylistTitle,
                Schedule = target,
                ScheduleActionType = ScheduleActionType.TurnedOff,
                ScreenId = target.MonitorHandler
            };

            await _unitOfWork.SchedulesRepository.DeleteAsync(new[] { id });
            var assignedPlaylistId = await _unitOfWork.MonitorsRepository.GetAssignedPlaylistIdAsync(target.MonitorHandler, target.MachinePhysicalAddress);
            // StopContent is sent only when the monitor's assigned playlist is this schedule's
            // playlist and ScheduleHelper judges the schedule started. Otherwise the monitor keeps
            // playing what it has.
            if (assignedPlaylistId == target.PlaylistId && ScheduleHelper.IsSecheduleStarted(target))
            {
                _hubContext.Clients.Group(target.MachinePhysicalAddress)
                            ?.StopContent(target.MonitorHandler);
            }
            _hubContext.Clients.Group(target.MachinePhysicalAddress)
                                ?.ScheduleUpdated(notifyModel);

            NotfyWebScheduleChanged(target.MonitorHandler, target.MachinePhysicalAddress);

            _log.Info($"RemoveScheduleAsync - removed schedule { id } by user { _currentUserDataService.UserName.Value }");
        }

        // notify web interface
        private void NotfyWebScheduleChanged(string handler, string physicalAddress, Schedule schedule = null)
        {
            // The web group name comes from MonitorKey.CreateFormattedString(physicalAddress,
            // handler), which is separate from the machine group named by the bare address.
            _hubContext.Clients.Group(MonitorKey.CreateFormattedString(physicalAddress, handler))?
                .SchedulesUpdated(schedule);
        }

        /// <summary>
        /// Deletes this monitor's ByDate schedules whose EndDate is before today's date. It runs
        /// before the overlap checks so expired schedules cannot block a new or changed one.
        /// </summary>
        private async Task RemoveObsolateSchedules(Schedule target)
        {
            var currentSchedules = await _unitOfWork.SchedulesRepository.SelectByMonitorAsync(target.MonitorHandler, target.MachinePhysicalAddress);
            // An empty or null result ends the method without calling DeleteAsync.
            if (currentSchedules == null || !currentSchedules.Any()) return;

            // Compares against midnight today. An EndDate of yesterday 23:00 is deleted, while one
            // dated today is kept. A null EndDate compares as false under lifted comparison, so
            // such schedules are never deleted here.
            var obsolateSchedules = currentSchedules
                .Where(e => e.ScheduleType == (int)ScheduleType.ByDate && e.EndDate < DateTime.Now.Date)
                .Select(e => e?.Id).ToArray();
            if (obsolateSchedules == null || !obsolateSchedules.Any()) return;

            // Null ids from the nullable projection are dropped before the delete.
            var ids = obsolateSchedules.Where(x => x.HasValue)
                .Select(x => x.Value).ToArray();

            await _unitOfWork.SchedulesRepository.DeleteAsync(ids);
        }
    }
}
