/*
 * A legal consent text with its title and integer id.
 */
namespace Zenlelin.Domain.Core.Entities
{
    public class LegalConsent
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }
    }
}
