using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Controllers;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Models;
using VelvaTo.Core.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelvaTo.Core.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void IniFile_reads_writes_and_keeps_other_lines()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            File.WriteAllLines(path, new[] { "; settings", "DatabaseType=SQLite", "PathToDatabase = data.db" });
            try
            {
                var ini = new IniFileController(path);
                Assert.Equal("SQLite", ini.Read("databasetype"));
                Assert.Equal("data.db", ini.Read("PathToDatabase"));
                Assert.Null(ini.Read("ServiceName"));

                ini.Write("DatabaseType", "SQLServer");
                ini.WriteManually("ServiceName", "Api");

                Assert.Equal(new[] { "; settings", "DatabaseType=SQLServer", "PathToDatabase = data.db", "ServiceName=Api" }, File.ReadAllLines(path));
                Assert.Equal("Api", new IniFileController(path).ReadManually("ServiceName"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LogTableRetention_runs_only_when_due()
        {
            var interval = LogTableRetention.CheckInterval;
            try
            {
                LogTableRetention.Reset();
                LogTableRetention.CheckInterval = TimeSpan.FromHours(1);
                int runs = 0;
                Assert.True(LogTableRetention.RunIfDue(() => runs++, null));
                Assert.False(LogTableRetention.RunIfDue(() => runs++, null));
                Assert.Equal(1, runs);

                LogTableRetention.CheckInterval = TimeSpan.Zero;
                Assert.True(LogTableRetention.RunIfDue(() => runs++, null));
                Assert.Equal(2, runs);
            }
            finally
            {
                LogTableRetention.CheckInterval = interval;
                LogTableRetention.Reset();
            }
        }

        [Fact]
        public void EnumController_lists_the_named_enum_and_refuses_unknown_names()
        {
            var found = EnumController.GetEnums("VelvaTo.Core", "DatabaseTypeUniversal");
            Assert.Equal(HttpStatusCode.OK, found.Status);
            var single = Assert.Single((List<ExternalEnum>)found.Data);
            Assert.Equal(new Dictionary<string, long> { ["SQLite"] = 0, ["SQLServer"] = 1, ["Oracle"] = 2 }, single.Values);

            Assert.True(((List<ExternalEnum>)EnumController.GetEnums("VelvaTo.Core", "").Data).Count >= 3);
            Assert.Equal(HttpStatusCode.NotFound, EnumController.GetEnums("VelvaTo.Core", "NoSuchEnum").Status);
            Assert.Equal(HttpStatusCode.NotFound, EnumController.GetEnums("No.Such.Assembly", "").Status);
            Assert.IsAssignableFrom<JToken>(EnumController.GetEnums("No.Such.Assembly", "").Data);
        }

        private class Row
        {
            public long ID { get; set; }
            public string Name { get; set; }
            public decimal Price { get; set; }
        }

        [Fact]
        public void Update_writes_only_the_columns_the_body_names()
        {
            var row = new Row { ID = 7, Name = "O'Neil", Price = 1.5m };
            var skip = new List<string> { "ID" };
            Assert.Equal("UPDATE T SET Name = 'O''Neil', Price = 1.5 WHERE ID = 7;", row.BuildUpdateStatement("T", "ID", 7L, skip));
            using (UxWriteColumns.Use(new[] { "id", "name" }))
            {
                Assert.Equal("UPDATE T SET Name = 'O''Neil' WHERE ID = 7;", row.BuildUpdateStatement("T", "ID", 7L, skip));
                Assert.Equal("INSERT INTO T (Name) VALUES ('O''Neil');", row.BuildInsertStatement("T", skip));
            }

            var table = new DataTable();
            table.Columns.Add("id", typeof(long));
            table.Columns.Add("NAME", typeof(string));
            table.Rows.Add(3L, "x");
            var read = Assert.Single(table.ToObjectList<Row>());
            Assert.Equal(3, read.ID);
            Assert.Equal("x", read.Name);
        }

        [Fact]
        public void SmartResponse_bodies_are_json_tokens()
        {
            var table = new DataTable();
            table.Columns.Add("A", typeof(int));
            table.Rows.Add(1);
            var ok = new SmartResponse().OkWithoutSerializer(table);
            Assert.Equal(HttpStatusCode.OK, ok.Status);
            Assert.Equal(1, (int)((JArray)ok.Data)[0]["A"]);

            var failed = new SmartResponse().DeleteFailed("Items", "5", "locked");
            Assert.Equal(HttpStatusCode.BadRequest, failed.Status);
            Assert.Equal("Delete Items 5 failed: locked", failed.Message);
            Assert.Equal(failed.Message, (string)((JToken)failed.Data)["message"]);
            Assert.Equal(HttpStatusCode.NotFound, new SmartResponse().NotFound("Items", "5").Status);
            Assert.Equal(HttpStatusCode.Forbidden, new SmartResponse().PostForbidden("Query").Status);
        }

        [Fact]
        public void LogRedactor_masks_secret_values_only()
        {
            var text = "URI: https://h/api?user=ann&password=p4ss&x=1 Headers: [{\"Key\":\"Authorization\",\"Value\":[\"Bearer abc.def\"]}]" +
                       " Body: {\"apiKey\":\"k-123\",\"name\":\"n\"} Server=s;Pwd=secret1;";
            var redacted = LogRedactor.Redact(text);
            foreach (var secret in new[] { "p4ss", "abc.def", "k-123", "secret1" })
                Assert.DoesNotContain(secret, redacted);
            foreach (var kept in new[] { "user=ann", "x=1", "\"name\":\"n\"", "Server=s", "password=" })
                Assert.Contains(kept, redacted);
        }
    }
}
