/*
 * Pairs a user id with a physical address string.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class UserLocation
    {
        public string UserId { get; set; }

        public string PhysicalAddress { get; set; }
    }
}
