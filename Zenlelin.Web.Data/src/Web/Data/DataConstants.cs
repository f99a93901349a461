/*
 * Holds shared string values: a statement delimiter and the default schema name.
 */
namespace Zenlelin.Web.Data
{
    internal class DataConstants
    {
        public static readonly string DatabaseDelimiter = ";";
        public static readonly string DefaultSchema = "dbo";
    }
}
