/*
 * Stores report template items for a reporting repository in one SQL Server table,
 * AdmDossierRapport, which is created on construction when absent. Each public operation builds a
 * list of SQLParameter values and passes it with one of the SQL strings to RunSqlCommand. It then
 * reads or discards the returned reader, closes it and calls CloseSqlConnection. RunSqlCommand
 * keeps the connection and command in fields, so operations share that state and must run one at a
 * time, each finished before the next starts. Saving asks ContainsItem whether to insert or
 * update, and GetItem re-reads every row through GetAllItems.
 */
using combit.Reporting.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace VelvaTo.SQLServer.Repositories
{
    /// <summary>
    /// SQL Server implementation of IRepository to store report templates in a database Table.
    /// </summary>
    public class SQLServerFileRepository : IRepository
    {
        /// <summary>
        /// Replaced by a new connection on every RunSqlCommand call; CloseSqlConnection closes
        /// whichever one was opened last.
        /// </summary>
        private SqlConnection Sql_Connection;
        /// <summary>
        /// The command from the latest RunSqlCommand call, disposed by CloseSqlConnection.
        /// </summary>
        private SqlCommand Sql_Command;
        private string _Connexion;
        /// <summary>
        /// Written to the projectID column on insert and update, and used as the filter in
        /// SetItemMetadata; reads and deletes match on id alone.
        /// </summary>
        private int projectID;

        /// <summary>
        /// Runs on every construction, and the IF NOT EXISTS guard makes repeats do nothing. No
        /// query in this class writes IsCurrent or protected, and configurationToSave is written
        /// only by the metadata updates.
        /// </summary>
        private readonly string Sql_CreateTable = "IF NOT EXISTS (SELECT * FROM sysobjects WHERE type in (N'U') AND name = N'AdmDossierRapport') " +
                  "BEGIN " +
                  "CREATE TABLE [dbo].[AdmDossierRapport]( " +
                  "[id] [uniqueidentifier] NOT NULL, " +
                  "[name] [nvarchar](255) NOT NULL, " +
                  "[type] [nvarchar](38) NOT NULL, " +
                  "[descriptor] [nvarchar](255) NOT NULL, " +
                  "[lastModification] [bigint] NOT NULL, " +
                  "[projectID] [int] NOT NULL, " +
                  "[queryToSave] [nvarchar](max) NULL, " +
                  "[configurationToSave] [nvarchar](max) NULL, " +
                  "[IsCurrent] [int] NULL, " +
                  "[protected] [bit] NULL, " +
                  "[content] [varbinary](max) NULL) " +
                  "END";

        /// <summary>
        /// ContainsItem treats the item as present only when this count is exactly 1.
        /// </summary>
        private readonly string Sql_ContainsItem = "SELECT COUNT(*) FROM [AdmDossierRapport] WHERE [id] = @ID";
        private readonly string Sql_CreateItem = "INSERT INTO [AdmDossierRapport](id, name, type, descriptor, lastModification, projectID, queryToSave, content) " +
                "VALUES (@ID, @Name, @Type, @Descriptor, @LastModification, @ProjectID, @QueryToSave, @Content)";
        /// <summary>
        /// Used when no source stream is given: an insert leaves content NULL, and the matching
        /// update keeps the stored content.
        /// </summary>
        private readonly string Sql_CreateItem_WithoutContent = "INSERT INTO [AdmDossierRapport](id, name, type, descriptor, lastModification, projectID, queryToSave) " +
                "VALUES (@ID, @Name, @Type, @Descriptor, @LastModification, @ProjectID, @QueryToSave)";
        private readonly string Sql_UpdateItem = "UPDATE [AdmDossierRapport] SET [name] = @Name, [type] = @Type, [descriptor] = @Descriptor, [lastModification] = @LastModification, " +
                "[projectID] = @ProjectID, [queryToSave] = @QueryToSave, [content] = @Content WHERE [id] = @ID";
        private readonly string Sql_UpdateItem_WithoutContent = "UPDATE [AdmDossierRapport] SET [name] = @Name, [type] = @Type, [descriptor] = @Descriptor, [lastModification] = @LastModification, " +
                "[projectID] = @ProjectID, [queryToSave] = @QueryToSave WHERE [id] = @ID";
        private readonly string Sql_DeleteItem = "DELETE FROM [AdmDossierRapport] WHERE [id] = @ID";
        /// <summary>
        /// Returns the rows of every project; GetAllItems reads the columns by index in this order
        /// of id, type, descriptor and lastModification.
        /// </summary>
        private readonly string Sql_GetAllItems = "SELECT id, type, descriptor, lastModification FROM [AdmDossierRapport]";
        private readonly string Sql_LoadQueryFromItem = "SELECT [content] FROM [AdmDossierRapport] WHERE [id] = @ID";
        /// <summary>
        /// These three updates match on both id and projectID, so a row stored under another
        /// project is left unchanged.
        /// </summary>
        private readonly string Sql_SetItemMetadataQueryToSave = "UPDATE [AdmDossierRapport] SET [queryToSave] = @queryToSave WHERE [id] = @ID and [projectID] = @ProjectID";
        private readonly string Sql_SetItemMetadataConfigurationToSave = "UPDATE [AdmDossierRapport] SET [configurationToSave] = @jsonConfigurationToSave WHERE [id] = @ID and [projectID] = @ProjectID";
        private readonly string Sql_SetItemMetadata = "UPDATE [AdmDossierRapport] SET [descriptor] = @Descriptor, [configurationToSave] = @jsonConfigurationToSave WHERE [id] = @ID and [projectID] = @ProjectID";

        /// <summary>
        /// SQLServerFileRepository constructor.
        /// </summary>
        /// <param name="connetionString">Connection String</param>
        /// <param name="projectID">Project ID in AdmProject</param>
        public SQLServerFileRepository(string connetionString, int projectID)
        {
            // Any failure, such as an unreachable server while creating the table, is shown in a
            // message box and not rethrown, so the object is still built with the connection
            // string and project already stored.
            try
            {
                _Connexion = connetionString;
                this.projectID = projectID;
                CreateTable();
            }
            catch (Exception error)
            {
                DialogResult result = MessageBox.Show("Erreur : " + error.Message);
            }
        }

        /// <summary>
        /// Execution de Requetes SQL
        /// </summary>
        public SqlDataReader RunSqlCommand(string query, List<SQLParameter> parameters)
        {
            SqlDataReader reader = null;

            // Each call opens its own connection and overwrites the shared fields; callers close
            // the returned reader and then call CloseSqlConnection before issuing another command.
            Sql_Connection = new SqlConnection(_Connexion);
            try
            {
                if (Sql_Connection != null)
                {
                    if (Sql_Connection.State == ConnectionState.Open)
                        CloseSqlConnection();
                }

                Sql_Connection.Open();
                Sql_Command = new SqlCommand(query, Sql_Connection);

                // Key, DbType and Value map one to one onto the command parameter, so each key
                // must name a parameter in the query text.
                foreach (var param in parameters)
                    Sql_Command.Parameters.Add(param.Key, param.DbType).Value = param.Value;

                // ExecuteReader runs every kind of statement here, including inserts, updates,
                // deletes and the table creation; for those the reader carries no rows and is only
                // closed.
                reader = Sql_Command.ExecuteReader();
            }
            catch (Exception)
            {
                CloseSqlConnection();
            }

            return reader;
        }

        /// <summary>
        /// CloseSqlConnection
        /// </summary>
        private void CloseSqlConnection()
        {
            // Disposes the command before closing its connection; both belong to the latest
            // RunSqlCommand call.
            Sql_Command.Dispose();
            Sql_Connection.Close();
        }

        /// <summary>
        /// CreateTable
        /// </summary>
        private void CreateTable()
        {
            SqlDataReader reader = RunSqlCommand(Sql_CreateTable, new List<SQLParameter>());
            reader.Close();
            CloseSqlConnection();
        }

        /// <summary>
        /// ContainsItem
        /// </summary>
        public bool ContainsItem(string id)
        {
            int nb = 0;
            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = id, DbType = SqlDbType.VarChar });
            SqlDataReader reader = RunSqlCommand(Sql_ContainsItem, parameters);

            // COUNT(*) yields one row; if two rows share the id, nb is 2 and the result is false.
            while (reader.Read())
                nb = Convert.ToInt32(reader.GetValue(0));

            reader.Close();
            CloseSqlConnection();

            return nb == 1;
        }

        /// <summary>
        /// CreateOrUpdateItem
        /// </summary>
        public void CreateOrUpdateItem(RepositoryItem item, string importUserData, Stream sourceStream)
        {
            byte[] binaryFile = null;

            bool nullFile;

            // The whole stream is copied from its current position into memory before any database
            // call; a null stream selects the statements that leave content untouched.
            if (sourceStream != null)
            {
                using (var memoryStream = new MemoryStream())
                {
                    sourceStream.CopyTo(memoryStream);
                    binaryFile = memoryStream.ToArray();
                }

                nullFile = false;
            }
            else
                nullFile = true;

            bool contains = ContainsItem(item.InternalID);
            RepositoryItem itemToSave;

            // An existing row keeps its stored type, and only the descriptor and modification time
            // come from the incoming item; a new row takes id, descriptor, type and time from it.
            if (contains)
            {
                itemToSave = GetItem(item.InternalID);
                itemToSave.Descriptor = item.Descriptor;
                itemToSave.LastModificationUTC = item.LastModificationUTC;
            }
            else
                itemToSave = new RepositoryItem(item.InternalID, item.Descriptor, item.Type, item.LastModificationUTC);

            // Example: an existing id with a null stream selects Sql_UpdateItem_WithoutContent,
            // keeping the stored content; a new id with a stream selects Sql_CreateItem.
            string sqlToRun = contains
                ? nullFile ? Sql_UpdateItem_WithoutContent : Sql_UpdateItem
                : nullFile ? Sql_CreateItem_WithoutContent : Sql_CreateItem;

            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = itemToSave.InternalID, DbType = SqlDbType.VarChar });
            // ExtractDisplayName(0) is called twice, and a null result is stored as an empty name
            // because the name column is NOT NULL.
            parameters.Add(new SQLParameter { Key = "@NAME", Value = itemToSave.ExtractDisplayName(0) != null ? itemToSave.ExtractDisplayName(0) : string.Empty, DbType = SqlDbType.VarChar });
            parameters.Add(new SQLParameter { Key = "@TYPE", Value = itemToSave.Type, DbType = SqlDbType.VarChar });
            parameters.Add(new SQLParameter { Key = "@DESCRIPTOR", Value = itemToSave.Descriptor, DbType = SqlDbType.VarChar });
            // ToBinary packs the DateTime ticks and Kind into the bigint column; GetAllItems
            // restores both with DateTime.FromBinary.
            parameters.Add(new SQLParameter { Key = "@LASTMODIFICATION", Value = itemToSave.LastModificationUTC.ToBinary(), DbType = SqlDbType.BigInt });
            parameters.Add(new SQLParameter { Key = "@PROJECTID", Value = projectID, DbType = SqlDbType.Int });
            // queryToSave is always written as an empty string, so saving clears any query stored
            // by SetItemMetadataQueryToSave.
            parameters.Add(new SQLParameter { Key = "@QUERYTOSAVE", Value = "", DbType = SqlDbType.VarChar });

            // @CONTENT is added only when a stream was given, matching the chosen statements that
            // reference it.
            if (!nullFile)
                parameters.Add(new SQLParameter { Key = "@CONTENT", Value = binaryFile, DbType = SqlDbType.VarBinary });

            SqlDataReader reader = RunSqlCommand(sqlToRun, parameters);
            reader.Close();
            CloseSqlConnection();
        }

        /// <summary>
        /// DeleteItem
        /// </summary>
        public void DeleteItem(string id)
        {
            // Deletes every row with this id, whatever its projectID.
            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = id, DbType = SqlDbType.VarChar });
            SqlDataReader reader = RunSqlCommand(Sql_DeleteItem, parameters);
            reader.Close();
            CloseSqlConnection();
        }

        /// <summary>
        /// GetAllItems
        /// </summary>
        public IEnumerable<RepositoryItem> GetAllItems()
        {
            var items = new List<RepositoryItem>();
            List<SQLParameter> parameters = new List<SQLParameter>();

            using (SqlDataReader reader = RunSqlCommand(Sql_GetAllItems, parameters))
            {
                if (reader.HasRows)
                {
                    // Columns are read by index and reordered to fit the RepositoryItem
                    // constructor: 0 for id, 2 for descriptor, 1 for type, and 3 for the bigint
                    // turned back into a DateTime.
                    while (reader.Read())
                        items.Add(new RepositoryItem(reader.GetString(0), reader.GetString(2), reader.GetString(1), DateTime.FromBinary(reader.GetInt64(3))));
                }

                reader.Close();
            }

            CloseSqlConnection();

            return items;
        }

        /// <summary>
        /// GetItem
        /// </summary>
        public RepositoryItem GetItem(string id)
        {
            // Loads every row and then filters in memory. With a duplicated id, the first matching
            // row in query order wins, and an unknown id yields null.
            var actualItem = GetAllItems().ToList().Where(e => e.InternalID == id);
            return actualItem.ToList().Count > 0 && actualItem.ToList().Count(e => e.InternalID == id) > 0 ? actualItem.First(e => e.InternalID == id) : null;
        }

        /// <summary>
        /// LoadItem
        /// </summary>
        public void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken)
        {
            byte[] fileAsBytes = null;

            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = id, DbType = SqlDbType.VarChar });
            SqlDataReader reader = RunSqlCommand(Sql_LoadQueryFromItem, parameters);

            // If several rows share the id, the last one read wins; a NULL content column (an item
            // saved without a stream) reads as no bytes; with no row, the write below fails.
            while (reader.Read())
                fileAsBytes = reader.IsDBNull(0) ? new byte[0] : (byte[])reader.GetValue(0);

            reader.Close();
            CloseSqlConnection();

            // Bytes are written at the destination's current position; the destination is not
            // rewound or flushed here.
            destinationStream.Write(fileAsBytes, 0, fileAsBytes.Length);
        }

        /// <summary>
        /// LockItem
        /// </summary>
        public bool LockItem(string id)
        {
            // No lock is recorded, and every request reports success.
            return true;
        }

        /// <summary>
        /// UnlockItem
        /// </summary>
        public void UnlockItem(string id)
        {
        }

        /// <summary>
        /// SetItemMetadataJsonToSave
        /// </summary>
        public void SetItemMetadataJsonToSave(string itemID, int dataTypeID, string jsonToSave)
        {
            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = itemID, DbType = SqlDbType.VarChar });
            // The caller's dataTypeID fills @PROJECTID, so only a row whose projectID equals that
            // value is updated.
            parameters.Add(new SQLParameter { Key = "@PROJECTID", Value = dataTypeID, DbType = SqlDbType.Int });
            // Writes only configurationToSave, leaving descriptor and queryToSave as they are.
            parameters.Add(new SQLParameter { Key = "@jsonConfigurationToSave", Value = jsonToSave, DbType = SqlDbType.VarChar });

            SqlDataReader reader = RunSqlCommand(Sql_SetItemMetadataConfigurationToSave, parameters);
            reader.Close();
            CloseSqlConnection();
        }

        /// <summary>
        /// SetItemMetadataQueryToSave
        /// </summary>
        public void SetItemMetadataQueryToSave(string itemID, int dataTypeID, string queryToSave)
        {
            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = itemID, DbType = SqlDbType.VarChar });
            parameters.Add(new SQLParameter { Key = "@PROJECTID", Value = dataTypeID, DbType = SqlDbType.Int });
            // Writes only queryToSave; a later CreateOrUpdateItem resets it to an empty string.
            parameters.Add(new SQLParameter { Key = "@QUERYTOSAVE", Value = queryToSave, DbType = SqlDbType.VarChar });

            SqlDataReader reader = RunSqlCommand(Sql_SetItemMetadataQueryToSave, parameters);
            reader.Close();
            CloseSqlConnection();
        }

        /// <summary>
        /// SetItemMetadata
        /// </summary>
        public void SetItemMetadata(string itemID, string descriptor, string jsonToSave)
        {
            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = itemID, DbType = SqlDbType.VarChar });
            parameters.Add(new SQLParameter { Key = "@DESCRIPTOR", Value = descriptor, DbType = SqlDbType.VarChar });
            parameters.Add(new SQLParameter { Key = "@jsonConfigurationToSave", Value = jsonToSave, DbType = SqlDbType.VarChar });
            // Unlike the two methods above, this project filter comes from the value given to the
            // constructor.
            parameters.Add(new SQLParameter { Key = "@PROJECTID", Value = projectID, DbType = SqlDbType.Int });

            SqlDataReader reader = RunSqlCommand(Sql_SetItemMetadata, parameters);
            reader.Close();
            CloseSqlConnection();
        }

        /// <summary>
        /// LoadItemFileContent
        /// </summary>
        public Stream LoadItemFileContent(string id)
        {
            byte[] fileAsBytes = null;
            Stream streamResult = new MemoryStream();

            List<SQLParameter> parameters = new List<SQLParameter>();
            parameters.Add(new SQLParameter { Key = "@ID", Value = id, DbType = SqlDbType.VarChar });
            SqlDataReader reader = RunSqlCommand(Sql_LoadQueryFromItem, parameters);

            // Reads the same way as LoadItem: the last row read wins, and NULL content gives an
            // empty array.
            while (reader.Read())
                fileAsBytes = reader.IsDBNull(0) ? new byte[0] : (byte[])reader.GetValue(0);

            reader.Close();
            CloseSqlConnection();

            // After the write the stream's position is at its end, so a reader must seek to 0
            // first; empty content gives an empty stream.
            streamResult.Write(fileAsBytes, 0, fileAsBytes.Length);

            return streamResult;
        }
    }
}
