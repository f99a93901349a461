/*
 * One link with a zoom level, attached to a parent PlaylistItemLink through PlaylistItemLinkId;
 * ZoomLevel has no initializer, so it starts at 0.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class InnerItemLink
    {
        public int Id { get; set; }

        public int PlaylistItemLinkId { get; set; }

        public string Link { get; set; }

        public int ZoomLevel { get; set; }
    }
}
