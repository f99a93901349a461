namespace AldeLix.Constants
{
    /// <summary>
    /// Groups the texts for failed sign-ins under ErrorMessages.
    /// </summary>
    public static class AuthenticationConstants
    {
        /// <summary>
        /// Messages the login box shows when signing in fails.
        /// </summary>
        public static class ErrorMessages
        {
            /// <summary>
            /// Each message is a full sentence shown as it stands; only SomeErrorOccured takes an
            /// argument.
            /// </summary>
            public static readonly string LoginSessionTimedOutOrWasCancelled = "The login session timed out or was cancelled.";
            public static readonly string ServerIsNotAvailable = "The server is not available.";
            public static readonly string HttpsServerIsNotAvailable = "The server is not available over HTTPS. Check the server's certificate.";
            public static readonly string InvalidUsernameOrPassword = "The user name or password is incorrect.";
            public static readonly string AccountWasNotConfirmed = "The account has not been confirmed.";
            public static readonly string AccountWasDeleted = "The account was deleted.";
            public static readonly string AccountWasDisabled = "The account is disabled.";
            public static readonly string PasswordShouldBeChanged = "The password has expired and must be changed.";
            public static readonly string InvalidCode = "The code is invalid.";
            public static readonly string InvalidGrant = "The login was refused.";

            /// <summary>
            /// {0} is the error code the server sent.
            /// </summary>
            public static readonly string SomeErrorOccured = "An error occurred: {0}.";
            public static readonly string UnknownErrorOccured = "An unknown error occurred.";
            public static readonly string EmptyTokenReceived = "The server sent an empty token.";
        }
    }
}
