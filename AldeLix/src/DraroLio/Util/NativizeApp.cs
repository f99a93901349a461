using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Zenlelin.Domain.Core.Constants.Desktop;
using Zenlelin.Domain.Core.Entities;
using AldeLix.DraroLio.Info_classes;
using AldeLix.Helpers;

namespace AldeLix.DraroLio.Util
{
    /// <summary>
    /// Turns a playlist item sent by the server into the application the agent starts on a
    /// screen.
    /// </summary>
    public static class NativizeApp
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The program is the item's local launcher, else the first of its launcher's paths that
        /// exists on this machine, else its first path. Each link of the item gives one parameter:
        /// a file's place in the playlist data folder, or the link itself. An item without links
        /// gets the launcher's boot parameters, its full-screen parameters when the item opens in
        /// full screen, and the item's custom parameters, as one parameter. Null when the item
        /// names no program.
        /// </summary>
        public static ApplicationInfo Nativize(this PlaylistItem item, ScreenInfo1 screen)
        {
            var launcher = InternetExplorerHelper.CheckAndRemove32BitPath(item.Launcher);
            var paths = launcher?.Paths?.Select(p => p.Path).Where(p => !string.IsNullOrWhiteSpace(p)).ToList() ?? new List<string>();
            var fullPath = item.IsLocal && !string.IsNullOrWhiteSpace(item.LocalLauncher)
                ? item.LocalLauncher
                : paths.FirstOrDefault(System.IO.File.Exists) ?? paths.FirstOrDefault();

            if (string.IsNullOrWhiteSpace(fullPath))
            {
                _log.Warn($"Playlist item {item.Id} '{item.PlaylistItemTitle}' names no program; it is not played on screen {screen?.ScreenID}.");
                return null;
            }

            var links = item.PlaylistItemLinks ?? new List<PlaylistItemLink>();
            var filesPath = DirectoryHelper.GetPlaylistDataFilesPath();
            var parameters = links
                .Select(link => link.IsFile && link.File != null ? Path.Combine(filesPath, link.File.FileName) : link.Link)
                .ToList();
            if (!parameters.Any())
            {
                var ownParameters = string.Empty.ConcatWithSpace(
                    launcher?.BootParameters,
                    item.OpenInFullScreen ? launcher?.FullScreenParameters : null,
                    item.CustomParameters);
                if (ownParameters.Length > 0)
                {
                    parameters.Add(ownParameters);
                }
            }

            return new ApplicationInfo
            {
                ID = item.Id,
                ScreenID = screen?.ScreenID,
                FullPath = fullPath,
                PName = Path.GetFileNameWithoutExtension(fullPath.Trim('"')),
                Title = item.PlaylistItemTitle,
                SchedulerTitle = item.PlaylistItemTitle,
                Parameters = parameters,
                PlaylistItemLinks = links,
                PositionInPlaylist = item.Position,
                TimeDuration = item.Duration ?? TimeSpan.FromSeconds(DesktopConstants.DefaultDurationInSeconds),
                UseExactFolderDuration = item.UseExactFolderDuration,
                IsTouchAllowed = item.IsTouchAllowed,
                SkipIfNoInternet = item.SkipIfNoInternet,
                IncognitoMode = item.IncognitoMode,
                IsMuted = item.IsMuted,
                IsContentStretched = item.IsContentStretched,
                LayoutSplitViewType = item.LayoutSplitViewType,
                Order = item.Order,
                Theme = item.Theme,
                RssConfigs = item.RssConfigs,
                BordersSettings = item.BordersSettings,
                IsAppWatchdogEnabled = launcher?.EnableAppWatchdog ?? true
            };
        }
    }
}
