namespace VelvaTo.SQLite.Utilities
{
    public partial class SQLUtility
    {
        /// <summary>
        /// The tables the app reads besides its UXSD tables: settings (SettingsController and the
        /// stored licence, one value per key1/key2) and Logs (NLog's database target, the SyncLogs
        /// endpoint and the log retention, which deletes by LogDate).
        /// </summary>
        public const string AppTablesSchema = @"
            CREATE TABLE IF NOT EXISTS settings (
                key1  TEXT NOT NULL,
                key2  TEXT NOT NULL,
                value TEXT,
                UNIQUE (key1, key2)
            );
            CREATE TABLE IF NOT EXISTS Logs (
                ID                 INTEGER PRIMARY KEY AUTOINCREMENT,
                LogDate            DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
                ApplicationName    TEXT,
                LogJson            TEXT,
                Message            TEXT,
                Username           TEXT,
                Logger             TEXT,
                Callsite           TEXT,
                Exception          TEXT,
                StackTrace         TEXT,
                Elapsed            TEXT,
                ApplicationVersion TEXT,
                CorrelationId      TEXT
            );
            CREATE INDEX IF NOT EXISTS IX_Logs_LogDate ON Logs (LogDate);";
    }
}
