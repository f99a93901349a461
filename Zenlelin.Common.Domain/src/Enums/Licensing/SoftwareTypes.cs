/*
 * Two software roles: Client is 0, Server is 1.
 */
namespace Zenlelin.Common.Domain.Enums.Licensing
{
    public enum SoftwareTypes
    {
        Client,
        Server
    }
}
