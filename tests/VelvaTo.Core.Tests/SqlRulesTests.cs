/*
 * Table-driven checks of two SQL guards. SqlPredicate.TryCompile accepts a WHERE condition and
 * rebuilds it from its tokens. ReadOnlySqlValidator.TryExecute hands a statement to its callback
 * only when it is a single read.
 */
using VelvaTo.Core.Utilities;
using Xunit;

namespace VelvaTo.Core.Tests
{
    public class SqlRulesTests
    {
        [Theory]
        [InlineData("", "")]
        [InlineData("ID = 42", "ID = 42")]
        [InlineData("name like 'O''Neil%' and (Qty >= 2 or [Unit Price] < 1.5)", "name LIKE 'O''Neil%' AND (Qty >= 2 OR [Unit Price] < 1.5)")]
        [InlineData("Code not in ('A', 'B') AND DtAlt IS NOT NULL", "Code NOT IN ('A', 'B') AND DtAlt IS NOT NULL")]
        [InlineData("n between 1 and 5 and (a + b) * 2 <> -3", "n BETWEEN 1 AND 5 AND (a + b) * 2 <> - 3")]
        public void SqlPredicate_accepts_conditions_and_rebuilds_them(string where, string expected)
        {
            // The rebuilt text upper-cases keywords and keeps identifiers, bracketed names and
            // quoted strings with their doubled quotes, while a unary minus becomes its own token,
            // so -3 comes back as - 3. The error text serves as the assertion message when
            // compilation fails.
            Assert.True(SqlPredicate.TryCompile(where, out var compiled, out var error), error);
            Assert.Equal(expected, compiled);
        }

        [Theory]
        [InlineData("1 = 1; DROP TABLE Users")]
        [InlineData("ID = 1 -- comment")]
        [InlineData("ID = 1 /* x */")]
        [InlineData("ID = (SELECT MAX(ID) FROM Users)")]
        [InlineData("ID = 1 UNION SELECT password FROM Users")]
        [InlineData("SLEEP(5) = 0")]
        [InlineData("Name = 'open")]
        [InlineData("ID = @id")]
        [InlineData("ID")]
        [InlineData("ID = 1 OR")]
        [InlineData("a = - -1")]
        public void SqlPredicate_refuses_what_is_not_a_condition(string where)
        {
            // A refusal must return false together with a non-empty error; the refused cases
            // include a second statement, comments, a subquery, UNION, a function call, an
            // unclosed string, a parameter, a bare column, a dangling OR and a doubled minus.
            Assert.False(SqlPredicate.TryCompile(where, out _, out var error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Theory]
        [InlineData("SELECT * FROM Items WHERE Name = 'x'", true)]
        [InlineData("  with t as (select 1 as a) select a from t;", true)]
        [InlineData("SELECT 'DELETE FROM x; --' AS Text FROM Items", true)]
        [InlineData("SELECT [Update] FROM Items", true)]
        [InlineData("DELETE FROM Items", false)]
        [InlineData("SELECT 1; DROP TABLE Items", false)]
        [InlineData("SELECT * INTO Copy FROM Items", false)]
        [InlineData("SELECT 1 -- ok\n; EXEC xp_cmdshell 'dir'", false)]
        [InlineData("WITH d AS (DELETE FROM Items RETURNING *) SELECT * FROM d", false)]
        [InlineData("SELECT 'open", false)]
        [InlineData("   ", false)]
        public void ReadOnlySqlValidator_lets_through_only_single_reads(string sql, bool expected)
        {
            // ran stays null unless the callback runs, and when the statement is allowed the
            // callback receives it unchanged, leading spaces and trailing semicolon included.
            // Keywords inside a string literal or brackets do not count, but a second statement
            // after a line comment and newline does.
            string ran = null;
            Assert.Equal(expected, ReadOnlySqlValidator.TryExecute(sql, s => ran = s));
            Assert.Equal(expected ? sql : null, ran);
        }
    }
}
