/*
 * Applies a schedule change received as a command to the screen whose ID equals ScreenId. Action
 * picks one of four handlers by ScheduleActionType and starts it on a new thread through
 * runHandler, which logs any exception the handler throws. Each handler finds the screen in the
 * shared ScreenManager list and throws if it is absent. The created, updated and turned-on
 * handlers then synchronize the playlist's files before handing the Schedule to the screen's
 * content manager; the turned-off handler skips the file step. Schedule and ScheduleActionType
 * must be set before Action is called.
 */
using log4net;
using System;
using System.Linq;
using System.Threading;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.RealtimeInteraction.Enumerations;
using AldeLix.DraroLio;
using AldeLix.Services.Singletones;

namespace AldeLix.CommandPackageEntities
{
    public class ScheduleActionsCommandPackage : AbstractCommandPackage
    {
        private static readonly ILog scheduleLog = LogManager.GetLogger(typeof(ScheduleActionsCommandPackage));

        public ScheduleActionsCommandPackage()
        {
        }

        public Schedule Schedule { get; set; }
        public ScheduleActionType ScheduleActionType { get; set; }

        /// <summary>
        /// Returns true once the worker thread has started, so the result does not tell whether the
        /// change succeeded; exceptions thrown in the handlers stay on that thread and are logged there.
        /// </summary>
        public override bool Action()
        {
            // An unrecognised action type throws here on the caller's thread, before any worker
            // thread is started.
            switch (ScheduleActionType)
            {
                case ScheduleActionType.Created:
                    // The lambda captures this instance, so the handler reads Schedule and
                    // ScreenId when the thread runs, not when Action is called.
                    new Thread(() => runHandler(onScheduleCreated)).Start();
                    break;
                case ScheduleActionType.Updated:
                    new Thread(() => runHandler(onScheduleUpdated)).Start();
                    break;
                case ScheduleActionType.TurnedOff:
                    new Thread(() => runHandler(onScheduleTurnedOff)).Start();
                    break;
                case ScheduleActionType.TurnedOn:
                    new Thread(() => runHandler(onScheduleTurnedOn)).Start();
                    break;
                default:
                    throw new ArgumentException(ExceptionMessagesDesktopConstants.UnknownPlaylistChangesType);
            }
            return true;
        }

        /// <summary>
        /// An exception that escaped a thread's start method would terminate the process in .NET;
        /// catching and logging it here keeps a failed schedule change from doing that.
        /// </summary>
        private static void runHandler(ThreadStart handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                scheduleLog.Error(ex);
            }
        }

        public void onScheduleCreated()
        {
            var screen = DraroLio.ScreenManager.ScreenManager.ScreenInfoList.FirstOrDefault(s => s.ScreenID == ScreenId);
            if(screen == null) throw new Exception(ExceptionMessagesDesktopConstants.StartSchedulerCommandPackage + 
                                                       string.Format(ExceptionMessagesDesktopConstants.ScreenNotFound, ScreenId));
            // If SynchFiles throws, CreateSchedule is never reached and runHandler logs the error.
            SynchService.SynchFiles(Schedule.Playlist.PlaylistItems);
            screen.ContentManager.CreateSchedule(Schedule);
        }

        public void onScheduleUpdated()
        {
            var screen = DraroLio.ScreenManager.ScreenManager.ScreenInfoList.FirstOrDefault(s=>s.ScreenID == ScreenId);
            if (screen == null) throw new Exception(ExceptionMessagesDesktopConstants.StartSchedulerCommandPackage +
                                                       string.Format(ExceptionMessagesDesktopConstants.ScreenNotFound, ScreenId));
            SynchService.SynchFiles(Schedule.Playlist.PlaylistItems);
            screen.ContentManager.UpdateSchedule(Schedule);
        }

        public void onScheduleTurnedOn()
        {
            var screen = DraroLio.ScreenManager.ScreenManager.ScreenInfoList.FirstOrDefault(s => s.ScreenID == ScreenId);
            if (screen == null) throw new Exception(ExceptionMessagesDesktopConstants.StartSchedulerCommandPackage +
                                                       string.Format(ExceptionMessagesDesktopConstants.ScreenNotFound, ScreenId));
            SynchService.SynchFiles(Schedule.Playlist.PlaylistItems);
            screen.ContentManager.TurnOnSchedule(Schedule);
        }

        public void onScheduleTurnedOff()
        {
            var screen = DraroLio.ScreenManager.ScreenManager.ScreenInfoList.FirstOrDefault(s => s.ScreenID == ScreenId);
            if (screen == null) throw new Exception(ExceptionMessagesDesktopConstants.StartSchedulerCommandPackage +
                                                       string.Format(ExceptionMessagesDesktopConstants.ScreenNotFound, ScreenId));
            // Turning a schedule off needs no playlist files, so no synchronization happens before
            // the call.
            screen.ContentManager.TurnOffSchedule(Schedule);
        }
    }
}
