/*
 * Checks that DeleteOldLogs removes a log row dated far in the past and keeps one inserted without
 * a LogDate. The second row takes the column's default date, which the test expects to be within
 * retention.
 */
using Xunit;

namespace VelvaTo.SQLite.Tests
{
    [Collection(nameof(SQLiteApp))]
    public class LogRetentionTests
    {
        private readonly SQLiteApp _db;

        public LogRetentionTests(SQLiteApp db)
        {
            _db = db;
        }

        [Fact]
        public void Deleting_old_logs_removes_the_rows_past_the_retention_and_keeps_the_recent_ones()
        {
            // The first row is dated 2000-01-01; the second leaves LogDate to the table default.
            _db.Execute("INSERT INTO Logs (LogDate, Message) VALUES ('2000-01-01 00:00:00', 'retention-expired');" +
                        "INSERT INTO Logs (Message) VALUES ('retention-recent');");

            _db.App.LogController.DeleteOldLogs();

            Assert.Equal(0L, _db.Scalar("SELECT COUNT(*) FROM Logs WHERE Message = 'retention-expired'"));
            Assert.Equal(1L, _db.Scalar("SELECT COUNT(*) FROM Logs WHERE Message = 'retention-recent'"));
        }
    }
}
