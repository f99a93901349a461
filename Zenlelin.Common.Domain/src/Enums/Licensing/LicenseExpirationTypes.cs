/*
 * Three expiration kinds, named like LicensingConstants' date key strings.
 */
namespace Zenlelin.Common.Domain.Enums.Licensing
{
    public enum LicenseExpirationTypes
    {
        ExpirationDate,
        SupportExpirationDate,
        PreviousSupportExpirationDate
    }
}
