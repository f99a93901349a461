/*
 * Three notification kinds; Info is 0 and so the default.
 */
namespace Zenlelin.Common.Domain.Enums
{
    public enum ApplicationNotificationTypes
    {
        Info,
        Success,
        Error,
    }
}
