/*
 * Holds shared string names for width, height and the wall key prefix.
 */
namespace AldeLix.Walls.Constants
{
    public class WallFieldNamesConstants
    {
        public static readonly string Width = "Width";
        public static readonly string Height = "Height";
        public static readonly string WallName = "Wall";
    }
}
