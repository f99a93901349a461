/*
 * User roles numbered from 1, Administrator and Editor; 0 matches neither.
 */
namespace Zenlelin.Domain.Enumerations
{
    public enum UserRole
    {
        Administrator = 1,
        Editor = 2
    }
}
