/*
 * Provides shared helpers: a generic class that keeps one object of type T in an XML file, a JSON
 * date converter with a fixed default format, and MysqlOp. MysqlOp maps a factory code to MySQL
 * connection settings and runs statements through MysqlBase. Its QueryDb and ExecuteDb open and
 * close the connection on each call, while the ...Only variants leave it open until DbDisconnect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PingLibrary;
using PingLibrary.DB;
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace GalriRex
{
    #region Other
    /// <summary>
    /// Keeps one object of type T in an XML file: the constructor writes the given default when the
    /// file does not exist, getData reads it back and saveData overwrites it.
    /// </summary>
    public class PelvivioConfigManager<T>
    {
        private string m_path = "";

        public PelvivioConfigManager(string path, T t)
        {
            m_path = path;
            // An existing file is left untouched, so the default passed in is ignored once the
            // file exists.
            if (!File.Exists(path))
            {
                saveData(t);
            }
        }

        public T getData()
        {
            using (FileStream fs = new FileStream(m_path, FileMode.Open))
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                // DTD processing is prohibited and no resolver is set, so external entities are
                // not fetched, and a document that contains a DTD fails to load with an exception.
                using (XmlReader reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return (T)xml.Deserialize(reader);
                }
            }
        }

        public void saveData(T conf)
        {
            // FileMode.Create truncates an existing file before writing, so an error during
            // serialization can leave the file incomplete.
            using (FileStream fs = new FileStream(m_path, FileMode.Create))
            {
                XmlSerializer xml = new XmlSerializer(typeof(T));
                xml.Serialize(fs, conf);
            }
        }
    }
    #endregion
}

namespace GalriDex
{
    #region Other
    /// <summary>
    /// 時間重寫
    /// </summary>
    public class CustomDateTimeConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Without a format argument, dates are written and read as "yyyy-MM-dd HH:mm:ss", with no
        /// fraction or time zone part.
        /// </summary>
        public CustomDateTimeConverter()
        {
            base.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        }

        public CustomDateTimeConverter(string format)
        {
            base.DateTimeFormat = format;
        }
    }

    #endregion

    #region DB Interface
    /// <summary>
    /// An unknown factory code leaves the object invalid, so queries return an empty table and
    /// commands return 0 without connecting.
    /// </summary>
    public class MysqlOp
    {
        bool bValid = false;
        MysqlBase m_mysql;
        public string errMessage = "";

        public MysqlOp(string factory)
        {
            string mysql_ip = "";
            string mysql_usr = "";
            string mysql_pwd = "";
            string mysql_dbase = "";
            // Only "SZ", "QHD" and "HA" are known; any other code, including the empty string
            // GetDbFac returns for an unlisted factory, leaves the host empty.
            switch (factory)
            {
                case "SZ":
                    mysql_ip = @"db1.example";
                    mysql_usr = "<db-user>";
                    mysql_pwd = "<db-password>";
                    mysql_dbase = "dcdb";
                    break;
                case "QHD":
                    mysql_ip = @"db2.example";
                    mysql_usr = "<db-user>";
                    mysql_pwd = "<db-password>";
                    mysql_dbase = "dcdb";
                    break;
                case "HA":
                    mysql_ip = "203.0.113.10";
                    mysql_usr = "<db-user>";
                    mysql_pwd = "<db-password>";
                    mysql_dbase = "dcdb";
                    break;
            }
            m_mysql = new MysqlBase(mysql_ip, mysql_usr, mysql_pwd, mysql_dbase, "180", "60");
            // Validity depends only on a non-empty host; nothing is checked against the server
            // here.
            if (mysql_ip != "")
                bValid = true;
        }

        public System.Data.DataTable QueryDb(string strCommand)
        {
            DataTable dt = new DataTable();
            if (bValid == false) return dt;
            try
            {
                // Each call opens and closes its own connection; a failed connect returns the
                // empty table without setting errMessage.
                if (m_mysql.connect())
                {
                    // Only the first table of the result set is returned.
                    dt = m_mysql.executeQuery(strCommand).Tables[0];
                    m_mysql.disconnect();
                }
            }
            catch (Exception e)
            {
                // Errors are not thrown: the connection is closed and the text is kept in
                // errMessage, which is never cleared, so it may hold an older error.
                m_mysql.disconnect();
                errMessage = e.ToString();
            }
            return dt;
        }

        public int ExecuteDb(string strCommand)
        {
            int iRes = 0;
            if (bValid == false) return iRes;
            try
            {
                if (m_mysql.connect())
                {
                    // Returns the affected row count; 0 can also mean invalid settings, no
                    // connection, or a failed statement.
                    iRes = m_mysql.executeNonQuery(strCommand);
                    m_mysql.disconnect();
                }
            }
            catch (Exception e)
            {
                m_mysql.disconnect();
                errMessage = e.ToString();
            }
            return iRes;
        }

        /// <summary>
        /// Ignores bValid, so it tries to connect even for an unknown factory.
        /// </summary>
        public bool DbConnect()
        {
            try
            {
                if (m_mysql.connect())
                {
                    return true;
                }
            }
            catch
            {
                m_mysql.disconnect();
            }
            return false;
        }
         
        public void DbDisconnect()
        {
            try
            {
                m_mysql.disconnect();
            }
            catch
            {
                m_mysql.disconnect();
            }
        }

        /// <summary>
        /// Unlike QueryDb, this does not close the connection on success, so the caller ends with
        /// DbDisconnect; connect is still called at the start of each call.
        /// </summary>
        public System.Data.DataTable ExecuteQueryOnly(string strCommand)
        {
            DataTable dt = new DataTable();
            if (bValid == false) return dt;
            try
            {
                if (m_mysql.connect())
                {
                    dt = m_mysql.executeQuery(strCommand).Tables[0];
                }
            }
            catch (Exception e)
            {
                m_mysql.disconnect();
                errMessage = e.ToString();
            }
            return dt;
        }

        public int ExecuteDbOnly(string strCommand)
        {
            int iRes = 0;
            if (bValid == false) return iRes;
            try
            {
                if (m_mysql.connect())
                {
                    iRes = m_mysql.executeNonQuery(strCommand);
                }
            }
            catch (Exception e)
            {
                m_mysql.disconnect();
                errMessage = e.ToString();
            }
            return iRes;
        }
    }
    #endregion
}
