using System.Data;
using System.Data.Common;

using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit
{
	/// <summary>
	/// A database reached through a URL: its connection, its commands and one open transaction.
	/// </summary>
	public abstract class DatabaseWrapper
	{
		protected DbConnection mConnection;

		public IUrl SourceUrl
		{
			get; private set;
		}

		public int CommandTimeout
		{
			get; set;
		}

		public DbConnection Connection
		{
			get { return mConnection; }
		}

		public bool IsOpen
		{
			get { return mConnection != null && mConnection.State == ConnectionState.Open; }
		}

		public DbTransaction Transaction
		{
			get; private set;
		}

		protected DatabaseWrapper(IUrl url)
		{
			SourceUrl = url;
		}

		public abstract DbConnection CreateConnection();

		public abstract DbDataAdapter CreateAdapter();

		public abstract DbDataAdapter CreateAdapter(DbCommand cmd);

		protected abstract int GetLastIdentity();

		public virtual void Connect()
		{
			if(mConnection == null)
			{
				mConnection = CreateConnection();
			}
			if(mConnection.State == ConnectionState.Closed)
			{
				mConnection.Open();
			}
		}

		public virtual void Close()
		{
			if(mConnection != null)
			{
				mConnection.Close();
			}
		}

		/// <summary>
		/// The open transaction is applied when it is on conn.
		/// </summary>
		public DbCommand CreateCommand(string sql, DbConnection conn)
		{
			var cmd = conn.CreateCommand();
			cmd.CommandText = sql;
			cmd.CommandTimeout = CommandTimeout;
			if(Transaction != null && Transaction.Connection == conn)
			{
				cmd.Transaction = Transaction;
			}
			return cmd;
		}

		/// <summary>
		/// Transactions do not nest: while one is open, null is returned.
		/// </summary>
		public virtual DbTransaction BeginTransaction()
		{
			if(Transaction != null)
			{
				return null;
			}
			Transaction = Connection.BeginTransaction();
			return Transaction;
		}

		public virtual void CommitTransaction()
		{
			Transaction.Commit();
			Transaction = null;
		}

		public virtual void RollBackTransaction()
		{
			Transaction.Rollback();
			Transaction = null;
		}
	}
}
