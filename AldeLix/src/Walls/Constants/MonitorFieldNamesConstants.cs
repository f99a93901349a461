/*
 * Text names for the per-monitor fields, from adapter and target identifiers to grid placement,
 * size, rotation, image settings and client state. Each value is spelled exactly like the member
 * that holds it. Code that reads or writes data by these names depends on the exact text, so
 * changing a value is not just a rename.
 */
namespace AldeLix.Walls.Constants
{
    public static class MonitorFieldNamesConstants
    {
        public static readonly string AdapterLUID = "AdapterLUID";
        public static readonly string Row = "Row";
        public static readonly string Column = "Column";
        public static readonly string Width = "Width";
        public static readonly string Height = "Height";
        public static readonly string Rotation = "Rotation";
        public static readonly string WallIndex = "WallIndex";
        public static readonly string OriginX = "OriginX";
        public static readonly string OriginY = "OriginY";
        public static readonly string Brightness = "Brightness";
        public static readonly string Contrast = "Contrast";
        public static readonly string CompressionSubSampling = "CompressionSubSampling";
        public static readonly string CompressionQuality = "CompressionQuality";
        public static readonly string MonitorAssignment = "MonitorAssignment";
        public static readonly string VideoPresentTargetID = "VideoPresentTargetID";
        public static readonly string ClientDescription = "ClientDescription";
        public static readonly string ClientConnected = "ClientConnected";
    }
}
