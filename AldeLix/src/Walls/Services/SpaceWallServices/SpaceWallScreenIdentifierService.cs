/*
 * Shows an identification overlay centered on each connected screen that the registry service
 * reports, labelled with that screen's client IP and index, and closes the overlays on request.
 * TurnOnIdentifyScreens first closes any open overlays, then starts one thread per matched screen.
 * Each thread creates its overlay, records it in the shared static list and blocks in ShowDialog
 * until the overlay is closed. TurnOffIdentifyScreens runs Close on each overlay's own thread and
 * then empties the list. Because the list and locks are static, all instances share one set of
 * overlays.
 */
using AldeLix.Walls.Forms;
using AldeLix.Walls.Interfaces;
using AldeLix.Walls.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AldeLix.Walls.Managers;

namespace AldeLix.Walls.Services.SpaceWallServices
{
    public class SpaceWallScreenIdentifierService : IScreenIdentifierService
    {
        /// <summary>
        /// _lockIdentifyOn serializes whole turn-on calls; _lockIdentifyOff guards the overlay
        /// list, which both the turn-off path and the overlay threads change.
        /// </summary>
        private static readonly object _lockIdentifyOn = new object();
        private static readonly object _lockIdentifyOff = new object();

        private static List<WallSplashNameId> _wallSplashes;

        public void TurnOnIdentifyScreens()
        {
            lock (_lockIdentifyOn)
            {
                TurnOffIdentifyScreens();
                
                var registryService = WallsSettingsManager.GetRegistryService() as ISpaceWallRegistryService;
                if (registryService is null)
                    throw new Exception("No drivers intalled");

                var screenDetails = registryService?.GetScreensDetails();

                _wallSplashes = new List<WallSplashNameId>();

                if (Screen.AllScreens == null)
                    return;

                foreach (var screen in Screen.AllScreens)
                {
                    // Windows screens are matched to registry entries by device name, and a screen
                    // the registry does not list gets no overlay.
                    IdentityScreenModel currentScreen = screenDetails?
                        .FirstOrDefault(item => item.DisplayName == screen.DeviceName);

                    if (currentScreen is null)
                        continue;

                    // Each overlay gets its own thread because ShowDialog runs a modal message
                    // loop that blocks until the window closes; the using block disposes the form
                    // once that loop ends.
                    new Thread(() =>
                    {
                        using (var identityWindow = new WallSplashNameId(currentScreen.ClientIp, currentScreen.Index.ToString(), screen.Bounds))
                        {
                            if (identityWindow is null)
                                throw new Exception("Monitor couldn't found");

                            // Adding under the off-lock keeps the list consistent while
                            // TurnOffIdentifyScreens may be iterating it.
                            lock (_lockIdentifyOff)
                                _wallSplashes.Add(identityWindow);

                            SetFormLocation(screen, identityWindow);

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
                        try
                        {
                            // Close has to run on the thread that owns the window, so it is queued
                            // there and EndInvoke waits for it to finish.
                            var result = wallSplash.BeginInvoke(new Action(wallSplash.Close));
                            wallSplash.EndInvoke(result);
                        }
                        catch (InvalidOperationException)
                        {
                            // The overlay has no live window handle, so there is nothing to close.
                        }
                    }

                    _wallSplashes.Clear();
                }
            }
        }

        /// <summary>
        /// Centers the form on the screen: for a screen at X=1920, 1920 wide, and a form 400 wide,
        /// Left = 1920 + 960 - 200 = 2680.
        /// </summary>
        private static void SetFormLocation(Screen screen, Form identityWindow)
        {
            identityWindow.Left = screen.Bounds.X + (int) Math.Round(0.5 * screen.Bounds.Width)
                                                  - (int) Math.Round(0.5 * identityWindow.Width);

            identityWindow.Top = screen.Bounds.Y + (int) Math.Round(0.5 * screen.Bounds.Height)
                                                 - (int) Math.Round(0.5 * identityWindow.Height);
        }
    }
}
