/*
 * Holds a screen's index, client IP address and display name.
 */
namespace AldeLix.Walls.Models
{
    public class IdentityScreenModel
    {
        public int Index { get; set; }
        public string ClientIp { get; set; }
        public string DisplayName { get; set; }
    }
}
