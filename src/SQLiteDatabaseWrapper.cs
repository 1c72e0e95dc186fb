/*
 * Adapts the generic database wrapper to SQLite: it builds file connections in write-ahead-log
 * journal mode with normal synchronization, creates SQLite data adapters, and reads the
 * connection's last inserted row id as the identity value. It also works out a next identity by
 * querying a column's maximum, with the query serialized by locking the connection.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;

using TELTATRO.CoreKit;
using TELTATRO.SqlKit;

namespace TELTATRO.SQLiteKit
{
	public class SQLiteDatabaseWrapper : DatabaseWrapper
	{
		private SQLiteConnection SQLiteConnection
		{
			get 
			{ 
				return Connection as SQLiteConnection;
			}
		}
		
		public long LastInsertRowID
		{
			get
			{
				// Returns -1 when there is no connection or the connection is not a
				// SQLiteConnection.
				if(SQLiteConnection == null)
				{
					return -1;
				}
				return SQLiteConnection.LastInsertRowId;
			}
		}
		
		public SQLiteDatabaseWrapper(IUrl url) : base(url)
		{
			CommandTimeout = 0;
		}
		
		public override DbDataAdapter CreateAdapter()
		{
			return CreateAdapter(null);
		}
		
		public override DbDataAdapter CreateAdapter(DbCommand cmd)
		{
			if(cmd == null)
			{
				return new SQLiteDataAdapter();
			}
			return new SQLiteDataAdapter((SQLiteCommand)cmd);
		}
		
		public override DbConnection CreateConnection()
		{
			var builder = new SQLiteConnectionStringBuilder
			{
				DataSource = SourceUrl.ToFileSystemPath(),
				JournalMode = SQLiteJournalModeEnum.Wal,
				SyncMode = SynchronizationModes.Normal
			};
			
			if(SourceUrl.IsNetworkPath)
			{
				return new SQLiteConnection(builder.ToString(), true);
			}
			
			return new SQLiteConnection(builder.ToString());
		}
		
		public override string ToString()
		{
			return string.Format("{0}", SourceUrl.ToUIString());
		}
	
		protected override int GetLastIdentity()
		{
			return (int)LastInsertRowID;
		}
    	
		public int GetLastIdentity(DbConnection conn)
		{
        	return (int)(conn as SQLiteConnection).LastInsertRowId;
		}

		/// <summary>
		/// Returns one above the column's current maximum, or defVal when MAX gives NULL because
		/// the table has no non-null values; for example, a maximum of 7 gives 8.
		/// </summary>
		protected int GetNextIdentity(string table, string col, int defVal)
		{
			int val = -1;	
			lock(Connection)
			{
				using(var cmd = CreateCommand(string.Format("SELECT MAX({0}) FROM {1}", QuoteIdentifier(col), QuoteIdentifier(table)), Connection))
				{
					var obj = cmd.ExecuteScalar();
					val =  (obj == DBNull.Value) ? defVal : Convert.ToInt32(obj) + 1;
				}
			}
			return val;
		}

		/// <summary>
		/// Wraps the name in double quotes and doubles any embedded ones, so a"b becomes "a""b";
		/// null becomes an empty quoted name.
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}
	}
}
