/*
 * Shows an identification overlay on each non-primary screen known to ScreenManager, labelled with
 * the screen's Name and IndexByUID and placed at its ScreenBounds, and closes the overlays on
 * request. As in SpaceWallScreenIdentifierService, each overlay runs its own modal loop on a
 * dedicated thread. Each overlay is recorded in a static list, shared by all instances and guarded
 * by _lockIdentifyOff, and TurnOffIdentifyScreens walks that list to close them.
 */
using AldeLix.DraroLio.ScreenManager;
using AldeLix.DraroLio;
using AldeLix.Walls.Forms;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.Managers;
using Zenlelin.Common.Domain.Models.WallsModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AldeLix.Walls.Services.UsbWallServices
{
    public class UsbWallScreenIdentifierService : IScreenIdentifierService
    {
        private static readonly object _lockIdentifyOn = new object();
        private static readonly object _lockIdentifyOff = new object();

        private static List<WallSplashNameId> _wallSplashes;

        public void TurnOnIdentifyScreens()
        {
            lock (_lockIdentifyOn)
            {
                TurnOffIdentifyScreens();

                var registryService = WallsSettingsManager.GetRegistryService() as IUSBWallRegistryService;

                var preset = registryService.GetPresetFromRegistry();

                _wallSplashes = new List<WallSplashNameId>();

                foreach (var screenInfo in ScreenManager.ScreenInfoList)
                {
                    var screens = Screen.AllScreens.ToList();

                    // Screens whose splash is already marked open are skipped, and so is the
                    // primary screen.
                    if (screenInfo.SplashIsOpen)
                        continue;

                    if (screenInfo.IsPrimaryScreen)
                        continue;

                    var windowsScreen = screens.FirstOrDefault(s => s.DeviceName == screenInfo.WindowsName);

                    // Each thread captures this iteration's screenInfo, since a C# foreach gives
                    // every iteration its own loop variable.
                    new Thread(() =>
                    {
                        // The overlay is placed by the ScreenBounds handed to the form, not by the
                        // matched Windows screen.
                        using (var identityWindow = new WallSplashNameId(screenInfo.Name, screenInfo.IndexByUID.ToString(), screenInfo.ScreenBounds))
                        {
                            lock (_lockIdentifyOff)
                            {
                                _wallSplashes.Add(identityWindow);
                            }

                            identityWindow.WindowState = FormWindowState.Normal;
                            identityWindow.BringToFront();
                            identityWindow.TopLevel = true;
                            identityWindow.Focus();
                            identityWindow.ShowDialog();
                        }
                    }).Start();
                }
            }
        }

        public void TurnOffIdentifyScreens()
        {
            lock (_lockIdentifyOff)
            {
                if (_wallSplashes != null)
                {
                    foreach (WallSplashNameId wallSplash in _wallSplashes)
                    {
                        // Only overlays with a live, undisposed handle are closed; BeginInvoke
                        // does not wait, so Close may still be pending on an overlay thread when
                        // the list is cleared.
                        if (wallSplash != null && !wallSplash.IsDisposed && wallSplash.IsHandleCreated)
                        {
                            try
                            {
                                // The handle can still be destroyed between the check and this
                                // call, which then throws InvalidOperationException, and that
                                // exception is ignored.
                                wallSplash.BeginInvoke(new Action(wallSplash.Close));
                            }
                            catch (InvalidOperationException)
                            {
                            }
                        }
                    }

                    _wallSplashes.Clear();
                }
            }
        }
    }
}
