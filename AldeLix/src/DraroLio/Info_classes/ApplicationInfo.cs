/*
 * Describes one application entry that is launched and tracked on a screen: where the executable
 * is, how its window should look and behave, and the running process and window handle once it
 * starts. FullPath never holds null or an empty string, because the setter swaps those for a
 * default text. The three browser checks look only at how that path ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelin.Domain.Core.Entities;
using Zenlelin.Domain.Core.Enumerations;
using AldeLix.Constants;


namespace AldeLix.DraroLio.Info_classes
{
    public class ApplicationInfo
    { 
        /// <summary>
        /// Backing field for FullPath. It starts as the default text, so the browser checks never
        /// see null unless that constant itself is null.
        /// </summary>
        private string fullPath = GeneralConstants.FUL_PATH_DEFAULT_TEXT;

        public int? ID { get; set; }

        public string FullPath
        {
            get => fullPath;
            // An empty or null value is stored as the default text. For example, setting "" and
            // then reading FullPath gives GeneralConstants.FUL_PATH_DEFAULT_TEXT.
            set => fullPath = string.IsNullOrEmpty(value) ? GeneralConstants.FUL_PATH_DEFAULT_TEXT : value; 
        }
        public List<string> Parameters { get; set; }
        public string ScreenID { get; set; }
        public int? PID { get; set; }
        public string PName { get; set; }
        public string Title { get; set; }
        public string SchedulerTitle { get; set; }
        /// <summary>
        /// New entries start maximized unless a caller clears this.
        /// </summary>
        public bool WindowStateMaximized { get; set; } = true;
        public bool HideIconInTaskbar { get; set; }
        public TimeSpan TimeDuration { get; set; }
        public bool UseExactFolderDuration { get; set; }
        public bool IsTouchAllowed { get; set; }
        public Process proc { get; set; }
        public bool AvoidSendingToScreen { get; set; }
        public IntPtr? Hwnd { get; set; }
        public int PositionInPlaylist { get; set; }
        public bool SkipIfNoInternet { get; set; }
        public bool IncognitoMode { get; set; }
        public bool IsMuted { get; set; }
        public bool IsContentStretched { get; set; }
        public LayoutSplitViewType LayoutSplitViewType { get; set; }
        public SortOrder Order { get; set; }
        public BrowserTheme Theme { get; set; }
        public RssTickerSettings RssConfigs { get; set; }
        /// <summary>
        /// The watchdog is on by default for every new entry.
        /// </summary>
        public bool IsAppWatchdogEnabled { get; set; } = true;
        public BordersSettings BordersSettings { get; set; }

        public List<PlaylistItemLink> PlaylistItemLinks { get; set; }



        /// <summary>
        /// The match is ordinal-free but case-sensitive and ignores surrounding whitespace.
        /// "C:\Apps\chrome.exe " matches, while "CHROME.EXE" does not, and neither does any other
        /// path that merely ends in these characters.
        /// </summary>
        public bool IsChrome()
        {
            return !string.IsNullOrWhiteSpace(fullPath) && fullPath.Trim().EndsWith("chrome" + ".exe");
        }

        /// <summary>
        /// Uses the same trimmed, case-sensitive suffix test as IsChrome, but against the launcher
        /// executable name.
        /// </summary>
        public bool IsChromeLauncher()
        {
            return !string.IsNullOrWhiteSpace(fullPath) && fullPath.Trim().EndsWith("ZENLELINChromeLauncher" + ".exe");
        }

        /// <summary>
        /// Uses the same suffix test as IsChrome, for the Edge executable name.
        /// </summary>
        public bool IsEdge()
        {
            return !string.IsNullOrWhiteSpace(fullPath) && fullPath.Trim().EndsWith("msedge" + ".exe");
        }
    }
}
