/*
 * User roles numbered from 1, so a zero value matches no role.
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum UserRole
    {
        Administrator = 1,
        Editor = 2,        
    }
}
