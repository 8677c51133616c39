// Stands in for the cashless payment library's provider helper: payment profiles kept in the app's
// database (through its DTO), transactions and periods sent to the profile's payment terminal.
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaymentTerminal;
using SmartDigit.SmartCashless.Sage.Interfaces;
using SmartDigit.SmartCashless.Sage.Localization;
using SmartDigit.SmartCashless.Sage.Models;
using VelvaTo.Core.Interfaces;
using static SmartDigit.SmartCashless.Sage.Enums.Enums;

namespace SmartDigit.SmartCashless.Sage.Helpers
{
    public class ProviderHelper
    {
        private const string Table = "CashlessProfiles";

        /// <summary>Settings that carry a member their provider does not have are refused.</summary>
        private static readonly JsonSerializerSettings Strict = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error };

        private readonly ISmartApp _smartApp;

        public ProviderHelper(ISmartApp smartApp)
        {
            _smartApp = smartApp;
        }

        /// <summary>
        /// Every stored profile (the table is created when absent). The terminals keep no profile
        /// configuration, so there is nothing to reload.
        /// </summary>
        public ProfileContainer ReadProfilesDataBase(bool instantTpaReloadIfPossible)
        {
            return Run(connection =>
            {
                var container = new ProfileContainer();
                using (var command = Command(connection, "SELECT ID, ProfileName, ProviderID, Settings FROM " + Table + " ORDER BY ProfileName"))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var settings = DeserializeSettings((Provider)Convert.ToInt32(reader["ProviderID"]), Convert.ToString(reader["Settings"]));
                        if (settings == null)
                            continue;
                        settings.ID = Convert.ToString(reader["ID"]);
                        settings.ProfileName = Convert.ToString(reader["ProfileName"]);
                        container.Profiles.Add(settings);
                    }
                }
                return container;
            });
        }

        /// <summary>The provider's settings read from JSON; null for no provider or settings that do not fit it.</summary>
        public static IProviderSettings DeserializeSettings(Provider provider, string json)
        {
            Type type;
            switch (provider)
            {
                case Provider.NetworkTerminal: type = typeof(NetworkTerminalSettings); break;
                case Provider.SerialTerminal: type = typeof(SerialTerminalSettings); break;
                default: return null;
            }

            try
            {
                var settings = (IProviderSettings)JsonConvert.DeserializeObject(json, type, Strict);
                if (settings != null)
                    settings.ProviderID = provider;
                return settings;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// Updates the profile with the settings' ID, else the one with that name, else adds a new
        /// profile with a new ID. The ID ends up in the settings. False when the database fails.
        /// </summary>
        public bool SaveProvider(IProviderSettings settings, string profileName, bool showMessages)
        {
            try
            {
                settings.ProfileName = profileName;
                return Run(connection =>
                {
                    var id = string.IsNullOrEmpty(settings.ID) ? null : Scalar(connection, "SELECT ID FROM " + Table + " WHERE ID = @p0", settings.ID);
                    id = id ?? Scalar(connection, "SELECT ID FROM " + Table + " WHERE ProfileName = @p0", profileName);
                    if (id != null)
                        settings.ID = id;
                    else if (string.IsNullOrEmpty(settings.ID))
                        settings.ID = Guid.NewGuid().ToString("N");

                    var json = JsonConvert.SerializeObject(settings);
                    var sql = id != null
                        ? "UPDATE " + Table + " SET ProfileName = @p0, ProviderID = @p1, Settings = @p2 WHERE ID = @p3"
                        : "INSERT INTO " + Table + " (ProfileName, ProviderID, Settings, ID) VALUES (@p0, @p1, @p2, @p3)";
                    using (var command = Command(connection, sql, profileName, (int)settings.ProviderID, json, settings.ID))
                        return command.ExecuteNonQuery() == 1;
                });
            }
            catch (Exception ex)
            {
                _smartApp?.Logger?.Error(ex, "Payment profile " + profileName + " could not be saved");
                return false;
            }
        }

        /// <summary>Deletes the profiles with that ID or name; false when none is deleted or the database fails.</summary>
        public bool DeleteProvider(string profileIdOrName, bool showMessages)
        {
            try
            {
                return Run(connection =>
                {
                    using (var command = Command(connection, "DELETE FROM " + Table + " WHERE ID = @p0 OR ProfileName = @p1", profileIdOrName, profileIdOrName))
                        return command.ExecuteNonQuery() > 0;
                });
            }
            catch (Exception ex)
            {
                _smartApp?.Logger?.Error(ex, "Payment profile " + profileIdOrName + " could not be deleted");
                return false;
            }
        }

        /// <summary>Sends a payment ("+") or a refund ("-") of the amount to the profile's terminal and gives its answer.</summary>
        public PerformTransactionResult PerformTransaction(string cashFlow, double amount, IProviderSettings profile, JObject customData,
            string printer, string reference, bool showMessages)
        {
            var terminal = Terminal.At((profile as ProviderSettings)?.TerminalAddress);
            if (terminal == null)
                return new PerformTransactionResult { Success = false, Message = Global.TerminalNotConfigured };

            var reply = terminal.Transaction(cashFlow, amount);
            return new PerformTransactionResult { Success = reply.Approved, Message = reply.Text };
        }

        /// <summary>Starts or stops the period of the terminal of the profile with that ID or name.</summary>
        public Task<Tuple<bool, string>> PerformPeriod(TpaPeriodState state, string profileIdOrName, bool showMessages,
            string user, string password, string printer)
        {
            return Task.Run(() =>
            {
                var profile = ReadProfilesDataBase(false).Profiles.Find(c => c.ID == profileIdOrName || c.ProfileName == profileIdOrName);
                if (profile == null)
                    return Tuple.Create(false, Global.ProfileNotFound);

                var terminal = Terminal.At((profile as ProviderSettings)?.TerminalAddress);
                if (terminal == null)
                    return Tuple.Create(false, Global.TerminalNotConfigured);

                var reply = state == TpaPeriodState.Start ? terminal.StartPeriod() : terminal.StopPeriod();
                return Tuple.Create(reply.Approved, reply.Text);
            });
        }

        /// <summary>Runs the work on an open connection of the app's database, the profile table made first when absent.</summary>
        private T Run<T>(Func<IDbConnection, T> work)
        {
            return _smartApp.DTO.Run(connection =>
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                try
                {
                    using (var probe = Command(connection, "SELECT COUNT(*) FROM " + Table + " WHERE 1 = 0"))
                        probe.ExecuteScalar();
                }
                catch (DbException)
                {
                    using (var create = Command(connection, "CREATE TABLE " + Table +
                        " (ID VARCHAR(64) NOT NULL PRIMARY KEY, ProfileName VARCHAR(255) NOT NULL, ProviderID INTEGER NOT NULL, Settings VARCHAR(4000))"))
                        create.ExecuteNonQuery();
                }
                return work(connection);
            });
        }

        private static string Scalar(IDbConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
            {
                var value = command.ExecuteScalar();
                return value == null || value == DBNull.Value ? null : Convert.ToString(value);
            }
        }

        private static IDbCommand Command(IDbConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
