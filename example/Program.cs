/*
 * Opens or creates the SQLite database file named by the first argument and makes sure an Item
 * table exists. It then inserts two rows in one transaction, lists every row through the LINQ data
 * context ordered by Id, and prints the last insert row id. FileUrl passes the path to the
 * wrapper, and Item maps the table for GetTable<Item>.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.SQLite;
using System.Linq;

using TELTATRO.CoreKit;

namespace TELTATRO.SQLiteKit.Example
{
	/// <summary>
	/// A database file given by its path.
	/// </summary>
	class FileUrl : IUrl
	{
		private readonly string mPath;

		public bool IsNetworkPath
		{
			get { return false; }
		}

		public FileUrl(string path)
		{
			mPath = path;
		}

		public string ToFileSystemPath()
		{
			return mPath;
		}

		public string ToUIString()
		{
			return "file://" + mPath;
		}
	}

	[Table(Name = "Item")]
	class Item
	{
		[Column(IsPrimaryKey = true)]
		public long Id;

		[Column]
		public string Name;
	}

	class Program
	{
		static int Main(string[] args)
		{
			// A missing or empty path prints the usage and exits with code 1 before any file is
			// touched.
			if(args.Length == 0 || args[0] == "")
			{
				Console.WriteLine("Usage: Example.exe DATABASE-FILE");
				return 1;
			}
			var db = new LinqSQLiteDatabaseWrapper(new FileUrl(args[0]));
			// Connect must run first, because every command below is built on db.Connection.
			db.Connect();
			Console.WriteLine("Connected to " + db);
			using(var cmd = db.CreateCommand("CREATE TABLE IF NOT EXISTS Item (Id INTEGER PRIMARY KEY, Name TEXT)", db.Connection))
			{
				cmd.ExecuteNonQuery();
			}
			// CreateCommand attaches this open transaction to commands on the same connection, so
			// both inserts commit or fail together.
			db.BeginTransaction();
			foreach(var name in new[] { "apple", "pear" })
			{
				using(var cmd = db.CreateCommand("INSERT INTO Item (Name) VALUES (@name)", db.Connection))
				{
					// Id is an INTEGER PRIMARY KEY, so SQLite assigns it: in a new file apple gets
					// 1 and pear gets 2.
					cmd.Parameters.Add(new SQLiteParameter("@name", name));
					cmd.ExecuteNonQuery();
				}
			}
			db.CommitTransaction();
			foreach(var item in db.DataContext.GetTable<Item>().OrderBy(i => i.Id))
			{
				Console.WriteLine(item.Id + " " + item.Name);
			}
			Console.WriteLine("LastInsertRowID: " + db.LastInsertRowID);
			db.Close();
			return 0;
		}
	}
}
