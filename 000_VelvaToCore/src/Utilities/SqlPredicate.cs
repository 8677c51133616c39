/*
 * Validates and normalises a user WHERE condition. Tokenize splits the text into words,
 * identifiers, numbers, string literals and a fixed set of symbols, and rejects any other
 * character. A recursive-descent Parser then walks the tokens by precedence (OR, then AND, then
 * NOT, then single predicates) and appends each token it accepts to Output. The result is the
 * accepted tokens with normalised spacing and upper-case keywords. Every rejection is a
 * FormatException, which TryCompile turns into an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// Checks a user WHERE condition against a small grammar (comparisons, LIKE, IN, IS NULL,
    /// BETWEEN joined by AND/OR/NOT and parentheses; operands are columns, literals and + - * /)
    /// and gives it back rebuilt from its tokens. Anything else (sub-queries, function calls,
    /// comments, ';', parameters) is refused.
    /// </summary>
    public static class SqlPredicate
    {
        /// <summary>
        /// Word marks an unquoted keyword from Keywords. Every other name, including SELECT or a
        /// function name, is an Identifier, which the grammar can only use as an operand.
        /// </summary>
        private enum Kind { Word, Identifier, Number, String, Symbol, End }

        private sealed class Token
        {
            public Kind Kind;
            public string Text;
            public bool Is(string keyword) => Kind == Kind.Word && string.Equals(Text, keyword, StringComparison.OrdinalIgnoreCase);
            public bool IsSymbol(string symbol) => Kind == Kind.Symbol && Text == symbol;
        }

        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "AND", "OR", "NOT", "LIKE", "IN", "IS", "NULL", "BETWEEN", "ESCAPE" };

        private static readonly string[] Comparisons = { "=", "<>", "!=", "<=", ">=", "<", ">" };

        /// <summary>
        /// Empty or blank input succeeds with an empty compiled text and no error. Otherwise, for
        /// example, "(a=1)and b&lt;&gt;'x'" compiles to "(a = 1) AND b &lt;&gt; 'x'". Only
        /// FormatException is caught.
        /// </summary>
        public static bool TryCompile(string where, out string compiled, out string error)
        {
            compiled = string.Empty;
            error = null;
            if (string.IsNullOrWhiteSpace(where))
                return true;

            try
            {
                var parser = new Parser(Tokenize(where));
                parser.ParseOr();
                // Without this check, tokens left after a complete condition, as in "a = 1 b",
                // would be silently dropped from the output.
                parser.Expect(t => t.Kind == Kind.End, "end of condition");
                compiled = parser.Output.ToString();
                return true;
            }
            catch (FormatException ex)
            {
                error = "Invalid where clause: " + ex.Message;
                return false;
            }
        }

        private static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }

                // A literal opens at a quote, or at N directly followed by a quote. The search for
                // the quote skips the N and puts i just past the opening quote.
                if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < text.Length && text[i + 1] == '\''))
                {
                    int start = i;
                    i = text.IndexOf('\'', i) + 1;
                    while (true)
                    {
                        if (i >= text.Length) throw new FormatException("unterminated string literal");
                        if (text[i] == '\'')
                        {
                            // A doubled quote stays inside the literal, so 'it''s' is one token,
                            // kept verbatim.
                            if (i + 1 < text.Length && text[i + 1] == '\'') { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    tokens.Add(new Token { Kind = Kind.String, Text = text.Substring(start, i - start) });
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    var number = text.Substring(start, i - start);
                    // Digits and dots are read greedily. Then "1.2.3" (two dots) and "1e5" or "2x"
                    // (a letter right after) are refused rather than split into two tokens.
                    if (number.Count(ch => ch == '.') > 1 || (i < text.Length && (char.IsLetter(text[i]) || text[i] == '_')))
                        throw new FormatException("invalid number near '" + number + "'");
                    tokens.Add(new Token { Kind = Kind.Number, Text = number });
                }
                else if (char.IsLetter(c) || c == '_' || c == '[' || c == '"' || c == '`')
                {
                    int start = i;
                    bool quoted = false;
                    while (true)
                    {
                        // A quoted part ends at the first matching closer: ] for [, and the same
                        // character for " or `. An empty part such as [] is refused.
                        if (text[i] == '[' || text[i] == '"' || text[i] == '`')
                        {
                            char close = text[i] == '[' ? ']' : text[i];
                            int end = text.IndexOf(close, i + 1);
                            if (end < 0) throw new FormatException("unterminated identifier");
                            if (end == i + 1) throw new FormatException("empty identifier");
                            i = end + 1;
                            quoted = true;
                        }
                        else if (char.IsLetter(text[i]) || text[i] == '_')
                        {
                            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '$')) i++;
                        }
                        else
                        {
                            throw new FormatException("invalid identifier near '" + text.Substring(start, i - start) + "'");
                        }

                        // A dot followed by a non-space continues the same token, so
                        // dbo.[Order].Id is one identifier. A part after a dot that is not a
                        // letter, _ or opening quote, as in t.1, hits the error branch above.
                        if (i + 1 < text.Length && text[i] == '.' && !char.IsWhiteSpace(text[i + 1])) { i++; continue; }
                        break;
                    }
                    var word = text.Substring(start, i - start);
                    // Quoting takes a name out of the keyword set, so [AND] is a column while a
                    // bare and becomes the keyword AND.
                    tokens.Add(new Token { Kind = !quoted && Keywords.Contains(word) ? Kind.Word : Kind.Identifier, Text = word });
                }
                else
                {
                    // Two-character operators are tried first, so "<=" is not read as "<" then
                    // "=". Any character outside this set, such as ;, @, ? or %, is refused, which
                    // also rules out parameters.
                    var symbol = new[] { "<>", "!=", "<=", ">=" }.FirstOrDefault(s => string.CompareOrdinal(text, i, s, 0, 2) == 0)
                                 ?? ("=<>()+-*/,".IndexOf(c) >= 0 ? c.ToString() : null);
                    if (symbol == null)
                        throw new FormatException("character '" + c + "' is not allowed");
                    if (symbol == "-" && i + 1 < text.Length && text[i + 1] == '-' || symbol == "/" && i + 1 < text.Length && text[i + 1] == '*')
                        throw new FormatException("comments are not allowed");
                    tokens.Add(new Token { Kind = Kind.Symbol, Text = symbol });
                    i += symbol.Length;
                }
            }
            // The End sentinel lets Peek look one past the last real token without a bounds check.
            tokens.Add(new Token { Kind = Kind.End, Text = "" });
            return tokens;
        }

        private sealed class Parser
        {
            private readonly List<Token> _tokens;
            private int _position;
            public readonly StringBuilder Output = new StringBuilder();

            public Parser(List<Token> tokens) => _tokens = tokens;

            private Token Peek => _tokens[_position];

            private void Emit(Token token)
            {
                // A space goes before each token except ) and , and except right after (. Emit
                // always advances past the token it writes.
                if (Output.Length > 0 && !token.IsSymbol(")") && !token.IsSymbol(",") && Output[Output.Length - 1] != '(')
                    Output.Append(' ');
                Output.Append(token.Kind == Kind.Word ? token.Text.ToUpperInvariant() : token.Text);
                _position++;
            }

            public void Expect(Func<Token, bool> match, string what)
            {
                if (!match(Peek))
                    throw new FormatException(what + " expected" + (Peek.Kind == Kind.End ? " at the end" : " near '" + Peek.Text + "'"));
                if (Peek.Kind != Kind.End)
                    Emit(Peek);
            }

            /// <summary>
            /// OR is parsed through ParseAnd, so AND binds tighter. The output keeps the user's own
            /// parentheses and token order, so the database applies the same grouping.
            /// </summary>
            public void ParseOr()
            {
                ParseAnd();
                while (Peek.Is("OR")) { Emit(Peek); ParseAnd(); }
            }

            private void ParseAnd()
            {
                ParseNot();
                while (Peek.Is("AND")) { Emit(Peek); ParseNot(); }
            }

            private void ParseNot()
            {
                if (Peek.Is("NOT")) { Emit(Peek); ParseNot(); return; }
                // Only a ( that StartsCondition accepts opens a nested condition; any other
                // parenthesis falls to ParsePredicate and is read as an operand group.
                if (Peek.IsSymbol("(") && StartsCondition())
                {
                    Emit(Peek);
                    ParseOr();
                    Expect(t => t.IsSymbol(")"), "')'");
                    return;
                }
                ParsePredicate();
            }

            // A '(' opens a nested condition unless it only groups an operand, as in "(a + b) = c".
            private bool StartsCondition()
            {
                // Scans ahead from the ( while counting depth. For example, "(a + b) = c" closes
                // at depth 0 before any keyword or comparison, so it returns false; "(a = 1 OR b =
                // 2)" meets = at depth 1, so it returns true. Reaching End returns true, so
                // ParseOr reports the missing ).
                int depth = 0;
                for (int i = _position; i < _tokens.Count; i++)
                {
                    var t = _tokens[i];
                    if (t.IsSymbol("(")) depth++;
                    else if (t.IsSymbol(")") && --depth == 0) return false;
                    else if (depth >= 1 && (t.Kind == Kind.Word || Comparisons.Contains(t.Text) && t.Kind == Kind.Symbol)) return true;
                    else if (t.Kind == Kind.End) return true;
                }
                return true;
            }

            private void ParsePredicate()
            {
                ParseOperand();
                // negated only changes the error text, since after NOT only LIKE, IN or BETWEEN
                // may follow.
                bool negated = false;
                if (Peek.Kind == Kind.Symbol && Comparisons.Contains(Peek.Text))
                {
                    Emit(Peek);
                    ParseOperand();
                    return;
                }
                if (Peek.Is("IS"))
                {
                    Emit(Peek);
                    if (Peek.Is("NOT")) Emit(Peek);
                    Expect(t => t.Is("NULL"), "NULL");
                    return;
                }
                if (Peek.Is("NOT")) { Emit(Peek); negated = true; }
                if (Peek.Is("LIKE"))
                {
                    Emit(Peek);
                    ParseOperand();
                    if (Peek.Is("ESCAPE")) { Emit(Peek); Expect(t => t.Kind == Kind.String, "escape character"); }
                }
                else if (Peek.Is("IN"))
                {
                    Emit(Peek);
                    Expect(t => t.IsSymbol("("), "'('");
                    // At least one item is required, and only , or ) may follow each item, so IN
                    // (SELECT x FROM t) fails at x.
                    ParseOperand();
                    while (Peek.IsSymbol(",")) { Emit(Peek); ParseOperand(); }
                    Expect(t => t.IsSymbol(")"), "')'");
                }
                else if (Peek.Is("BETWEEN"))
                {
                    Emit(Peek);
                    ParseOperand();
                    // The AND of BETWEEN is consumed here, so ParseAnd never takes it as a
                    // conjunction.
                    Expect(t => t.Is("AND"), "AND");
                    ParseOperand();
                }
                else
                {
                    throw new FormatException((negated ? "LIKE, IN or BETWEEN" : "comparison") + " expected" +
                                              (Peek.Kind == Kind.End ? " at the end" : " near '" + Peek.Text + "'"));
                }
            }

            private void ParseOperand()
            {
                ParseFactor();
                while (Peek.Kind == Kind.Symbol && "+-*/".Contains(Peek.Text)) { Emit(Peek); ParseFactor(); }
            }

            private void ParseFactor()
            {
                // One leading sign is allowed. A second one, as in "- -1", is refused as not a
                // column or value.
                if (Peek.IsSymbol("-") || Peek.IsSymbol("+")) Emit(Peek);
                if (Peek.IsSymbol("("))
                {
                    Emit(Peek);
                    ParseOperand();
                    Expect(t => t.IsSymbol(")"), "')'");
                    return;
                }
                Expect(t => t.Kind == Kind.Identifier || t.Kind == Kind.Number || t.Kind == Kind.String, "column or value");
                // A name or value directly followed by ( is refused, which rules out calls such as
                // UPPER(name).
                if (Peek.IsSymbol("("))
                    throw new FormatException("function calls are not allowed");
            }
        }
    }
}
