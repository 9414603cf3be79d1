// Stand-in for the MySQL wrapper of the outside library PingLibrary, with only the members
// that GalriDex calls. It hands on to MySqlConnector; the server's host is taken from the
// setting PINGLIBRARY_DB_HOST (127.0.0.1 when unset) in place of the address passed in.
using System;
using System.Data;
using MySqlConnector;

namespace PingLibrary.DB
{
    public class MysqlBase
    {
        private string m_ip;
        private string m_connStr;
        private MySqlConnection m_conn = null;

        public MysqlBase(string ip, string usr, string pwd, string db, string cmdTimeout, string connTimeout)
        {
            m_ip = ip;
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = Environment.GetEnvironmentVariable("PINGLIBRARY_DB_HOST") ?? "127.0.0.1";
            builder.UserID = usr ?? "";
            builder.Password = pwd ?? "";
            builder.Database = db ?? "";
            builder.DefaultCommandTimeout = uint.Parse(cmdTimeout);
            builder.ConnectionTimeout = uint.Parse(connTimeout);
            m_connStr = builder.ConnectionString;
        }

        /// <summary>
        /// Opens the connection; an open connection is kept. No address, no connection.
        /// </summary>
        public bool connect()
        {
            if (string.IsNullOrEmpty(m_ip))
                return false;
            if (m_conn != null && m_conn.State == ConnectionState.Open)
                return true;
            disconnect();
            m_conn = new MySqlConnection(m_connStr);
            m_conn.Open();
            return true;
        }

        public DataSet executeQuery(string strSql)
        {
            DataSet ds = new DataSet();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(strSql, m_conn))
            {
                adapter.Fill(ds);
            }
            return ds;
        }

        public int executeNonQuery(string strSql)
        {
            using (MySqlCommand cmd = new MySqlCommand(strSql, m_conn))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public void disconnect()
        {
            if (m_conn != null)
            {
                m_conn.Dispose();
                m_conn = null;
            }
        }
    }
}
