/*
 * Playlist change kinds: item added (1) or deleted (2); zero matches neither.
 */
namespace Zenlelin.Domain.Core.RealtimeInteraction.Enumerations
{
    public enum PlaylistChangesType
    {
        ItemAdded = 1,
        ItemDeleted = 2
    }
}
