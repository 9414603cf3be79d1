// Stand-in for the Oracle wrapper of the outside library PingLibrary. No Oracle server runs
// here: the SFC database stands on the same MariaDB server, reached as MysqlBase reaches it.
namespace PingLibrary.DB
{
    public class OraDBBase2 : MysqlBase
    {
        public OraDBBase2(string ip, string usr, string pwd, string db)
            : base(ip, usr, pwd, db, "180", "60")
        {
        }
    }
}
