// Stands in for the XD ERP's SDK: cashier accounts, their sessions and the closing of a session.
// Sessions and accounts are kept in memory; the money movements are the ERP's ledger table
// (BusinessAccountLedger) in the company database.
using System;
using System.Collections.Generic;
using System.Linq;
using XDPeople.BusinessAccountFlow.Authorization;
using XDPeople.BusinessAccountFlow.Operation;
using XDPeople.Entities;
using XDPeople.Utils;

namespace XDPeople.Data
{
    public class BusinessAccountProvider : CacheProvider<BusinessAccount>
    {
        public BusinessAccountProvider(DbUniversal db)
            : base(db, () => GlobalVars.GlobalListBusinessAccount, e => e.Id, e => e.Id, (e, id) => e.Id = id) { }

        public BusinessAccount Get(int id) => Find(a => a.Id == id);
    }

    public class CashierAccountSessionProvider : CacheProvider<CashierAccountSession>
    {
        internal static readonly List<CashierAccountSession> Sessions = new List<CashierAccountSession>();

        public CashierAccountSessionProvider(DbUniversal db)
            : base(db, () => Sessions, e => e.Id, e => e.Id, (e, id) => { e.Id = id; if (e.Guid == Guid.Empty) e.Guid = Guid.NewGuid(); }) { }

        public CashierAccountSession Get(int id) => Find(s => s.Id == id);

        public IEnumerable<CashierAccountSession> GetAllByCashierAccountId(int cashierAccountId)
        {
            lock (Sessions) return Sessions.Where(s => s.CashierAccountId == cashierAccountId).ToList();
        }

        /// <summary>Balance of the account's ledger movements in the period (opening movements left out when asked).</summary>
        public decimal GetCashierSessionBalance(DateTime start, DateTime end, int cashierAccountId, bool hideOpening)
        {
            const string sql = @"SELECT COALESCE(SUM(CASE WHEN BalanceType = 2 THEN Amount ELSE -Amount END), 0) FROM BusinessAccountLedger
WHERE BusinessAccountId = @account AND CreationDate >= @start AND CreationDate <= @end AND (@hideOpening = 0 OR MovementType <> 1)";
            return Convert.ToDecimal(Database.ExecuteScalarCommand(sql, Database.CreateParameter("@account", cashierAccountId),
                Database.CreateParameter("@start", start), Database.CreateParameter("@end", end), Database.CreateParameter("@hideOpening", hideOpening ? 1 : 0)));
        }
    }

    public class BusinessAccountLedgerProvider
    {
        private readonly DbUniversal _db;

        public BusinessAccountLedgerProvider(DbUniversal db) => _db = db;

        public int GetNextFreeAccountId() => Convert.ToInt32(_db.ExecuteScalarCommand("SELECT COALESCE(MAX(Id), 0) + 1 FROM BusinessAccountLedger"));
    }
}

namespace XDPeople.BusinessAccountFlow.Authorization
{
    public interface IBusinessAccountPasswordRequester
    {
        bool RequestPassword(BusinessAccount businessAccount);
    }
}

namespace XDPeople.BusinessAccountFlow.Operation
{
    public class CashierAccountSessionDeclaration
    {
        public Guid CashierAccountSessionGuid { get; set; }
        public int CurrencyId { get; set; }
        public int PaymentTypeId { get; set; }
        public int PaymentGroupId { get; set; }
        public decimal Amount { get; set; }
        public string Description { get; set; }
    }

    /// <summary>What the cashier declares at closing, by currency, card and other payment groups.</summary>
    public class CashierSessionClosingDeclaration
    {
        public List<CashierAccountSessionDeclaration> CurrencyDeclarations { get; set; } = new List<CashierAccountSessionDeclaration>();
        public List<CashierAccountSessionDeclaration> CardDeclarations { get; set; } = new List<CashierAccountSessionDeclaration>();
        public List<CashierAccountSessionDeclaration> OthersDeclarations { get; set; } = new List<CashierAccountSessionDeclaration>();

        public decimal GetTotalDeclared()
            => new[] { CurrencyDeclarations, CardDeclarations, OthersDeclarations }.Where(l => l != null).SelectMany(l => l).Sum(d => d.Amount);
    }

    public class CashierClosingOperation
    {
        public CashierClosingOperation(CashierAccountSession session) => Session = session;

        public CashierAccountSession Session { get; }
        public int Id { get; set; }
        public BusinessAccount BusinessAccount { get; set; }
        public DocumentCurrencyBE Currency { get; set; }
        public XConfigPaymentTypeBE PaymentType { get; set; }
        public TerminalConfiguration Terminal { get; set; }
        public UserBE User { get; set; }
        public bool IsNew { get; set; }
        public bool ShouldValidateBlindClose { get; set; }
        public DateTime OsDate { get; set; }
        public DateTime ApplicationSessionDate { get; set; }
        public decimal Amount { get; set; }
        public CashierSessionClosingDeclaration SessionClosingDeclaration { get; set; }
    }
}

namespace XDPeople.BusinessAccountFlow.Operator
{
    using XDPeople.BusinessAccountFlow.Operation;
    using XDPeople.Data;

    public class CashierClosingOperator
    {
        private readonly DbUniversal _db;

        public CashierClosingOperator(DbUniversal db) => _db = db;

        public IBusinessAccountPasswordRequester BusinessAccountPasswordRequester { get; set; }

        /// <summary>
        /// Closes the operation's session: books the closing amount out of the account's ledger
        /// and ends the session.
        /// </summary>
        public FunctionResponse SaveBusinessAccountFlowOperation(CashierClosingOperation operation)
        {
            var session = operation?.Session;
            var account = operation?.BusinessAccount;
            if (session == null || account == null || operation.PaymentType == null || operation.Currency == null)
                return new FunctionResponse(false, "Operação de fecho incompleta.");
            if (session.EndDate.HasValue)
                return new FunctionResponse(false, "A sessão já está fechada.");
            if (operation.ShouldValidateBlindClose && operation.SessionClosingDeclaration != null && operation.SessionClosingDeclaration.GetTotalDeclared() != operation.Amount)
                return new FunctionResponse(false, "O valor declarado não corresponde ao saldo da caixa.");
            if (!string.IsNullOrEmpty(account.Password) && BusinessAccountPasswordRequester?.RequestPassword(account) != true)
                return new FunctionResponse(false, "Palavra-passe da caixa não confirmada.");

            // BalanceType 1 takes the amount out of the account; MovementType 2 is a closing.
            _db.ExecuteCommand(@"INSERT INTO BusinessAccountLedger (Id, BusinessAccountId, CurrencyId, PaymentTypeId, BalanceType, MovementType, Amount, CreationDate)
VALUES (@id, @account, @currency, @paymentType, 1, 2, @amount, @date)",
                _db.CreateParameter("@id", operation.Id), _db.CreateParameter("@account", account.Id), _db.CreateParameter("@currency", operation.Currency.Id),
                _db.CreateParameter("@paymentType", operation.PaymentType.Id), _db.CreateParameter("@amount", operation.Amount), _db.CreateParameter("@date", operation.OsDate));
            lock (CashierAccountSessionProvider.Sessions) session.EndDate = operation.OsDate;
            return new FunctionResponse(true);
        }
    }
}
