/*
 * Runs the database and cache helpers end to end. It opens or creates the SQLite file named by the
 * first argument, defaulting to example.db, and ensures a camera table exists. It inserts two rows
 * through a bound parameter, renames one with Update, and prints every row and the count. Then it
 * runs a failing insert to show its result, caches the count and removes it again.
 */
namespace SelreRex
{
	namespace Example
	{
		public class Program
		{
			public static void Main(string[] args)
			{
				string file = args.Length > 0 ? args[0] : "example.db";
				SelreRex.Database_Connect.SQLiteDatabase db = new SelreRex.Database_Connect.SQLiteDatabase(file);
				// "if not exists" lets a second run reuse the file, but the inserts below are
				// unconditional, so every run adds two more rows: the count reads 2, then 4, then
				// 6.
				db.ExecuteNonQuery("create table if not exists camera (id integer primary key, name text)");
				foreach (string name in new string[] { "gate", "hall" })
				{
					// A new list is built for each name, so each insert binds only its own @name.
					System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> values = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
					values.Add(new System.Data.SQLite.SQLiteParameter("@name", name));
					db.ExecuteNonQuery("insert into camera (name) values (@name)", values);
				}
				System.Collections.Generic.Dictionary<string, string> data = new System.Collections.Generic.Dictionary<string, string>();
				data.Add("name", "yard");
				// The where clause is raw SQL text; only rows named hall change, so a first run
				// prints "1 gate" and "2 yard".
				db.Update("camera", data, "name = 'hall'");
				foreach (System.Data.DataRow row in db.GetDataTable("select id, name from camera order by id").Rows)
				{
					System.Console.WriteLine("{0} {1}", row["id"], row["name"]);
				}
				string count = db.ExecuteScalar("select count(*) from camera");
				System.Console.WriteLine("count: {0}", count);
				// Table missing does not exist; the tests expect this overload to return False and
				// append the SQLite message to log/error.log.
				System.Console.WriteLine("bad statement: {0} (see log/error.log)", db.ExecuteNonQuery("insert into missing values (1)"));
				// In the tests, a timeout of 1 has expired after a two-second sleep, so 60 keeps
				// the value for the rest of this run.
				SelreRex.Cache.CacheHelper.SetCache("count", count, 60);
				System.Console.WriteLine("cached count: {0}", SelreRex.Cache.CacheHelper.GetCache("count"));
				// Given a key, RemoveAllCache drops only that key, which the next line confirms by
				// reading null.
				SelreRex.Cache.CacheHelper.RemoveAllCache("count");
				System.Console.WriteLine("after remove: {0}", SelreRex.Cache.CacheHelper.GetCache("count") == null ? "gone" : "still there");
			}
		}
	}
}
