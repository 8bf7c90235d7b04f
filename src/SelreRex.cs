/*
 * Wraps SQLite access, where query methods return DataTables, non-queries run inside a
 * transaction, and scalar reads return strings; Update builds a parameterized UPDATE and sends it
 * through the parameter-taking ExecuteNonQuery. The GetDataTable overloads open a new connection
 * from the stored connection string on each call. GetDataTableTWO,
 * GetDataTableFromExistConnection, ExecuteNonQuery and ExecuteScalar open the one shared
 * connection and close it in finally. Alongside sit a static holder for a camera list and a start
 * flag, and a wrapper over the ASP.NET HttpRuntime cache.
 */
#pragma warning disable 1591
namespace SelreRex
{
	namespace Database_Connect
	{
		public sealed class SQLiteDatabase
		{
			/// <summary>
			/// Shared connection reused across calls; each method that uses it opens it at the
			/// start and closes it in a finally block.
			/// </summary>
			private System.Data.SQLite.SQLiteConnection cnn;
			/// <summary>
			/// Connection string kept so the GetDataTable overloads can build a separate connection
			/// per call.
			/// </summary>
			private string dbConnection = "";

			public SQLiteDatabase(string inputFile)
			{
				// For example, "app.db" becomes "Data Source=app.db;Version=3;".
				dbConnection = string.Format("Data Source={0};Version=3;", inputFile);
				cnn = new System.Data.SQLite.SQLiteConnection(dbConnection);
			}
			public SQLiteDatabase(System.Collections.Generic.Dictionary<string, string> connectionOpts)
			{
				string str = "";
				foreach (System.Collections.Generic.KeyValuePair<string, string> row in connectionOpts)
				{
					// For example, {"Data Source":"a.db","Version":"3"} builds "Data Source=a.db;
					// Version=3; ", which ends as "Data Source=a.db; Version=3;".
					str += string.Format("{0}={1}; ", row.Key, row.Value);
				}
				// Each pair adds "key=value; ". The length is taken before Trim, so Substring keeps
				// the whole trimmed string, trailing ";" included; an empty dictionary makes it throw.
				str = str.Trim().Substring(0, str.Length - 1);
				dbConnection = str;
				cnn = new System.Data.SQLite.SQLiteConnection(dbConnection);
			}
			public System.Data.DataTable GetDataTable(string sql)
			{
				System.Data.DataTable dt = new System.Data.DataTable();
				// Uses its own connection, so this overload never touches cnn.
				System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(dbConnection);
				try
				{
					connection.Open();
					System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(connection);
					command.CommandText = sql;
					System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
					dt.Load(reader);
					reader.Close();
					connection.Close();
				}
				catch (System.Exception e)
				{
					// Callers get a plain Exception that carries only the original message.
					throw new System.Exception(e.Message);
				}
				finally
				{
					connection.Close();
				}
				return dt;
			}
			public System.Data.DataTable GetDataTable(string sql, System.Collections.Generic.IList<System.Data.SQLite.SQLiteParameter> cmdparams)
			{
				System.Data.DataTable dt = new System.Data.DataTable();
				System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(dbConnection);
				try
				{
					connection.Open();
					System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(connection);
					command.CommandText = sql;
					// Enumerable.ToArray throws on a null list, and that error is rewrapped by the
					// catch below.
					command.Parameters.AddRange(System.Linq.Enumerable.ToArray(cmdparams));
					// Timeout is in seconds.
					command.CommandTimeout = 180;
					System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
					dt.Load(reader);
					reader.Close();
					connection.Close();
				}
				catch (System.Exception e)
				{
					throw new System.Exception(e.Message);
				}
				finally
				{
					connection.Close();
				}
				return dt;
			}
			public System.Data.DataTable GetDataTableTWO(string sql, System.Collections.Generic.IList<System.Data.SQLite.SQLiteParameter> cmdparams)
			{
				System.Data.DataTable dt = new System.Data.DataTable();
				try
				{
					// Uses the shared cnn, unlike the GetDataTable overloads.
					cnn.Open();
					System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(cnn);
					command.CommandText = sql;
					command.Parameters.AddRange(System.Linq.Enumerable.ToArray(cmdparams));
					command.CommandTimeout = 180;
					System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
					dt.Load(reader);
					reader.Close();
					cnn.Close();
				}
				catch (System.Exception e)
				{
					throw new System.Exception(e.Message);
				}
				finally
				{
					cnn.Close();
				}
				return dt;
			}
			public System.Data.DataTable GetDataTableFromExistConnection(string sql)
			{
				System.Data.DataTable dt = new System.Data.DataTable();
				try
				{
					cnn.Open();
					System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(cnn);
					command.CommandText = sql;
					System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
					dt.Load(reader);
					reader.Close();
					cnn.Close();
				}
				catch (System.Exception e)
				{
					throw new System.Exception(e.Message);
				}
				finally
				{
					cnn.Close();
				}
				return dt;
			}
			public bool ExecuteNonQuery(string sql)
			{
				bool successState = false;
				// Opened outside the try, so an open failure propagates unlogged.
				cnn.Open();
				using (System.Data.SQLite.SQLiteTransaction transaction = cnn.BeginTransaction())
				{
					System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(sql, cnn);
					try
					{
						command.CommandTimeout = 180;
						command.ExecuteNonQuery();
						transaction.Commit();
						successState = true;
						cnn.Close();
					}
					catch (System.Exception e)
					{
						// The error is logged and rolled back, and the method returns false
						// instead of throwing.
						SelreRex.Log.LogHelper.Error(e.Message);
						transaction.Rollback();
					}
					finally
					{
						command.Dispose();
						cnn.Close();
					}
				}
				return successState;
			}
			public bool ExecuteNonQuery(string sql, System.Collections.Generic.IList<System.Data.SQLite.SQLiteParameter> cmdparams)
			{
				bool successState = false;
				cnn.Open();
				using (System.Data.SQLite.SQLiteTransaction transaction = cnn.BeginTransaction())
				{
					System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(sql, cnn, transaction);
					try
					{
						command.Parameters.AddRange(System.Linq.Enumerable.ToArray(cmdparams));
						command.CommandTimeout = 180;
						command.ExecuteNonQuery();
						transaction.Commit();
						successState = true;
						cnn.Close();
					}
					catch (System.Exception e)
					{
						transaction.Rollback();
						// Rethrows after rollback, which is how Update detects failure; true is
						// returned only after Commit.
						throw e;
					}
					finally
					{
						command.Dispose();
						cnn.Close();
					}
				}
				return successState;
			}
			public string ExecuteScalar(string sql)
			{
				cnn.Open();
				object value;
				try
				{
					System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(cnn);
					command.CommandText = sql;
					value = command.ExecuteScalar();
				}
				finally
				{
					cnn.Close();
				}
				// Null means no row came back. A DBNull result also yields "" through ToString.
				if (value != null)
				{
					return value.ToString();
				}
				return "";
			}
			/// <summary>
			/// Only values become parameters; tableName, keys and where are inserted into the SQL
			/// text as given.
			/// </summary>
			public bool Update(string tableName, System.Collections.Generic.Dictionary<string, string> data, string where)
			{
				string vals = "";
				bool returnCode = true;
				System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter> parameters = new System.Collections.Generic.List<System.Data.SQLite.SQLiteParameter>();
				// With empty data, vals stays "" and nothing follows "set" in the statement.
				if (data.Count >= 1)
				{
					int index = 0;
					foreach (System.Collections.Generic.KeyValuePair<string, string> val in data)
					{
						string paramName = "@p" + index;
						// For example, {"name":"a","age":"3"} builds " name = @p0, age = @p1,",
						// and the trailing comma is cut next.
						vals += string.Format(" {0} = {1},", val.Key, paramName);
						parameters.Add(new System.Data.SQLite.SQLiteParameter(paramName, val.Value));
						index++;
					}
					vals = vals.Substring(0, vals.Length - 1);
				}
				try
				{
					ExecuteNonQuery(string.Format("update {0} set {1} where {2};", tableName, vals, where), parameters);
				}
				catch
				{
					// Any exception from the parameterized ExecuteNonQuery turns into false.
					returnCode = false;
				}
				return returnCode;
			}
		}
	}

