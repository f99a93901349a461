/*
 * Kind of playlist edit: 1 means item added, 2 item deleted.
 */
namespace Zenlelin.RealTimeInteraction.Desktop.Enumerations
{
    public enum PlaylistChangesType
    {
        ItemAdded = 1,
        ItemDeleted = 2
    }
}
