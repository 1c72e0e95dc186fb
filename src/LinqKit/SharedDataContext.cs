using System.Data;
using System.Data.Common;

namespace TELTATRO.LinqKit
{
	/// <summary>
	/// A LINQ to SQL data context that several wrappers may hold, counted in RefCount.
	/// </summary>
	public class SharedDataContext : System.Data.Linq.DataContext
	{
		private readonly DbConnection mConnection;

		/// <summary>
		/// The key its wrappers file it under: the connection string.
		/// </summary>
		public string Key
		{
			get { return mConnection.ConnectionString; }
		}

		public int RefCount
		{
			get; set;
		}

		/// <summary>
		/// True once the connection it was built on is no longer open.
		/// </summary>
		public bool IsStale
		{
			get { return mConnection.State != ConnectionState.Open; }
		}

		public SharedDataContext(DbConnection connection) : base(connection)
		{
			mConnection = connection;
		}
	}
}
