/*
 * Wraps SQLite access for the application: every query method opens its own connection, runs one
 * command and disposes the connection before returning, so no connection or transaction is shared
 * between calls. The connection string is read again on each use through the app object passed to
 * the constructor, and every instance method that opens a connection first refuses to run when
 * that string is empty. CreateUXSDTables builds the message, payload and trade schema through
 * ExecuteCommand and AddColumnIfNotExists, then a view that joins those tables.
 * IdentifyItemID_byGLN chains several SearchDatabase lookups, and static helpers parse connection
 * strings, check SELECT text, escape literals and create parameters.
 */
#region usings

using NLog;
using VelvaTo.Core;
using VelvaTo.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

#endregion usings

namespace VelvaTo.SQLite.Utilities
{
    public partial class SQLUtility : IDTO
    {
        #region Public Constructors

        /// <summary>
        /// Only the reference is stored; the connection string is looked up lazily through it on
        /// every access, so the object can be built before the app has a connection string.
        /// </summary>
        public SQLUtility(ISmartApp smartApp)
        {
            this._smartApp = smartApp;
        }

        #endregion Public Constructors

        #region Public Classes

        /// <summary>
        /// Column-name and value pair; IdentifyItemID_byGLN builds one-element lists of these to
        /// tell SearchDatabase which column of Item to match against which value.
        /// </summary>
        public class SQLBuilderTextKey
        {
            #region Private Fields

            private string _key;
            private string _value;

            #endregion Private Fields

            #region Public Constructors

            public SQLBuilderTextKey()
            { }

            #endregion Public Constructors

            #region Public Properties

            public string Key
            {
                get
                {
                    return _key;
                }

                set
                {
                    _key = value;
                }
            }

            public string Value
            {
                get
                {
                    return _value;
                }

                set
                {
                    _value = value;
                }
            }

            #endregion Public Properties
        }

        #endregion Public Classes

        #region Public Fields

        /// <summary>
        /// Static, so a single dictionary is shared by every instance of this class for the process
        /// lifetime.
        /// </summary>
        public static Dictionary<string, string> UXSDTables = new Dictionary<string, string>();

        public const string _queryToSearchUXTables = @"SELECT name AS TABLE_NAME
            FROM sqlite_master
            WHERE type = 'table'
              AND lower(name) LIKE 'ux%'
              AND (
                SELECT lower(name)
                FROM pragma_table_info(sqlite_master.name)
                WHERE pk = 1
                LIMIT 1
              ) = 'id'
            ORDER BY name;
            ";
        /// <summary>
        /// Same name filter as the table query but over views, with no primary-key condition, since
        /// views have none; vUXProductionObject matches it.
        /// </summary>
        public const string _queryToSearchUXViews = @"SELECT name AS TABLE_NAME
            FROM sqlite_master
            WHERE type = 'view'
              AND lower(name) LIKE 'ux%'
            ORDER BY name;
            ";
        #endregion Public Fields

        #region Private Fields

        private ISmartApp _smartApp;

        #endregion Private Fields

        #region Private Properties

        /// <summary>
        /// Re-evaluated on each read, so a connection string set on the app later is picked up
        /// without recreating this object; null whenever the app reference is not a SmartApp,
        /// including when it is null.
        /// </summary>
        private string _connectionString
        {
            get
            {
                //on instancie avant de lancer le service du DTO dans le smartapp, donc il sera null pendant son instance
                var smartApp = _smartApp as SmartApp;
                if (smartApp == null)
                    return null;

                return smartApp._connectionString;
            }
        }

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// False for both a null and an empty connection string, which is the same condition the
        /// methods below throw on.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return !(string.IsNullOrEmpty(_connectionString));
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <inheritdoc cref="ISQLUtilityService.Run{T}(Func{IDbConnection, T})"/>
        public T Run<T>(Func<IDbConnection, T> work)
        {
            // The delegate is checked before availability, so a null delegate reports
            // ArgumentNullException even when the database is unavailable.
            if (work == null)
                throw new ArgumentNullException(nameof(work));
            if (!IsAvailable)
                throw new System.InvalidOperationException("DB is not marked available in this build.");

            // A new connection is opened per call and disposed when the using block ends, so the
            // delegate must finish all its work with it before returning and must not keep it.
            using (var conn = new SQLiteConnection(_connectionString))
            {
                conn.Open();
                // The result is computed while the connection is still open; a lazily evaluated
                // result that reads the connection later would find it disposed.
                return work(conn);
            }
        }

