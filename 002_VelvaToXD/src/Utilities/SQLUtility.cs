/*
 * Wraps the application's current database connection (Db.CurrentDatabase) with helpers that run
 * commands, read scalars and fill DataTables, optionally with parameters built by CreateParameter.
 * Run lends the current connection to a delegate, and IsAvailable reports whether any current
 * database is set at all. CreateUXSDTables builds and extends the UX_SD tables and seeds lookup
 * rows. Every step there is written to be re-run without duplicating rows or failing on objects
 * that already exist. IdentifyItemID_byGLN resolves an item code by trying several item-related
 * tables in turn. All instance and static members reach the same static Db.CurrentDatabase, so
 * they act on whichever database is current when they are called.
 */
using Newtonsoft.Json;
using VelvaTo.Core;
using VelvaTo.Core.Attributes;
using VelvaTo.Core.Exceptions;
using VelvaTo.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using XDPeople.Data;
using XDPeople.Data.DbTable;
using XDPeople.GC.Core.Classes.PPOData.Tables;
using SfUtil = VelvaTo.Core.Utilities;

namespace VelvaTo.XD.Utilities
{
	public partial class SQLUtility : IDTO
	{

		/// <summary>
		/// Lists the tables in the current schema whose names start with "ux", compared
		/// case-insensitively through lower(). A table qualifies only if it has a primary-key
		/// constraint and some key column in position 1 named "id", in any letter case. DISTINCT is
		/// needed because a table with several constraints joins to several rows. For example,
		/// UX_SD_Region qualifies through its column id, and UX_SD_Logs through ID.
		/// UX_SD_Country_Region does not qualify, because its first-position key columns are
		/// CountryID and UX_SD_RegionID.
		/// </summary>
		public const string _queryToSearchUXTables = "SELECT DISTINCT t.TABLE_NAME " +
		"FROM INFORMATION_SCHEMA.TABLES t " +
		"JOIN (SELECT TABLE_NAME " +
		      "FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS " +
		      "WHERE CONSTRAINT_TYPE = 'PRIMARY KEY') pk " +
		"ON t.TABLE_NAME = pk.TABLE_NAME " +
		"JOIN (SELECT TABLE_NAME, COLUMN_NAME " +
		      "FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE " +
		      "WHERE ORDINAL_POSITION = 1) kc " +
		"ON t.TABLE_NAME = kc.TABLE_NAME " +
		"WHERE lower(t.TABLE_NAME) LIKE 'ux%' " +
		"AND lower(kc.COLUMN_NAME) = 'id' " +
        "and t.TABLE_SCHEMA = DATABASE() " +
		"order by t.TABLE_NAME"

		;

		/// <summary>
		/// Lists the views in the current schema whose names start with "ux", compared
		/// case-insensitively, in name order. Unlike the table query, it puts no condition on keys
		/// or columns.
		/// </summary>
		public const string _queryToSearchUXViews =
		"SELECT DISTINCT v.TABLE_NAME " +
		"FROM INFORMATION_SCHEMA.VIEWS v " +
		"WHERE v.TABLE_SCHEMA = DATABASE() " +
		"and lower(v.TABLE_NAME) LIKE 'ux%' " +
		"ORDER BY v.TABLE_NAME";

		/// <summary>
		/// Host application services; in this class it is used only for its Logger, in
		/// ExecuteScalarWithLogging and CreateUXSDTables.
		/// </summary>
		private ISmartApp SmartApp;
		public SQLUtility(ISmartApp smartApp) => SmartApp = smartApp;

		/// <summary>
		/// Only checks that a current database object is set; it does not open a connection or test
		/// whether the server is reachable.
		/// </summary>
		public bool IsAvailable => Db.CurrentDatabase != null;

		/// <summary>
		/// Lends the current connection to work and returns what work returns. A connection that
		/// comes back already open is left open for whoever owns it. One that comes back closed is
		/// treated as created for this call and is disposed in the finally block, whether work
		/// returns or throws. If there is no current database or no connection,
		/// ErpNotConnectedException is thrown before work runs.
		/// </summary>
		public T Run<T>(Func<IDbConnection, T> work)
		{
			if (work is null) throw new ArgumentNullException(nameof(work));
			var connection = Db.CurrentDatabase?.CurrentConnection();
			if (connection is null) throw new ErpNotConnectedException();
			// The state is captured before work runs, because work may open the connection.
			// Checking afterwards would wrongly keep a connection that this call caused to be
			// opened.
			var isNewConnection = (connection.State == ConnectionState.Closed);
			try
			{
				return work(connection);
			}
			finally
			{
				if (isNewConnection) connection.Dispose();
			}
		}

