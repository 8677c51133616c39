/*
 * Exercises the SQLite data controllers by building them as Web API would and calling their
 * actions directly. Each test checks both the HTTP status and the rows in the test database file.
 * All tests share one SQLiteApp fixture through the collection, so rows inserted by one test stay
 * for the next. Tests therefore pick their own Name values and assert on those; the list test
 * compares with a live COUNT instead of a fixed total. Rows are added through the Insert helper,
 * which uses the POST action and returns the new ID read from the response body.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Models;
using VelvaTo.SQLite.Controllers.Web;
using Xunit;

namespace VelvaTo.SQLite.Tests
{
    /// <summary>
    /// The Web API controllers, built and called as Web API does, on ux tables and views of the
    /// test's SQLite file.
    /// </summary>
    [Collection(nameof(SQLiteApp))]
    public class DataApiTests
    {
        /// <summary>
        /// Shared fixture, giving direct SQL access to the same file the controllers read and
        /// write.
        /// </summary>
        private readonly SQLiteApp _db;

        public DataApiTests(SQLiteApp db)
        {
            _db = db;
        }

        /// <summary>
        /// Reads the body synchronously and parses it as any JSON value: an array of rows, an
        /// object, a string message or null.
        /// </summary>
        private static JToken Body(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// Posts the row through UXTablesController and returns the ID from the answered row. The
        /// 200 check comes first so that a failed insert fails here and not in the caller.
        /// </summary>
        private long Insert(string name, int qty)
        {
            var response = SQLiteApp.Controller<UXTablesController>().Post("uxItems", new JObject { ["Name"] = name, ["Qty"] = qty });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return (long)Body(response)["ID"];
        }

        [Fact]
        public void UXTables_get_lists_all_rows_or_those_of_the_where_clause()
        {
            Insert("get-a", 1);
            Insert("get-b", 2);

            var all = SQLiteApp.Controller<UXTablesController>().Get("uxItems");
            // The table name is given in upper case here and still resolves. The where clause
            // combines = and >= with AND.
            var filtered = SQLiteApp.Controller<UXTablesController>().Get("UXITEMS", "Name = 'get-b' AND Qty >= 2");

            Assert.Equal(HttpStatusCode.OK, all.StatusCode);
            // Compared with a live count because other tests in the collection add rows to the
            // same table.
            Assert.Equal((long)_db.Scalar("SELECT COUNT(*) FROM uxItems"), Body(all).Count());
            Assert.Equal(new[] { "get-b" }, Body(filtered).Select(x => (string)x["Name"]));
        }

        [Fact]
        public void UXTables_post_inserts_the_row_and_answers_it_with_its_id()
        {
            var id = Insert("post", 5);

            // Read back straight from the file rather than through the controller.
            Assert.Equal("post", _db.Scalar("SELECT Name FROM uxItems WHERE ID = " + id));
        }

        [Fact]
        public void UXTables_patch_writes_only_the_posted_columns()
        {
            var id = Insert("patch", 7);

            // Only ID and Name are sent; ID selects the row to change.
            var response = SQLiteApp.Controller<UXTablesController>().Patch("uxItems", new JObject { ["ID"] = id, ["Name"] = "patched" });

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("patched", _db.Scalar("SELECT Name FROM uxItems WHERE ID = " + id));
            // Qty keeps the 7 it was inserted with, so columns absent from the body are left as
            // they were.
            Assert.Equal(7L, _db.Scalar("SELECT Qty FROM uxItems WHERE ID = " + id));
        }

        [Fact]
        public void UXTables_delete_removes_the_row_and_answers_not_found_once_it_is_gone()
        {
            var id = Insert("delete", 1);

            var deleted = SQLiteApp.Controller<UXTablesController>().Delete("uxItems", id);
            // The second delete of the same ID finds no row.
            var again = SQLiteApp.Controller<UXTablesController>().Delete("uxItems", id);

            Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
            Assert.Equal(0L, _db.Scalar("SELECT COUNT(*) FROM uxItems WHERE ID = " + id));
            Assert.Equal(HttpStatusCode.NotFound, again.StatusCode);
        }

        [Fact]
        public void UXViews_get_reads_the_view()
        {
            var id = Insert("view", 3);

            // Filtered by ID so only the row just inserted comes back through the view.
            var response = SQLiteApp.Controller<UXViewsController>().Get("uxItemNames", "ID = " + id);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("view", (string)Body(response).Single()["Name"]);
        }

        [Fact]
        public void A_where_clause_outside_the_condition_grammar_is_refused_with_its_reason()
        {
            // A second statement after a semicolon, and a subquery, are both outside the condition
            // grammar.
            var table = SQLiteApp.Controller<UXTablesController>().Get("uxItems", "1 = 1; DROP TABLE uxItems");
            var view = SQLiteApp.Controller<UXViewsController>().Get("uxItemNames", "Name IN (SELECT Name FROM settings)");

            Assert.Equal(HttpStatusCode.BadRequest, table.StatusCode);
            // The body is a JSON string that starts with the refusal reason.
            Assert.StartsWith("Invalid where clause", (string)Body(table));
            Assert.Equal(HttpStatusCode.BadRequest, view.StatusCode);
            // The table still exists, so the DROP after the semicolon never ran.
            Assert.Equal(1L, _db.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE name = 'uxItems'"));
        }

        [Fact]
        public void Tables_that_are_not_ux_tables_keyed_on_ID_have_no_controller()
        {
            // settings is not a ux table, uxNoId has no ID key, and uxItems is a table rather than
            // a view; each answers 404.
            Assert.Equal(HttpStatusCode.NotFound, SQLiteApp.Controller<UXTablesController>().Get("settings").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, SQLiteApp.Controller<UXTablesController>().Get("uxNoId").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, SQLiteApp.Controller<UXViewsController>().Get("uxItems").StatusCode);
        }

        [Fact]
        public void Query_runs_a_select_and_refuses_other_statements()
        {
            Insert("query", 9);

            var select = SQLiteApp.Controller<QueryController>().V2Post(new QueryModel { Query = "SELECT Qty FROM uxItems WHERE Name = 'query'" });
            // A DELETE is refused with 403, and the row inserted above is still counted
            // afterwards.
            var delete = SQLiteApp.Controller<QueryController>().V2Post(new QueryModel { Query = "DELETE FROM uxItems" });

            Assert.Equal(HttpStatusCode.OK, select.StatusCode);
            Assert.Equal(9L, (long)Body(select).Single()["Qty"]);
            Assert.Equal(HttpStatusCode.Forbidden, delete.StatusCode);
            Assert.Equal(1L, _db.Scalar("SELECT COUNT(*) FROM uxItems WHERE Name = 'query'"));
        }

        [Fact]
        public void GetEnums_lists_the_enums_of_an_assembly()
        {
            // The enum is looked up by name in the named assembly; its Values map member names to
            // their integer values.
            var response = SQLiteApp.Controller<EnumController>().GetEnums("VelvaTo.Core", "DatabaseTypeUniversal");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(JTokenType.Integer, Body(response).Single()["Values"]["SQLite"].Type);
        }

        [Fact]
        public void The_licence_endpoints_read_the_stored_licence_and_refuse_a_key_the_licence_server_does_not_confirm()
        {
            // The fixture app has no stored licence, so both reads answer 200 with a JSON null
            // body.
            var data = SQLiteApp.Controller<LicenseDataController>().V2Get();
            var key = SQLiteApp.Controller<LicenseKeyController>().V2Get(SQLiteApp.AppName);
            // The posted key gets 400 because no licence server confirms it.
            var post = SQLiteApp.Controller<LicenseKeyController>().V2Post(new JObject { ["LicenseKey"] = "ABCD-1234" });

            Assert.Equal(HttpStatusCode.OK, data.StatusCode);
            Assert.Equal(JTokenType.Null, Body(data).Type);
            Assert.Equal(HttpStatusCode.OK, key.StatusCode);
            Assert.Equal(JTokenType.Null, Body(key).Type);
            Assert.Equal(HttpStatusCode.BadRequest, post.StatusCode);
            // Nothing is written to settings for the refused key.
            Assert.Equal(0L, _db.Scalar("SELECT COUNT(*) FROM settings WHERE value = 'ABCD-1234'"));
        }

        [Fact]
        public void SyncLogs_answers_the_log_rows()
        {
            var response = SQLiteApp.Controller<SyncLogsController>().V2Get();

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The log rows include at least one written under the app's name.
            Assert.Contains(Body(response), row => (string)row["ApplicationName"] == SQLiteApp.AppName);
        }
    }
}
