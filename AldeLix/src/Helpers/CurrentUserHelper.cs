/*
 * Returns the UserId of a newly created TokenManager on each call.
 */
using AldeLix.Services.Auth;

namespace AldeLix.Helpers
{
    public static class CurrentUserHelper
    {
        public static string GetCurrentUserId()
        {
            var tokenManager = new TokenManager();

            return tokenManager.UserId;
        }
    }
}
