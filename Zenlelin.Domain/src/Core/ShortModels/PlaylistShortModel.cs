namespace Zenlelin.Domain.Core.ShortModels
{
    /// <summary>
    /// A playlist by id and title only, without its items.
    /// </summary>
    public class PlaylistShortModel
    {
        public int Id { get; set; }

        public string PlaylistTitle { get; set; }
    }
}
