/*
 * A widget record with an integer id and a title.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class Widget
    {
        public int Id { get; set; }

        public string Title { get; set; }
    }
}