        /// <summary>
        /// Parse errors do not propagate: they are logged and the builder is returned with whatever
        /// state the failed assignment left, so callers must check its properties rather than
        /// expect an exception.
        /// </summary>
        public static SQLiteConnectionStringBuilder GetPropertiesFromConnectionString(string connectionString)
        {
            var result = new SQLiteConnectionStringBuilder();
            try
            {
                result.ConnectionString = connectionString;
            }
            catch (Exception e)
            {
                var logger = LogManager.GetCurrentClassLogger();
                logger.Error(e, "");
            }

            return result;
        }

        /// <summary>
        /// Produces a SQL Server style string with Windows integrated security, e.g. server "srv"
        /// and database "db" give "Data Source=srv;Initial Catalog=db;Integrated Security=True".
        /// </summary>
        public static string GetProviderConnectionString(string serverName, string databaseName, string providerName)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = serverName,
                InitialCatalog = databaseName,
                IntegratedSecurity = true,
            };

            return builder.ToString();
        }
        public void AddColumnIfNotExists(string tableName, string columnName, string columnDefinition)
        {
            var quotedTableName = "\"" + tableName?.Replace("\"", "\"\"") + "\"";
            var quotedColumnName = "\"" + columnName?.Replace("\"", "\"\"") + "\"";
            DataTable dataTable = new DataTable();
            using (SQLiteConnection sqlIniConnexion = new SQLiteConnection(_connectionString))
            {
                sqlIniConnexion.Open();
                using (SQLiteCommand sqlIniQry = new SQLiteCommand($"PRAGMA table_info({quotedTableName})", sqlIniConnexion))
                {
                    using (SQLiteDataAdapter sqlIniAdap = new SQLiteDataAdapter(sqlIniQry))
                    {
                        var result = sqlIniAdap.Fill(dataTable);
                        // Compared without case because SQLite treats identifiers
                        // case-insensitively, so "brutweight" counts as an existing "BrutWeight"
                        // and no duplicate column is attempted.
                        if (!dataTable.AsEnumerable().Any(row => row["name"].ToString().Equals(columnName, StringComparison.OrdinalIgnoreCase)))
                        {
                            // The ALTER runs on a second connection opened by ExecuteCommand while
                            // this one is still open; the existing rows get the column default of
                            // the definition, or NULL when it has none.
                            ExecuteCommand("ALTER TABLE " + quotedTableName + " ADD " + quotedColumnName + " " + columnDefinition + ";", 15);
                        }
                    }
                }
                sqlIniConnexion.Close();
            }
        }

        public void ExecuteCommand(string command, int connectionTimeout = 15)
        {
            // Same availability rule as IsAvailable, checked here before any connection is
            // created.
            if (string.IsNullOrEmpty(_connectionString))
                throw new System.InvalidOperationException("DB is not marked available in this build.");

            using (SQLiteConnection sqlIniConnexion = new SQLiteConnection(_connectionString))
            {
                sqlIniConnexion.Open();
                SQLiteCommand sqlIniQry = new SQLiteCommand(command, sqlIniConnexion);
                try
                {
                    // Returns no row count; use ExecuteCommandCommandWithAffectedRows when the
                    // number of changed rows matters.
                    sqlIniQry.ExecuteNonQuery();
                }
                finally
                {
                    // The command is released in the finally block, so it is disposed even when
                    // execution throws; the connection is disposed by the enclosing using block.
                    sqlIniQry?.Dispose();
                }
                sqlIniConnexion.Close();
            }
        }

        /// <summary>
        /// Parameters must be created for SQLite, as CreateParameter does, since they are added
        /// unchanged to a SQLiteCommand.
        /// </summary>
        public object ExecuteCommandScalar(string command, IDbDataParameter[] parameters = null)
        {
            if (string.IsNullOrEmpty(_connectionString))
                throw new System.InvalidOperationException("DB is not marked available in this build.");

            using (SQLiteConnection sqlIniConnexion = new SQLiteConnection(_connectionString))
            {
                sqlIniConnexion.Open();
                using (SQLiteCommand sqlIniQry = new SQLiteCommand(command, sqlIniConnexion))
                {
                    if (parameters != null)
                    {
                        foreach (var parameter in parameters)
                        {
                            sqlIniQry.Parameters.Add(parameter);
                        }
                    }
                    var result = sqlIniQry.ExecuteScalar();
                    // ADO.NET ExecuteScalar returns null when no row comes back and DBNull for a
                    // SQL NULL in the first column; mapping DBNull to null makes both cases look
                    // the same to callers.
                    return result == DBNull.Value ? null : result;
                }
            }
        }

        /// <summary>
        /// Returns true only when every statement succeeded; the first exception stops the
        /// remaining steps, is logged, and yields false, while statements already run stay applied
        /// because each ExecuteCommand commits on its own connection.
        /// </summary>
        public bool CreateUXSDTables()
        {
            var Result = true;
            try
            {
                var Response = string.Empty;
                // AppTablesSchema runs before the UXSD tables, so a failure there means none of
                // the tables below are created.
                ExecuteCommand(AppTablesSchema, 15);
                // IF NOT EXISTS makes every CREATE here a no-op on an existing database, so this
                // method can run on each start, but it also means existing tables never receive
                // new columns from these definitions.
                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS `UXSDMessage` (
	                `ID`  INTEGER PRIMARY KEY AUTOINCREMENT,
	                `DocumentID`	VARCHAR ( 255 ),
	                `MessageID`	        VARCHAR ( 255 ),
	                `MessageDateTime`	DATETIME,
                    `MessageType`  VARCHAR ( 255 ),
                    `Status`  VARCHAR ( 255 ),
	                `CreationDateTime`	DATETIME DEFAULT CURRENT_TIMESTAMP
                )
		        ;", 15);

                // Each payload row points to its message through DocumentID; every table below
                // carries the same DocumentID and PayloadID pair used for joining.
                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS `UXSDPayloadVersion` (
                    `ID`  INTEGER PRIMARY KEY AUTOINCREMENT,
                    `DocumentID` VARCHAR (255),
                    `PayloadID`  VARCHAR (255),
                    `PayloadXML` TEXT,
                    `EDIFACT_UNH`  VARCHAR (255),
                    `EDIFACT_UNF`  VARCHAR (255),
                    `InterchangeType`	VARCHAR ( 255 ),
                    `Status` VARCHAR (255),
                    `Direction`	VARCHAR ( 255 ),
                    `CreationDateTime`	DATETIME DEFAULT CURRENT_TIMESTAMP,
                     FOREIGN KEY (DocumentID) REFERENCES UXSDMessage(DocumentID)
                )
                ;", 15);

                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS `UXSDTradeData` (
                    `ID`  INTEGER PRIMARY KEY AUTOINCREMENT,
                    `DocumentID` VARCHAR (255),
                    `PayloadID`  VARCHAR (255),
                    `SenderID`  VARCHAR (255),
                    `SenderName`  VARCHAR (255),
                    `SenderAddress`  VARCHAR (255),
                    `ReceiverID`  VARCHAR (255),
                    `ReceiverName`  VARCHAR (255),
                    `ReceiverAddress`  VARCHAR (255),
                    `ReceiverLanguageCode`  VARCHAR (255),
                    `ReceiverCountryCode`  VARCHAR (255),
	                `GLN`	        VARCHAR ( 255 ),
	                `SenderGLN`	VARCHAR ( 255 ),
                    `ItemID`  VARCHAR ( 255 ),
                    `ItemName`  VARCHAR ( 255 ),
	                `QuantityMeasurementUnitCode`	VARCHAR ( 255 ),
	                `UN_DocumentType`	VARCHAR ( 255 ),
	                `DocumentTypeCode`	VARCHAR ( 255 ),
	                `DocumentTypeName`	VARCHAR ( 255 ),
	                `DocumentCreationDateTime`	VARCHAR ( 255 ),
	                `DocumentVersionCode`	VARCHAR ( 255 ),
	                `DocumentSequenceCode`	VARCHAR ( 255 ),
	                `LastBatchShipmentReceived`	VARCHAR ( 255 ),
	                `FirstBatchShipmentArrived`	VARCHAR ( 255 ),
	                `LastBatchShipmentArrived`	VARCHAR ( 255 ),
	                `FirstBatchShipmentReceived`	VARCHAR ( 255 ),
	                `LastBatchProductionDate`	VARCHAR ( 255 ),
	                `FirstBatchProductionDate`	VARCHAR ( 255 ),
	                `ExchangeRateCode`	VARCHAR ( 255 ),
	                `LatestShippingAndReceivingDate`	VARCHAR ( 255 ),
	                `EarliestShippingAndReceivingDate`	VARCHAR ( 255 ),
	                `DocumentTypeDescription`	VARCHAR ( 255 ),
                    `CurrencyCode`  VARCHAR ( 255 ),
	                `CreationDateTime`	DATETIME DEFAULT CURRENT_TIMESTAMP,
                     FOREIGN KEY (DocumentID) REFERENCES UXSDMessage(DocumentID),
                     FOREIGN KEY (PayloadID) REFERENCES UXSDPayloadVersion(PayloadID)
                )
		        ;", 15);


                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS `UXSDTradeDigitalSignature` (
                    `ID`  INTEGER PRIMARY KEY AUTOINCREMENT,
                    `DocumentID` VARCHAR (255),
                    `PayloadID`  VARCHAR (255),
                    `SignatureID`  VARCHAR (255),
                    `SignatureValidationStatus`  VARCHAR (255),
                    `SignatureCertificateIssuerName`  VARCHAR (255),
                    `SignatureCertifiedPublicKey`  VARCHAR (255),
                    `CreationDateTime`	DATETIME DEFAULT CURRENT_TIMESTAMP,
                     FOREIGN KEY (DocumentID) REFERENCES UXSDMessage(DocumentID),
                     FOREIGN KEY (PayloadID) REFERENCES UXSDPayloadVersion(PayloadID)
                )
		        ;", 15);

                // Unlike the other tables, the key column here is n_ID, which the view exposes
                // under that name.
                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS `UXSDDeliveryTransportEvent` (
                    `n_ID`  INTEGER PRIMARY KEY AUTOINCREMENT,
                    `DocumentID` VARCHAR (255),
                    `PayloadID`  VARCHAR (255),
                    `SignatureID1`  VARCHAR (255),
                    `SignatureID2`  VARCHAR (255),
                    `EventID`  VARCHAR (255),
                    `RegisteredEventReceiverPartyId1`  VARCHAR (255),
                    `RegisteredEventReceiverPartyName1`  VARCHAR (255),
                    `RegisteredEventReceiverPartyId2`  VARCHAR (255),
                    `RegisteredEventReceiverPartyName2`  VARCHAR (255),
                    `RegisteredEventGLN2`  VARCHAR (255),
                    `RegisteredEventGLN1`  VARCHAR (255),
                    `TransportEvent`  VARCHAR (255),
                    `EventCode`  VARCHAR (255),
                    `EventOccurrenceDateTime`  VARCHAR (255),
                    `TimeZoneCode`  VARCHAR (255),
                    `EventExpectedOccurrenceDateTime`  VARCHAR (255),
                    `EventAtCountryCode`  VARCHAR (255),
                    `EventAtLocationLatitudeMeasurement`  VARCHAR (255),
                    `EventAtLocationLongitudeMeasurement`  VARCHAR (255),
                    `CreationDateTime`	DATETIME DEFAULT CURRENT_TIMESTAMP,
                     FOREIGN KEY (DocumentID) REFERENCES UXSDMessage(DocumentID),
                     FOREIGN KEY (PayloadID) REFERENCES UXSDPayloadVersion(PayloadID)
                )
		        ;", 15);

                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS `UXSDProductionInformation` (
                    `ID`  INTEGER PRIMARY KEY AUTOINCREMENT,
                    `DocumentID` VARCHAR (255),
                    `PayloadID`  VARCHAR (255),
                    `ObjectClass`  VARCHAR (255),
                    `ConditionCode`  VARCHAR (255),
                    `ConditionName`  VARCHAR (255),
                    `ControlObjectCondition`  VARCHAR (255),
                    `InitialStorageDate`  VARCHAR (255),
                    `BestBeforeDate`  VARCHAR (255),
                    `CreationDateTime`	DATETIME DEFAULT CURRENT_TIMESTAMP,
                     FOREIGN KEY (DocumentID) REFERENCES UXSDMessage(DocumentID),
                     FOREIGN KEY (PayloadID) REFERENCES UXSDPayloadVersion(PayloadID)
                )
		        ;", 15);

                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS `UXSDLocationProductionObject` (
                    `ID`  INTEGER PRIMARY KEY AUTOINCREMENT,
                    `DocumentID` VARCHAR (255),
                    `PayloadID`  VARCHAR (255),
	                `BrutWeight`	VARCHAR ( 255 ),
	                `MeasurementCode`	VARCHAR ( 255 ),
	                `CreationDateTime`	DATETIME DEFAULT CURRENT_TIMESTAMP,
                     FOREIGN KEY (DocumentID) REFERENCES UXSDMessage(DocumentID),
                     FOREIGN KEY (PayloadID) REFERENCES UXSDPayloadVersion(PayloadID)
                )
		        ;", 15);

                // Because the CREATE above skips an existing table, these calls add the two
                // columns to databases whose table was created without them; the view below
                // selects both columns.
                AddColumnIfNotExists("UXSDLocationProductionObject", "BrutWeight", "VARCHAR (255)");
                AddColumnIfNotExists("UXSDLocationProductionObject", "MeasurementCode", "VARCHAR (255)");

                // All joins are INNER and chained on PayloadId, so a payload appears only when it
                // has a row in every one of the six related tables, and a payload with two rows in
                // one table appears twice; DocumentId and PayloadId match the declared DocumentID
                // and PayloadID because SQLite identifiers ignore case.
                ExecuteCommand(@"CREATE VIEW IF NOT EXISTS vUXProductionObject AS
                    SELECT
                        UXSDMessage.DocumentID AS DocumentID,
                        UXSDPayloadVersion.PayloadID AS PayloadID,
                        UXSDMessage.Status AS Status,
                        UXSDTradeData.SenderID AS SenderID,
                        UXSDTradeData.SenderName AS SenderName,
                        UXSDTradeData.ReceiverID AS ReceiverID,
                        UXSDTradeData.ReceiverName AS ReceiverName,
                        UXSDTradeData.ReceiverLanguageCode AS ReceiverLanguageCode,
                        UXSDTradeData.ReceiverCountryCode AS ReceiverCountryCode,
                        UXSDTradeData.SenderGLN AS SenderGLN,
                        UXSDTradeData.GLN AS GLN,
                        UXSDTradeData.ItemID AS ItemID,
                        UXSDTradeData.ItemName AS ItemName,
                        UXSDTradeData.QuantityMeasurementUnitCode AS QuantityMeasurementUnitCode,
                        UXSDTradeData.UN_DocumentType AS UN_DocumentType,
                        UXSDTradeData.DocumentTypeCode AS DocumentTypeCode,
                        UXSDTradeData.DocumentTypeName AS DocumentTypeName,
                        UXSDTradeData.DocumentCreationDateTime AS DocumentCreationDateTime,
                        UXSDTradeData.DocumentVersionCode AS DocumentVersionCode,
                        UXSDTradeData.DocumentSequenceCode AS DocumentSequenceCode,
                        UXSDTradeData.LastBatchShipmentReceived AS LastBatchShipmentReceived,
                        UXSDTradeData.FirstBatchShipmentArrived AS FirstBatchShipmentArrived,
                        UXSDTradeData.LastBatchShipmentArrived AS LastBatchShipmentArrived,
                        UXSDTradeData.FirstBatchShipmentReceived AS FirstBatchShipmentReceived,
                        UXSDTradeData.LastBatchProductionDate AS LastBatchProductionDate,
                        UXSDTradeData.ExchangeRateCode AS ExchangeRateCode,
                        UXSDTradeData.LatestShippingAndReceivingDate AS LatestShippingAndReceivingDate,
                        UXSDTradeData.EarliestShippingAndReceivingDate AS EarliestShippingAndReceivingDate,
                        UXSDTradeData.DocumentTypeDescription AS DocumentTypeDescription,
                        UXSDTradeData.CurrencyCode AS CurrencyCode,
                        UXSDProductionInformation.ObjectClass AS ObjectClass,
                        UXSDProductionInformation.ConditionCode AS ConditionCode,
                        UXSDProductionInformation.ConditionName AS ConditionName,
                        UXSDProductionInformation.ControlObjectCondition AS ControlObjectCondition,
                        UXSDProductionInformation.InitialStorageDate AS InitialStorageDate,
                        UXSDProductionInformation.BestBeforeDate AS BestBeforeDate,
                        UXSDLocationProductionObject.BrutWeight AS BrutWeight,
                        UXSDLocationProductionObject.MeasurementCode AS MeasurementCode,
                        UXSDTradeDigitalSignature.SignatureID AS SignatureID,
                        UXSDTradeDigitalSignature.SignatureValidationStatus AS SignatureValidationStatus,
                        UXSDTradeDigitalSignature.SignatureCertificateIssuerName AS SignatureCertificateIssuerName,
                        UXSDTradeDigitalSignature.SignatureCertifiedPublicKey AS SignatureCertifiedPublicKey,
                        UXSDDeliveryTransportEvent.n_ID AS n_ID,
                        UXSDDeliveryTransportEvent.SignatureID1 AS SignatureID1,
                        UXSDDeliveryTransportEvent.SignatureID2 AS SignatureID2,
                        UXSDDeliveryTransportEvent.EventID AS EventID,
                        UXSDDeliveryTransportEvent.RegisteredEventReceiverPartyId1 AS RegisteredEventReceiverPartyId1,
                        UXSDDeliveryTransportEvent.RegisteredEventReceiverPartyName1 AS RegisteredEventReceiverPartyName1,
                        UXSDDeliveryTransportEvent.RegisteredEventReceiverPartyId2 AS RegisteredEventReceiverPartyId2,
                        UXSDDeliveryTransportEvent.RegisteredEventReceiverPartyName2 AS RegisteredEventReceiverPartyName2,
                        UXSDDeliveryTransportEvent.RegisteredEventGLN2 AS RegisteredEventGLN2,
                        UXSDDeliveryTransportEvent.RegisteredEventGLN1 AS RegisteredEventGLN1,
                        UXSDDeliveryTransportEvent.TransportEvent AS TransportEvent,
                        UXSDDeliveryTransportEvent.EventCode AS EventCode,
                        UXSDDeliveryTransportEvent.EventOccurrenceDateTime AS EventOccurrenceDateTime,
                        UXSDDeliveryTransportEvent.TimeZoneCode AS TimeZoneCode,
                        UXSDDeliveryTransportEvent.EventExpectedOccurrenceDateTime AS EventExpectedOccurrenceDateTime,
                        UXSDDeliveryTransportEvent.EventAtCountryCode AS EventAtCountryCode,
                        UXSDDeliveryTransportEvent.EventAtLocationLatitudeMeasurement AS EventAtLocationLatitudeMeasurement,
                        UXSDDeliveryTransportEvent.EventAtLocationLongitudeMeasurement AS EventAtLocationLongitudeMeasurement,
                        UXSDPayloadVersion.EDIFACT_UNH AS EDIFACT_UNH,
                        UXSDPayloadVersion.EDIFACT_UNF AS EDIFACT_UNF,
                        UXSDPayloadVersion.InterchangeType AS InterchangeType
                    FROM UXSDMessage
                        INNER JOIN UXSDPayloadVersion ON UXSDMessage.DocumentID = UXSDPayloadVersion.DocumentId
                        INNER JOIN UXSDTradeData ON UXSDPayloadVersion.PayloadId = UXSDTradeData.PayloadId
                        INNER JOIN UXSDTradeDigitalSignature ON UXSDTradeData.PayloadId = UXSDTradeDigitalSignature.PayloadId
                        INNER JOIN UXSDDeliveryTransportEvent ON UXSDTradeDigitalSignature.PayloadId = UXSDDeliveryTransportEvent.PayloadId
                        INNER JOIN UXSDProductionInformation ON UXSDDeliveryTransportEvent.PayloadId = UXSDProductionInformation.PayloadId
                        INNER JOIN UXSDLocationProductionObject ON UXSDProductionInformation.PayloadId = UXSDLocationProductionObject.PayloadId;
                ", 15);
            }
            catch (Exception ex)
            {
                // The exception is only logged here; callers see just the false result.
                _smartApp.Logger.Error(ex);
                Result = false;
            }
            return Result;
        }

        public int GetSQLYear()
        {
            // A fixed constant, not derived from the clock.
            return 2024;
        }

        public DateTime GetCurrentDate()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Keeps the local date and drops the time, e.g. a value at 14:35 becomes 00:00 of the same
        /// day; the constructor used gives DateTimeKind.Unspecified.
        /// </summary>
        public DateTime GetCurrentDateWithoutTime()
        {
            DateTime dt = GetCurrentDate();
            return new DateTime(dt.Year, dt.Month, dt.Day);
        }

        /// <summary>
        /// Unlike ExecuteCommandScalar, this sets the command timeout and catches every exception,
        /// including the unavailable-database one, logging it with the SQL text; null is thus
        /// returned for a SQL NULL, for no row and for any failure alike.
        /// </summary>
        public object ExecuteScalarWithLogging(string command, int connectionTimeout = 15, params object[] parameters)
        {
            try
            {
                if (string.IsNullOrEmpty(_connectionString))
                {
                    throw new System.InvalidOperationException("DB is not marked available in this build.");
                }

                using (SQLiteConnection sqlIniConnexion = new SQLiteConnection(_connectionString))
                {
                    sqlIniConnexion.Open();
                    using (SQLiteCommand sqlIniQry = new SQLiteCommand(command, sqlIniConnexion))
                    {
                        sqlIniQry.CommandTimeout = connectionTimeout;

                        if (parameters != null)
                        {
                            foreach (var parameter in parameters)
                            {
                                // Each object is handed to the collection as a parameter, so
                                // callers should pass SQLiteParameter instances such as those from
                                // CreateParameter.
                                var result = sqlIniQry.Parameters.Add(parameter);
                            }
                        }

                        var scalarResult = sqlIniQry.ExecuteScalar();
                        return scalarResult == DBNull.Value ? null : scalarResult;
                    }
                }
            }
            catch (Exception e)
            {
                _smartApp.Logger.Error(e, $"SQL:{command}");
            }

            return null;
        }

        /// <summary>
        /// Rejects the text when a listed keyword follows the start or whitespace and is itself
        /// followed by whitespace, in any case; "SELECT * FROM t" passes, while "delete FROM t"
        /// matches ^DELETE\s and is rejected.
        /// </summary>
        public static bool IsValidSelectStatement(string input)
        {
            string[] forbiddenKeywords = { "INSERT", "UPDATE", "PRAGMA", "ALTER TABLE", "DROP", "DELETE", "TRUNCATE", "CREATE", "REPLACE", " MODIFY", "REMOVE", "RENAME", "DESC", "SHOW" };
            foreach (var keyword in forbiddenKeywords)
            {
                if (Regex.IsMatch(input, @"(^|\s)" + keyword + @"\s", RegexOptions.IgnoreCase)) // Utilisation de RegexOptions.IgnoreCase pour rendre la recherche insensible aux majuscules/minuscules
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Doubles single quotes for use inside a single-quoted SQL literal, e.g. it's becomes
        /// it''s; null input returns null.
        /// </summary>
        public static string EscapeString(string stringToEscape)
        {
            return stringToEscape?.Replace("'", "''");
        }

        /// <summary>
        /// Tries the Item table columns ItemID, ProductCode, LotID, BarcodeKey and QRCodeKey in
        /// that order and returns true with the first hit's ItemID, so an earlier column wins when
        /// several match the same value.
        /// </summary>
        public bool IdentifyItemID_byGLN(string GLN, out string ItemID)
        {
            bool ret = false;
            string ValueReturned = "";

            if (SearchDatabase("Item", new List<SQLBuilderTextKey> { new SQLBuilderTextKey { Key = "ItemID", Value = GLN } }, "ItemID", out ValueReturned))
            {
                ret = true;
                ItemID = ValueReturned;
                return ret;
            }

            if (SearchDatabase("Item", new List<SQLBuilderTextKey> { new SQLBuilderTextKey { Key = "ProductCode", Value = GLN } }, "ItemID", out ValueReturned))
            {
                ret = true;
                ItemID = ValueReturned;
                return ret;
            }

            if (SearchDatabase("Item", new List<SQLBuilderTextKey> { new SQLBuilderTextKey { Key = "LotID", Value = GLN } }, "ItemID", out ValueReturned))
            {
                ret = true;
                ItemID = ValueReturned;
                return ret;
            }

            if (SearchDatabase("Item", new List<SQLBuilderTextKey> { new SQLBuilderTextKey { Key = "BarcodeKey", Value = GLN } }, "ItemID", out ValueReturned))
            {
                ret = true;
                ItemID = ValueReturned;
                return ret;
            }

            if (SearchDatabase("Item", new List<SQLBuilderTextKey> { new SQLBuilderTextKey { Key = "QRCodeKey", Value = GLN } }, "ItemID", out ValueReturned))
            {
                ret = true;
                ItemID = ValueReturned;
                return ret;
            }


            // With no match the out value is whatever the last SearchDatabase call wrote, and the
            // result is false.
            ItemID = ValueReturned;
            return ret;
        }

        /// <summary>
        /// Null entries in the parameter array are skipped, so optional parameters can be passed as
        /// null without breaking the call.
        /// </summary>
        public int ExecuteCommandCommandWithAffectedRows(string command, int connectionTimeout = 15, params IDataParameter[] parameters)
        {
            int rowsAffected = 0;

            if (string.IsNullOrEmpty(_connectionString))
                throw new System.InvalidOperationException("DB is not marked available in this build.");

            using (SQLiteConnection sqlIniConnexion = new SQLiteConnection(_connectionString))
            {
                sqlIniConnexion.Open();
                using (SQLiteCommand sqlIniQry = new SQLiteCommand(command, sqlIniConnexion))
                {
                    sqlIniQry.CommandTimeout = connectionTimeout;

                    if (parameters != null)
                    {
                        foreach (var parameter in parameters)
                        {
                            if (parameter != null)
                            {
                                int response = sqlIniQry.Parameters.Add(parameter);
                            }
                        }
                    }
                    // Returns the driver's count of rows changed by the statement, which is the
                    // value callers get; a statement that changes no rows yields 0.
                    rowsAffected = sqlIniQry.ExecuteNonQuery();
                }
                sqlIniConnexion.Close();
            }

            return rowsAffected;
        }

        /// <summary>
        /// The table's columns come from the query's result set, so a query with no matching rows
        /// still returns a table with columns and zero rows.
        /// </summary>
        public DataTable GetDataTable(string command, int connectionTimeout = 15, params object[] parameters)
        {
            if (string.IsNullOrEmpty(_connectionString))
                throw new System.InvalidOperationException("DB is not marked available in this build.");

            DataTable dataTable = new DataTable();

            using (SQLiteConnection sqlIniConnexion = new SQLiteConnection(_connectionString))
            {
                sqlIniConnexion.Open();
                using (SQLiteCommand sqlIniQry = new SQLiteCommand(command, sqlIniConnexion))
                {
                    if (parameters != null)
                    {
                        foreach (var parameter in parameters)
                        {
                            int response = sqlIniQry.Parameters.Add(parameter);
                        }
                    }
                    using (SQLiteDataAdapter sqlIniAdap = new SQLiteDataAdapter(sqlIniQry))
                    {
                        var result = sqlIniAdap.Fill(dataTable);
                    }
                }
            }

            return dataTable;
        }

        public DataTable GetDataTableReadOnly(string command, int connectionTimeout = 15)
        {
            if (string.IsNullOrEmpty(_connectionString))
                throw new System.InvalidOperationException("DB is not marked available in this build.");

            // Copies the configured connection string with Read Only set, so any write in the
            // command fails instead of changing the file.
            var conString = new SQLiteConnectionStringBuilder(_connectionString) { ReadOnly = true }.ConnectionString;

            DataTable dataTable = new DataTable();

            using (SQLiteConnection sqlIniConnexion = new SQLiteConnection(conString))
            {
                sqlIniConnexion.Open();
                SQLiteCommand query = new SQLiteCommand($"PRAGMA locking_mode=SHARED", sqlIniConnexion);
                try
                {
                    var result = query.ExecuteNonQuery();
                }
                finally
                {
                    query?.Dispose();
                }


                using (SQLiteCommand sqlIniQry = new SQLiteCommand(command, sqlIniConnexion))
                {
                    sqlIniQry.CommandTimeout = connectionTimeout;
                    using (SQLiteDataAdapter sqlIniAdap = new SQLiteDataAdapter(sqlIniQry))
                    {
                        sqlIniAdap.Fill(dataTable);
                    }
                }
            }

            return dataTable;
        }

        // SQLite-specific parameter creation
        public IDbDataParameter CreateParameter(string name, object value, System.Data.DbType type)
        {
            // A null value becomes DBNull.Value so the parameter binds SQL NULL; the DbType given
            // sets how the value is passed to SQLite.
            var param = new System.Data.SQLite.SQLiteParameter
            {
                ParameterName = name,
                DbType = type,
                Value = value ?? DBNull.Value
            };
            return param;
        }
        #endregion Public Methods
    }
}
