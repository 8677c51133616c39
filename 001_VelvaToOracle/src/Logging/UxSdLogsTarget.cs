/*
 * NLog target that inserts each log event as one row into UX_SD_Logs through an injected IDTO.
 * Key1, Key2 and the main layout are rendered per event, and the integer properties and the event
 * timestamp fill the other columns. An ErpNotConnectedException from the insert is swallowed, so
 * the event is lost without reaching NLog.
 */
using System.Data;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using VelvaTo.Core.Exceptions;
using VelvaTo.Core.Interfaces;
using VelvaTo.Oracle.Utilities;

namespace VelvaTo.Oracle.Logging
{
    /// <summary>
    /// Registered with NLog under the name UxSdLogs, which configuration uses to refer to this
    /// target.
    /// </summary>
    [Target("UxSdLogs")]
    public sealed class UxSdLogsTarget : TargetWithLayout
    {
        private const string InsertSql = @"
            INSERT INTO UX_SD_Logs (Key1, Key2, Value, WorkstationID, SessionID, UserAlt, DtAlt)
            VALUES (:Key1, :Key2, :Value, :WorkstationID, :SessionID, :UserAlt, :DtAlt)";

        private readonly IDTO _dto;

        public UxSdLogsTarget(IDTO dto) => _dto = dto;

        [RequiredParameter]
        public Layout Key1 { get; set; }

        [RequiredParameter]
        public Layout Key2 { get; set; }

        /// <summary>
        /// Written unchanged into every row; each defaults to 1 unless set in configuration or
        /// code.
        /// </summary>
        public int WorkstationID { get; set; } = 1;

        public int SessionID { get; set; } = 1;

        public int UserAlt { get; set; } = 1;

        protected override void Write(LogEventInfo logEvent)
        {
            // Drops the event without writing when no IDTO was supplied or it reports itself
            // unavailable.
            if (_dto == null || !_dto.IsAvailable)
                return;

            try
            {
                // Parameter names match the colon-prefixed placeholders, and DtAlt takes the
                // event's own timestamp rather than the time of the write.
                var recsUpdated = _dto.ExecuteCommandCommandWithAffectedRows(@"
            INSERT INTO UX_SD_Logs (Key1, Key2, Value, WorkstationID, SessionID, UserAlt, DtAlt)
            VALUES (:Key1, :Key2, :Value, :WorkstationID, :SessionID, :UserAlt, :DtAlt)", 15, new IDataParameter[]
                {
                    OracleUtility.CreateParameter("Key1", RenderLogEvent(Key1, logEvent)),
                    OracleUtility.CreateParameter("Key2", RenderLogEvent(Key2, logEvent)),
                    OracleUtility.CreateParameter("Value", RenderLogEvent(Layout, logEvent)),
                    OracleUtility.CreateParameter("WorkstationID", WorkstationID),
                    OracleUtility.CreateParameter("SessionID", SessionID),
                    OracleUtility.CreateParameter("UserAlt", UserAlt),
                    OracleUtility.CreateParameter("DtAlt", logEvent.TimeStamp)
                });
            }
            catch (ErpNotConnectedException)
            {
            }
        }
    }
}
