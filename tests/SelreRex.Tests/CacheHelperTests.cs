/*
 * Checks the static, process-wide CacheHelper. A value can be stored and read, and a later null
 * value leaves the earlier entry in place. Entries expire after their timeout, and a null key
 * appends a line to the shared error log. RemoveAllCache drops one key when given it and every key
 * when called without one.
 */
namespace SelreRex
{
	namespace Tests
	{
		public class CacheHelperTests
		{
			[Xunit.Fact]
			public void SetThenGetAndNullLeavesEarlierValue()
			{
				SelreRex.Cache.CacheHelper.SetCache("k", "v", 60);
				Xunit.Assert.Equal("v", SelreRex.Cache.CacheHelper.GetCache("k"));
				// Storing null does not overwrite or remove the entry, so "v" is still read back.
				SelreRex.Cache.CacheHelper.SetCache("k", null, 60);
				Xunit.Assert.Equal("v", SelreRex.Cache.CacheHelper.GetCache("k"));
			}

			[Xunit.Fact]
			public void ValueExpiresAfterTimeout()
			{
				SelreRex.Cache.CacheHelper.SetCache("short", "v", 1);
				// Sleeping 2000 ms outlasts the 1-unit timeout, so the entry is gone.
				System.Threading.Thread.Sleep(2000);
				Xunit.Assert.Null(SelreRex.Cache.CacheHelper.GetCache("short"));
			}

			[Xunit.Fact]
			public void SetCacheFailureIsLogged()
			{
				string before = SelreRex.Tests.SQLiteDatabaseTests.ErrorLog();
				SelreRex.Cache.CacheHelper.SetCache(null, "v", 60);
				string after = SelreRex.Tests.SQLiteDatabaseTests.ErrorLog();
				// Growth of the log proves a line was written; ErrorLog returns "" before the
				// first write, so this holds on a fresh run too.
				Xunit.Assert.True(after.Length > before.Length);
				// The timestamp prefix varies, so only the tail is matched, and EndsWith proves
				// this call's line was appended last.
				Xunit.Assert.EndsWith(" ERROR :设置本地缓存失败" + System.Environment.NewLine, after);
			}

			[Xunit.Fact]
			public void RemoveOneKeyThenAll()
			{
				SelreRex.Cache.CacheHelper.SetCache("a", 1, 60);
				SelreRex.Cache.CacheHelper.SetCache("b", 2, 60);
				SelreRex.Cache.CacheHelper.SetCache("c", 3, 60);
				SelreRex.Cache.CacheHelper.RemoveAllCache("a");
				Xunit.Assert.Null(SelreRex.Cache.CacheHelper.GetCache("a"));
				Xunit.Assert.Equal(2, SelreRex.Cache.CacheHelper.GetCache("b"));
				// With no argument every key is cleared, including b, which survived the
				// single-key removal.
				SelreRex.Cache.CacheHelper.RemoveAllCache();
				Xunit.Assert.Null(SelreRex.Cache.CacheHelper.GetCache("b"));
				Xunit.Assert.Null(SelreRex.Cache.CacheHelper.GetCache("c"));
			}
		}
	}
}
