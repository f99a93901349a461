/*
 * Stores a border color string and an integer size for one playlist item, linked by
 * PlaylistItemId.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class BordersSettings
    {
        public int Id { get; set; }

        public int PlaylistItemId { get; set; }

        public string Color { get; set; }

        public int Size { get; set; }
    }
}
