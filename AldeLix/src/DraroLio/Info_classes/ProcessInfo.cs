/*
 * ProcessInfo records a running process together with the screen it appears on: its id, name,
 * title, path, screen name and id, screen index and window handle. ExecProcess pairs a Process
 * with a flag that says whether it should be sent to a screen.
 */
using System;
using System.Diagnostics;

namespace AldeLix.DraroLio.Info_classes
{
    public class ProcessInfo
    {
        public ProcessInfo()
        {
        }

        /// <summary>
        /// Fills in the properties only when id is positive. With an id of 0 or less, every
        /// property keeps its default, so PID stays 0 and the strings stay null.
        /// </summary>
        public ProcessInfo(int id, string name, string title, string path, string screenName, string screenID, int? index, IntPtr? windowHandle = null)
        {
            if (id > 0)
            {
                PID = id;
                PName = name;
                PTitle = title;
                FullPath = path;
                ScreenName = screenName;
                ScreenID = screenID;
                ScreenIndexInAllScreens = index;

                WindowHandle = windowHandle;
            }
        }

        public int PID { get; set; }
        public string PName { get; set; }
        public string FullPath { get; set; }
        public string ScreenName { get; set; }
        public string PTitle { get; set; }
        public string ScreenID { get; set; }
        public int? ScreenIndexInAllScreens { get; set; }
        public IntPtr? WindowHandle { get; set; }
    }


    public class ExecProcess
    {
        /// <summary>
        /// The sendToScreen flag defaults to true, so callers pass false only to keep the process
        /// off a screen.
        /// </summary>
        public ExecProcess(Process proc, bool sendToScreen = true)
        {
            Process = proc;
            SendToScreen = sendToScreen;
        }
        public Process Process { get; set; }
        public bool SendToScreen { get; set; }

    }
}
