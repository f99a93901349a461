/*
 * Keeps the current token in auth.json through the JSONActions base (ReadInstance, WriteInstance,
 * DeleteFile) and hands out its access token. Reading Token compares the stored expiry with local
 * time. An expired token with a refresh token is refreshed through
 * AuthenticationManager.RefreshToken, written back and read again. A failed refresh deletes the
 * file and calls SetupService.ReLogin. An expired token without a refresh token is deleted and
 * null is returned.
 */
using AldeLix.Services.Singletones;
using AldeLix.DraroLio.Util.Exceptions;
using Zenlelin.Domain.Core;
using Zenlelin.Domain.Core.Constants.Desktop;

namespace AldeLix.Services.Auth
{
    public class TokenManager : JSONActions<TokenModel>
    {
        /// <summary>
        /// The lock object is per instance, so it serializes refreshes only among callers that
        /// share one TokenManager.
        /// </summary>
        private object RefreshTokenLocker = new object();

        protected override string ConfigFilename => "auth.json";

        public string Token
        {
            get
            {
                var token = GetActualToken();
                if (token != null && System.DateTime.Now > token.ExpiresAt)
                {
                    if (token.RefreshToken != null)
                    {
                        lock (RefreshTokenLocker)
                        {
                            // .Result blocks the calling thread until the HTTP refresh finishes.
                            var newToken = AuthenticationManager.RefreshToken(token.RefreshToken).Result;
                            if (newToken != null && newToken.Success)
                            {
                                RefreshToken(newToken.Token);
                                // Re-enters the getter, which reads the newly written token from
                                // the file.
                                return Token;
                            }
                        }
                        // Reached when the refresh result reports failure: the stored token is
                        // deleted, re-login is requested, and the property is read again.
                        ClearToken();
                        SetupService.ReLogin(true);
                        return Token;
                    }

                    ClearToken();
                    return null;
                }

                return token?.AccessToken;
            }
        }

        public string UserId
        {
            get
            {
                var token = GetActualToken();
                return token?.UserId;
            }
        }
        
        public static string GetTokenOrThrowIfNull()
        {
            // Uses a fresh instance, so expiry handling and refresh run on each call.
            var token = new TokenManager().Token;
            if (token == null)
            {
                throw new UnauthorizedResponseException(ExceptionMessagesDesktopConstants.MissingToken);
            }
            return token;
        }

        /// <summary>
        /// Refresh token if user active now
        /// </summary>
        public void UpdateToken()
        {
            var token = GetActualToken();
            // Acts only when a stored token is not yet expired. It then refreshes the token, or
            // clears it and requests re-login when there is no refresh token or the refresh fails.
            // A missing or expired token leaves everything unchanged.
            if (token != null && token.ExpiresAt > System.DateTime.Now)
            {
                if (token.RefreshToken != null)
                {
                    lock (RefreshTokenLocker)
                    {
                        var newToken = AuthenticationManager.RefreshToken(token.RefreshToken).Result;
                        if (newToken != null && newToken.Success)
                        {
                            RefreshToken(newToken.Token);
                            return;
                        }
                    }
                }
                ClearToken();
                SetupService.ReLogin(true);
            }
        }

        public void RefreshToken(TokenModel target)
        {
            WriteInstance(target);
        }

        public void ClearToken()
        {
            DeleteFile();
        }

        /// <summary>
        /// Token can expires
        /// </summary>
        /// <returns></returns>
        private TokenModel GetActualToken()
        {
            var token = getToken();
            if (token == null)
            {
                return null;
            }

            return token;
        }

        /// <summary>
        /// Get token from configuration file
        /// </summary>
        /// <returns></returns>
        private TokenModel getToken()
        {
            return ReadInstance();
        }
    }
}
