/*
 * Wraps one SQL Server database for the upgrade tools. It reads a merge publication's snapshot
 * folder, articles and filters, and turns the articles and filters into an exec script. That
 * script can become the body of a stored procedure. It also runs backups, looks up the newest
 * backup, starts the snapshot agent and lists databases or tables. All command methods share the
 * single Command from DBObject and reset its text, type and parameters first, so calls must not
 * overlap. GetSchemaMembers alone builds its own connection from the stored settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Rennora.Data;

namespace Rennora.TASKMobile.Utilities.DbUpgradeTools.Data
{
	internal class DatabaseDb : DBObject
	{
		/// <summary>
		/// Kept only so GetSchemaMembers can open a second connection with the same server,
		/// database and credentials.
		/// </summary>
		private string password;
		private string username;
		private string server;
		private string database;

		public DatabaseDb(string serverName, string databaseName, string username, string password) :
			base(GetConnection(serverName, databaseName, username, password))
		{
			this.password = password;
			this.username = username;
			server = serverName;
			database = databaseName;
		}

		/// <summary>
		/// Builds a connection that is not yet open. An empty database name leaves InitialCatalog
		/// unset, so the login's default database applies. A blank or whitespace username turns on
		/// integrated security; for example, username "" gives IntegratedSecurity true.
		/// </summary>
		public static SqlConnection GetConnection(string serverName, string databaseName, string username, string password)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = serverName;
			if (!String.IsNullOrEmpty(databaseName))
				builder.InitialCatalog = databaseName;
			builder.UserID = username;
			builder.Password = password;
			builder.IntegratedSecurity = String.IsNullOrWhiteSpace(username);
			return new SqlConnection(builder.ConnectionString);
		}

		/// <summary>
		/// Runs the given text as one batch with no parameters and returns whatever
		/// DataTools.ExecuteNonQuery reports.
		/// </summary>
		internal int ExecuteScript(string sql)
		{
			Command.CommandText = sql;
			Command.Parameters.Clear();
			Command.CommandType = CommandType.Text;

			return DataTools.ExecuteNonQuery(Command);
		}

		public string GetPublicationSnapshotLocation(string publicationName)
		{
			string snapshotLocation = string.Empty;

			Command.CommandText = Sql.GetPublicationDetails;
			Command.Parameters.Clear();
			Command.CommandType = CommandType.StoredProcedure;
			// The connection is opened here because the reader needs it, and the finally block
			// closes it even when the read throws.
			ConnectionOpen();
			DataTools.AddDbParameter(Command, "@publication", DbType.String).Value = publicationName; ;
			try
			{
				using (IDataReader reader = DataTools.ExecuteReader(Command))
				{
					// Only the first row is read; with no row the method returns the empty string
					// set above.
					if (reader.Read())
					{
						snapshotLocation = DBNullUtils.ToString(reader["alt_snapshot_folder"]);
					}
				}
			}
			finally
			{
				ConnectionClose();
			}
			return snapshotLocation;
		}

		public void DropPublication(string _databaseName)
		{
			Command.CommandText = Sql.RemoveDBReplication;
			Command.Parameters.Clear();
			Command.CommandType = CommandType.StoredProcedure;

			DataTools.ExecuteNonQuery(Command);
		}

		/// <summary>
		/// Articles are appended before filters, since each sp_addmergefilter line names articles
		/// that the script must already have added.
		/// </summary>
		public string GeneratePublicationArticleScript(string publicationName)
		{

			StringBuilder articleDetails = new StringBuilder();

			GetPublicationArticles(publicationName, articleDetails);
			GetPublicationArticleFilters(publicationName, articleDetails);
			return articleDetails.ToString();

		}

		public string UpdatePublicationArticlesProcedure(string publicationName, string articleDetail)
		{
			Command.Parameters.Clear();
			Command.CommandType = CommandType.Text;

			// The script fills {0} as a format argument, so any braces inside it are not parsed as
			// placeholders. The templates' @publicationName becomes the altered procedure's
			// parameter.
			Command.CommandText = string.Format(Sql.AlterPublicationArticlesProcedure, articleDetail);
			DataTools.ExecuteNonQuery(Command);
			// Returns the exact script that was written into the procedure.
			return articleDetail;
		}

		public string UpdatePublicationArticlesProcedure(string publicationName)
		{
			// Runs two read passes, one for articles and one for filters, and then one ALTER on
			// the shared Command.
			return UpdatePublicationArticlesProcedure(publicationName, GeneratePublicationArticleScript(publicationName));
		}

		public void CreatePublication(string _databaseName, string snapshotLocation)
		{
			Command.CommandType = CommandType.StoredProcedure;
			Command.CommandText = Sql.CreatePublication;
			Command.Parameters.Clear();
			// Only the snapshot location is passed; the procedure itself decides the rest.
			DataTools.AddDbParameter(Command, "@SNAPSHOT_LOCATION", DbType.String).Value = snapshotLocation;
			DataTools.ExecuteNonQuery(Command);
		}

		public bool Backup(BackupDetail detail)
		{
			// Returns false for a null detail and for a SqlException. Any other exception
			// propagates to the caller.
			if (detail == null) { return false; }
			Command.CommandText = Sql.PerformBackup;
			Command.Parameters.Clear();
			Command.CommandType = CommandType.Text;

			// Parameters let BACKUP DATABASE take the database name, file path and backup name as
			// variables rather than spliced text.
			DataTools.AddDbParameter(Command, "@Database", DbType.String).Value = detail.DatabaseName;
			DataTools.AddDbParameter(Command, "@Location", DbType.String).Value = detail.BackupLocation;
			DataTools.AddDbParameter(Command, "@Name", DbType.String).Value = detail.BackupName;
			try
			{
				DataTools.ExecuteNonQuery(Command);
			}
			catch (SqlException)
			{
				return false;
			}
			return true;
		}

		public BackupDetail GetBackupDetails(string databaseName)
		{
			BackupDetail detail = new BackupDetail();
			detail.DatabaseName = databaseName;

			Command.CommandType = CommandType.Text;
			Command.CommandText = Sql.GetBackupDetails;
			Command.Parameters.Clear();
			DataTools.AddDbParameter(Command, "@DatabaseName", DbType.String).Value = databaseName;
			// The query sorts by backup_finish_date descending, so the first row read is the
			// newest backup of that database.
			using (IDataReader reader = DataTools.ExecuteReader(Command))
			{
				if (reader.Read())
				{
					detail.BackupName = DBNullUtils.ToString(reader["Name"]);
					detail.BackupLocation = DBNullUtils.ToString(reader["PhysicalDeviceName"]);
					detail.MediaSetId = DBNullUtils.ToInt32(reader["MediaSetId"]);
				}
				else
				{
					// With no backup history the caller gets null, not an empty detail.
					detail = null;
				}
			}
			return detail;
		}

		public bool StartSnapshotAgent(string _databaseName)
		{
			Command.CommandType = CommandType.StoredProcedure;
			Command.CommandText = Sql.StartSnapshotAgent;
			Command.Parameters.Clear();
			// The publication parameter receives the value passed as _databaseName.
			DataTools.AddDbParameter(Command, "@publication", DbType.String).Value = _databaseName;
			try
			{
				DataTools.ExecuteNonQuery(Command);
			}
			catch (SqlException)
			{
				return false;
			}
			return true;
		}

		private void GetPublicationArticles(string publicationName, StringBuilder script)
		{
			Command.CommandText = Sql.GetPublicationArticles;
			Command.Parameters.Clear();
			Command.CommandType = CommandType.StoredProcedure;
			ConnectionOpen();
			DataTools.AddDbParameter(Command, "@publication", DbType.String).Value = publicationName; ;
			try
			{
				using (IDataReader reader = DataTools.ExecuteReader(Command))
				{
					while (reader.Read())
					{
						// Each article row becomes one sp_addmergearticle line.
						script.AppendLine(GetArticle(reader));
					}
				}
			}
			finally
			{
				ConnectionClose();
			}
		}

		private void GetPublicationArticleFilters(string publicationName, StringBuilder script)
		{
			Command.CommandText = Sql.GetPublicationArticalFilters;
			Command.Parameters.Clear();
			Command.CommandType = CommandType.StoredProcedure;
			ConnectionOpen();
			DataTools.AddDbParameter(Command, "@publication", DbType.String).Value = publicationName; ;
			try
			{
				using (IDataReader reader = DataTools.ExecuteReader(Command))
				{
					while (reader.Read())
					{
						// Each filter row becomes one sp_addmergefilter line.
						script.AppendLine(GetArticleFilter(reader));
					}
				}
			}
			finally
			{
				ConnectionClose();
			}
		}

		private static string GetArticleFilter(IDataRecord reader)
		{
			string tableName = DBNullUtils.ToString(reader["base table name"]);
			string joinArticle = DBNullUtils.ToString(reader["join article name"]);
			string filterName = DBNullUtils.ToString(reader["filtername"]);
			string filterClause = DBNullUtils.ToString(reader["join_filterclause"]);
			int joinUniqueKey = DBNullUtils.ToInt32(reader["join_unique_key"]);
			int filterType = DBNullUtils.ToInt32(reader["filter_type"]);
			// Quotes are doubled because the clause lands inside an N'...' literal; for example a
			// = 'x' becomes a = ''x''.
			return string.Format(Sql.AddMergeFilterTemplate, tableName, filterName, filterClause.Replace("'", "''"), joinUniqueKey, filterType, joinArticle);
		}

		private static string GetArticle(IDataRecord reader)
		{
			string name = DBNullUtils.ToString(reader["name"]);
			string subsetFilterClause = DBNullUtils.ToString(reader["subset_filterclause"]);
			int uploadOptions = DBNullUtils.ToInt32(reader["upload_options"]);
			// The column name is read with the spelling given here.
			string idRange = GetIdRangeManagementOption(DBNullUtils.ToInt32(reader["identityrangemangementoption"]));
			int verifyResolverSignature = DBNullUtils.ToInt32(reader["verify_resolver_signature"]);
			// schema_option is cast straight to byte[] and written as a 0x binary literal for the
			// template's {1}.
			string schemaOption = BufferToHex((byte[])reader["schema_option"]);
			int processingOption = DBNullUtils.ToInt32(reader["processing_order"]);

			return string.Format(Sql.AddMergeArticleTemplate, name, schemaOption, subsetFilterClause.Replace("'", "''"), uploadOptions, idRange, verifyResolverSignature, processingOption);
		}

		private static string GetIdRangeManagementOption(int value)
		{
			// sp_helpmergearticle reports 1 for automatic and 2 for manual identity range
			// management. Every other value, including 0 from a null column, becomes none.
			return value == 1 ? "auto" :
					value == 2 ? "manual" : "none";
		}

		// Convert an unsigned byte to a signed word
		public static short UnsignedByte(byte b)
		{
			// A byte widened to short already lies in 0 to 255, so the value returns unchanged;
			// 0xFF gives 255.
			short res = (short)b;
			if (res < 0)
			{
				res = (short)(res + 256);
			}
			return res;
		}

		// Convert a Byte array to a hex string
		private static string BufferToHex(byte[] buf)
		{
			StringBuilder builder = new StringBuilder();

			for (int idx = 0; idx < buf.Length; ++idx)
			{
				// X2 pads each byte to two upper-case digits: bytes 0x0A, 0xFF give "0x0AFF", and
				// an empty array gives "0x".
				builder.Append(String.Format("{0:X2}", UnsignedByte(buf[idx])));
			}

			return string.Format("0x{0}", builder);
		}
		internal List<string> GetDatabases()
		{
			return GetSchemaMembers("Databases", "database_name");
		}

		internal List<string> GetTables()
		{
			return GetSchemaMembers("Tables", "table_name");
		}

		/// <summary>
		/// type names a SqlConnection.GetSchema collection and column is the field that is sorted
		/// and returned.
		/// </summary>
		private List<string> GetSchemaMembers(string type, string column)
		{
			List<string> items = new List<string>();
			using (SqlConnection connection = GetConnection(server, database, username, password))
			{
				try
				{
					connection.Open();
					DataTable table = connection.GetSchema(type);
					// Sorting via DefaultView and then ToTable turns the sorted view into a new
					// table, so the rows come out in name order.
					table.DefaultView.Sort = column;
					table = table.DefaultView.ToTable();
					foreach (DataRow row in table.Rows)
					{
						items.Add(row[column].ToString());
					}
				}
				finally
				{
					// The connection is closed explicitly in finally, and the using block disposes
					// it afterwards.
					if (connection.State == ConnectionState.Open) connection.Close();
				}
			}
			return items;
		}

		/// <summary>
		/// Holds procedure names, queries and format templates. In AddMergeArticleTemplate, {0} is
		/// used both as the article name and as the source table.
		/// </summary>
		private class Sql
		{
			public const string GetPublicationDetails = "sp_helpmergepublication";

			public const string RemoveDBReplication = "sp_removedbreplication";

			public const string GetPublicationArticles = "sp_helpmergearticle";

			public const string GetPublicationArticalFilters = "sp_helpmergefilter";

			public const string AddMergeArticleTemplate = @"exec sp_addmergearticle  @publication = @publicationName,  @article = N'{0}',  @source_owner = N'dbo', @source_object = N'{0}',  @type = N'table',  @description = N'',  @creation_script = N'',  @pre_creation_cmd = N'drop',  @schema_option = {1},  @identityrangemanagementoption = N'{4}',  @destination_owner = N'dbo',  @force_reinit_subscription = 1,  @column_tracking = N'true',  @subset_filterclause = N'{2}',  @vertical_partition = N'false',  @verify_resolver_signature = {5},  @allow_interactive_resolver = N'false',  @fast_multicol_updateproc = N'true',  @check_permissions = 0,  @subscriber_upload_options = {3},  @delete_tracking = N'true',  @compensate_for_errors = N'false', @stream_blob_columns = N'false', @partition_options = 0,  @processing_order={6} ";
			public const string AddMergeFilterTemplate = @"exec sp_addmergefilter  @publication = @publicationName,  @article = N'{0}',  @filtername = N'{1}',  @join_articlename = N'{5}',  @join_filterclause = N'{2}',  @join_unique_key = {3},  @filter_type = {4},  @force_invalidate_snapshot = 1,  @force_reinit_subscription = 1";

			public const string AlterPublicationArticlesProcedure = " ALTER procedure [dbo].[TK_TM_PUBLICATION_ARTICLE_CREATE] \n @publicationName nvarchar(255) \n as \n\n {0} \n return ";

			public const string CreatePublication = "TK_TM_PUBLICATION_CREATE";

			public const string StartSnapshotAgent = "sp_startpublication_snapshot";

			public const string GetBackupDetails = " SELECT \n \tbkps.name as[Name],bkps.media_set_id AS [MediaSetId], bkmf.physical_device_name AS [PhysicalDeviceName] \n FROM\n \tmsdb.dbo.backupmediafamily bkmf\n \tINNER JOIN msdb.dbo.backupset bkps on bkps.media_set_id = bkmf.media_set_id\n WHERE\n \t(bkps.database_name=@DatabaseName)\n ORDER BY\n \tbkps.backup_finish_date DESC ";
			public const string PerformBackup = @" BACKUP DATABASE @Database TO  DISK = @Location WITH NOFORMAT, NOINIT,  NAME = @Name, SKIP, NOREWIND, NOUNLOAD,  STATS = 10 ";
		}
	}
}
