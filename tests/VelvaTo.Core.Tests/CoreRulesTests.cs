/*
 * Checks four core helpers in isolation: the ini reader and writer, the log-table retention timer,
 * the enum listing controller and the log redactor. Each test restores whatever it changes, namely
 * a temp file or a static interval, in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using VelvaTo.Core.Controllers;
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
            // A unique temp file for each run, deleted in finally even when an assertion fails.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            File.WriteAllLines(path, new[] { "; settings", "DatabaseType=SQLite", "PathToDatabase = data.db" });
            try
            {
                var ini = new IniFileController(path);
                // The lower-case key still finds DatabaseType, and the spaces around = on the next
                // line are trimmed from the value.
                Assert.Equal("SQLite", ini.Read("databasetype"));
                Assert.Equal("data.db", ini.Read("PathToDatabase"));
                // A missing key reads as null rather than an empty string.
                Assert.Null(ini.Read("ServiceName"));

                ini.Write("DatabaseType", "SQLServer");
                ini.WriteManually("ServiceName", "Api");

                // Write replaces the existing line in place and WriteManually appends the missing
                // key at the end, while the comment line and the spaced line come back exactly as
                // written.
                Assert.Equal(new[] { "; settings", "DatabaseType=SQLServer", "PathToDatabase = data.db", "ServiceName=Api" }, File.ReadAllLines(path));
                // A new instance reads the file again, proving the value reached disk.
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
            // CheckInterval is static, so it is saved here and restored in finally for the other
            // tests.
            var interval = LogTableRetention.CheckInterval;
            try
            {
                int runs = 0;
                // With a zero interval the first call is due and runs the action; the next call,
                // made straight after with a one-hour interval, is not, so runs ends at 1.
                LogTableRetention.CheckInterval = TimeSpan.Zero;
                Assert.True(LogTableRetention.RunIfDue(() => runs++, null));
                LogTableRetention.CheckInterval = TimeSpan.FromHours(1);
                Assert.False(LogTableRetention.RunIfDue(() => runs++, null));
                Assert.Equal(1, runs);
            }
            finally
            {
                LogTableRetention.CheckInterval = interval;
            }
        }

        [Fact]
        public void EnumController_lists_all_enums_and_refuses_unknown_names()
        {
            // An empty enum name lists every enum in the assembly; only a lower bound of three is
            // checked.
            Assert.True(((List<ExternalEnum>)EnumController.GetEnums("VelvaTo.Core", "").Data).Count >= 3);
            Assert.Equal(HttpStatusCode.NotFound, EnumController.GetEnums("VelvaTo.Core", "NoSuchEnum").Status);
            Assert.Equal(HttpStatusCode.NotFound, EnumController.GetEnums("No.Such.Assembly", "").Status);
            // A failed lookup still carries a JToken as Data, not null.
            Assert.IsAssignableFrom<JToken>(EnumController.GetEnums("No.Such.Assembly", "").Data);
        }

        [Fact]
        public void LogRedactor_masks_secret_values_only()
        {
            // The text holds one secret value in each of four forms: a query string, an
            // Authorization header, a JSON body and a connection string.
            var text = "URI: https://h/api?user=ann&password=p4ss&x=1 Headers: [{\"Key\":\"Authorization\",\"Value\":[\"Bearer abc.def\"]}]" +
                       " Body: {\"apiKey\":\"k-123\",\"name\":\"n\"} Server=s;Pwd=secret1;";
            var redacted = LogRedactor.Redact(text);
            foreach (var secret in new[] { "p4ss", "abc.def", "k-123", "secret1" })
                Assert.DoesNotContain(secret, redacted);
            // Keys such as password= stay visible while their values are removed, and unrelated
            // pairs and JSON fields are left untouched.
            foreach (var kept in new[] { "user=ann", "x=1", "\"name\":\"n\"", "Server=s", "password=" })
                Assert.Contains(kept, redacted);
        }
    }
}
