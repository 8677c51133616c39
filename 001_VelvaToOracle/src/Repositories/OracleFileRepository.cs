/*
 * Stores report repository items as rows of the Oracle table UX_SD_RepoItems, keyed by ItemID.
 * Reads go through ReadDB, which runs a reader on a connection lent by _SmartApp.DTO and turns
 * each row into an object array; writes go through ExecCmd. Timestamps are stored as the Int64
 * from DateTime.ToBinary and turned back with DateTime.FromBinary. CreateOrUpdateItem first checks
 * whether the ID exists, then picks one of four statements. Locking always reports success and
 * does no work.
 */
using combit.Reporting.Repository;
using Oracle.ManagedDataAccess.Client;
using VelvaTo.Core.Interfaces;
using VelvaTo.Oracle.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

namespace VelvaTo.Oracle.Repositories
{
	public class OracleFileRepository : IRepository
	{
		/// <summary>
		/// Shared by ExecCmd and ReadDB; ReadDB assigns it to OracleCommand.CommandTimeout, which
		/// counts seconds.
		/// </summary>
		private const int FILE_CMD_TIMEOUT = 30;

		private readonly ISmartApp _SmartApp;
		/// <summary>
		/// Written into ProjectID on insert and used as the project filter in
		/// GetProjectItemsWithContent.
		/// </summary>
		private readonly int _ProjectID;

		public OracleFileRepository(ISmartApp smartApp, int projectID)
		{
			_SmartApp = smartApp ?? throw new ArgumentNullException("smartApp");
			_ProjectID = projectID;
		}

		/// <summary>
		/// Each (Name, Value) tuple becomes a parameter through OracleUtility.CreateParameter, and
		/// the row count from DTO is returned.
		/// </summary>
		private int ExecCmd(string cmdText, params (string Name, object Value)[] parameters)
		{
			return _SmartApp.DTO.ExecuteCommandCommandWithAffectedRows(
				cmdText,
				FILE_CMD_TIMEOUT,
				parameters.Select(x => OracleUtility.CreateParameter(x.Name, x.Value)).ToArray()
			);
		}

		private List<object[]> ReadDB(string cmdText, params (string Name, object Value)[] parameters)
		{
			return _SmartApp.DTO.Run(conn => {
				using(var cmd = (OracleCommand)conn.CreateCommand())
				{
					cmd.CommandText = cmdText;
					cmd.CommandTimeout = FILE_CMD_TIMEOUT;
					// OracleCommand binds by position unless told otherwise; the statements here
					// list parameters in a different order than the SQL, and :LayoutID appears
					// twice.
					cmd.BindByName = true;

					foreach(var par in parameters)
					{
						cmd.Parameters.Add(OracleUtility.CreateParameter(par.Name, par.Value));
					}

					using(var reader = cmd.ExecuteReader())
					{
						var result = new List<object[]>();

						while(reader.Read())
						{
							// Values keep the column order of the SELECT, which the index-based
							// readers below rely on.
							object[] values = new object[reader.FieldCount];
							int fieldCount = reader.GetValues(values);

							result.Add(values);
						}

						return result;
					}
				}
			});
		}

		private static string FromDBValueToString(object value)
		{
			// DBNull becomes null; any other value must already be a string or the cast throws.
			return value != DBNull.Value ? (string)value : null;
		}

		private static RepositoryItem ParseRepositoryItem(object[] item)
		{
			// Columns arrive as ItemID, Type, Descriptor, TimestampUTC, while the constructor
			// takes the descriptor before the type, hence index 2 before 1. A NULL timestamp gives
			// DateTime.MinValue.
			return new RepositoryItem(
				(string)item[0],								// Item ID
				FromDBValueToString(item[2]),					// Descriptor
				FromDBValueToString(item[1]),					// Type
				item[3] != DBNull.Value ? DateTime.FromBinary(Convert.ToInt64(item[3])) : DateTime.MinValue	// Timestamp UTC
			);
		}

		public bool ContainsItem(string id)
		{
			const string cmdText = "SELECT COUNT(*) FROM UX_SD_RepoItems WHERE ItemID = :ItemID";
			var result = ReadDB(cmdText, ("ItemID", id));

			// COUNT(*) returns a single row; only a count of exactly one gives true, so both zero
			// and duplicate IDs give false.
			return result.Select(x => Convert.ToInt32(x[0])).FirstOrDefault() == 1;
		}

