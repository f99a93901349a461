/*
 * Pairs a user id with a playlist id.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class UserPlaylistRelation
    {
        public string UserId { get; set; }

        public int PlaylistId { get; set; }
    }
}
