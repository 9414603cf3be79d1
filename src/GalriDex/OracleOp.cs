/*
 * Runs SQL against one of a few fixed Oracle databases through OraDBBase2. The constructor maps a
 * factory code to host, user and database. ExecuteQuery and ExecuteNonQuery each open and close
 * their own connection. DbConnect, ExecuteQueryOnly and DbDisconnect share m_dbc and are meant to
 * be called in that order. Errors are caught, appended to ErrorMsg, and a default result is
 * returned.
 */
using System;
using PingLibrary;
using System.Data;
using PingLibrary.DB;

namespace GalriDex
{
    class OracleOp
    {
        /// <summary>
        /// Messages pile up across calls with no separator and no method here resets it, so compare
        /// it before and after a call to spot new failures.
        /// </summary>
        public string ErrorMsg;
        private string m_ip;
        private string m_db;
        private string m_usr;
        private string m_pwd;
        private OraDBBase2 m_dbc;
        public OracleOp(string factory)
        {
            // An unknown code matches no case and leaves host, user, password and database null.
            switch (factory)
            {
                case "SZ":
                    m_ip = "db10.example";
                    m_usr = "<db-user>";
                    m_pwd = "<db-password>";
                    m_db = "fksfcdb3";
                    break;
                case "XFY":
                    m_ip = "db11.example";
                    m_usr = "<db-user>";
                    m_pwd = "<db-password>";
                    m_db = "xsfcdb1";
                    break;
                case "IN":
                    m_ip = "203.0.113.28";
                    m_usr = "<db-user>";
                    m_pwd = "<db-password-in>";
                    m_db = "inddb01";
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Returns the first result table, or an empty one when connecting fails, the query throws
        /// or no table comes back, so an error looks like zero rows unless ErrorMsg is checked.
        /// </summary>
        public DataTable ExecuteQuery(string strSql)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            OraDBBase2 odb = new OraDBBase2(m_ip, m_usr, m_pwd, m_db);
            try
            {
                if (odb.connect())
                {
                    ds = odb.executeQuery(strSql);

                }
                else
                {
                    ErrorMsg += "數據庫鏈接失敗";
                }
                odb.disconnect();
            }
            catch (Exception ex)
            {
                odb.disconnect();
                ErrorMsg += ex.ToString();
            }
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return dt;
        }
        /// <summary>
        /// Returns the count from executeNonQuery, or 0 when connecting fails or an exception is
        /// caught.
        /// </summary>
        public int ExecuteNonQuery(string strSql)
        {
            int num = 0;
            OraDBBase2 odb = new OraDBBase2(m_ip, m_usr, m_pwd, m_db);
            try 
           {
                if (odb.connect())
                {
                    num = odb.executeNonQuery(strSql);
                }
                else
                {
                    ErrorMsg += "數據庫鏈接失敗";
                }
                odb.disconnect();
            }
            catch (Exception ex)
            {
                odb.disconnect();
                ErrorMsg += ex.ToString();
            }
            return num;
        }
        /// <summary>
        /// Opens the shared m_dbc connection; returns false when connect fails or throws.
        /// </summary>
        public bool DbConnect()
        {
            try
            {
                m_dbc = new OraDBBase2(m_ip, m_usr, m_pwd, m_db);
                if (m_dbc.connect())
                {
                   return true;
                }
            }
            catch (Exception ex)
            {
                m_dbc.disconnect();
                ErrorMsg += ex.ToString();
            }
            return false;
        }

        public void DbDisconnect()
        {
            try
            {
                m_dbc.disconnect();
            }
            catch (Exception ex)
            {
                m_dbc.disconnect();
                ErrorMsg += ex.ToString();
            }
        }
        /// <summary>
        /// Uses m_dbc, so DbConnect must have run first; it calls connect again before each query
        /// and leaves the connection open on success for DbDisconnect to close.
        /// </summary>
        public DataTable ExecuteQueryOnly(string strSql)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            try
            {
                if (m_dbc.connect())
                {
                    ds = m_dbc.executeQuery(strSql);

                }
                else
                {
                    ErrorMsg += "數據庫鏈接失敗";
                }
            }
            catch (Exception ex)
            {
                m_dbc.disconnect();
                ErrorMsg += ex.ToString();
            }
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return dt;
        }
      }
}
