using System.Collections.Generic;

namespace Zenlelin.Web.Data.Helpers
{
    /// <summary>
    /// Prepares procedure parameters that the database receives as text.
    /// </summary>
    public static class ParametersPreprocess
    {
        /// <summary>
        /// Joins the ids into one string separated by DataConstants.DatabaseDelimiter, for example
        /// 1, 2 and 3 as "1;2;3"; no ids give an empty string.
        /// </summary>
        public static string JoinIds<T>(this IEnumerable<T> ids)
        {
            return ids == null ? string.Empty : string.Join(DataConstants.DatabaseDelimiter, ids);
        }
    }
}
