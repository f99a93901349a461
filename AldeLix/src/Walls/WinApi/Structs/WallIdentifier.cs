namespace AldeLix.Walls.WinApi.Structs
{
    /// <summary>
    /// As a value type, its default has a null UID and WallIndex zero.
    /// </summary>
    public struct WallIdentifier
    {
        public string UID { get; set; }

        public int WallIndex { get; set; }
    }
}