	namespace Core
	{
		public class SystemConstant
		{
			/// <summary>
			/// Process-wide static state; listCameras stays null until something assigns it.
			/// </summary>
			public static System.Collections.Generic.List<string> listCameras;
			public static bool Start;
		}
	}

	namespace Cache
	{
		public class CacheHelper
		{
			public static object GetCache(string cacheKey)
			{
				return System.Web.HttpRuntime.Cache.Get(cacheKey);
			}
			public static void SetCache(string cacheKey, object objObject, int timeout)
			{
				try
				{
					// Null values are skipped, because Cache.Insert rejects null.
					if (objObject == null) return;
					// Absolute expiry timeout seconds from now, so 60 expires a minute after
					// insert; TimeSpan.Zero disables sliding expiry.
					System.Web.HttpRuntime.Cache.Insert(cacheKey, objObject, null, System.DateTime.Now.AddSeconds(timeout), System.TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
				}
				catch (System.Exception)
				{
					SelreRex.Log.LogHelper.Error(cacheKey + ":设置本地缓存失败");
				}
			}
			/// <summary>
			/// Despite the name, only the entry under cacheKey is removed; a missing key does
			/// nothing.
			/// </summary>
			public static void RemoveAllCache(string cacheKey)
			{
				System.Web.HttpRuntime.Cache.Remove(cacheKey);
			}
			public static void RemoveAllCache()
			{
				System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
				System.Collections.IDictionaryEnumerator cacheEnum = cache.GetEnumerator();
				// Walks the cache's enumerator and removes each key it yields.
				while (cacheEnum.MoveNext())
				{
					cache.Remove(cacheEnum.Key.ToString());
				}
			}
		}
	}
}
