/*
 * License kinds: Yearly at 0, which is the default, and Permanent at 1.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum LicenseTypes
    {
        Yearly = 0,
        Permanent = 1
    }
}
