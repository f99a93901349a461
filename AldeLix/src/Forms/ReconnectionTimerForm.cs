using System.Drawing;
using System.Windows.Forms;

namespace AldeLix.Forms
{
    /// <summary>
    /// Asks what to do while the server cannot be reached: reconnect now (OK), keep waiting for
    /// the next attempt (No) or exit the agent (Abort).
    /// </summary>
    public static class ReconnectionTimerForm
    {
        private static bool _isOpen;

        /// <summary>
        /// Null when the window is already open.
        /// </summary>
        public static DialogResult? Show(int secondsToNextAttempt)
        {
            if (_isOpen)
            {
                return null;
            }

            _isOpen = true;
            try
            {
                using (var form = new Form
                {
                    Text = "Server unavailable",
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    StartPosition = FormStartPosition.CenterScreen,
                    MaximizeBox = false,
                    MinimizeBox = false,
                    ClientSize = new Size(380, 110)
                })
                {
                    form.Controls.Add(new Label
                    {
                        Text = $"The server cannot be reached. The next attempt to reconnect is in {secondsToNextAttempt} s.",
                        Location = new Point(12, 12),
                        Size = new Size(356, 40)
                    });
                    form.Controls.Add(new Button { Text = "Reconnect now", DialogResult = DialogResult.OK, Location = new Point(12, 70), Width = 110 });
                    form.Controls.Add(new Button { Text = "Keep waiting", DialogResult = DialogResult.No, Location = new Point(135, 70), Width = 110 });
                    form.Controls.Add(new Button { Text = "Exit", DialogResult = DialogResult.Abort, Location = new Point(258, 70), Width = 110 });
                    return form.ShowDialog();
                }
            }
            finally
            {
                _isOpen = false;
            }
        }
    }
}
