/*
 * Tests the SQLite wrappers, each on its own temporary database file from TestUrl. Wrapper
 * connects and creates table T in its constructor and opens protected members to the tests. Row
 * maps T so that Count reads through the LINQ data context.
 */
using System;
using System.Data;
using System.Data.Linq.Mapping;
using System.IO;
using System.Linq;

using TELTATRO.CoreKit;
using TELTATRO.LinqKit;
using Xunit;

namespace TELTATRO.SQLiteKit.Tests
{
	class TestUrl : IUrl
	{
		/// <summary>
		/// The GUID gives each TestUrl a new file, so tests share a database only when they reuse
		/// one TestUrl instance.
		/// </summary>
		private readonly string mPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

		public bool IsNetworkPath
		{
			get; set;
		}

		public string ToFileSystemPath()
		{
			return mPath;
		}

		public string ToUIString()
		{
			return "db:" + mPath;
		}
	}

	[Table(Name = "T")]
	class Row
	{
		[Column(IsPrimaryKey = true)]
		public long Id;
	}

	/// <summary>
	/// A connected wrapper on a table T, opening the protected members to the tests.
	/// </summary>
	class Wrapper : LinqSQLiteDatabaseWrapper
	{
		public Wrapper(IUrl url, bool share = false) : base(url)
		{
			ShareDataContexts = share;
			// Connect comes before Exec, because Exec builds its command on Connection.
			Connect();
			Exec("CREATE TABLE IF NOT EXISTS T (Id INTEGER PRIMARY KEY)");
		}

		public object Exec(string sql)
		{
			using(var cmd = CreateCommand(sql, Connection))
			{
				return cmd.ExecuteScalar();
			}
		}

		public int Count()
		{
			return DataContext.GetTable<Row>().Count();
		}

		public int Last()
		{
			return GetLastIdentity();
		}

		public int Next(string table)
		{
			// The tests expect 7 for an empty table and the largest Id plus one otherwise: after
			// inserting 41 the result is 42.
			return GetNextIdentity(table, "Id", 7);
		}
	}

	public class WrapperTests
	{
		[Fact]
		public void ConnectsInWalModeAndCloses()
		{
			var url = new TestUrl();
			var db = new Wrapper(url);
			Assert.Equal("wal", db.Exec("PRAGMA journal_mode"));
			Assert.Equal(url.ToUIString(), db.ToString());
			db.Close();
			Assert.False(db.IsOpen);
			// A URL marked as a network path must still give an open connection.
			Assert.True(new Wrapper(new TestUrl { IsNetworkPath = true }).IsOpen);
		}

		[Fact]
		public void RunsCommandsAndFillsTables()
		{
			var db = new Wrapper(new TestUrl());
			db.Exec("INSERT INTO T VALUES (5)");
			var table = new DataTable();
			db.CreateAdapter(db.CreateCommand("SELECT Id FROM T", db.Connection)).Fill(table);
			Assert.Equal(5L, table.Rows[0][0]);
		}

		[Fact]
		public void ReportsRowIdentities()
		{
			// A wrapper that never connected reports -1.
			Assert.Equal(-1, new SQLiteDatabaseWrapper(new TestUrl()).LastInsertRowID);
			var db = new Wrapper(new TestUrl());
			db.Exec("INSERT INTO T VALUES (9)");
			Assert.Equal(9, db.LastInsertRowID);
			Assert.Equal(9, db.Last());
			// All three routes are expected to report 9, the Id inserted explicitly.
			Assert.Equal(9, db.GetLastIdentity(db.Connection));
		}

		[Fact]
		public void ReadsNextIdentity()
		{
			var db = new Wrapper(new TestUrl());
			Assert.Equal(7, db.Next("T"));
			db.Exec("INSERT INTO T VALUES (41)");
			Assert.Equal(42, db.Next("T"));
			// The doubled quote makes the table name a"b, so the 7 asserted next shows that a name
			// with a quote is handled.
			db.Exec("CREATE TABLE \"a\"\"b\" (Id INTEGER)");
			Assert.Equal(7, db.Next("a\"b"));
		}

		[Fact]
		public void RollsBackAndCommitsWithTheDataContext()
		{
			var db = new Wrapper(new TestUrl());
			db.BeginTransaction();
			// A second BeginTransaction returns null and leaves the first one open.
			Assert.Null(db.BeginTransaction());
			Assert.Same(db.Transaction, db.CreateCommand("", db.Connection).Transaction);
			db.Exec("INSERT INTO T VALUES (1)");
			// The data context sees the uncommitted row, then loses it on rollback.
			Assert.Equal(1, db.Count());
			db.RollBackTransaction();
			Assert.Equal(0, db.Count());
			db.BeginTransaction();
			db.Exec("INSERT INTO T VALUES (1)");
			db.CommitTransaction();
			Assert.Null(db.DataContext.Transaction);
			Assert.Equal(1, db.Count());
		}

		[Fact]
		public void RenewsAndSetsTheDataContext()
		{
			var db = new Wrapper(new TestUrl());
			var old = db.DataContext;
			db.RenewDataContext();
			Assert.NotSame(old, db.DataContext);
			Assert.Equal(0, db.Count());
			var dc = new SharedDataContext(db.Connection);
			db.SetDataContext(dc);
			Assert.Same(dc, db.DataContext);
			var shared = new Wrapper(new TestUrl(), true);
			// Once contexts are shared, renewing or replacing one throws.
			Assert.Throws<InvalidOperationException>(() => shared.RenewDataContext());
			Assert.Throws<InvalidOperationException>(() => shared.SetDataContext(dc));
		}

		[Fact]
		public void SharesOneDataContextPerDatabase()
		{
			var url = new TestUrl();
			var a = new Wrapper(url, true);
			var b = new Wrapper(url, true);
			var dc = b.DataContext;
			Assert.Same(a.DataContext, dc);
			// Two wrappers on one URL hold the same context, counted twice; closing a leaves b
			// working and clears a's reference.
			Assert.Equal(2, dc.RefCount);
			a.Close();
			Assert.Equal(0, b.Count());
			Assert.Null(a.DataContext);
			a.Connect();
			Assert.True(a.IsOpen);
			Assert.NotSame(a.DataContext, new Wrapper(new TestUrl(), true).DataContext);
			a.Close();
			b.Close();
			// After every holder has closed, a new wrapper gets a fresh context rather than dc.
			Assert.NotSame(dc, new Wrapper(url, true).DataContext);
		}

		[Fact]
		public void LocalizedStringsFallBackToTheGivenString()
		{
			// For id 1, each lookup is expected to fall back to "x", including the language-list
			// form.
			Assert.Equal("x", LocalizedStrings.Get(1, "x"));
			Assert.Equal("x", LocalizedStrings.Get(new StringList { "de", "en" }, 1, "x"));
			Assert.Equal("x", LocalizedStrings.GetSL(1, "x"));
		}
	}
}
