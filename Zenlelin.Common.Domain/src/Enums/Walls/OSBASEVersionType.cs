namespace Zenlelin.Common.Domain.Enums.Walls
{
    /// <summary>
    /// The different versions of the OSBASE Screen Sharing SDK
    /// </summary>
    public enum OSBASEVersionType
    {
		/// <summary>
		/// Starts at 2, so Third is 3.
		/// </summary>
		Second=2,
		Third
    }
}
