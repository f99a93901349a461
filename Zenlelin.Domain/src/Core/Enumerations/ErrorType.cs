/*
 * Separates service errors (0, the default value) from client errors (1).
 */
namespace Zenlelin.Domain.Core.Enumerations
{
    public enum ErrorType
    {
       ServiceError = 0,
       ClientError = 1
    }
}
