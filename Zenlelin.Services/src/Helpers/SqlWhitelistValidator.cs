/*
 * Screens a database name and a block of table-creation SQL, throwing on anything outside a narrow
 * whitelist. Checking runs in three stages. First the whole text is scanned for forbidden keywords
 * and comment or separator marks. Then each non-empty line must begin with a CREATE TABLE or
 * CREATE INDEX form. Last, each word on the line must look like an identifier or be in
 * AllowedCreateTokens. Because the checks run line by line, every line must itself start with
 * CREATE, so a table definition spread over several lines is rejected.
 */
namespace Zenlelin.Services.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public static class SqlWhitelistValidator
    {
        private static readonly string[] Forbidden = new[]
        {
            "DROP ", "ALTER ", "EXEC ", "INSERT ", "UPDATE ",
            "DELETE ", "MERGE ", "TRUNCATE ", "USE ", "GO", ";", "--", "/*", "*/"
        };

        // allowed tokens for table creation to CREATE TABLE command
        private static readonly HashSet<string> AllowedCreateTokens
            = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CREATE","TABLE","PRIMARY","KEY","DEFAULT","UNIQUEIDENTIFIER","DATETIME2","DATETIME","INT","NVARCHAR",
            "NOT","NULL","GETDATE","NEWID", "CONSTRAINT", "INDEX", "CLUSTERED", "UNIQUE", "ON"
        };

        // regex для identifier
        private static readonly Regex IdentifierRegex = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");

        public static void ValidateDbCreateData(string dbName, string tablesSql)
        {
            // Every failure here throws a plain Exception; IsSafeTablesSql may throw its own
            // message for forbidden text or a bad line start.
            if (string.IsNullOrWhiteSpace(dbName) || !IsIdentifierSafe(dbName))
            {
                throw new Exception("Database name is not valid");
            }

            if (string.IsNullOrEmpty(tablesSql) || !IsSafeTablesSql(tablesSql))
            {
                throw new Exception("Database \"CREATE TABLE\" command is not valid");
            }
        }

        public static bool IsSafeTablesSql(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql)) return false;

            // It contains the forbidden commands => not valid
            var upper = sql.ToUpperInvariant();
            foreach (var f in Forbidden)
            {
                // Entries are escaped and wrapped in \b, so DROP followed by a word matches while
                // a longer word such as BACKDROP does not; a match throws rather than returning
                // false.
                var pattern = @"\b" + Regex.Escape(f) + @"\b";
                if (Regex.IsMatch(upper, pattern, RegexOptions.IgnoreCase))
                {
                    throw new Exception("Forbidden command");
                }
            }

            // Blank lines are skipped, and each remaining line is checked as a statement of its
            // own.
            var lines = sql.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var l in lines)
            {
                var t = l.Trim();
                if (string.IsNullOrWhiteSpace(t)) continue;

                // 1) very strict simple starting: sql must natrt with CREATE TABLE  or CREATE INDEX ...
                if (!t.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase) &&
                    !t.StartsWith("CREATE INDEX", StringComparison.OrdinalIgnoreCase) &&
                    !t.StartsWith("CREATE CLUSTERED INDEX", StringComparison.OrdinalIgnoreCase) &&
                    !t.StartsWith("CREATE UNIQUE INDEX", StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Invalid SQL command");
                }

                // 2) allow only tokens
                if (!ValidateCreateTableTokens(t)) return false;
            }

            return true;
        }

        private static bool ValidateCreateTableTokens(string sql)
        {
            // Parentheses and commas become spaces so column lists split into words, e.g. (Id INT
            // NOT NULL, becomes the tokens Id, INT, NOT and NULL.
            var cleaned = sql
                .Replace("(", " ")
                .Replace(")", " ")
                .Replace(",", " ")
                .Replace("\r", " ")
                .Replace("\n", " ");

            var tokens = cleaned.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var token in tokens)
            {
                if (IsIdentifier(token)) continue;
                if (AllowedCreateTokens.Contains(token)) continue;
                return false;

            }

            return true;
        }

        private static bool IsIdentifier(string token)
        {
            // Accepts letters, digits, underscore, hash and single quote, so quoted defaults such
            // as 'x' and names such as #t pass; empty tokens never reach here because of
            // RemoveEmptyEntries.
            return token.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '\'');
        }

        private static bool IsIdentifierSafe(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            // Stricter than IsIdentifier: the name must start with an ASCII letter or underscore
            // and hold only ASCII letters, digits and underscores, e.g. Sales_2 passes while
            // 2Sales and my-db fail.
            return IdentifierRegex.IsMatch(s);
        }
    }
}
