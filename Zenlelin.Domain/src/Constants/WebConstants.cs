/*
 * Names and text shared by the web side: claim keys, role names, connection and endpoint names,
 * the password-reset email template, and cache and token timing values. The nested static classes
 * only group related constants and hold no logic.
 */
using System;

namespace Zenlelin.Domain.Constants
{
    public static class WebConstants
    {
        public static class AuthResponseMessages
        {
            public const String GatewayUnknownUserMessage = "unknown_user";
            public const String GatewayUnconfirmedUserMessage = "unconfirmed_user";
            public const String GatewayDeletedUserMessage = "deleted_user";
        }
        public static class ClaimsKeys {
          /// <summary>
          /// Claim type names; a claim written under one key is found only when read back with the
          /// same string, case included.
          /// </summary>
          public const String UserIdentifier = "UserId";
            public const String UserEmail = "Email";
            public const String UserRoles = "roles";
            public const String UserLoggedOn = "LoggedOn";
        }

        public const string GatewayDefaultConnectionName = "DefaultConnection";
        public const string DataDefaultConnectionName = "DefaultConnection";
        public static class EmailServiceConstants {         
            /// <summary>
            /// This names the configuration entry that holds the API key, not the key itself.
            /// </summary>
            public const String SendGridApiKeyConfigKey = "sendgridApiKey";
            public const String EmailSender = "noreply@mailer.example";
            public const String EmailName = "RenmeMex System";
            /// <summary>
            /// Composite format for string.Format: {0} is the user name, {1} a base address that
            /// must end with a slash because "Account/ResetPassword" follows it directly, and {2}
            /// and {3} are the email and reset code placed in the query string.
            /// </summary>
            public const String ResetPassEmailBodyFormatString = @"<p>Hi<br/>
                We received a request to reset the password for your account with username '{0}'.</p>
                <p><a href='{1}Account/ResetPassword?Email={2}&Code={3}'>Click here</a> to reset your password now.<br/>
                This link will remain valid for 6 hour(s).</p>
                <p>If you did not ask for your password to be reset, you can safely ignore this email.<br/>Feel free to contact us if you have any questions.</p>
               <br/>
                <p>Sincerely,<br/> Monitors AnyWhere team</p>";
            public const String ResetPassEmailSubject = "RenmeMex | Reset your Password";
        }
        public static class RoleNames {
            public const String Administrator = "Administrator";
            /// <summary>
            /// The member is named User but the stored role name is "Editor", so role checks must
            /// go through this constant rather than the word User.
            /// </summary>
            public const String User = "Editor";
        }
        public static class Validation{
            /// <summary>
            /// Accepts exactly twelve hex digits with no separators, so "001122334455" passes and
            /// "00:11:22:33:44:55" fails.
            /// </summary>
            public const String MacAddressRegex = "^[a-fA-F0-9]{12}$";
        }
        public const string AngularClientHostConfigKey = "angularClientHost";
        public const string PlaylistsFilesFolderPath = "~/Files";
        public const string GatewayTokenEndpoint = "/token";
        public const string DesktopClientTokenEndpoint = "/desktopToken";
        public const string GatewaySignalREndpoint = "/signalr";
        public const string GatewayHubName = "GatewayHub";
        public const string AdminAreaName = "Admin";
        public const string SignalRDesktopConnectionsGroupName = "Desktop";
        public const string SignalRWebConnectionsGroupName = "Web";
        public const string DataProtectorTokenProviderPurpose = "ASP.NET Identity";
        public const double TokenExpirationDelayInDays = 365000;
        public const string MonitorCacheName = "Monitors";
        public const int CacheExpirationDelayInSeconds = 5;
    }
}
