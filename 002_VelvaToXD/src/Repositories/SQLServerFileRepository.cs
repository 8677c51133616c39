/*
 * Stores report repository items as rows of the SQL Server table UX_SD_RepoItems, behind combit's
 * IRepository interface. The constructor keeps the connection string and project id, then creates
 * the table when it does not exist. Every data method goes through RunSqlCommand, which opens a
 * new connection into the shared cnn field and returns an open reader; the caller closes that
 * reader and then calls CloseSqlConnection. Because cnn and sqlcommand hold only the latest call's
 * objects, each method finishes one command before it starts the next. CreateOrUpdateItem picks
 * one of four statements from whether the row exists and whether a stream was passed.
 */
using combit.Reporting.Repository;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelvaTo.XD.Repositories;

public class SQLServerFileRepository : IRepository
{
    //constructer
    public SQLServerFileRepository(String connetionString, int projectID)
    {
        // A failure while creating the table, such as an unreachable server, is shown in a message
        // box and not rethrown, so the object is still built with its fields set.
        try
        {
            _connetionString = connetionString;
            _projectID = projectID;
            CreateTables();
        }
        catch (Exception error)
        {
            MessageBox.Show("Can not open connection ! " + error.Message);
        }
    }

    // Methods 
    public SqlDataReader RunSqlCommand(string query, List<SQLParameter> parameters)
    {
        SqlDataReader returnDataReader = null;
        cnn = new SqlConnection(_connetionString);
        try
        {
            if (cnn != null && cnn.State == ConnectionState.Open)
            {
                CloseSqlConnection();
            }

            // open connectionstring
            cnn.Open();

            // Kept in a field so that CloseSqlConnection can dispose it once the caller is done
            // with the reader.
            sqlcommand = new SqlCommand(query, cnn);

            foreach (SQLParameter parameter in parameters)
            {
                // Parameters are bound by name with their declared SqlDbType, so each Key has to
                // match a placeholder in the query text, @ prefix included.
                sqlcommand.Parameters.Add(parameter.Key, parameter.DbType).Value = parameter.Value;
            }

            // The reader is handed back while the connection is still open; the caller must close
            // the reader and then call CloseSqlConnection.
            returnDataReader = sqlcommand.ExecuteReader();
        }
        catch (Exception error)
        {
            // On failure the command and connection are released before the exception goes on to
            // the caller unchanged.
            CloseSqlConnection();
            throw;
        }
        return returnDataReader;
    }
    /// <summary>
    /// Acts only on the command and connection made by the latest RunSqlCommand call.
    /// </summary>
    private void CloseSqlConnection()
    {
        sqlcommand?.Dispose();
        cnn.Close();
    }
    private void CreateTables()
    {
        // The statement returns no rows, so the reader is closed at once.
        RunSqlCommand(_createTable, new List<SQLParameter>()).Close();
        CloseSqlConnection();
    }

