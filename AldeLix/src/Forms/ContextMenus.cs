using System;
using System.Windows.Forms;

namespace AldeLix.Forms
{
    /// <summary>
    /// The tray icon's menu: log out, or stop the content and exit.
    /// </summary>
    public class ContextMenus
    {
        public event EventHandler LogOutClicked;
        public event EventHandler ExitClicked;

        public ContextMenuStrip Create()
        {
            var menu = new ContextMenuStrip();

            var logOut = new ToolStripMenuItem("Log out");
            // The menu item, not this object, is passed on as the sender.
            logOut.Click += (s, e) => LogOutClicked?.Invoke(s, e);
            menu.Items.Add(logOut);

            menu.Items.Add(new ToolStripSeparator());

            var exit = new ToolStripMenuItem("Exit");
            exit.Click += (s, e) =>
            {
                // Subscribers run before Application.Exit, so they can stop the content while the
                // forms are still open.
                ExitClicked?.Invoke(s, e);
                Application.Exit();
            };
            menu.Items.Add(exit);

            return menu;
        }
    }
}
