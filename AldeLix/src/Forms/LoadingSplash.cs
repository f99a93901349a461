using System.Reflection;
using System.Windows.Forms;
using Zenlelin.Domain.Core.Constants.Desktop;

namespace AldeLix.Forms
{
    /// <summary>
    /// The start-up window: the agent's version and the step it is loading.
    /// </summary>
    public class LoadingSplash : Form
    {
        private readonly Label lblVersion = new Label();
        private readonly Label lblStep = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();

        public LoadingSplash()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Width = 420;
            Height = 120;

            lblVersion.Dock = DockStyle.Top;
            lblStep.Dock = DockStyle.Top;
            progressBar.Dock = DockStyle.Bottom;
            progressBar.Maximum = 5;

            Controls.Add(lblStep);
            Controls.Add(lblVersion);
            Controls.Add(progressBar);
        }

        public void AdvanceVersion()
        {
            lblVersion.Text = string.Format(DesktopConstants.DesktopClientNameWithVersion, Assembly.GetExecutingAssembly().GetName().Version);
        }

        /// <summary>
        /// Shows the next loading step and moves the progress bar on by one.
        /// </summary>
        public void AdvancePG(string step)
        {
            lblStep.Text = step;
            if (progressBar.Value < progressBar.Maximum)
            {
                progressBar.Value++;
            }
        }
    }
}