    /// <summary>
    /// Returns true only when COUNT(*) is exactly 1; as ItemID is the primary key, the count is 0
    /// or 1.
    /// </summary>
    public bool ContainsItem(string id)
    {
        var count = 0;
        var parameters = new List<SQLParameter> { new SQLParameter { Key = "@ItemID", Value = id, DbType = SqlDbType.VarChar } };
        var reader = RunSqlCommand(_containsItemByID, parameters);
        while (reader.Read())
        {
            count = Convert.ToInt32(reader.GetValue(0));
        }
        reader.Close();
        CloseSqlConnection();
        return count == 1;
    }
    /// <summary>
    /// Writes an item's metadata and, when a stream is given, its file content, inserting a new row
    /// or updating the existing one.
    /// </summary>
    public void CreateOrUpdateItem(RepositoryItem item, String importUserData, Stream sourceStream)
    {
        byte[] fileContent = null;
        bool withoutFileContent;
        RepositoryItem retVal;
        // A non-null stream is copied from its current position to its end into a byte array; with
        // a null stream only metadata is written, so an update keeps the stored FileContent and an
        // insert leaves it NULL.
        if (sourceStream != null)
        {
            using (var memoryStream = new MemoryStream())
            {
                sourceStream.CopyTo(memoryStream);
                fileContent = memoryStream.ToArray();
            }
            withoutFileContent = false;
        }
        else
        {
            withoutFileContent = true;
        }

        var containsItem = ContainsItem(item.InternalID);
        if (containsItem)
        {
            // An existing row is reloaded through GetItem and only Descriptor and the timestamp
            // come from the argument, so the stored Type is kept.
            retVal = GetItem(item.InternalID);
            retVal.Descriptor = item.Descriptor;
            retVal.LastModificationUTC = item.LastModificationUTC;
        }
        else
        {
            retVal = new RepositoryItem(item.InternalID, item.Descriptor, item.Type, item.LastModificationUTC);
        }

        // Example: an existing item with a null stream gives _updateSetMetadataOnly; a new item
        // with a stream gives _insertWithoutMetadataOnly, which also writes FileContent.
        var sqlCommamd = containsItem
            ? (withoutFileContent ? _updateSetMetadataOnly : _updateWithoutMetadataOnly)
            : (withoutFileContent ? _insertSetMetadataOnly : _insertWithoutMetadataOnly);
        // Description is the descriptor's first display name or an empty string; the timestamp is
        // stored as the 64-bit DateTime.ToBinary value that GetAllItems turns back with
        // FromBinary; JsonToSave is always empty here and appears only in the insert statements.
        var parameters = new List<SQLParameter> { new SQLParameter { Key = "@ItemID", Value = retVal.InternalID, DbType = SqlDbType.VarChar },
                                                  new SQLParameter { Key = "@Description", Value = retVal.ExtractDisplayName(0) != null ? retVal.ExtractDisplayName(0) : string.Empty, DbType = SqlDbType.VarChar },
                                                  new SQLParameter { Key = "@Type", Value = retVal.Type, DbType = SqlDbType.VarChar },
                                                  new SQLParameter { Key = "@Descriptor", Value = retVal.Descriptor, DbType = SqlDbType.VarChar},
                                                  new SQLParameter { Key = "@LastModificationUTC", Value = retVal.LastModificationUTC.ToBinary(), DbType = SqlDbType.BigInt },
                                                  new SQLParameter { Key = "@ProjectID", Value = _projectID, DbType = SqlDbType.Int },
                                                  new SQLParameter { Key = "@JsonToSave", Value = "", DbType = SqlDbType.VarChar }

                                                  };

        // @FileContent is added only when a stream was given, matching the two statements that
        // name it.
        if (!withoutFileContent)
        {
            parameters.Add(new SQLParameter { Key = "@FileContent", Value = fileContent, DbType = SqlDbType.VarBinary });
        }
        RunSqlCommand(sqlCommamd, parameters).Close();
        CloseSqlConnection();
    }

