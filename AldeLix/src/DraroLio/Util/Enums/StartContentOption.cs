namespace AldeLix.DraroLio.Util.Enums
{
    /// <summary>
    /// What a screen starts: a whole playlist, or one of its applications alone.
    /// </summary>
    public enum StartContentOption
    {
        Playlist,
        SingleApp
    }
}
