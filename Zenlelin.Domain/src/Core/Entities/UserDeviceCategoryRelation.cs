/*
 * Pairs a user id with a device category id.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class UserDeviceCategoryRelation
    {
        public string UserId { get; set; }

        public int CategoryId { get; set; }
    }
}
