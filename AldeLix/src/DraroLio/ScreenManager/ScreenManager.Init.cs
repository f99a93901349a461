/*
 * Runs screen-management startup in a fixed order: an optional boot-time delay, loading registered
 * screens, stopping content left running, rebuilding screen info and backgrounds, watching display
 * changes, collecting processes and applications, then firing start options. Progress goes to the
 * splash only while it exists and is unfinished.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using AldeLix.Helpers;
using AldeLix.Services.Singletones;
using AldeLix.DraroLio.Info_classes;
using System.Timers;
using System.Net.NetworkInformation;

namespace AldeLix.DraroLio.ScreenManager {
    public static partial class ScreenManager {

        public static void Init(bool isForcedRestart = false) {



            // Only on a fresh boot (uptime of two minutes or less) the calling thread blocks for
            // StartPlayingDelay seconds; a value of 30 gives a 30000 ms sleep.
            if (UpTimeMinutes() <= 2) {
                Thread.Sleep(Services.Singletones.SettingsService.SettingsService.Instance.Config.StartPlayingDelay * 1000);
            }


            if (IsSplashFinished == false && Splash != null) {
                Splash.Invoke((Action)(() => Splash.AdvanceVersion()));
            }


            // Splash.Invoke runs each update lambda on the splash's thread, not on Init's caller.
            if (IsSplashFinished == false && Splash != null) {


                Splash.Tag = "Loading From Database ";
                Splash.Invoke((Action)(() => Splash.AdvancePG(Splash.Tag.ToString())));
            }

            FillMyRegisteredScreens();
            // attempting to close all screens in case app was restarted 
            // by forced restart for example
            if (ScreenInfoList != null) {
                foreach (var sInfo in ScreenInfoList) {
                    if (sInfo.IsSchedulerRunning())
                        sInfo.ContentManager.StopContent(false);
                }
            }

            if (IsSplashFinished == false && Splash != null) {
                Splash.Tag = "Loading Info ";
                Splash.Invoke((Action)(() => Splash.AdvancePG(Splash.Tag.ToString())));
            }

            FillScreensInfoList();
            SendBackgoundToScreens();

            if (IsSplashFinished == false && Splash != null) {

                Splash.Tag = "Loading Processes";
                Splash.Invoke((Action)(() => Splash.AdvancePG(Splash.Tag.ToString())));
            }


            // Subscribed only after FillScreensInfoList, so display changes during the earlier
            // steps go unhandled.
            SystemEvents.DisplaySettingsChanged += new EventHandler(UpdateScreenInfo);



            GetAllRelevantRunningProcesses();
            FillApplications();


            if (IsSplashFinished == false && Splash != null) {
                Splash.Tag = "Loading Events ";
                Splash.Invoke((Action)(() => Splash.AdvancePG(Splash.Tag.ToString())));
            }


            FireStartOptions(isForcedRestart);


        }
    }
}