		public void CreateOrUpdateItem(RepositoryItem item, string importUserData, Stream sourceStream)
		{
			byte[] fileContentBuffer = null;
			// With no stream, FileContent is left as stored on update and omitted on insert.
			bool noFileContent = sourceStream == null;

			if(!noFileContent)
			{
				using(var ms = new MemoryStream())
				{
					// The stream is copied from its current position to its end into memory.
					sourceStream.CopyTo(ms);
					fileContentBuffer = ms.ToArray();
				}
			}

			bool existsInDB = ContainsItem(item.InternalID);
			RepositoryItem itemToCreate;

			if(existsInDB)
			{
				// An existing row keeps its stored ID and Type; only Descriptor and the timestamp
				// come from the argument.
				itemToCreate = GetItem(item.InternalID);

				itemToCreate.Descriptor = item.Descriptor;
				itemToCreate.LastModificationUTC = item.LastModificationUTC;
			}
			else
			{
				itemToCreate = new RepositoryItem(
					item.InternalID,
					item.Descriptor,
					item.Type,
					item.LastModificationUTC
				);
			}

			// Picks update or insert by existence, then the variant with or without FileContent.
			var cmdText = existsInDB ?
				noFileContent ?
					"UPDATE UX_SD_RepoItems SET Descriptor = :Descriptor, TimestampUTC = :LastModificationUTC, JsonToSave = :JsonToSave, Description = :Description WHERE ItemID = :ItemID" :
					"UPDATE UX_SD_RepoItems SET Descriptor = :Descriptor, TimestampUTC = :LastModificationUTC, FileContent = :FileContent, JsonToSave = :JsonToSave, Description = :Description WHERE ItemID = :ItemID"
				: noFileContent ?
					"INSERT INTO UX_SD_RepoItems (ItemID, Type, Descriptor, TimestampUTC, ProjectID, JsonToSave, Description) VALUES (:ItemID, :Type, :Descriptor, :LastModificationUTC, :ProjectID, :JsonToSave, :Description)" :
					"INSERT INTO UX_SD_RepoItems (ItemID, Type, Descriptor, TimestampUTC, FileContent, ProjectID, JsonToSave, Description) VALUES (:ItemID, :Type, :Descriptor, :LastModificationUTC, :FileContent, :ProjectID, :JsonToSave, :Description)";

			// JsonToSave is reset to null on every call, and Description holds the item's display
			// name from ExtractDisplayName(0).
			var cmdParameters = new List<(string, object)>
			{
				("ItemID", itemToCreate.InternalID),
				("Description", itemToCreate.ExtractDisplayName(0)),
				("Descriptor", itemToCreate.Descriptor),
				("LastModificationUTC", itemToCreate.LastModificationUTC.ToBinary()),
				("JsonToSave", null)
			};

			// Only the INSERT statements name Type and ProjectID.
			if(!existsInDB)
			{
				cmdParameters.Add(("Type", itemToCreate.Type));
				cmdParameters.Add(("ProjectID", _ProjectID));
			}

			if(!noFileContent)
			{
				cmdParameters.Add(("FileContent", fileContentBuffer));
			}

			var rowsAffected = ExecCmd(cmdText, cmdParameters.ToArray());
		}

		public void DeleteItem(string id)
		{
			const string cmdText = "DELETE FROM UX_SD_RepoItems WHERE ItemID = :ItemID";
			var rowsAffected = ExecCmd(cmdText, ("ItemID", id));
		}

		public IEnumerable<RepositoryItem> GetAllItems()
		{
			const string cmdText = "SELECT ItemID, Type, Descriptor, TimestampUTC FROM UX_SD_RepoItems";

			// Returns rows from every project, not just _ProjectID.
			var items = ReadDB(cmdText).Select(ParseRepositoryItem).ToList();

			return items;
		}

