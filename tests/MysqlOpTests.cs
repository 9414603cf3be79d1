/*
 * Checks MysqlOp against the SZ database. QueryDb and ExecuteDb each connect for one call, and a
 * failed query gives an empty table and fills errMessage. The Only calls share the connection
 * opened by DbConnect, and an unknown factory code answers empty.
 */
using GalriDex;
using Xunit;

namespace GalriDex.Tests
{
    public class MysqlOpTests
    {
        [Fact]
        public void QueryAndExecutePerCall()
        {
            MysqlOp db = new MysqlOp("SZ");
            db.ExecuteDb("DELETE FROM ate_sw_monitor_log");

            Assert.Equal(1, db.ExecuteDb("INSERT INTO ate_sw_monitor_log (SoftWareName,State) VALUES ('Tool','report')"));
            Assert.Equal("Tool", db.QueryDb("SELECT SoftWareName FROM ate_sw_monitor_log WHERE State='report'").Rows[0][0]);
            Assert.Equal(0, db.QueryDb("SELECT 1 FROM no_such_table").Rows.Count);
            Assert.Contains("no_such_table", db.errMessage);
        }

        [Fact]
        public void OnlyCallsKeepTheConnection()
        {
            MysqlOp db = new MysqlOp("SZ");
            Assert.True(db.DbConnect());
            db.ExecuteDbOnly("CREATE TEMPORARY TABLE kept AS SELECT 42 AS v");
            Assert.Equal("42", db.ExecuteQueryOnly("SELECT v FROM kept").Rows[0][0].ToString());
            db.DbDisconnect();

            // A temporary table lives only as long as its connection, so the new per-call
            // connection cannot see it and the failed query gives an empty table.
            Assert.Equal(0, db.QueryDb("SELECT v FROM kept").Rows.Count);
        }

        [Fact]
        public void UnknownFactoryAnswersEmpty()
        {
            MysqlOp db = new MysqlOp("XX");
            // XX names no database, so both calls give zero rows and a count of zero instead of
            // throwing.
            Assert.Equal(0, db.QueryDb("SELECT 1").Rows.Count);
            Assert.Equal(0, db.ExecuteDb("DELETE FROM ate_sw_monitor_log"));
        }
    }
}
