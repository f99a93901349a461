/*
 * Owns one tray icon, created lazily, together with its context menu, and re-raises the menu's
 * LogOut and Exit clicks through its own events. ShowNotification shows a balloon and records
 * until when it should stay. If the balloon closes before that time, it is reopened with a
 * 60-second timeout, and HideNotification ends that window. A left click while the server is
 * unavailable closes every open form and shows the reconnection dialog.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zenlelin.Domain.Core.Constants;
using Zenlelin.Domain.Core.Constants.Desktop;
using AldeLix.Forms;
using AldeLix.Helpers;
using AldeLix.DraroLio.Util;
using AldeLix.Services.Singletones;

namespace AldeLix.Services.UIworkers
{
    internal class TrayIconService : IDisposable
    {
        private static TrayIconService instance;
        private readonly NotifyIcon notifyIcon;
        private readonly ContextMenus contextMenu = new ContextMenus();
        private bool isSettingLoaded = false;

        private static readonly object padlock = new object();

        public event EventHandler LogOutClicked;
        public event EventHandler ExitClicked;

        public static TrayIconService Instance
        {
            get
            {
                // The lock guarantees a single instance when Instance is read from several
                // threads. Init creates the instance without taking the lock.
                lock (padlock)
                {
                    return instance ??
                           (instance = new TrayIconService());
                }
            }
        }

        private TrayIconService()
        {
            notifyIcon = new NotifyIcon();

            // Menu clicks are forwarded through this service's events, keeping the original
            // sender.
            contextMenu.LogOutClicked += (s, e) => LogOutClicked(s, e);
            contextMenu.ExitClicked += (s, e) => ExitClicked(s, e);

            notifyIcon.MouseClick += ni_MouseClick;

            notifyIcon.Icon = Properties.Resources.favicon;
            notifyIcon.Text = string.Format(DesktopConstants.DesktopClientNameWithVersion, AldeLix.Services.ClientControl.ClientService.GetClientVersion());
            notifyIcon.Visible = true;

            notifyIcon.BalloonTipShown += ni_BalloonTipShown;
            notifyIcon.BalloonTipClosed += ni_BalloonTipClosed;

            notifyIcon.ContextMenuStrip = contextMenu.Create();
        }

        public static void Init()
        {
            if (instance == null)
                instance = new TrayIconService();
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }

        private void ni_BalloonTipShown(object sender, EventArgs e)
        {

        }

        private void ni_BalloonTipClosed(object sender, EventArgs e)
        {
            // Reopens the balloon only inside the requested window, and not while ShowBalloon is
            // still running. For example, a 5-second notification at 12:00:00 sets the limit to
            // 12:00:05, so a close at 12:00:02 reopens it, while a close after 12:00:05 ends it.
            if (m_showUntil > DateTime.Now && !m_isShowingBalloon)
                ShowBalloon(60000);
        }

        private bool m_isShowingBalloon;

        /// <summary>
        /// Mono closes the balloon on screen inside ShowBalloonTip and raises BalloonTipClosed there;
        /// the flag keeps that event from showing the balloon again, which would recurse.
        /// </summary>
        private void ShowBalloon(int timeout)
        {
            m_isShowingBalloon = true;
            try
            {
                notifyIcon.ShowBalloonTip(timeout);
            }
            finally
            {
                m_isShowingBalloon = false;
            }
        }

        private DateTime m_showUntil = DateTime.MinValue;
        public void ShowNotification(string title, string text, int seconds = 1 , ToolTipIcon icon = ToolTipIcon.Info)
        {
            notifyIcon.BalloonTipTitle = title;
            notifyIcon.BalloonTipText = text;
            notifyIcon.BalloonTipIcon = icon;
            ShowBalloon(seconds*1000);
            // Set after the balloon is shown, but a close raised during ShowBalloon is already
            // blocked by the flag.
            m_showUntil = DateTime.Now.AddSeconds(seconds);
        }

        public void HideNotification()
        {
            m_showUntil = DateTime.MinValue;
        }

        private void ni_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (!SetupService.IsServerEnable)
                {
                    // ToList takes a snapshot, because closing forms changes Application.OpenForms
                    // while it is being enumerated.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Hide();
                        form.Close();
                    }
                    // A null result does nothing, and OK stops the timer and reloads the client.
                    // No does nothing, and any other result exits the process with ExitCode1.
                    var result = ReconnectionTimerForm.Show(ReconnectionTimerHelper.CurrentTime);
                    if(!result.HasValue) return;
                    if (result == DialogResult.OK)
                        ReconnectionTimerHelper.StopTimerAndReloadClient();
                    else if (result == DialogResult.No) return;
                    else Environment.Exit(DesktopConstants.ExitCode1);
                }
            }
        }
    }
}
