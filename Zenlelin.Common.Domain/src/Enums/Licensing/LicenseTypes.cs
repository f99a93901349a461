/*
 * Four license kinds; Yearly is 0, so an unset value reads Yearly.
 */
namespace Zenlelin.Common.Domain.Enums.Licensing
{
    public enum LicenseTypes
    {
        Yearly,
        Permanent,
        Temporary,
        Evaluation
    }
}
