/*
 * Closes XD cashier-account sessions for a till-closing API through the ITillSessionClosureBackend
 * contract. The constructor clones the current database and builds a session provider on that
 * clone. TillExists must succeed first, because it loads the account that GetSessions and Close
 * read. Close re-reads the chosen session and checks access, later sessions and totals. It then
 * saves a closing operation whose declarations are summed from the ledger, refusing any password
 * prompt. Dispose closes the cloned connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using VelvaTo.Core.Utilities;
using XDPeople.BusinessAccountFlow.Authorization;
using XDPeople.BusinessAccountFlow.Operation;
using XDPeople.BusinessAccountFlow.Operator;
using XDPeople.Data;
using XDPeople.Entities;
using XDPeople.Framework;
using XDPeople.Utils;

namespace VelvaTo.XD.Helpers
{
    [Obfuscation(Exclude=true, ApplyToMembers=true)]
    internal sealed class TillSessionClosureBackend : ITillSessionClosureBackend, IDisposable
    {
        /// <summary>
        /// Database connection owned by this instance; it is closed in Dispose.
        /// </summary>
        private readonly DbUniversal db;
        private readonly CashierAccountSessionProvider sessions;
        /// <summary>
        /// Assigned by TillExists and used by GetSessions, Close and the declaration query.
        /// </summary>
        private BusinessAccount account;

        internal TillSessionClosureBackend()
        {
            if(Db.CurrentDatabase == null || GlobalVars.GlobalListBusinessAccount == null)
                throw TillSessionClosure.Error(HttpStatusCode.ServiceUnavailable, "ERP_NOT_CONNECTED", "A sessão XD não está inicializada.");

            db = Db.CurrentDatabase.Clone();
            sessions = new CashierAccountSessionProvider(db);
        }

        public void Dispose()
        {
            // Errors while closing are logged instead of thrown.
            try
            {
                db.Close();
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
        }

        bool ITillSessionClosureBackend.TillExists(string tillID)
        {
            // NumberStyles.None accepts plain digits only. "12" gives 12, while "+12", " 12" or
            // "1.0" fail to parse, and "0" fails the id check; each case returns 400
            // INVALID_TILL_ID.
            if (!int.TryParse(tillID, NumberStyles.None, CultureInfo.InvariantCulture, out int id) || id <= 0)
                throw TillSessionClosure.Error(HttpStatusCode.BadRequest, "INVALID_TILL_ID", "No XD, TillID deve ser o identificador numérico da conta de caixa.", "TillID");

            account = new BusinessAccountProvider(db).Get(id);

            // An account of another type counts as absent, but it still stays assigned to the
            // field.
            return account != null && account.Type == BusinessAccount.BusinessType.CashierAccount;
        }

        IEnumerable<TillSessionInfo> ITillSessionClosureBackend.GetSessions(string tillID, DateTime date)
        {
            // Sessions are matched by the day they started. The date is compared as given, so a
            // date carrying a time part matches none. Each result carries the caller's tillID
            // string.
            return sessions.GetAllByCashierAccountId(account.Id)
                           .Where(s => s.StartDate.Date == date)
                           .Select(s => Read(s, tillID))
                           .ToList();
        }

        TillSessionInfo ITillSessionClosureBackend.Close(TillSessionInfo selected)
        {
            if (GlobalVars.IsOffline || account.Offline)
                throw TillSessionClosure.Error(HttpStatusCode.Conflict, "TILL_OFFLINE", "O fecho pela API requer uma caixa XD online.");

            var currentUser = SystemSettings.CurrentUser;
            var terminal = IniFile.TerminalConfiguration;

            if (currentUser == null || terminal == null || GlobalVars.GlobalActualCurrency == null)
                throw TillSessionClosure.Error(HttpStatusCode.ServiceUnavailable, "ERP_NOT_CONNECTED", "A sessão XD não está inicializada.");

            // The session is reloaded by ID instead of trusting the caller's snapshot. If it
            // vanished, belongs to another account or started on another day, the caller gets 409
            // and must query again.
            var session = sessions.Get(selected.SessionID);

            if (session == null || session.CashierAccountId != account.Id || session.StartDate.Date != selected.BusinessDayDate)
                throw TillSessionClosure.Error(HttpStatusCode.Conflict, "TILL_SESSION_CHANGED", "A sessão selecionada foi alterada. Consulte novamente o seu estado.");

            // An already closed session is returned as it stands, so a repeated request succeeds
            // without closing twice.
            if (session.EndDate.HasValue)
                return Read(session, selected.TillID);

            // Only owner-bound sessions are restricted; another non-admin user gets 403.
            if (session.IsSessionOwner && session.SalesmanId != currentUser.Id && !currentUser.IsAdmin)
                throw TillSessionClosure.Error(HttpStatusCode.Forbidden, "TILL_SESSION_ACCESS_DENIED", "A sessão pertence a outro utilizador XD.");

            // Any other session on this account that starts at or after this one blocks the close.
            // The ledger window from StartDate to now would include its movements.
            if (sessions.GetAllByCashierAccountId(account.Id).Any(s => s.Id != session.Id && s.StartDate >= session.StartDate))
                throw TillSessionClosure.Error(HttpStatusCode.Conflict, "TILL_SESSION_OVERLAP", "Existem sessões posteriores nesta caixa. O XD não permite calcular este fecho sem sobrepor os movimentos.");

            // This single timestamp bounds both ledger reads and becomes the operation's OsDate,
            // so all of them cover the same window.
            var end = DateTime.Now;
            var hideOpening = terminal.TerminalMisc.HideCashierOpeningValue;

            // Declarations and balance are computed by separate reads. If their totals differ, the
            // close is refused with 409 TILL_TOTALS_CHANGED.
            var declarations = GetCalculatedDeclarations(session, end, hideOpening);
            var total = sessions.GetCashierSessionBalance(session.StartDate, end, account.Id, hideOpening);

            if (declarations.GetTotalDeclared() != total)
                throw TillSessionClosure.Error(HttpStatusCode.Conflict, "TILL_TOTALS_CHANGED", "Os totais da caixa mudaram durante o cálculo. Repita o pedido.");

            // Id takes the next free ledger id, Amount is the checked total and
            // ApplicationSessionDate is the requested business day.
            var operation = new CashierClosingOperation(session)
            {
                Id = new BusinessAccountLedgerProvider(db).GetNextFreeAccountId(),
                BusinessAccount = account,
                Currency = GlobalVars.GlobalActualCurrency,
                PaymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(p => p.PaymentMechanism == "NU" && p.CurrencyId == GlobalVars.GlobalActualCurrency.Id),
                Terminal = terminal,
                User = currentUser,
                IsNew = true,
                ShouldValidateBlindClose = true,
                OsDate = end,
                ApplicationSessionDate = selected.BusinessDayDate,
                Amount = total,
                SessionClosingDeclaration = declarations
            };

            // PaymentType was chosen as the first type with mechanism "NU" in the current
            // currency. If there is none, the result is 409.
            if (operation.PaymentType == null)
                throw TillSessionClosure.Error(HttpStatusCode.Conflict, "TILL_PAYMENT_TYPE_MISSING", "O XD não tem um meio de pagamento NU para a moeda atual.");

            // Any account password prompt during the save is answered false by
            // RejectPasswordRequest.
            var operator1 = new CashierClosingOperator(db)
            {
                BusinessAccountPasswordRequester = new RejectPasswordRequest()
            };

            var response = operator1.SaveBusinessAccountFlowOperation(operation);
            // The session is re-read after saving, and its EndDate is checked before
            // response.Success. A closed session is returned even if the response reports failure.
            var current = sessions.Get(selected.SessionID);

            if (current?.EndDate != null)
                return Read(current, selected.TillID);

            // A session still open after a failed save gives 409 with the operator's message. An
            // open one after success is returned as open, and a vanished one yields null.
            if (!response.Success)
                throw TillSessionClosure.Error(HttpStatusCode.Conflict, "TILL_SESSION_CLOSE_REJECTED", response.GetErrorMessage());

            return current != null ? Read(current, selected.TillID) : null;
        }

        /// <summary>
        /// Nets the account's ledger from session start to end for each currency, payment group and
        /// payment type. BalanceType 2 adds and any other type subtracts; for example, 100 in and
        /// 30 out give 70. A missing payment type maps to group 0. With hideOpening set,
        /// MovementType 1 rows are left out.
        /// </summary>
        private CashierSessionClosingDeclaration GetCalculatedDeclarations(CashierAccountSession session, DateTime end, bool hideOpening)
        {
            var result = new CashierSessionClosingDeclaration
            {
                CurrencyDeclarations = new List<CashierAccountSessionDeclaration>(),
                CardDeclarations = new List<CashierAccountSessionDeclaration>(),
                OthersDeclarations = new List<CashierAccountSessionDeclaration>()
            };

            const string query = @"
SELECT bal.CurrencyId, COALESCE(pt.PaymentGroup, 0) AS PaymentGroupId,
       bal.PaymentTypeId, SUM(CASE WHEN bal.BalanceType = 2 THEN bal.Amount ELSE -bal.Amount END) AS Total
FROM BusinessAccountLedger bal
LEFT JOIN XConfigPaymentTypes pt ON pt.Id = bal.PaymentTypeId
WHERE bal.BusinessAccountId = @account AND bal.CreationDate >= @start AND bal.CreationDate <= @end
  AND (@hideOpening = 0 OR bal.MovementType <> 1)
GROUP BY bal.CurrencyId, pt.PaymentGroup, bal.PaymentTypeId";

            // The boolean is passed as 1 or 0 to match the SQL test. The table is disposed after
            // the rows are copied.
            using (var table = db.GetDataTable(query, db.CreateParameter("@account", account.Id), db.CreateParameter("@start", session.StartDate), db.CreateParameter("@end", end), db.CreateParameter("@hideOpening", hideOpening ? 1 : 0)))
            {
                foreach (DataRow row in table.Rows)
                {
                    int group = Convert.ToInt32(row["PaymentGroupId"]);

                    // Groups 0, 1 and 2 go to the currency, card and other lists. Any other value
                    // aborts the whole close with 409.
                    if (group < 0 || group > 2)
                        throw TillSessionClosure.Error(HttpStatusCode.Conflict, "TILL_PAYMENT_GROUP_UNSUPPORTED", "O XD devolveu um grupo de pagamento não suportado.");

                    var declaration = new CashierAccountSessionDeclaration
                    {
                        CashierAccountSessionGuid = session.Guid,
                        CurrencyId = Convert.ToInt32(row["CurrencyId"]),
                        PaymentTypeId = Convert.ToInt32(row["PaymentTypeId"]),
                        PaymentGroupId = group,
                        Amount = Convert.ToDecimal(row["Total"]),
                        Description = "Fecho API - total calculado pelo XD"
                    };

                    (group == 1 ? result.CardDeclarations : group == 0 ? result.CurrencyDeclarations : result.OthersDeclarations).Add(declaration);
                }
            }

            return result;
        }

        /// <summary>
        /// BusinessDayDate is the start date's day, and IsOpen and ClosedAt both come from EndDate.
        /// </summary>
        private static TillSessionInfo Read(CashierAccountSession s, string tillID)
        {
            return new TillSessionInfo
            {
                TillID = tillID,
                BusinessDayDate = s.StartDate.Date,
                SessionID = s.Id,
                IsOpen = !s.EndDate.HasValue,
                ClosedAt = s.EndDate
            };
        }

        /// <summary>
        /// Password requester that refuses every request.
        /// </summary>
        private sealed class RejectPasswordRequest : IBusinessAccountPasswordRequester
        {
            public bool RequestPassword(BusinessAccount businessAccount)
            {
                return false;
            }
        }
    }
}
