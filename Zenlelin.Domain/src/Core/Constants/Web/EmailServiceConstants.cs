/*
 * Mail settings and message templates. The SMTP host, port and username are fixed here, while the
 * API key comes from configuration under the key name below. The bodies are HTML composite format
 * strings whose argument order is given in each summary.
 */
namespace Zenlelin.Domain.Core.Constants.Web
{
    public static class EmailServiceConstants
    {
        #region Configuration keys
        /// <summary>
        /// Port 587 is the standard SMTP message submission port, normally used with STARTTLS.
        /// </summary>
        public const int ZoptoMailPort = 587;

        public const string ZoptoMailHost = "smtp.zeptomail.eu";

        /// <summary>
        /// This is the configuration key name, not the key itself; the secret is looked up under
        /// this name at run time.
        /// </summary>
        public const string ZoptoMailApiKeyConfigKey = "zoptoMailApiKey";
        #endregion

        /// <summary>
        /// Fixed SMTP username; the API key serves as the password.
        /// </summary>
        public const string ZoptoMailUsername = "emailapikey";
        public const string EmailSender = "no-reply@signage.example";
        public const string EmailName = "RenmeMex (Monitors AnyWhere)";
        /// <summary>
        /// Plain subject lines with no placeholders, so they are used without formatting.
        /// </summary>
        public const string ConfirmEmailSubject = "Confirm your email to activate RenmeMex";
        public const string ResetPassEmailSubject = "Password reset request for RenmeMex";
        /// <summary>
        /// In the bodies below, literal braces would have to be doubled for string.Format.
        /// PasswordChangedEmailBodyFormatString uses {0} twice, so one email argument fills both
        /// the greeting and the account.
        /// </summary>
        public const string PasswordChangedEmailSubject = "Your RenmeMex password was changed";

        /// <summary>
        /// Call String.Format(ConfirmEmailBodyFormatString, callbackUrl, email, code) with parameters.
        /// </summary>
        public const string ConfirmEmailBodyFormatString = @"Welcome to RenmeMex!<br/><br/>
                To activate your account, confirm your email:<br/><br/>
                {0}Account/ConfirmEmail?UserId={1}&Code={2}<br/><br/>
                This link expires in 24 hour(s).<br/><br/><br/>
                Didn’t request this? You can safely ignore this email—your password won’t change.<br/>
                Questions? Contact help@signage.example<br/><br/>
                Best regards,<br/>
                Monitors AnyWhere<br/>
                https://signage.example/";

        /// <summary>
        /// Call String.Format(ResetPassEmailBodyFormatString, email, callbackUrl, email, code) with parameters.
        /// </summary>
        public const string ResetPassEmailBodyFormatString = @"<p>Hi,<br/>
                We received a request to reset the password for your RenmeMex account ({0}).</p>
                <p>Reset your password:</p>
                {1}Account/ResetPassword?Email={2}&Code={3}<br/>
                This link expires in 24 hour(s).</p>
                <p>Didn’t request this? You can safely ignore this email—your password won’t change.<br/>
                Questions? Contact help@signage.example</p><br/>
                Best regards,<br/>
                Monitors AnyWhere<br/>
                https://signage.example/";

        /// <summary>
        /// Call String.Format(PasswordChangedEmailBodyFormatString, email, changeDate) with parameters.
        /// </summary>
        public const string PasswordChangedEmailBodyFormatString = @"Hi {0},<br/><br/>
                This is a confirmation that the password for your RenmeMex account ({0}) was changed on {1}.<br/><br/>
                If you didn’t make this change, contact your IT admin immediately or email help@signage.example so we can help secure your account.<br/><br/>
                Quick security tips:
                <ul>
                    <li>Don't share your password.</li>
                    <li>Use a strong, unique password.</li>
                    <li>Avoid reusing passwords across services.</li>
                </ul>
                Best regards,<br/>
                Monitors AnyWhere<br/>
                https://signage.example/";
    }
}
