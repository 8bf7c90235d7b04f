/*
 * Exercises SQLiteDatabase against a fresh temporary database per test. xUnit creates the class
 * anew for each test, so each test gets its own GUID-named file whose table t holds rows (1,a),
 * (2,b), (3,c). The tests fix the error contract: ExecuteNonQuery without parameters returns false
 * and logs. Its parameter overload, GetDataTable, GetDataTableTWO, GetDataTableFromExistConnection
 * and ExecuteScalar throw instead. Parallel runs are turned off for the whole assembly, since both
 * test classes write the same log/error.log and use the static cache.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
namespace SelreRex
{
	namespace Tests
	{
		public class SQLiteDatabaseTests
		{
			/// <summary>
			/// The "N" format gives 32 hex digits without hyphens, so no two instances share a
			/// file.
			/// </summary>
			private readonly string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".db");
			private readonly SelreRex.Database_Connect.SQLiteDatabase db;

			public SQLiteDatabaseTests()
			{
				db = new SelreRex.Database_Connect.SQLiteDatabase(file);
				// One call runs two statements, creating t and inserting three rows; later tests
				// rely on that count of 3.
				Xunit.Assert.True(db.ExecuteNonQuery("create table t (id integer, name text); insert into t values (1, 'a'), (2, 'b'), (3, 'c');"));
			}

			private static System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> Param(string name, object value)
			{
				return new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> { new System.Data.SQLite.SQLiteParameter(name, value) };
			}

			private static string Names(System.Data.DataTable dt)
			{
				// Joins the name column in row order, e.g. "a,b,c".
				return string.Join(",", System.Linq.Enumerable.Select(System.Linq.Enumerable.Cast<System.Data.DataRow>(dt.Rows), r => r["name"].ToString()));
			}

			public static string ErrorLog()
			{
				string path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "log", "error.log");
				// Returns "" when no error has been logged yet, so before/after comparisons work
				// on a first run.
				return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8) : "";
			}

			[Xunit.Fact]
			public void FileAndOptionsConstructorsOpenTheSameDatabase()
			{
				// The same file is opened through connection-string keys; reading a,b,c shows that
				// the rows the constructor inserted are visible.
				System.Collections.Generic.Dictionary<string, string> opts = new System.Collections.Generic.Dictionary<string, string> { { "Data Source", file }, { "Version", "3" } };
				SelreRex.Database_Connect.SQLiteDatabase other = new SelreRex.Database_Connect.SQLiteDatabase(opts);
				Xunit.Assert.Equal("a,b,c", Names(other.GetDataTable("select name from t order by id")));
			}

			[Xunit.Fact]
			public void ExecuteNonQueryRunsAndBinds()
			{
				Xunit.Assert.True(db.ExecuteNonQuery("insert into t values (4, 'd')"));
				Xunit.Assert.True(db.ExecuteNonQuery("insert into t values (5, @name)", Param("@name", "e")));
				Xunit.Assert.Equal("d,e", Names(db.GetDataTable("select name from t where id > 3 order by id")));
			}

			[Xunit.Fact]
			public void ExecuteNonQueryOnMissingTableReturnsFalseAndLogs()
			{
				// A unique table name makes Contains match this test's log line rather than an
				// earlier entry.
				string table = "missing_" + System.Guid.NewGuid().ToString("N");
				Xunit.Assert.False(db.ExecuteNonQuery("insert into " + table + " values (1)"));
				Xunit.Assert.Contains("no such table: " + table, ErrorLog());
			}

			[Xunit.Fact]
			public void ExecuteNonQueryWithParamsThrowsAndClosesConnection()
			{
				// ThrowsAny accepts any exception type; the later count of 3 shows that no row was
				// added and that the object still works.
				Xunit.Assert.ThrowsAny<System.Exception>(() => db.ExecuteNonQuery("insert into missing values (@v)", Param("@v", 1)));
				Xunit.Assert.Equal("3", db.ExecuteScalar("select count(*) from t"));
			}

			[Xunit.Fact]
			public void GetDataTableOnMissingTableThrowsWithSqliteMessage()
			{
				// Throws requires exactly System.Exception, not a subclass, carrying the SQLite
				// message.
				System.Exception e = Xunit.Assert.Throws<System.Exception>(() => db.GetDataTable("select * from missing"));
				Xunit.Assert.Contains("no such table: missing", e.Message);
			}

			[Xunit.Fact]
			public void FourReadsReturnTheRows()
			{
				Xunit.Assert.Equal("a,b,c", Names(db.GetDataTable("select name from t order by id")));
				Xunit.Assert.Equal("b,c", Names(db.GetDataTable("select name from t where id >= @id order by id", Param("@id", 2))));
				Xunit.Assert.Equal("a,b", Names(db.GetDataTableTWO("select name from t where id <= @id order by id", Param("@id", 2))));
				// Descending order gives c,b,a, which no other read here returns.
				Xunit.Assert.Equal("c,b,a", Names(db.GetDataTableFromExistConnection("select name from t order by id desc")));
			}

			[Xunit.Fact]
			public void SharedConnectionWorksAgainAfterAFailedQuery()
			{
				// Each failure is followed by a successful call to show the shared connection is
				// still usable.
				Xunit.Assert.Throws<System.Exception>(() => db.GetDataTableTWO("select * from missing where id = @id", Param("@id", 1)));
				Xunit.Assert.Equal("a", Names(db.GetDataTableFromExistConnection("select name from t where id = 1")));
				Xunit.Assert.Throws<System.Exception>(() => db.GetDataTableFromExistConnection("select * from missing"));
				Xunit.Assert.Equal("3", db.ExecuteScalar("select count(*) from t"));
				Xunit.Assert.ThrowsAny<System.Exception>(() => db.ExecuteScalar("select * from missing"));
				Xunit.Assert.Equal("3", db.ExecuteScalar("select count(*) from t"));
			}

			[Xunit.Fact]
			public void ExecuteScalarGivesStringOrEmpty()
			{
				Xunit.Assert.Equal("b", db.ExecuteScalar("select name from t where id = 2"));
				// A query with no row yields "" rather than null.
				Xunit.Assert.Equal("", db.ExecuteScalar("select name from t where id = 9"));
			}

			[Xunit.Fact]
			public void UpdateChangesPickedRowsAndBindsValues()
			{
				// The apostrophe would break a statement if the value were pasted into the SQL, so
				// success shows it is passed separately.
				System.Collections.Generic.Dictionary<string, string> data = new System.Collections.Generic.Dictionary<string, string> { { "name", "it's" } };
				Xunit.Assert.True(db.Update("t", data, "id = 2"));
				Xunit.Assert.Equal("a,it's,c", Names(db.GetDataTable("select name from t order by id")));
			}

			[Xunit.Fact]
			public void UpdateWithUnknownColumnOrEmptyMapIsFalse()
			{
				Xunit.Assert.False(db.Update("t", new System.Collections.Generic.Dictionary<string, string> { { "nope", "x" } }, "id = 1"));
				// An empty map returns false as well, rather than running an update with no
				// columns.
				Xunit.Assert.False(db.Update("t", new System.Collections.Generic.Dictionary<string, string>(), "id = 1"));
			}
		}
	}
}