    public void DeleteItem(string id)
    {
        var parameters = new List<SQLParameter> { new SQLParameter { Key = "@ItemID", Value = id, DbType = SqlDbType.VarChar } };
        RunSqlCommand(_deleteItem, parameters).Close();
        CloseSqlConnection();
    }
    /// <summary>
    /// Reads the columns by position (0 ItemID, 1 Type, 2 Descriptor, 3 TimestampUTC) and returns
    /// rows whatever their ProjectID; the fifth column, the content length, is not read.
    /// </summary>
    public IEnumerable<RepositoryItem> GetAllItems()
    {

        var retVal = new List<RepositoryItem>();
        var parameters = new List<SQLParameter>();

        using (var reader = RunSqlCommand(_getAllItems, parameters))
        {
            if (reader.HasRows)
            {

                while (reader.Read())
                {
                    retVal.Add(new RepositoryItem(reader.GetString(0), reader.GetString(2), reader.GetString(1), DateTime.FromBinary(reader.GetInt64(3))));
                }
            }
            reader.Close();
        }
        CloseSqlConnection();
        return retVal;
    }
    /// <summary>
    /// Loads every item and returns the first one whose InternalID equals id, or null when none
    /// matches.
    /// </summary>
    public RepositoryItem GetItem(String id)
    {
        var allItems = GetAllItems().ToList();
        return allItems.Count > 0 && allItems.Where(x => x.InternalID == id).Count() > 0 ? allItems.Where(x => x.InternalID == id).First() : null;
    }
    /// <summary>
    /// Writes the stored bytes to destinationStream at its current position; with ItemID as primary
    /// key the loop reads at most one row.
    /// </summary>
    public void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken)
    {
        byte[] data = null;
        var parameters = new List<SQLParameter> { new SQLParameter { Key = "@ItemID", Value = id, DbType = SqlDbType.VarChar } };
        var reader = RunSqlCommand(_loadItem, parameters);
        while (reader.Read())
        {
            // An item saved without a stream has a NULL FileContent, read as no bytes.
            data = reader.IsDBNull(0) ? new byte[0] : (byte[])reader.GetValue(0);
        }
        reader.Close();
        CloseSqlConnection();
        destinationStream.Write(data, 0, data.Length);
    }
    public bool LockItem(string id)
    {
        return true;
    }
    public void UnlockItem(string id)
    {
    }
    /// <summary>
    /// Updates only JsonToSave and the data type id of the matching row; when no row matches,
    /// nothing changes and no error is raised.
    /// </summary>
    public void SetItemMetadataJsonToSave(string itemID, int dataTypeID, string jsonToSave)
    {
        var parameters = new List<SQLParameter> { new SQLParameter { Key = "@ItemID", Value = itemID, DbType = SqlDbType.VarChar },
                                                  new SQLParameter { Key = "@UX_SD_RepoItems_DataType_ID", Value = dataTypeID, DbType = SqlDbType.Int },
                                                  new SQLParameter { Key = "@JsonToSave", Value = jsonToSave, DbType = SqlDbType.VarChar }
                                                  };
        RunSqlCommand(_setItemMetadataJsonToSave, parameters).Close();
        CloseSqlConnection();
    }
    public void SetItemMetadataQueryToSave(string itemID, int dataTypeID, string queryToSave)
    {
        var parameters = new List<SQLParameter> { new SQLParameter { Key = "@ItemID", Value = itemID, DbType = SqlDbType.VarChar },
                                                  new SQLParameter { Key = "@UX_SD_RepoItems_DataType_ID", Value = dataTypeID, DbType = SqlDbType.Int },
                                                  new SQLParameter { Key = "@QueryToSave", Value = queryToSave, DbType = SqlDbType.VarChar }
                                                  };
        RunSqlCommand(_setItemMetadataQueryToSave, parameters).Close();
        CloseSqlConnection();
    }
    /// <summary>
    /// Replaces Descriptor and JsonToSave but leaves the timestamp, Description and FileContent as
    /// they are.
    /// </summary>
    public void SetItemMetadata(string itemID, string descriptor, string jsonToSave)
    {
        var parameters = new List<SQLParameter> {
            new SQLParameter { Key = "@ItemID", Value = itemID, DbType = SqlDbType.VarChar },
            new SQLParameter { Key = "@Descriptor", Value = descriptor, DbType = SqlDbType.VarChar},
            new SQLParameter { Key = "@JsonToSave", Value = jsonToSave, DbType = SqlDbType.VarChar}
            };
        RunSqlCommand(_setItemMetadata, parameters).Close();
        CloseSqlConnection();
    }
    /// <summary>
    /// Same query as LoadItem, but the bytes go into a new MemoryStream whose position ends up
    /// after the last byte, so a reader has to seek to 0 first.
    /// </summary>
    public Stream LoadItemFileContent(string id)
    {
        byte[] data = null;
        Stream returnStream = new MemoryStream();
        var parameters = new List<SQLParameter> { new SQLParameter { Key = "@ItemID", Value = id, DbType = SqlDbType.VarChar } };
        var reader = RunSqlCommand(_loadItem, parameters);
        while (reader.Read())
        {
            data = reader.IsDBNull(0) ? new byte[0] : (byte[])reader.GetValue(0);
        }
        reader.Close();
        CloseSqlConnection();
        returnStream.Write(data, 0, data.Length);

        return returnStream;
    }
    // Properties
    private SqlConnection cnn;
    private SqlCommand sqlcommand;
    private string _connetionString;
    private int _projectID;

    /// <summary>
    /// The table is created only when no table of that name is listed in INFORMATION_SCHEMA, so an
    /// existing table keeps its columns; the ProjectID foreign key needs UX_SD_Projects to exist
    /// already.
    /// </summary>
    private readonly string _createTable = "IF (NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'UX_SD_RepoItems')) " +
                                            "BEGIN " +
                                            "CREATE TABLE UX_SD_RepoItems ( " +
                                            "ItemID VARCHAR(200) NOT NULL PRIMARY KEY, " +
                                            "Type VARCHAR(200), " +
                                            "Description VARCHAR(500), " +
                                            "Descriptor VARCHAR(MAX), " +
                                            "TimestampUTC BIGINT, " +
                                            "FileContent VARBINARY(MAX), " +
                                            "ProjectID INTEGER REFERENCES UX_SD_Projects(ID), " +
                                            "JsonToSave VARCHAR(MAX)); " +
                                            "END";

    private readonly string _containsItemByID = "SELECT COUNT(*) FROM UX_SD_RepoItems WHERE ItemID = @ItemID";

    private readonly string _deleteItem = "DELETE FROM UX_SD_RepoItems WHERE ItemID = @ItemID";

    /// <summary>
    /// Column order here is the order GetAllItems reads by index.
    /// </summary>
    private readonly string _getAllItems = "SELECT ItemID, Type, Descriptor, TimestampUTC, LEN(FileContent) FROM UX_SD_RepoItems";
    private readonly string _loadItem = "SELECT FileContent FROM UX_SD_RepoItems WHERE ItemID = @ItemID";
    private readonly string _setItemMetadata = "UPDATE UX_SD_RepoItems SET Descriptor = @Descriptor, JsonToSave = @JsonToSave WHERE ItemID = @ItemID";
    private readonly string _setItemMetadataJsonToSave = "UPDATE UX_SD_RepoItems SET JsonToSave = @JsonToSave, UX_SD_RepoItems_DataType_ID = @UX_SD_RepoItems_DataType_ID WHERE ItemID = @ItemID";
    private readonly string _setItemMetadataQueryToSave = "UPDATE UX_SD_RepoItems SET QueryToSave = @QueryToSave, UX_SD_RepoItems_DataType_ID = @UX_SD_RepoItems_DataType_ID WHERE ItemID = @ItemID";
    private readonly string _updateSetMetadataOnly = "UPDATE UX_SD_RepoItems SET Descriptor = @Descriptor, TimestampUTC = @LastModificationUTC, Description = @Description WHERE ItemID = @ItemID";
    private readonly string _updateWithoutMetadataOnly = "UPDATE UX_SD_RepoItems SET Descriptor = @Descriptor, TimestampUTC = @LastModificationUTC, FileContent = @FileContent, Description = @Description WHERE ItemID = @ItemID";
    private readonly string _insertSetMetadataOnly = "INSERT INTO UX_SD_RepoItems (ItemID,  Type,  Descriptor,  TimestampUTC, ProjectID, JsonToSave, Description) VALUES (@ItemID, @Type, @Descriptor, @LastModificationUTC, @ProjectID, @JsonToSave, @Description)";
    private readonly string _insertWithoutMetadataOnly = "INSERT INTO UX_SD_RepoItems (ItemID,  Type,  Descriptor,  TimestampUTC,  FileContent, ProjectID, JsonToSave, Description) VALUES  (@ItemID, @Type, @Descriptor, @LastModificationUTC, @FileContent, @ProjectID, @JsonToSave, @Description)";
}

/// <summary>
/// A name, value and type triple that RunSqlCommand adds to its SqlCommand; Key carries the @
/// prefix used in the query text.
/// </summary>
public class SQLParameter
{
    public string Key { get; set; }
    public object Value { get; set; }
    public SqlDbType DbType { get; set; }
}