		public List<RepoItemWithContent> GetProjectItemsWithContent(string layoutID = null)
		{
			// Keeps rows whose Type starts with "ll/" that belong to this project, are the given
			// layout, or share the layout's project. With layoutID null the :LayoutID tests match
			// nothing, leaving only the project filter.
			const string cmdText = @"
            SELECT ItemID, Type, Descriptor, TimestampUTC, FileContent, ProjectID
            FROM UX_SD_RepoItems
            WHERE Type LIKE 'll/%'
              AND (ProjectID = :ProjectID
                   OR ItemID = :LayoutID
                   OR ProjectID IN (SELECT ProjectID FROM UX_SD_RepoItems WHERE ItemID = :LayoutID))";

			var query = ReadDB(cmdText, ("ProjectID", _ProjectID), ("LayoutID", layoutID));
			var items = query.Select(cols =>
			{
				var item = new RepoItemWithContent
				{
					ItemID = (string)cols[0],
					Type = FromDBValueToString(cols[1]),
					Descriptor = FromDBValueToString(cols[2]),
					TimestampUTC = cols[3] != DBNull.Value ? (long?)Convert.ToInt64(cols[3]) : null,
					FileContent = cols[4] != DBNull.Value ? (byte[])cols[4] : null,
					ProjectID = cols[5] != DBNull.Value ? (int?)Convert.ToInt32(cols[5]) : null
				};

				return item;
			}).ToList();

			return items;
		}

		public RepositoryItem GetItem(string id)
		{
			const string cmdText = "SELECT ItemID, Type, Descriptor, TimestampUTC FROM UX_SD_RepoItems WHERE ItemID = :ItemID";

			// Gives null when no row has this ID.
			var item = ReadDB(cmdText, ("ItemID", id)).Select(ParseRepositoryItem).FirstOrDefault();

			return item;
		}

		public void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken)
		{
			// A missing row or NULL content writes zero bytes.
			byte[] itemContent = ReadFileContent(id);
			destinationStream.Write(itemContent, 0, itemContent.Length);
		}

		public bool LockItem(string id)
		{
			// Nothing to do for now.
			return true;
		}

		public void UnlockItem(string id)
		{
			// Nothing to do for now.
		}

		public void SetItemMetadataJsonToSave(string itemID, int dataTypeID, string jsonToSave)
		{
			// Also records the data type ID alongside the JSON.
			const string cmdText = "UPDATE UX_SD_RepoItems SET JsonToSave = :JsonToSave, UX_SD_RepoItems_DataType_ID = :DataTypeID WHERE ItemID = :ItemID";

			var rowsAffected = ExecCmd(cmdText,
				("ItemID", itemID),
				("DataTypeID", dataTypeID),
				("JsonToSave", jsonToSave)
			);
		}

		public void SetItemMetadataQueryToSave(string itemID, int dataTypeID, string queryToSave)
		{
			const string cmdText = "UPDATE UX_SD_RepoItems SET QueryToSave = :QueryToSave, UX_SD_RepoItems_DataType_ID = :DataTypeID WHERE ItemID = :ItemID";

			var rowsAffected = ExecCmd(cmdText,
				("ItemID", itemID),
				("DataTypeID", dataTypeID),
				("QueryToSave", queryToSave)
			);
		}

		/// <summary>
		/// Changes neither the timestamp nor FileContent.
		/// </summary>
		public void SetItemMetadata(string itemID, string descriptor, string jsonToSave)
		{
			const string cmdText = "UPDATE UX_SD_RepoItems SET Descriptor = :Descriptor, JsonToSave = :JsonToSave WHERE ItemID = :ItemID";

			var rowsAffected = ExecCmd(cmdText,
				("ItemID", itemID),
				("Descriptor", descriptor),
				("JsonToSave", jsonToSave)
			);
		}

		public Stream LoadItemFileContent(string id)
		{
			var ms = new MemoryStream();
			byte[] itemContent = ReadFileContent(id);
			// After writing, the stream's position sits at its end.
			ms.Write(itemContent, 0, itemContent.Length);

			return ms;
		}

		private byte[] ReadFileContent(string id)
		{
			const string cmdText = "SELECT FileContent FROM UX_SD_RepoItems WHERE ItemID = :ItemID";

			var dbItem = ReadDB(cmdText, ("ItemID", id)).FirstOrDefault();
			if(dbItem != null)
			{
				if(dbItem[0] != DBNull.Value)
				{
					return (byte[])dbItem[0];
				}
			}

			// The same empty array is returned for a missing row and for NULL content, so callers
			// cannot tell them apart.
			return new byte[0];
		}
	}
}
