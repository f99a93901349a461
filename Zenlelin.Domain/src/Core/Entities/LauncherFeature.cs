/*
 * A key/value string pair tied to a launcher by LauncherId and to a playlist item by
 * PlaylistItemId.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class LauncherFeature
    {
        public int Id { get; set; }

        public string FeatureKey { get; set; }

        public string FeatureValue { get; set; }

        public int LauncherId { get; set; }

        public int PlaylistItemId { get; set; }

        public Launcher Launcher { get; set; }
    }
}