		#region IDTO Members..
		/// <summary>
		/// Static shortcut with no parameters. It goes straight to Db.CurrentDatabase, so with no
		/// current database it fails with a NullReferenceException rather than
		/// ErpNotConnectedException. GetCurrentDate depends on it.
		/// </summary>
		public static object ExecuteCommandScalar(string command)
			=> Db.CurrentDatabase.ExecuteScalarCommand(command);
		/// <summary>
		/// Same as ExecuteScalar, but any exception is logged together with the command text and
		/// swallowed. A null result can therefore mean either that the command failed or that the
		/// scalar itself was null.
		/// </summary>
		public object ExecuteScalarWithLogging(string command, int connectionTimeout = 15, params object[] parameters)
		{
			try
			{
				return ExecuteScalar(command, connectionTimeout, parameters);
			}
			catch (Exception ex)
			{
				SmartApp.Logger.Error(ex, "Error executing scalar command: " + command);
			}
			return null;
		}
		/// <summary>
		/// Static, parameterless form that hands the command text straight to the current database.
		/// Nothing is escaped here, so any values built into the text must already be escaped, for
		/// example with EscapeString.
		/// </summary>
		public static DataTable GetDataTable(string command)
			=> Db.CurrentDatabase.GetDataTable(command);

		/// <summary>
		/// Creates missing UX_SD and support tables, adds later columns, and seeds region,
		/// country-region and currency rows. It returns true when every step ran and false after
		/// logging the first exception. The steps are separate commands with no surrounding
		/// transaction, so work done before a failure stays in place. Each step uses IF NOT EXISTS
		/// or a count check, so running the method again only adds what is still missing.
		/// </summary>
		public bool CreateUXSDTables()
		{
			var result = true;
			try
			{
				var errorSQL = string.Empty;
				var SQLYear = GetSQLYear();

				// The first CREATE TABLE statements create nothing on a database that already has
				// these tables. Columns introduced later must therefore be added by the ALTER
				// statements further down, not by editing these definitions.
				ExecuteCommand("CREATE TABLE IF NOT EXISTS UX_SD_Logs (ID BIGINT AUTO_INCREMENT PRIMARY KEY,Key1 NVARCHAR(50) NOT NULL,Key2 NVARCHAR(50) NOT NULL,Value TEXT NOT NULL,WorkstationID INT NOT NULL,SessionID INT NOT NULL,UserAlt INT NOT NULL, DtAlt DATETIME NOT NULL) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;");

				// Stores key/value rows tied to a transaction, identified by TransDocument,
				// TransSerial and TransDocNumber, along with the same audit columns as UX_SD_Logs.
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS UX_SD_TransactionInfo (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TransDocument NVARCHAR(50) NOT NULL,
    TransSerial NVARCHAR(50) NOT NULL,
    TransDocNumber INT NOT NULL,
    Key1 NVARCHAR(50) NOT NULL,
    Key2 NVARCHAR(50) NOT NULL,
    Value TEXT NOT NULL,
    WorkstationID INT NOT NULL,
    SessionID INT NOT NULL,
    UserAlt INT NOT NULL,
    DtAlt DATETIME NOT NULL
);
");

				// ExtraData
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS UX_SD_ExtraData (
                    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Entity NVARCHAR(50) NOT NULL,
                    EntityID NVARCHAR(50) NOT NULL,
                    Key1 NVARCHAR(50) NOT NULL,
                    Key2 NVARCHAR(50) NOT NULL,
                    Value NVARCHAR(50) NOT NULL,
                    WorkstationID INT NOT NULL,
                    SessionID INT NOT NULL,
                    UserAlt INT NOT NULL,
                    DtAlt DATETIME NOT NULL
                );");

				//SyncLogs			
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS UX_SD_SyncLogs (
                    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Entity NVARCHAR(50) NOT NULL,
                    EntityID NVARCHAR(50) NOT NULL,
                    Key1 NVARCHAR(50) NOT NULL,
                    Key2 NVARCHAR(50) NOT NULL,
                    Value TEXT NOT NULL,
                    WorkstationID INT NOT NULL,
                    SessionID INT NOT NULL,
                    UserAlt INT NOT NULL
                );");

				// SQL Updates..
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS UX_SD_Region (
                
                    id INT NOT NULL,
                    desig VARCHAR(50) NOT NULL,
                    PRIMARY KEY(id)
                ); ");
				 
				// Ensure CountryCodes is ensured
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS  CountryCodes (
                    CountryID NVARCHAR(3) NOT NULL DEFAULT '',
                    CountryKey NVARCHAR(20) NOT NULL DEFAULT '',
                    ISOCountryID NVARCHAR(2) NOT NULL DEFAULT '',
                    CountryName NVARCHAR(255) NOT NULL DEFAULT '',
                    EANUCCPrefix NVARCHAR(3) NOT NULL DEFAULT '',
                    FederalTaxIDFormat NVARCHAR(50) NOT NULL DEFAULT '',
                    FederalTaxScriptCode TEXT NOT NULL DEFAULT '',
                    UID NVARCHAR(38) NOT NULL DEFAULT '',
                    ChangeSetID FLOAT NOT NULL DEFAULT 0,
                    UserAlt INT NOT NULL DEFAULT 0,
                    DtAlt DATETIME NULL,
                    HrAlt FLOAT NOT NULL DEFAULT 0,
                    PRIMARY KEY (CountryID)
                );");
				
	 


				// The foreign key to CountryCodes is left commented out, so country rows may name
				// countries missing from CountryCodes. Only the region link is enforced, so region
				// 1 must exist before any country row that points to it.
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS UX_SD_Country_Region (
                    CountryID NVARCHAR(3) NOT NULL,
                    UX_SD_RegionID INT NOT NULL,
                    PRIMARY KEY(CountryID, UX_SD_RegionID),
                    /*
                    CONSTRAINT FK_UX_SD_Country_Region_CountryCodes FOREIGN KEY(CountryID) REFERENCES CountryCodes(CountryID),
                    */
                    CONSTRAINT FK_UX_SD_Country_Region_UX_SD_Region FOREIGN KEY(UX_SD_RegionID) REFERENCES UX_SD_Region(id)
                );");


                ExecuteCommand(@"CREATE TABLE IF NOT EXISTS  UX_SD_Projects (
                    ID INTEGER PRIMARY KEY,
                    ProjectName VARCHAR(1000)
                );");

                // Adds DtAlt to older UX_SD_SyncLogs tables. Because the column is NOT NULL, the
                // CURRENT_TIMESTAMP default is what lets existing rows receive a value when the
                // column is added.
                ExecuteCommand(@"ALTER TABLE UX_SD_SyncLogs 
  ADD COLUMN IF NOT EXISTS DtAlt DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;
");

				// Compound IF ... END IF statements are sent as ordinary commands, so the server
				// must accept them outside a stored routine. The COUNT check makes the seed
				// idempotent: with ID 0 already present, nothing is inserted.
				ExecuteCommand(@"IF (
    SELECT COUNT(ID)
    FROM UX_SD_Projects
    WHERE ID = 0
) = 0 THEN
    INSERT INTO UX_SD_Projects (ID, ProjectName) VALUES (0, 'SmartApps');
END IF;
");

				// Runs each value of the static UXSDTables dictionary as a command, in the
				// dictionary's enumeration order; the keys are not used. An empty dictionary makes
				// this loop do nothing. Any failing entry stops the method, like every other step.
				foreach (var fe in UXSDTables)
				{
					ExecuteCommand(fe.Value);
				}


				// Seeds region 1 with desig 'UE'. This must come before the country rows below,
				// because their foreign key points to id 1.
				ExecuteCommand(@"IF (
    SELECT COUNT(id)
    FROM UX_SD_Region
    WHERE id = 1
) = 0 THEN
    INSERT INTO UX_SD_Region (id, desig) VALUES (1, 'UE');
END IF;
");
				// Each of the following blocks links one three-letter country code to region 1,
				// and only if that code has no row yet. There are 27 of them, from AUT to SWE. The
				// check is on CountryID alone, so a country already linked to any other region
				// gets no region-1 row.
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'AUT') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('AUT', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'BEL') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('BEL', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'BGR') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('BGR', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'HRV') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('HRV', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'CYP') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('CYP', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'CZE') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('CZE', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'DNK') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('DNK', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'EST') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('EST', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'FIN') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('FIN', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'FRA') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('FRA', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'DEU') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('DEU', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'GRC') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('GRC', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'HUN') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('HUN', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'IRL') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('IRL', 1); 
				    END IF;");
				// The same existence check as the surrounding blocks; the trailing space after the
				// statement has no effect on what runs.
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'ITA') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('ITA', 1); 
				    END IF;"); 
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'LVA') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('LVA', 1); 
				    END IF;"); 
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'LTU') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('LTU', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'LUX') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('LUX', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'MLT') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('MLT', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'NLD') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('NLD', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'POL') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('POL', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'PRT') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('PRT', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'ROU') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('ROU', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'SVK') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('SVK', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'SVN') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('SVN', 1); 
				    END IF;");
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'ESP') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('ESP', 1); 
				    END IF;");
				// This is the last of the 27 region-1 links. The ISOCountryID column and its
				// backfill come later, so these inserts leave it NULL until the UPDATE below fills
				// it.
				ExecuteCommand(@"IF ((SELECT COUNT(CountryID) 
				FROM UX_SD_Country_Region 
				WHERE CountryID = 'SWE') = 0) THEN 
				    INSERT INTO UX_SD_Country_Region (CountryID, UX_SD_RegionID) 
				        VALUES ('SWE', 1); 
				    END IF;");


				// Updates.
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS UX_SD_Currency_ISO (
    CurrencyID VARCHAR(3),
    ISO4217 INT NOT NULL,
    DecimalPlaces DECIMAL(10, 2) NOT NULL,
    PRIMARY KEY (CurrencyID)
);");
				// Each of these lines seeds one currency row: a three-letter CurrencyID, an
				// integer ISO4217 code and a DecimalPlaces value. The row is inserted only when
				// that CurrencyID is absent, and there are 168 such lines. Rows that already exist
				// are never updated, so changing a value here has no effect on databases that were
				// seeded earlier.
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'AED') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('AED', 784, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'AFN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('AFN', 971, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ALL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ALL', 8, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'AMD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('AMD', 51, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ANG') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ANG', 532, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'AOA') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('AOA', 973, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ARS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ARS', 32, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'AUD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('AUD', 36, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'AWG') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('AWG', 533, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'AZN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('AZN', 944, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BAM') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BAM', 977, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BBD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BBD', 52, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BDT') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BDT', 50, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BGN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BGN', 975, 2); end if;");
				// DecimalPlaces differs from row to row. BHD here gets 3, while BIF below gets 0.
				// The column is DECIMAL(10, 2), so a 3 is stored as 3.00.
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BHD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BHD', 48, 3); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BIF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BIF', 108, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BMD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BMD', 60, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BND') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BND', 96, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BOB') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BOB', 68, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BOV') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BOV', 984, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BRL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BRL', 986, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BSD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BSD', 44, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BTN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BTN', 64, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BWP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BWP', 72, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BYR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BYR', 974, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'BZD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('BZD', 84, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CAD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CAD', 124, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CDF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CDF', 976, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CHE') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CHE', 947, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CHF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CHF', 756, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CHW') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CHW', 948, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CLF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CLF', 990, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CLP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CLP', 152, 0); end if;");
				// CNY is seeded with 1 decimal place. Like every other value in this list, it is
				// stored as written, with no check.
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CNY') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CNY', 156, 1); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'COP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('COP', 170, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'COU') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('COU', 970, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CRC') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CRC', 188, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CUC') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CUC', 931, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CUP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CUP', 192, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CVE') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CVE', 132, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'CZK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('CZK', 203, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'DJF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('DJF', 262, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'DKK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('DKK', 208, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'DOP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('DOP', 214, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'DZD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('DZD', 12, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ECS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ECS', 895, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'EGP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('EGP', 818, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ERN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ERN', 232, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ETB') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ETB', 230, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'EUR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('EUR', 978, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'FJD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('FJD', 242, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'FKP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('FKP', 238, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GBP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GBP', 826, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GEL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GEL', 981, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GHS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GHS', 936, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GIP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GIP', 292, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GMD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GMD', 270, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GNF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GNF', 324, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GTQ') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GTQ', 320, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'GYD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('GYD', 328, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'HKD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('HKD', 344, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'HNL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('HNL', 340, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'HRK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('HRK', 191, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'HTG') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('HTG', 332, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'HUF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('HUF', 348, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'IDR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('IDR', 360, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ILS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ILS', 376, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'INR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('INR', 356, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'IQD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('IQD', 368, 3); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'IRR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('IRR', 364, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ISK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ISK', 352, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'JMD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('JMD', 388, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'JOD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('JOD', 400, 3); end if;");
				// JPY is seeded with 0 decimal places, so it is one of the rows with a
				// whole-number DecimalPlaces of zero.
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'JPY') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('JPY', 392, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KES') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KES', 404, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KGS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KGS', 417, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KHR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KHR', 116, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KID') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KID', 296, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KMF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KMF', 174, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KPW') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KPW', 408, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KRW') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KRW', 410, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KWD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KWD', 414, 3); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KYD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KYD', 136, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'KZT') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('KZT', 398, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'LAK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('LAK', 418, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'LBP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('LBP', 422, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'LKR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('LKR', 144, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'LRD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('LRD', 430, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'LSL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('LSL', 426, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'LYD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('LYD', 434, 3); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MAD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MAD', 504, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MDL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MDL', 498, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MGA') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MGA', 969, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MKD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MKD', 807, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MMK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MMK', 104, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MNT') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MNT', 496, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MOP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MOP', 446, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MRU') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MRU', 929, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MUR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MUR', 480, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MVR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MVR', 462, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MWK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MWK', 454, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MXN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MXN', 484, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MXV') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MXV', 979, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MYR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MYR', 458, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'MZN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('MZN', 943, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'NAD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('NAD', 516, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'NGN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('NGN', 566, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'NIO') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('NIO', 558, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'NOK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('NOK', 578, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'NPR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('NPR', 524, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'NZD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('NZD', 554, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'OMR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('OMR', 512, 3); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'PAB') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('PAB', 590, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'PEN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('PEN', 604, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'PGK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('PGK', 598, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'PHP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('PHP', 608, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'PKR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('PKR', 586, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'PLN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('PLN', 985, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'PYG') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('PYG', 600, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'QAR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('QAR', 634, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'RON') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('RON', 946, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'RSD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('RSD', 941, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'RUB') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('RUB', 643, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'RWF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('RWF', 646, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SAR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SAR', 682, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SBD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SBD', 90, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SCR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SCR', 690, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SDG') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SDG', 938, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SEK') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SEK', 752, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SGD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SGD', 702, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SHP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SHP', 654, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SLL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SLL', 694, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SOS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SOS', 706, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SRD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SRD', 968, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SSP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SSP', 728, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'STN') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('STN', 930, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SVC') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SVC', 222, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SYP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SYP', 760, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'SZL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('SZL', 748, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'THB') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('THB', 764, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TJS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TJS', 972, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TMT') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TMT', 934, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TND') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TND', 788, 3); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TOP') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TOP', 776, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TRY') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TRY', 949, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TTD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TTD', 780, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TVD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TVD', 798, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TWD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TWD', 901, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'TZS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('TZS', 834, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'UAH') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('UAH', 980, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'UGX') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('UGX', 800, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'USD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('USD', 840, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'UYI') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('UYI', 940, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'UYU') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('UYU', 858, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'UZS') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('UZS', 860, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'VES') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('VES', 928, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'VND') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('VND', 704, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'VUV') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('VUV', 548, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'WST') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('WST', 882, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'XAF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('XAF', 950, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'XCD') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('XCD', 951, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'XDR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('XDR', 960, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'XOF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('XOF', 952, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'XPF') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('XPF', 953, 0); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'YER') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('YER', 886, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ZAR') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ZAR', 710, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ZMW') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ZMW', 967, 2); end if;");
				ExecuteCommand(@"if ((select count(CurrencyID) from UX_SD_Currency_ISO where CurrencyID = 'ZWL') = 0) then INSERT INTO UX_SD_Currency_ISO (CurrencyID, ISO4217, DecimalPlaces) values('ZWL', 932, 2); end if;");
				// Adds a nullable two-letter ISOCountryID to older UX_SD_Country_Region tables. It
				// must be nullable, because existing rows have no value until the backfill that
				// follows.
				ExecuteCommand(@"
                    ALTER TABLE UX_SD_Country_Region ADD COLUMN IF NOT EXISTS ISOCountryID VARCHAR(2) NULL;
                ");
				// Backfills ISOCountryID only for rows where it is NULL, taking it from
				// CountryCodes by CountryID. For example, if CountryCodes holds AUT with
				// ISOCountryID 'AT', the row ('AUT', 1, NULL) becomes ('AUT', 1, 'AT'). Because of
				// the LEFT JOIN, a country missing from CountryCodes gets NULL again, and a later
				// run will try it again.
				ExecuteCommand(@"
                    UPDATE UX_SD_Country_Region uscrUpdate
                    INNER JOIN (
                        SELECT uscr.CountryID, cc.ISOCountryID
                        FROM UX_SD_Country_Region uscr
                        LEFT JOIN CountryCodes cc ON cc.CountryID = uscr.CountryID
                        WHERE uscr.ISOCountryID IS NULL
                    ) AS mew ON uscrUpdate.CountryID = mew.CountryID
                    SET uscrUpdate.ISOCountryID = mew.ISOCountryID;
                ");
				// Looks up the foreign key by name in the current schema and drops it only when
				// found. A plain DROP FOREIGN KEY would fail on databases that never had it, which
				// includes every database created from the table definition above.
				ExecuteCommand(@"
                    SET @constraint_name = (SELECT CONSTRAINT_NAME 
                        FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS 
                        WHERE CONSTRAINT_SCHEMA = DATABASE() AND CONSTRAINT_NAME = 'FK_UX_SD_Country_Region_CountryCodes');

                    IF @constraint_name IS NOT NULL THEN
                        ALTER TABLE UX_SD_Country_Region DROP FOREIGN KEY FK_UX_SD_Country_Region_CountryCodes;
                    END IF;
                ");
				// Widens Key2 to VARCHAR(200) and allows NULL, but only when the column exists.
				// Running it again reapplies the same definition.
				ExecuteCommand(@"
                    IF EXISTS (
                        SELECT * FROM information_schema.columns 
                        where table_schema = DATABASE() AND table_name = 'UX_SD_SyncLogs'
                        AND column_name = 'Key2'
                    ) THEN
                        ALTER TABLE UX_SD_SyncLogs MODIFY COLUMN Key2 VARCHAR(200) NULL;
                    END IF;
                ");
				// These ADD COLUMN IF NOT EXISTS steps extend UX_SD_ExtraData in place. The NOT
				// NULL columns carry defaults, so rows that already exist receive
				// CURRENT_TIMESTAMP or 0 instead of failing the ALTER.
				ExecuteCommand(@"ALTER TABLE UX_SD_ExtraData ADD COLUMN IF NOT EXISTS OtherValue VARCHAR(1000) NULL;");
				ExecuteCommand(@"ALTER TABLE UX_SD_ExtraData ADD COLUMN IF NOT EXISTS DtAltItemSellingPrices DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP;");
				ExecuteCommand(@"ALTER TABLE UX_SD_ExtraData ADD COLUMN IF NOT EXISTS Reserves INT NOT NULL DEFAULT 0;");
				// ConfGeneric is keyed on (Key1, Key2), so each key pair can hold only one setting
				// row.
				ExecuteCommand(@"CREATE TABLE IF NOT EXISTS ConfGeneric (
                    Key1 NVARCHAR(50) NOT NULL DEFAULT '',
                    Key2 NVARCHAR(50) NOT NULL DEFAULT '',
                    SettingValue TEXT NOT NULL,
                    ExportToBranch BIT NOT NULL DEFAULT 0,
                    ExportToStore BIT NOT NULL DEFAULT 0,
                    ExportToHeadOffice BIT NOT NULL DEFAULT 0,
                    WorkstationID INT NOT NULL DEFAULT 0,
                    SessionID INT NOT NULL DEFAULT 0,
                    UserAlt INT NOT NULL DEFAULT 0,
                    DtAlt DATETIME NULL,
                    HrAlt FLOAT NOT NULL DEFAULT 0,
                    CONSTRAINT ConfGeneric_PK PRIMARY KEY (Key1, Key2)
                );");
				// Makes DtAlt nullable on ConfGeneric tables that existed before this method.
				// Their CREATE above was skipped, so they keep their own column definitions.
				ExecuteCommand("ALTER TABLE ConfGeneric MODIFY COLUMN DtAlt DATETIME NULL;");
				// Applies the same nullable DtAlt and column defaults to ConfGeneric tables that
				// existed earlier, so inserts that omit these columns succeed just as they do on a
				// newly created table.
				ExecuteCommand(@"ALTER TABLE ConfGeneric
                    MODIFY COLUMN DtAlt DATETIME NULL,
                    ALTER COLUMN Key1 SET DEFAULT '',
                    ALTER COLUMN Key2 SET DEFAULT '',
                    ALTER COLUMN SettingValue SET DEFAULT '',
                    ALTER COLUMN ExportToBranch SET DEFAULT 0,
                    ALTER COLUMN ExportToStore SET DEFAULT 0,
                    ALTER COLUMN ExportToHeadOffice SET DEFAULT 0,
                    ALTER COLUMN WorkstationID SET DEFAULT 0,
                    ALTER COLUMN SessionID SET DEFAULT 0,
                    ALTER COLUMN UserAlt SET DEFAULT 0,
                    ALTER COLUMN HrAlt SET DEFAULT 0;
                ");
				VelvaTo.XD.Properties.Resources.SmartLabelSQL
					.Split(new string[] { "go_split" }, System.StringSplitOptions.RemoveEmptyEntries).ToList()
					.ForEach(fe =>
					{
					});
				// Widens EntityID to VARCHAR(500) NOT NULL. Because MODIFY restates the whole
				// column, it also sets its nullability, and a rerun applies the same result.
				ExecuteCommand("ALTER TABLE UX_SD_ExtraData MODIFY COLUMN `EntityID` VARCHAR(500) NOT NULL;");
			}
			catch (Exception ex)
			{ 
				// The exception is only logged; callers see it only as a false return.
				SmartApp.Logger.Error(ex); 
				result = false;
			}
			return result;
		}



		public int GetSQLYear()
			=>  2024;

		/// <summary>
		/// Returns the database server's clock, not the local machine's. The scalar is unboxed to
		/// DateTime, so a null or non-date result throws instead of returning a value.
		/// </summary>
		public DateTime GetCurrentDate()
			=> (DateTime)ExecuteCommandScalar("select now();");

		/// <summary>
		/// Keeps the year, month and day of the server time and drops the time of day. For example,
		/// 14:35 on some day becomes 00:00 on that day. The result's Kind is Unspecified.
		/// </summary>
		public DateTime GetCurrentDateWithoutTime()
		{
			var current = GetCurrentDate();
			return new DateTime(current.Year, current.Month, current.Day);
		}

		/// <summary>
		/// The check is left entirely to ReadOnlySqlValidator.IsReadOnlyStatement; this method adds
		/// no rules of its own.
		/// </summary>
		public static bool IsValidSelectStatement(string input)
		{
			// Only the select queries are allowed. All the other queries shall not be permitted
			return VelvaTo.Core.Utilities.ReadOnlySqlValidator.IsReadOnlyStatement(input);
		}

		public static string EscapeString(string stringToEscape)
		{
			// Doubles backslashes and single quotes for use inside a '...' SQL literal, so O'Brien
			// becomes O''Brien. Null input returns null.
			return stringToEscape?.Replace("\\", "\\\\").Replace("'", "''");
		}

		/// <summary>
		/// Tries five lookups in a fixed order and stops at the first match: Item.ItemID,
		/// Item.BarCode, POSIdentity.POSItemID, ItemCustomer.CustomerItemID, then
		/// ItemSupplier.ReorderID. Each returns the ItemID column. A code that is both an ItemID
		/// and a barcode is resolved as the ItemID. On a match it returns true, with ItemID set to
		/// the found value.
		/// </summary>
		public bool IdentifyItemID_byGLN(string GLN, out string ItemID)
		{
			ItemID = String.Empty;
			var response = string.Empty;
			bool workOut = false;
			if (SearchDatabase("Item", new List<SQLBuilderTextKey>() { new SQLBuilderTextKey() { Key = "ItemID", Value = GLN } }, "ItemID", out response))
			{
				workOut = true; ItemID = response; return workOut;
			}

			if (SearchDatabase("Item", new List<SQLBuilderTextKey>() { new SQLBuilderTextKey() { Key = "BarCode", Value = GLN } }, "ItemID", out response))
			{ workOut = true; ItemID = response; return workOut; }

			if (SearchDatabase("POSIdentity", new List<SQLBuilderTextKey>() { new SQLBuilderTextKey() { Key = "POSItemID", Value = GLN } }, "ItemID", out response))
			{
				workOut = true; ItemID = response; return workOut;
			}

			if (SearchDatabase("ItemCustomer", new List<SQLBuilderTextKey>() { new SQLBuilderTextKey() { Key = "CustomerItemID", Value = GLN } }, "ItemID", out response))
			{
				workOut = true; ItemID = response; return workOut;
			}

			if (SearchDatabase("ItemSupplier", new List<SQLBuilderTextKey>() { new SQLBuilderTextKey() { Key = "ReorderID", Value = GLN } }, "ItemID", out response))
			{
				workOut = true; ItemID = response; return workOut;
			}

			// When nothing matched, ItemID takes whatever the last lookup (ItemSupplier) wrote to
			// response, and the method returns false.
			ItemID = response;
			return workOut;
		}
		#endregion

		/// <summary>
		/// A single static dictionary, shared by all instances. CreateUXSDTables runs its values as
		/// SQL commands, so every value must be a complete statement that can be re-run.
		/// </summary>
		public static Dictionary<string, string> UXSDTables = new Dictionary<string, string>();

		/// <summary>
		/// Any exception from the database layer propagates unchanged. CreateUXSDTables relies on
		/// this to stop at the first failing step.
		/// </summary>
		public void ExecuteCommand(string command, int connectionTimeout = 15)
		{
			Db.CurrentDatabase.ExecuteCommand(command);
		}

		/// <summary>
		/// An empty or null parameter array is passed on as null, meaning an unparameterised
		/// command. The returned integer is whatever the database layer's ExecuteCommand reports.
		/// </summary>
		public int ExecuteCommandCommandWithAffectedRows(string command, int connectionTimeout = 15,
			params IDataParameter[] parameters)
		{
			var _param = (parameters is null || parameters.Length <= 0 ? null : parameters.Cast<IDbDataParameter>().ToArray());
			return Db.CurrentDatabase.ExecuteCommand(command, _param);
		}

		/// <summary>
		/// The parameters are typed as object but must each be an IDbDataParameter, such as one
		/// from CreateParameter. Any other element makes Cast throw InvalidCastException when
		/// ToArray runs. With no parameters, the call goes to the overload without parameters.
		/// </summary>
		public DataTable GetDataTable(string command, int connectionTimeout = 15, params object[] parameters)
		{
			var _param = (parameters is null || parameters.Length <= 0 ? null : parameters.Cast<IDbDataParameter>().ToArray());
			if (_param is null) return Db.CurrentDatabase.GetDataTable(command);
			else return Db.CurrentDatabase.GetDataTable(command, _param);
		}
		/// <summary>
		/// Follows the same parameter rules as GetDataTable: elements must be IDbDataParameter, and
		/// none or an empty array selects the call without parameters.
		/// </summary>
		public object ExecuteScalar(string command, int connectionTimeout = 15, params object[] parameters)
		{
			var _param = (parameters is null || parameters.Length <= 0 ? null : parameters.Cast<IDbDataParameter>().ToArray());
			if (_param is null) return Db.CurrentDatabase.ExecuteScalarCommand(command);
			else return Db.CurrentDatabase.ExecuteScalarCommand(command, _param);
		}

		/// <summary>
		/// Builds a MySqlConnector parameter for the parameterised methods above. A null value is
		/// replaced with DBNull.Value, because ADO.NET sends SQL NULL only for DBNull; a null Value
		/// means no value has been supplied.
		/// </summary>
		public IDbDataParameter CreateParameter(string name, object value, DbType type)
		{
			return new MySqlConnector.MySqlParameter
			{
				ParameterName = name,
				DbType = type,
				Value = value ?? DBNull.Value
			};
		}

		/// <summary>
		/// Pairs a column name (Key) with the value to match (Value); IdentifyItemID_byGLN passes a
		/// one-element list of these to each lookup.
		/// </summary>
		public class SQLBuilderTextKey
		{
			public string Key { get; set; }
			public string Value { get; set; }
		}
	}
}
