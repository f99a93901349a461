/*
 * A borderless, topmost window that covers one display's bounds and shows a client address above a
 * large identifier, with a logo near its lower-left corner. The designer gives the form the same
 * green as both its BackColor and its TransparencyKey, so only the labels, the blue table and the
 * logo stay visible. The full constructor fills the labels, then sizes the window before
 * positioning its parts.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;

namespace AldeLix.Walls.Forms
{
    public partial class WallSplashNameId : Form
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WallSplashNameId()
        {
        }

        /// <summary>
        /// SetBounds must run before SetPanelBounds, because the centering and the logo position
        /// are derived from the window's new size.
        /// </summary>
        public WallSplashNameId(string clientIp, string id, Rectangle bounds)
        {
            InitializeComponent();
            ClientIp.Text = clientIp;
            lblWindowsID.Text = id;
            Location = bounds.Location;
            SetFontSize();
            SetBounds(bounds);
            SetPanelBounds();
            lblWindowsID.TextAlign = ContentAlignment.MiddleCenter;
        }

        private void SetFontSize()
        {
            // Replaces the bold designer font with a regular 65-point font of the same family.
            ClientIp.Font = new Font("Microsoft Sans Serif", 65);
        }

        /// <summary>
        /// Centers the table inside panel1 and places the logo near the bottom of the window. For
        /// example, a 1920-wide panel holding the 976-wide table gives Left = (1920 − 976) / 2 =
        /// 472. A 1080-high window puts the logo's top at 855.
        /// </summary>
        private void SetPanelBounds()
        {
            tableLayoutPanel1.Left = (panel1.Width - tableLayoutPanel1.Width) / 2;
            tableLayoutPanel1.Top = (panel1.Height - tableLayoutPanel1.Height) / 2;
            picLogo.Location = new Point(60, (Size.Height) - 225);
        }

        private void SetBounds(Rectangle bounds)
        {
            Width = bounds.Width;
            Height = bounds.Height;
        }

        private void panel1_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
