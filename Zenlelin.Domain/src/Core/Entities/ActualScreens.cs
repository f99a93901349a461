/*
 * Holds a screen's unique id together with its X and Y bounds, both stored as strings.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class ActualScreens
    {
        public int Id { get; set; }
        public string ScreenUniqueId { get; set; }
        public string BoundX { get; set; }
        public string BoundY { get; set; }
    }
}
