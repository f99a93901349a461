using System.Windows.Forms;

namespace AldeLix.Forms
{
    /// <summary>
    /// A borderless window behind the content of a screen that shows the screen's background
    /// picture, stretched to the screen.
    /// </summary>
    public class BackgroundImageForm : Form
    {
        public BackgroundImageForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackgroundImageLayout = ImageLayout.Stretch;
        }
    }
}
