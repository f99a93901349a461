/*
 * One path string belonging to a launcher via LauncherId.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class LauncherPath
    {
        public int Id { get; set; }

        public int LauncherId { get; set; }

        public string Path { get; set; }
    }
}
