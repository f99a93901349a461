/*
 * Turns CREATE TABLE text into C# class source. SetTableNamesIntoSquareBrackets wraps table names
 * in brackets. ExtractColumnsFromSql splits the column block into tuples of name, upper-cased type
 * and nullable flag. GenerateClassFromSql maps each type through SqlToCSharpType into an
 * auto-property, and GetIdType uses the same mapping for the id column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Zenlelin.Common.Helpers
{
    public static class SqlHelper
    {
        public static string SqlToCSharpType(string sqlType, bool isDto, bool isNull)
        {
            //if dto, then all nvarchar max are objects
            if (isDto && sqlType.StartsWith("NVARCHAR(MAX)"))
                return "object";

            // Matching is by case-sensitive prefix, so DATETIME2 maps to DateTime and DATE falls
            // through to string; only INT honours isNull, e.g. "INT" with isNull true gives int?.
            if (sqlType.StartsWith("INT") && isNull)
                return "int?";

            if (sqlType.StartsWith("INT")) return "int";

            if (sqlType.StartsWith("BIGINT")) return "long";

            if (sqlType.StartsWith("BIT")) return "bool";

            if (sqlType.StartsWith("DATETIME")) return "DateTime";

            if (sqlType.StartsWith("NVARCHAR")) return "string";

            if (sqlType.StartsWith("VARCHAR")) return "string";

            if (sqlType.StartsWith("TEXT")) return "string";

            if (sqlType.StartsWith("FLOAT")) return "double";

            if (sqlType.StartsWith("DECIMAL")) return "decimal";

            if (sqlType.StartsWith("UNIQUEIDENTIFIER")) return "Guid";

            return "string";
        }

        /// <summary>
        /// Puts table names in this format: CREATE TABLE [TableName]
        /// </summary>
        public static string SetTableNamesIntoSquareBrackets(string sqlInput)
        {
            if (string.IsNullOrWhiteSpace(sqlInput))
                return sqlInput;

            // Brackets the word after CREATE TABLE or ON in any case, so "create table Users ("
            // becomes "create table [Users] ("; an already bracketed name is left alone because [
            // is not a word character.
            var pattern = @"(?i)(?<=CREATE\s+TABLE\s+|\bON\s+)(\w+)"; // look arounds
            return Regex.Replace(sqlInput, pattern, @"[$1]");
        }


        public static string GetIdType(List<(string columnName, string type, bool isNull)> sqlColumns)
        {
            // The id column is found whatever its case; with none, the type falls back to string.
            var idTypes = sqlColumns.FirstOrDefault(s => string.Equals(s.columnName, "id", StringComparison.OrdinalIgnoreCase));
            // Empty text replaces the null type of the default tuple, which StartsWith would throw
            // on.
            return SqlToCSharpType(idTypes.type ?? string.Empty, false, idTypes.isNull);
        }

        public static string GenerateClassFromSql(string tableName, List<(string columnName, string type, bool isNull)> sqlColumns, bool isDto, string tableNameOriginal)
        {
            var builder = new StringBuilder();

            builder.AppendLine("using System;");
            // Entities get the Table attribute and its namespace; DTOs get a Dto suffix and
            // neither.
            if (!isDto)
                builder.AppendLine("using System.ComponentModel.DataAnnotations.Schema;");
            builder.AppendLine("");

            if (isDto)
            {
                builder.AppendLine($"public class {tableName}Dto");
            }
            else
            {
                builder.AppendLine($"[Table(\"{tableNameOriginal}\")]");
                builder.AppendLine($"public class {tableName}");
            }

            builder.AppendLine("{");

            foreach (var column in sqlColumns)
            {
                var cSharpType = SqlToCSharpType(column.type, isDto, column.isNull);
                // For the column ("Id", "INT", false) this writes "public int Id { get; set; }".
                builder.AppendLine($"    public {cSharpType} {column.columnName} {{ get; set; }}");
            }

            builder.AppendLine("}");

            return builder.ToString();
        }

        /// <summary>
        /// Warning: input needs to be in brackets format.
        /// </summary>
        public static List<(string columnName, string type, bool isNull)> ExtractColumnsFromSql(string sql)
        {
            var result = new List<(string columnName, string type, bool isNull)>();

            // The match is greedy, from the first opening to the last closing parenthesis, so
            // nested ones like DECIMAL(18,2) stay inside the block.
            var tableMatch = Regex.Match(sql, @"\(([\s\S]*)\)", RegexOptions.Singleline);

            if (!tableMatch.Success)
                return result;

            var columnsBlock = tableMatch.Groups[1].Value;

            // Splits on commas that are not followed by a closing parenthesis before any opening
            // one, so the comma in DECIMAL(18, 2) does not break a column.
            var columnPattern = @",(?![^\(]*\))";

            var columnDefinitions = Regex.Split(columnsBlock, columnPattern);

            foreach (var rawLine in columnDefinitions)
            {
                var line = rawLine.Trim();
                if (line.StartsWith("PRIMARY KEY", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Empty entries are kept, so the type must follow the name after exactly one space
                // or tab.
                var parts = line.Split(new[] { ' ', '\t' });
                if (parts.Length < 2)
                    continue;

                var columnName = parts[0].Trim('[', ']');
                var sqlType = parts[1].ToUpper();

                bool isNullable = true;
                // Only INT columns get a computed flag: "Age INT NULL" is nullable, while "Id INT
                // NOT NULL" and a bare "Count INT" are not; the tokens must be upper case.
                if (sqlType == "INT")
                    isNullable = !parts.Contains("NOT") && parts.Contains("NULL");

                result.Add((columnName, sqlType, isNullable));
            }

            return result;
        }
    }
}
