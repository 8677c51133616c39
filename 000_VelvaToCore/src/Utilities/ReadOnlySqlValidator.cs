/*
 * Decides whether a SQL text is one read-only query. Blank first turns string literals, quoted
 * names and comments into spaces, so keywords inside them neither trigger nor hide anything.
 * IsReadOnlyStatement then requires a single statement that opens with SELECT or WITH, and checks
 * every remaining word against Forbidden. TryExecute runs the caller's action only when that check
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// Lets through a single SELECT (or WITH ... SELECT) statement that changes nothing. String
    /// literals, quoted names and comments are blanked before the keywords are looked at.
    /// </summary>
    public static class ReadOnlySqlValidator
    {
        /// <summary>
        /// Matched case-insensitively against every word of the blanked text, not only the leading
        /// ones, so SELECT ... INTO fails, and so does a bare column name such as Lock or Set.
        /// </summary>
        private static readonly HashSet<string> Forbidden = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "INSERT", "UPDATE", "DELETE", "MERGE", "UPSERT", "REPLACE", "DROP", "ALTER", "CREATE", "TRUNCATE", "RENAME",
            "EXEC", "EXECUTE", "CALL", "DECLARE", "SET", "GRANT", "REVOKE", "DENY", "INTO", "BACKUP", "RESTORE",
            "SHUTDOWN", "KILL", "DBCC", "RECONFIGURE", "WAITFOR", "BULK", "OPENROWSET", "OPENQUERY", "OPENDATASOURCE",
            "OPENXML", "XP_CMDSHELL", "SP_EXECUTESQL", "PRAGMA", "ATTACH", "DETACH", "VACUUM", "REINDEX", "ANALYZE",
            "LOCK", "COMMIT", "ROLLBACK", "BEGIN", "USE", "LOAD_FILE", "OUTFILE", "DUMPFILE", "HANDLER"
        };

        public static bool IsReadOnlyStatement(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return false;

            string code = Blank(sql);
            if (code == null)
                return false;

            code = code.Trim();
            // One trailing semicolon is allowed. Any other semicolon left after blanking means a
            // second statement, so "SELECT 1; DROP TABLE t" is refused.
            if (code.EndsWith(";"))
                code = code.Substring(0, code.Length - 1);
            if (code.Contains(";"))
                return false;

            var words = Regex.Matches(code, @"[A-Za-z_][A-Za-z0-9_$#@]*");
            if (words.Count == 0)
                return false;
            string first = words[0].Value;
            if (!first.Equals("SELECT", StringComparison.OrdinalIgnoreCase) && !first.Equals("WITH", StringComparison.OrdinalIgnoreCase))
                return false;
            // The first-word test alone would pass "1 SELECT". This anchor allows only spaces and
            // opening parentheses before the keyword, as in "(SELECT a FROM t)".
            if (!Regex.IsMatch(code, @"^\s*\(*\s*(SELECT|WITH)\b", RegexOptions.IgnoreCase))
                return false;

            foreach (Match word in words)
            {
                if (Forbidden.Contains(word.Value))
                    return false;
            }
            return true;
        }

        /// <summary>Runs exec with the statement when it is read-only; false when it is not.</summary>
        public static bool TryExecute(string sql, Action<string> exec)
        {
            if (!IsReadOnlyStatement(sql))
                return false;
            // The original text is passed on, not the blanked copy.
            exec(sql);
            return true;
        }

        // Replaces literals, quoted names and comments by spaces; null when one is not closed.
        private static string Blank(string sql)
        {
            var sb = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                string close = c == '\'' ? "'" : c == '"' ? "\"" : c == '`' ? "`" : c == '[' ? "]" : null;
                if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                    close = "\n";
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                    close = "*/";

                if (close == null)
                {
                    sb.Append(c);
                    i++;
                    continue;
                }

                int end = sql.IndexOf(close, i + (close == "*/" ? 2 : 1), StringComparison.Ordinal);
                // Inside a single-quoted literal a doubled quote is an escaped quote: in 'it''s'
                // the pair after t is skipped and the search resumes two characters on.
                while (end >= 0 && close == "'" && end + 1 < sql.Length && sql[end + 1] == '\'')
                    end = sql.IndexOf(close, end + 2, StringComparison.Ordinal);
                if (end < 0)
                {
                    // Only a -- comment may run to the end of the text; an unclosed literal,
                    // quoted name or block comment fails the whole check.
                    if (close != "\n")
                        return null;
                    end = sql.Length - 1;
                }
                int next = end + close.Length;
                // Blanks everything from opener through closer, including the newline that ends a
                // -- comment. For example, "a -- x" at i = 2 gives end = 5, next = 6 and four
                // spaces.
                sb.Append(' ', Math.Min(next, sql.Length) - i);
                i = next;
            }
            return sb.ToString();
        }
    }
}
