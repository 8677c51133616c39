/*
 * Drives the SQL Server table controller and query controller against TableDto, which holds a
 * UXItems table with rows 1 "first" and 2 "second" and records every statement it receives. xUnit
 * creates a new instance of the class for each test, so the rows and recorded commands start out
 * the same every time. The assertions check the HTTP status, the exact SQL text recorded and, for
 * refused requests, that no command was added.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Models;
using VelvaTo.SQLServer.Controllers;
using VelvaTo.SQLServer.Controllers.Web;
using Xunit;

namespace VelvaTo.SQLServer.Tests
{
    /// <summary>
    /// The generic table API: one controller per table read from the schema, and the statements
    /// its Get / Patch / Delete send to the database.
    /// </summary>
    public class DataApiTests
    {
        private readonly TableDto _dto = new TableDto();
        private readonly SmartApp _app;

        public DataApiTests()
        {
            // The table is added before SageControllers is built, because building it runs the
            // schema queries against the DTO, as the TOP 0 assertion below shows.
            _dto.Tables["UXItems"] = TableDto.ItemsTable();
            _app = new SmartApp { DTO = _dto };
            _app.SageControllers = new SageControllers(_app);
        }

        private UXTablesController Web()
        {
            // Web API controllers need a request with a configuration attached before they can
            // create responses; every call returns a new controller over the same app.
            var controller = new UXTablesController(_app) { Request = new HttpRequestMessage() };
            controller.Request.SetConfiguration(new HttpConfiguration());
            return controller;
        }

        [Fact]
        public void SchemaGivesOneControllerPerTableWithATypeOfItsColumns()
        {
            // A second table is added before a new SageControllers is built; the controller names
            // come back lower-cased, the ] is doubled inside the brackets of the TOP 0 probe, and
            // the generated type has one property per column, ID then Name.
            _dto.Tables["odd]name"] = TableDto.ItemsTable();
            var sage = new SageControllers(_app);

            Assert.Equal(new[] { "uxitems", "odd]name" }, sage.UXTables.Select(c => c.EntityName));
            Assert.Contains("SELECT TOP 0 * FROM [odd]]name]", _dto.Commands);
            Assert.Equal(new[] { "ID", "Name" }, sage.UXTables[0].Type.GetProperties().Select(p => p.Name));
            // No views appear, since TableDto answers the view query with no rows.
            Assert.Empty(sage.UXViews);
        }

        [Fact]
        public async System.Threading.Tasks.Task GetFiltersRowsWithTheCompiledWhereClause()
        {
            // Only the row with ID 2 is returned, and the recorded SQL shows the compiled
            // condition after a lower-case where, followed by a trailing space.
            var response = Web().Get("UXItems", "ID = 2");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var rows = JArray.Parse(await response.Content.ReadAsStringAsync());
            Assert.Equal("second", (string)rows.Single()["Name"]);
            Assert.Equal("SELECT * FROM UXItems where ID = 2 ", _dto.Commands.Last());
        }

        [Fact]
        public void GetRefusesAWhereClauseOutsideTheGrammarWithoutRunningIt()
        {
            // An unchanged command count shows that the refused condition never reached the DTO.
            int before = _dto.Commands.Count;
            var response = Web().Get("UXItems", "1=1; DROP TABLE UXItems");

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal(before, _dto.Commands.Count);
        }

        [Fact]
        public void UnknownTableIsNotFound()
        {
            // Nope is not one of the tables in the schema.
            Assert.Equal(HttpStatusCode.NotFound, Web().Get("Nope").StatusCode);
        }

        [Fact]
        public void PatchWritesOnlyTheBodyColumns()
        {
            // Only Name is set, and the ID from the body becomes the WHERE key; the lower-case
            // route name resolves to UXItems.
            var response = Web().Patch("uxitems", JObject.Parse("{\"ID\": 1, \"Name\": \"renamed\"}"));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("UPDATE UXItems SET Name = 'renamed' WHERE ID = 1;", _dto.Commands);
        }

        [Fact]
        public void PatchOfAMissingRowFails()
        {
            // No row has ID 9, so the update matches 0 rows and the answer is BadRequest.
            var response = Web().Patch("uxitems", JObject.Parse("{\"ID\": 9, \"Name\": \"x\"}"));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Fact]
        public void DeleteRemovesTheRowAndChecksItIsGone()
        {
            // After the DELETE one row remains, and deleting ID 2 a second time finds nothing and
            // answers NotFound.
            var response = Web().Delete("uxitems", 2);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("DELETE FROM UXItems WHERE ID = 2", _dto.Commands);
            Assert.Single(_dto.Tables["UXItems"].Rows.Cast<System.Data.DataRow>());
            Assert.Equal(HttpStatusCode.NotFound, Web().Delete("uxitems", 2).StatusCode);
        }

        [Fact]
        public void QueryRunsOnlyReadOnlyStatements()
        {
            var query = new Controllers.Sage.QueryController(_app);

            // PostV2 returns both rows as a JArray.
            var ok = query.PostV2(new QueryModel { Query = "SELECT * FROM UXItems" });
            Assert.Equal(HttpStatusCode.OK, ok.Status);
            Assert.Equal(2, ((JArray)ok.Data).Count);

            int before = _dto.Commands.Count;
            // The DELETE is refused with Forbidden before any command is recorded.
            var refused = query.PostV2(new QueryModel { Query = "DELETE FROM UXItems" });
            Assert.Equal(HttpStatusCode.Forbidden, refused.Status);
            Assert.Equal(before, _dto.Commands.Count);

            // TableDto has no table named Missing, so the lookup throws inside the query and the
            // answer is BadRequest.
            var failed = query.PostV2(new QueryModel { Query = "SELECT * FROM Missing" });
            Assert.Equal(HttpStatusCode.BadRequest, failed.Status);
        }
    }
}
