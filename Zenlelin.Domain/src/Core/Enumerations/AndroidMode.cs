/*
 * Two Android modes; Default is 0, so an unset value reads as Default.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum AndroidMode
    {       
        Default = 0,
        Maintenance = 1
    }
}
