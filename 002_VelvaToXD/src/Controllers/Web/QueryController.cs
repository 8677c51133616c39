/*
 * Runs SQL sent in a JSON body on POST v2/Query and returns the rows as a table, but only after
 * IsReadOnlyMySqlSelect accepts the text as a single MySQL SELECT. That check blanks out literals
 * and comments and then inspects what remains. Rejected queries are logged and answered with a
 * forbidden response, and any exception is logged and answered with a failed response.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Interfaces.API;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using VelvaTo.Core.Helpers;
using VelvaTo.XD.CustomAttributes;
using VelvaTo.XD.Utilities;
using Swashbuckle.Swagger.Annotations;
using VelvaTo.XD.Interfaces;

namespace VelvaTo.XD.Controllers.Web
{
    [DisplayName("Query")]
    public class QueryController : ApiController, IQueryController
    {
        private readonly Core.Interfaces.ISmartApp SmartApp;

        /// <summary>
        /// This pattern is only tested against text whose literals and comments are already
        /// blanked, so SLEEP inside a quoted string does not match; \b also keeps a name such as
        /// INTOTAL from matching INTO.
        /// </summary>
        private static readonly Regex ForbiddenMySqlKeywords = new Regex(
            @"\b(INTO|LOAD_FILE|SLEEP|BENCHMARK|GET_LOCK|FOR\s+UPDATE|LOCK\s+IN\s+SHARE\s+MODE)\b",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public QueryController()
        {
            this.SmartApp = Shared.SmartApp;
        }

        public QueryController(Core.Interfaces.ISmartApp smartApp)
        {
            this.SmartApp = smartApp;
        }

        [Route("v2/Query")]
        [HttpPost]
        [ValidateJson]
        public HttpResponseMessage V2Post([FromBody] QueryModel Obj)
        {
            SmartResponse smartResponse = new SmartResponse();
            try
            {
                // A null or blank query makes the check return false, so the database is only
                // reached when the filter passes.
                if (IsReadOnlyMySqlSelect(Obj?.Query))
                {
                    using (DataTable dt = SQLUtility.GetDataTable(Obj.Query))
                    {
                        smartResponse = smartResponse.OkWithoutSerializer(dt);
                    }
                }
                else
                {
                    this.SmartApp.Logger.Info("QueryController->PostV2. Query: " + Obj.Query);
                    smartResponse = smartResponse.PostForbidden("Query", "");
                }
            }
            catch (Exception e)
            {
                this.SmartApp.Logger.Error("Error: " + e.Message + ". InnerException: " + (e.InnerException != null ? e.InnerException.Message : string.Empty) + ". StackTrace: " + e.StackTrace);
                smartResponse = smartResponse.PostFailed("Query", e.Message);
            }
            return Request.CreateResponse(smartResponse.Status, (JToken)smartResponse.Data);
        }

        /// <summary>
        /// Returns true only when the stripped text is one SELECT. For example, "SELECT 'a;b' FROM
        /// t;" becomes "SELECT   FROM t;", loses its final semicolon and passes, while "SELECT 1;
        /// DELETE FROM t" keeps an inner semicolon and fails.
        /// </summary>
        public static bool IsReadOnlyMySqlSelect(string sql)
        {
            if (String.IsNullOrWhiteSpace(sql)) return false;

            StringBuilder clean = new StringBuilder(sql.Length);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                char next = i + 1 < sql.Length ? sql[i + 1] : '\0';

                // Quoted strings and backtick identifiers become one space, so their contents
                // cannot look like keywords or separators; an unclosed quote rejects the text.
                if (c == '\'' || c == '"' || c == '`')
                {
                    int j = i + 1;
                    bool closed = false;
                    while (j < sql.Length)
                    {
                        // Inside quotes, but not backticks, a backslash skips the next character,
                        // and a doubled quote such as '' is read as an escaped quote, not the end.
                        if (c != '`' && sql[j] == '\\')
                        {
                            j += 2;
                            continue;
                        }
                        if (sql[j] == c)
                        {
                            if (j + 1 < sql.Length && sql[j + 1] == c)
                            {
                                j += 2;
                                continue;
                            }
                            closed = true;
                            break;
                        }
                        j++;
                    }
                    if (!closed) return false;
                    clean.Append(' ');
                    i = j + 1;
                    continue;
                }
                if (c == '/' && next == '*')
                {
                    if (i + 2 < sql.Length && sql[i + 2] == '!') return false;
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (end < 0) return false;
                    clean.Append(' ');
                    i = end + 2;
                    continue;
                }
                // # and -- comments run to the next newline or the end; -- counts only when
                // followed by whitespace, a control character or the end, so 1--1 stays as code.
                if (c == '#' || (c == '-' && next == '-' && (i + 2 >= sql.Length || Char.IsWhiteSpace(sql[i + 2]) || Char.IsControl(sql[i + 2]))))
                {
                    int nl = sql.IndexOf('\n', i);
                    clean.Append(' ');
                    i = nl < 0 ? sql.Length : nl + 1;
                    continue;
                }

                clean.Append(c);
                i++;
            }

            string stmt = clean.ToString().Trim();
            if (stmt.EndsWith(";"))
                stmt = stmt.Substring(0, stmt.Length - 1).TrimEnd();
            if (stmt.IndexOf(';') >= 0) return false;

            // The statement must begin with SELECT, optionally after opening parentheses, and must
            // contain neither := nor any forbidden keyword.
            if (!Regex.IsMatch(stmt, @"^\(*\s*SELECT\b", RegexOptions.IgnoreCase)) return false;
            if (stmt.Contains(":=")) return false;
            if (ForbiddenMySqlKeywords.IsMatch(stmt)) return false;

            return true;
        }
    }
}
