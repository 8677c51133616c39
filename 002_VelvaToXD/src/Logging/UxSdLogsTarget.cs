/*
 * Writes each NLog event as one row of the UX_SD_Logs table through the injected IDTO, rendering
 * the Key1, Key2 and main layouts per event and adding the workstation, session and user numbers
 * and the event time.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using VelvaTo.Core.Exceptions;
using VelvaTo.Core.Extensions;
using VelvaTo.Core.Interfaces;

namespace VelvaTo.XD.Logging
{
    // NLog target to write logs into UX_SD_Logs
    [Target("UxSdLogs")]
    public sealed class UxSdLogsTarget : TargetWithLayout
    {
        private const string InsertSql = @"
            INSERT INTO UX_SD_Logs (Key1, Key2, Value, WorkstationID, SessionID, UserAlt, DtAlt)
            VALUES (@Key1, @Key2, @Value, @WorkstationID, @SessionID, @UserAlt, @DtAlt);";

        private readonly IDTO _dto; // injected

        /// <summary>
        /// Written unchanged into every row; each defaults to 1 unless set on the target.
        /// </summary>
        public int WorkstationID { get; set; } = 1;
        public int SessionID { get; set; } = 1;
        public int UserAlt { get; set; } = 1;

        public UxSdLogsTarget(IDTO dto)
        {
            _dto = dto;
        }

        [RequiredParameter]
        public Layout Key1 { get; set; }

        [RequiredParameter]
        public Layout Key2 { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            // With no IDTO, or one that is not available, the event is dropped silently, not
            // queued.
            if (_dto == null || !_dto.IsAvailable) return;

            try
            {
                // An ErpNotConnectedException from the insert is swallowed, so a lost connection
                // drops the entry instead of failing the logger; other exceptions propagate to
                // NLog.
                _dto.ExecuteCommandCommandWithAffectedRows(
                    InsertSql,
                    30,
                    _dto.CreateParameter("@Key1", RenderLogEvent(Key1, logEvent), System.Data.DbType.String),
                    _dto.CreateParameter("@Key2", RenderLogEvent(Key2, logEvent), System.Data.DbType.String),
                    _dto.CreateParameter("@Value", RenderLogEvent(this.Layout, logEvent), System.Data.DbType.String),
                    _dto.CreateParameter("@WorkstationID", WorkstationID, System.Data.DbType.Int32),
                    _dto.CreateParameter("@SessionID", SessionID, System.Data.DbType.Int32),
                    _dto.CreateParameter("@UserAlt", UserAlt, System.Data.DbType.Int32),
                    _dto.CreateParameter("@DtAlt", logEvent.TimeStamp, System.Data.DbType.DateTime));
            }
            catch (ErpNotConnectedException) { }
        }
    }
}
