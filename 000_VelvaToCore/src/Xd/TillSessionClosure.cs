// Closing a till session through the API (002 TillController): the request rules and the steps,
// over a backend that knows the ERP's tills and sessions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using VelvaTo.Core.Models;

namespace VelvaTo.Core.Utilities
{
    /// <summary>
    /// One session of a till on a business day, as the backend reports it. Execute reads IsOpen
    /// both to decide whether to call Close and to check that the closing took.
    /// </summary>
    public class TillSessionInfo
    {
        public string TillID { get; set; }
        public DateTime BusinessDayDate { get; set; }
        public int SessionID { get; set; }
        public bool IsOpen { get; set; }
        public DateTime? ClosedAt { get; set; }
    }

    /// <summary>
    /// Execute calls TillExists, then GetSessions, then Close at most once. It answers a null from
    /// Close with 404 and a session still open with 409.
    /// </summary>
    public interface ITillSessionClosureBackend
    {
        bool TillExists(string tillID);
        IEnumerable<TillSessionInfo> GetSessions(string tillID, DateTime businessDayDate);
        TillSessionInfo Close(TillSessionInfo selected);
    }

    /// <summary>
    /// An error that already carries the API error body it answers with.
    /// </summary>
    public class ApiErrorException : Exception
    {
        /// <summary>
        /// The API message also becomes the exception message, so logs and the error body agree.
        /// </summary>
        public ApiErrorException(ApiError error) : base(error.Message)
        {
            Error = error;
        }

        public ApiError Error { get; }
    }

    public static class TillSessionClosure
    {
        private const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write throw Error(...) and the
        /// compiler sees that branch end.
        /// </summary>
        public static Exception Error(HttpStatusCode status, string code, string message, string field = null)
        {
            return new ApiErrorException(ApiErrors.Create(status, code, message, field));
        }

        /// <summary>
        /// Checks in this order and stops at the first failure: body, TillID, date format, date not
        /// in the future, then SessionID. An absent SessionID passes; 0 or less gives
        /// INVALID_SESSION_ID.
        /// </summary>
        public static void Validate(CloseTillSessionRequest body)
        {
            if (body == null)
                throw Error(HttpStatusCode.BadRequest, "INVALID_JSON", "O corpo do pedido é obrigatório.");
            if (string.IsNullOrWhiteSpace(body.TillID))
                throw Error(HttpStatusCode.BadRequest, "TILL_ID_REQUIRED", "TillID é obrigatório.", "TillID");
            // Parsed here only to validate; the value is discarded, and Execute parses it again.
            BusinessDay(body);
            if (body.SessionID.HasValue && body.SessionID.Value < 1)
                throw Error(HttpStatusCode.BadRequest, "INVALID_SESSION_ID", "SessionID deve ser maior que zero.", "SessionID");
        }

        /// <summary>
        /// Picks the session of the till's business day (the one named by SessionID, or the only
        /// one that day) and closes it; a session already closed is answered as it is.
        /// </summary>
        public static CloseTillSessionResponse Execute(CloseTillSessionRequest body, ITillSessionClosureBackend backend)
        {
            Validate(body);
            DateTime day = BusinessDay(body);

            if (!backend.TillExists(body.TillID))
                throw Error(HttpStatusCode.NotFound, "TILL_NOT_FOUND", "A caixa não existe.", "TillID");

            List<TillSessionInfo> sessions = backend.GetSessions(body.TillID, day).ToList();
            TillSessionInfo selected;
            // A named session is chosen even when the day has several. Without a name, exactly one
            // session must exist.
            if (body.SessionID.HasValue)
            {
                selected = sessions.FirstOrDefault(s => s.SessionID == body.SessionID.Value);
                if (selected == null)
                    throw Error(HttpStatusCode.NotFound, "TILL_SESSION_NOT_FOUND", "A sessão não existe nesse dia.", "SessionID");
            }
            else if (sessions.Count == 0)
            {
                throw Error(HttpStatusCode.NotFound, "TILL_SESSION_NOT_FOUND", "A caixa não tem sessões nesse dia.", "BusinessDayDate");
            }
            else if (sessions.Count > 1)
            {
                var error = ApiErrors.Create(HttpStatusCode.Conflict, "TILL_SESSION_AMBIGUOUS", "A caixa tem várias sessões nesse dia. Indique o SessionID.", "SessionID");
                // The 409 body lists each session's SessionID, IsOpen and ClosedAt, so the caller
                // can retry with a SessionID.
                error.Detail = sessions.Select(s => new { s.SessionID, s.IsOpen, s.ClosedAt }).ToList();
                throw new ApiErrorException(error);
            }
            else
            {
                selected = sessions[0];
            }

            // A session already closed is never sent to Close. A repeated request is answered from
            // the stored session with AlreadyClosed true, and no second close is attempted.
            bool alreadyClosed = !selected.IsOpen;
            TillSessionInfo result = alreadyClosed ? selected : backend.Close(selected);
            if (result == null)
                throw Error(HttpStatusCode.NotFound, "TILL_SESSION_NOT_FOUND", "A sessão deixou de existir.", "SessionID");
            if (result.IsOpen)
                throw Error(HttpStatusCode.Conflict, "TILL_SESSION_NOT_CLOSED", "O ERP não fechou a sessão.");

            // The date and session come from the backend's result; the till comes from the
            // request.
            return new CloseTillSessionResponse
            {
                TillID = body.TillID,
                BusinessDayDate = result.BusinessDayDate.ToString(DateFormat, CultureInfo.InvariantCulture),
                SessionID = result.SessionID,
                IsOpen = result.IsOpen,
                ClosedAt = result.ClosedAt,
                AlreadyClosed = alreadyClosed
            };
        }

        private static DateTime BusinessDay(CloseTillSessionRequest body)
        {
            // Requires exact yyyy-MM-dd in the invariant culture, so a month without its leading
            // zero, or an added time, is refused.
            if (!DateTime.TryParseExact(body.BusinessDayDate, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day))
                throw Error(HttpStatusCode.BadRequest, "INVALID_BUSINESS_DAY_DATE", "BusinessDayDate deve ter o formato yyyy-MM-dd.", "BusinessDayDate");
            // Compared with the server's local DateTime.Today, so today itself is allowed.
            if (day > DateTime.Today)
                throw Error(HttpStatusCode.BadRequest, "BUSINESS_DAY_IN_FUTURE", "BusinessDayDate não pode ser futura.", "BusinessDayDate");
            return day;
        }
    }
}
