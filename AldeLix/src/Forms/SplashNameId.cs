using System.Drawing;
using System.Windows.Forms;

namespace AldeLix.Forms
{
    /// <summary>
    /// Covers one screen with its name, its number and the address of the machine that shows it,
    /// so that a user can tell the screens apart. With showScreenNameOnly only the name is shown.
    /// </summary>
    public class SplashNameId : Form
    {
        private readonly Label lblName = new Label();
        private readonly Label lblWindowsID = new Label();
        private readonly Label lblClientIp = new Label();

        public SplashNameId(string name, string id, Rectangle bounds, string clientIp, bool showScreenNameOnly)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.LightSkyBlue;
            ForeColor = Color.White;
            Bounds = bounds;

            lblWindowsID.Dock = DockStyle.Fill;
            lblWindowsID.TextAlign = ContentAlignment.MiddleCenter;
            // The number gets the largest font and the middle of the form, left between the name
            // and address strips.
            lblWindowsID.Font = new Font("Microsoft Sans Serif", 200F, FontStyle.Bold);

            lblName.Dock = DockStyle.Top;
            // The name strip is a fifth and the address strip an eighth of the screen height; on a
            // 1080 px screen that is 216 and 135 px, leaving 729 px for the number.
            lblName.Height = bounds.Height / 5;
            lblName.TextAlign = ContentAlignment.MiddleCenter;
            lblName.Font = new Font("Microsoft Sans Serif", 48F, FontStyle.Bold);

            lblClientIp.Dock = DockStyle.Bottom;
            lblClientIp.Height = bounds.Height / 8;
            lblClientIp.TextAlign = ContentAlignment.MiddleCenter;
            lblClientIp.Font = new Font("Microsoft Sans Serif", 32F);

            // The Fill label is added first, so it is docked last and takes only the space the top
            // and bottom strips leave.
            Controls.Add(lblWindowsID);
            Controls.Add(lblName);
            Controls.Add(lblClientIp);

            // No refresh here, because the form is not shown yet.
            SetSplash(name, id, clientIp, showScreenNameOnly, false);
        }

        public void UpdateName(string name)
        {
            lblName.Text = name;
        }

        /// <summary>
        /// Shows new values; refresh repaints the form at once.
        /// </summary>
        public void SetSplash(string name, string id, string clientIp, bool showScreenNameOnly, bool refresh)
        {
            lblName.Text = name;
            lblWindowsID.Text = id;
            lblClientIp.Text = clientIp;
            lblWindowsID.Visible = !showScreenNameOnly;
            lblClientIp.Visible = !showScreenNameOnly;
            if (showScreenNameOnly)
            {
                // With only the name shown, the name fills the whole form, since the other labels
                // are hidden.
                lblName.Dock = DockStyle.Fill;
            }
            else
            {
                lblName.Dock = DockStyle.Top;
            }

            if (refresh)
            {
                Refresh();
            }
        }
    }
}
