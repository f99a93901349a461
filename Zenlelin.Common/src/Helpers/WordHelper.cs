using System.Data.Entity.Infrastructure.Pluralization;

namespace Zenlelin.Common.Helpers
{
    /// <summary>
    /// English word forms, through Entity Framework's pluralization service.
    /// </summary>
    public static class WordHelper
    {
        private static readonly IPluralizationService _pluralizationService = new EnglishPluralizationService();

        public static string ToSingular(string word)
        {
            return _pluralizationService.Singularize(word);
        }
    }
}
