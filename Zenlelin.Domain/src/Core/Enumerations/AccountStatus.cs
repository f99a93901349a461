/*
 * Two account states, with Disabled at 0, so a default value reads as disabled.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum AccountStatus
    {
        Disabled = 0,
        Enabled = 1

    }
}
