using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using AldeLix.Services.Auth;
using AldeLix.Services.Singletones;

namespace AldeLix.Forms
{
    /// <summary>
    /// Signs the agent in: with the user's email and password (and a two-factor code when the
    /// account asks for one), or with a code that a user enters on the web to connect this
    /// machine. The token is stored by TokenManager.
    /// </summary>
    public class LoginBox : Form
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so only one login box can be open in the process; a second Show call returns
        /// null instead.
        /// </summary>
        private static bool _isOpen;

        private readonly TextBox txtEmail = new TextBox();
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox txtCode = new TextBox { Visible = false };
        private readonly Label lblCode = new Label { Text = "Code", Visible = false };
        private readonly Label lblStatus = new Label { ForeColor = Color.DarkRed };
        private readonly Button btnSignIn = new Button { Text = "Sign in" };
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread and may set DialogResult
        /// directly.
        /// </summary>
        private readonly Timer tokenTimer = new Timer { Interval = 1000 };

        /// <summary>
        /// OK once a token is stored, Cancel when the user gives up; null when a login box is
        /// already open.
        /// </summary>
        public static new DialogResult? Show()
        {
            if (_isOpen)
            {
                return null;
            }

            // Cleared in finally, so the flag is reset even when the dialog throws.
            _isOpen = true;
            try
            {
                using (var loginBox = new LoginBox())
                {
                    return loginBox.ShowDialog();
                }
            }
            finally
            {
                _isOpen = false;
            }
        }

        private LoginBox()
        {
            Text = "Sign in";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 230);

            AddRow("Email", txtEmail, 12);
            AddRow("Password", txtPassword, 44);
            lblCode.Location = new Point(12, 79);
            txtCode.Location = new Point(100, 76);
            txtCode.Width = 248;
            Controls.Add(lblCode);
            Controls.Add(txtCode);

            lblStatus.Location = new Point(12, 108);
            lblStatus.Size = new Size(336, 50);
            Controls.Add(lblStatus);

            btnSignIn.Location = new Point(192, 192);
            btnSignIn.Click += SignIn_Click;
            Controls.Add(btnSignIn);
            AcceptButton = btnSignIn;

            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 192) };
            Controls.Add(btnCancel);
            CancelButton = btnCancel;

            var lnkCode = new LinkLabel { Text = "Connect with a code", Location = new Point(12, 196), AutoSize = true };
            lnkCode.LinkClicked += ConnectWithCode_Click;
            Controls.Add(lnkCode);

            tokenTimer.Tick += (s, e) =>
            {
                // Any token in TokenManager closes the dialog with OK, whichever path stored it.
                if (new TokenManager().Token != null)
                {
                    tokenTimer.Stop();
                    DialogResult = DialogResult.OK;
                }
            };
            // The timer is stopped and freed with the form, even when the web connection never
            // comes.
            FormClosed += (s, e) => tokenTimer.Dispose();
        }

        private void AddRow(string caption, TextBox textBox, int top)
        {
            // The caption is 3 px lower than its text box so that it sits level with the box's
            // text.
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3) });
            textBox.Location = new Point(100, top);
            textBox.Width = 248;
            Controls.Add(textBox);
        }

        private async void SignIn_Click(object sender, EventArgs e)
        {
            // Disabled while awaiting, so Enter or a second click cannot start a parallel sign-in;
            // finally enables it again on every path, the early return included.
            btnSignIn.Enabled = false;
            lblStatus.Text = string.Empty;
            try
            {
                // On the first click for a two-factor account only the code field is shown; the
                // next click sends the code. Once the field is visible, the check is skipped.
                if (!txtCode.Visible && await IsTwoFactorEnabledAsync())
                {
                    lblCode.Visible = true;
                    txtCode.Visible = true;
                    lblStatus.Text = "Enter the code from your authenticator.";
                    return;
                }

                // The code is sent only when its field is shown; otherwise null.
                var result = await AuthenticationManager.Login(txtEmail.Text, txtPassword.Text, txtCode.Visible ? txtCode.Text : null);
                if (result.Success)
                {
                    new TokenManager().RefreshToken(result.Token);
                    DialogResult = DialogResult.OK;
                    return;
                }

                lblStatus.Text = result.Error;
            }
            catch (Exception ex)
            {
                _logger.Error("Sign in failed", ex);
                lblStatus.Text = ex.Message;
            }
            finally
            {
                btnSignIn.Enabled = true;
            }
        }

        private async System.Threading.Tasks.Task<bool> IsTwoFactorEnabledAsync()
        {
            try
            {
                return await AuthenticationManager.IsTwoFactorEnabledForUserAsync(txtEmail.Text, txtPassword.Text);
            }
            catch (Exception ex)
            {
                // The login below reports what went wrong.
                _logger.Warn("Two-factor check failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the server for a code, shows it, and waits until a user who entered it on the web
        /// connects this machine: the server then sends the credentials and a token is stored.
        /// </summary>
        private async void ConnectWithCode_Click(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                var session = await AuthenticationManager.LoginByKey();
                if (session == null)
                {
                    lblStatus.Text = "The server gave no code.";
                    return;
                }

                // Black replaces the error colour for the code message and stays for any later
                // message.
                lblStatus.ForeColor = Color.Black;
                // Backslashes escape the colons, as custom TimeSpan formats require; 90 seconds
                // shows as 00:01:30.
                lblStatus.Text = $"Enter the code {session.Code} on the web within {session.TimeLeft:hh\\:mm\\:ss}.";
                SetupService.TemporaryLogin(session.Code);
                tokenTimer.Start();
            }
            catch (Exception ex)
            {
                _logger.Error("Connecting with a code failed", ex);
                lblStatus.Text = "The server is not available.";
            }
        }
    }
}
