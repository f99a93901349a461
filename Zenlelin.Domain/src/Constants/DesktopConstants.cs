/*
 * Literal settings shared by the desktop client: endpoint names, reconnect limits, local file and
 * folder names, and defaults. They hold no state or logic, so changing a value changes every place
 * that reads it.
 */
using System;

namespace Zenlelin.Domain.Constants
{
    public static class DesktopConstants
    {
        /// <summary>
        /// The endpoint address and Api names are static readonly and read at run time, whereas the
        /// const members below are copied into referencing assemblies at compile time, so those
        /// assemblies must be rebuilt to pick up a changed const.
        /// </summary>
        public static readonly String WebServiceUrl = "http://localhost:60665/";
        public readonly static string ShutDownApi = "ShutDown";
        public readonly static string RestartApi = "Restart";
        public const int SignalRReconnectDelayInSeconds = 13;
        public const int SignalRReconnectAttemptsNumber = 42;
        /// <summary>
        /// JSONActions.ConfigFolder builds its folder from string literals equal to
        /// DefaultAppFolder and AppFilesFolder rather than from these constants, so editing them
        /// here does not move those JSON files.
        /// </summary>
        public const string AppFilesFolder = "zenlelin-client";
        public const string AppPlaylistFilesFolder = "playlist-data";
        public const int NULL_INT_VALUE = -999999;
        public const string DataFileName = "data.json";
        public const string ConfigsFileName = "configs.json";
        public const string SynchDBFileName = "synch.json";
        public const string SchedulesFileName = "schedules.json";
        public const string AuthFileName = "auth.json";
        public readonly static string GetDataApi = "GetData";
        public readonly static string ShutDownScheduleApi = "ShutDownSchedule";
        public readonly static string RestartScheduleApi = "RestartSchedule";
        public readonly static string OffClientApi = "OffClient";
        public readonly static string OnClientApi = "OnClient";
        public readonly static string GetScheduleApi = "GetSchedule";
        public readonly static string GetScheduleData = "FetchScheduleData";
        public readonly static string GetMachineData = "FetchMachineData";
        /// <summary>
        /// This is an enum value, not a path; Environment.GetFolderPath is needed to turn it into a
        /// directory on the current machine.
        /// </summary>
        public const Environment.SpecialFolder ApplicationAllowedPath =
             Environment.SpecialFolder.CommonApplicationData;
        public const string PlaylistResourcesFilesDirectory = "C:\\zenlelin-playlist-data";
        public const string DefaultAppFolder = "Bravavan Technologies";
        public const int DefaultDurationInSeconds = 60;
        public const int DefaultSnapshotInterval = 1;
        public const bool DefaultHasProxy = false;
        public const string DesktopClientName = "MonitorsAnywhere Client  v 0.85.0.5";
        public const int DefaultSplashTimeoutInSeconds = 5;
        public const string ClientVersion = "v 0.85.0.5";
    }
}
