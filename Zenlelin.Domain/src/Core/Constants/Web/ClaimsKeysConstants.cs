/*
 * Claim type names for user identity, roles, token id, machine address and consent flag. Lookups
 * are exact strings, so "roles" stays lowercase.
 */
namespace Zenlelin.Domain.Core.Constants.Web
{
    public static class ClaimsKeysConstants
    {
        public const string UserIdentifier = "UserId";

        public const string UserEmail = "Email";

        public const string UserRoles = "roles";

        public const string UserLoggedOn = "LoggedOn";

        public const string ApiTokenId = "ApiTokenId";

        public const string MachinePhysicalAddress = "MachinePhysicalAddress";


        public const string ShouldAcceptLegalConsent = "ShouldAcceptLegalConsent";
    }
}
