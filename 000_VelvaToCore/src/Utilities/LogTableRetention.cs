using System;
using System.Data;
using NLog;
using VelvaTo.Core.Interfaces;

namespace VelvaTo.Core.Utilities
{
    public enum LogTableDialect
    {
        SqlServer,
        Sqlite,
        Oracle,
        MySql
    }

    /// <summary>
    /// Keeps the database log table small: rows older than RetentionDays are deleted, at most
    /// once per CheckInterval. SQL Server and SQLite log to Logs(LogDate); Oracle and MySQL to
    /// UX_SD_Logs(DtAlt).
    /// </summary>
    public static class LogTableRetention
    {
        private static readonly object RunLock = new object();
        private static DateTime? _lastRunUtc;

        public static LogLevel MinLevel { get; set; } = LogLevel.Warn;
        public static bool TimerEnabled { get; set; } = true;
        public static TimeSpan CheckInterval { get; set; } = TimeSpan.FromHours(1);
        public static int RetentionDays { get; set; } = 30;

        /// <summary>Runs deleteOldLogs when the last run is at least CheckInterval ago; true when it ran.</summary>
        public static bool RunIfDue(Action deleteOldLogs, Logger logger)
        {
            lock (RunLock)
            {
                var now = DateTime.UtcNow;
                if (_lastRunUtc.HasValue && now - _lastRunUtc.Value < CheckInterval)
                    return false;
                _lastRunUtc = now;
            }
            logger?.Debug("Deleting log rows older than " + RetentionDays + " days.");
            deleteOldLogs();
            return true;
        }

        /// <summary>Deletes the expired rows of the dialect's log table; returns their number.</summary>
        public static int DeleteExpiredRows(IDTO dto, LogTableDialect dialect, Logger logger)
        {
            if (dto == null || !dto.IsAvailable)
                return 0;

            var cutoff = DateTime.Now.AddDays(-RetentionDays);
            string sql;
            string name;
            switch (dialect)
            {
                case LogTableDialect.SqlServer:
                case LogTableDialect.Sqlite:
                    sql = "DELETE FROM Logs WHERE LogDate < @cutoff";
                    name = "@cutoff";
                    break;
                case LogTableDialect.Oracle:
                    sql = "DELETE FROM UX_SD_Logs WHERE DtAlt < :cutoff";
                    name = "cutoff";
                    break;
                case LogTableDialect.MySql:
                    sql = "DELETE FROM UX_SD_Logs WHERE DtAlt < @cutoff";
                    name = "@cutoff";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dialect));
            }

            int deleted = dto.ExecuteCommandCommandWithAffectedRows(sql, 60, dto.CreateParameter(name, cutoff, DbType.DateTime));
            logger?.Info($"Log retention: {deleted} row(s) older than {cutoff:yyyy-MM-dd HH:mm:ss} deleted.");
            return deleted;
        }
    }
}
