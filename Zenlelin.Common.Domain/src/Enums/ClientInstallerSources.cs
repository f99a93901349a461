/*
 * Two installer origins, numbered 0 and 1 in declaration order.
 */
namespace Zenlelin.Common.Domain.Enums
{
    public enum ClientInstallerSources
    {
		Remote,
        RenmemexAPIServer,
    }
}
