/*
 * Reports alarms and software versions for a piece of equipment, and derives the equipment's
 * identity from its network adapters. GalriDexLib is the entry point: constructing it sets the
 * factory and runs PelvivioBase's setup. That setup reads the dll and exe paths and versions,
 * fills the factory-to-database table, and looks up the equipment number by MAC in Oracle, writing
 * a license file when the record qualifies. It then records the versions in MySQL. Every field of
 * PelvivioBase except its event is static, so all instances share the factory code, equipment
 * number, error message and log buffer, including the PelvivioAlarm created for each alarm call,
 * and later constructors skip steps already done. AlarmReport sends each alarm to two services and
 * returns a uuid, "closed" or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using GalriDex.Api;
using GalriRex;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace GalriDex
{
    public class GalriDexLib
    {
        /// <summary>
        /// Created in the constructor; creating it is what triggers the shared static setup in
        /// PelvivioBase, and GetErrorMsg reads through it.
        /// </summary>
        PelvivioBase av = null;
        /// <summary>
        /// The factory defaults to SZ_SG; PelvivioBase stores it in a static field, so creating
        /// another GalriDexLib with a different factory changes the factory used by all later calls
        /// of every instance.
        /// </summary>
        public GalriDexLib(PELVIVIO_FACTORY fac = PELVIVIO_FACTORY.SZ_SG)
        {
            av = new PelvivioBase(fac);
        }

        public string GetErrorMsg()
        {
            // Returns the static message shared by all PelvivioBase instances, so it reflects the
            // last error or status written by any of them, not only by this object.
            return av.GetErrorMsg();
        }

        /// <summary>
        /// [A06] Alarm等級上報
        /// </summary>
        /// <param name="WarnGrade">報警等級</param>
        /// <param name="WarnId">報警ID</param>
        /// <param name="AlarmState">0：閉環狀態；1：報警狀態；正常傳入1</param>
        /// <param name="AlarmMsg">報警內容</param>
        /// <param name="Uuid">報警uuid</param>
        /// <param name="EquipNumber">設備編號</param>
        /// <param name="PartNumber">料號操作</param>
        /// <param name="WarnType2">備用，為空</param>
        /// <param name="WarnType3">備用操作，為空</param>
        /// <returns>正常返回報警次數【空為失敗】</returns>
        public string AlarmReport(string WarnGrade, string WarnId, string AlarmState, string AlarmMsg, string Uuid, string EquipNumber, string PartNumber, string WarnType2, string WarnType3)
        {
           
            // A new PelvivioAlarm uses the parameterless base constructor, which keeps the factory
            // set by GalriDexLib's constructor and repeats setup only for the parts still missing,
            // such as an equipment number or an unfinished version upload.
            PelvivioAlarm alarm = new PelvivioAlarm();
            // Per the code below, the result is the alarm uuid for an open alarm, "closed" when
            // AlarmState is "0", and an empty string on failure.
            return alarm.AlarmReport(WarnGrade, WarnId, AlarmState, AlarmMsg, Uuid, EquipNumber, PartNumber, WarnType2, WarnType3);
        }

        /// <summary>
        /// [E06] 依Mac讀取設備編號
        /// </summary>
        /// <param name="id">需輸入ID</param>
        /// <returns>返回設備編號</returns>
        public string GetEquipNumber(string id)
        {

            LicenseVerify verify = new LicenseVerify();
            // The lookup is delegated entirely; none of the state cached by PelvivioBase is
            // consulted here.
            return verify.GetEquipNumber(id);
        }
    }

    /// <summary>
    /// Holds static equipment identity, version info, the factory table, the error message and a
    /// log that writes either straight to a monthly file or into a memory buffer. Because the
    /// fields are static, setup done by the first instance is reused by later instances and by
    /// subclasses.
    /// </summary>
    public class PelvivioBase
    {
        //version info
        protected static string dllPath = "";
        /// <summary>
        /// Filled once by GetPathAndVer; dllName is the file name cut at its first dot and also
        /// names the monthly log file.
        /// </summary>
        protected static string dllName = "";
        protected static string dllVer = "";
        protected static string exePath = "";
        protected static string exeName = "";
        protected static string exeVer = "";
        /// <summary>
        /// Set only after a successful insert or update in UploadPathAndVer, so a failed upload is
        /// tried again by the next constructor.
        /// </summary>
        protected static bool IsUploadDllVer = false;
        protected static bool IsUploadExeVer = false;

        //equipment
        protected static PELVIVIO_FACTORY m_FactoryCode = PELVIVIO_FACTORY.SZ_SG;
        /// <summary>
        /// Empty until GetEquipNumberByMac finds a MAC; it then holds the raw MAC and is replaced
        /// by the database equipment number only for qualifying license records.
        /// </summary>
        protected static string m_EquipNumber = "";
        protected static string m_FirstMac = "";
        protected static string m_LicType = "";
        protected static string m_EquipId = "";

        //factory info
        protected static List<FactoryList> m_FactoryLists = new List<FactoryList>();

        /// <summary>
        /// Success messages such as "UploadDllVer success" also land here, so a non-empty value
        /// does not by itself mean failure.
        /// </summary>
        protected static string m_strErrMsg = "";
        /// <summary>
        /// While m_bufferWrite is true, holds pending log lines; otherwise it collects exception
        /// texts from failed log writes until the next successful write empties it.
        /// </summary>
        protected static List<String> m_bufferLog = new List<string>();
        protected static bool m_bufferWrite = false;
        static string licPath = "C:\\AV\\AteAgent\\License\\";



        public PelvivioBase()
        {
            PelvivioBaseInit();
        }

        public PelvivioBase(PELVIVIO_FACTORY fac)
        {
            // Assigns the static factory before setup so that GetDbFac, in the steps that follow,
            // picks this factory's databases.
            m_FactoryCode = fac;
            PelvivioBaseInit();
        }

        /// <summary>
        /// 初始化：版本信息、廠區列表、設備編號及版本上報
        /// </summary>
        private void PelvivioBaseInit()
        {
            // Cleared first, so after construction the message holds only what this setup run
            // wrote.
            ClearErrorMsg();
            // Must run before UploadPathAndVer, which needs the paths, names and versions.
            GetPathAndVer();
            // The factory table is filled only once per process; GetDbFac returns empty strings
            // until then.
            if (m_FactoryLists.Count == 0)
            {
                InitFacList();
            }
            // Needs the factory table, because the lookup picks its Oracle connection through
            // GetDbFac.
            if (m_EquipNumber == "")
            {
                GetEquipNumberByMac();
            }
            // Needs m_EquipNumber; if no MAC was found, the upload is skipped and tried again on
            // the next construction.
            if (!IsUploadDllVer || !IsUploadExeVer)
            {
                UploadPathAndVer();
            }
        }

        /// <summary>
        /// 獲取dll及exe的路徑與版本
        /// </summary>
        private void GetPathAndVer()
        {
            try
            {
                if (dllPath == "")
                {
                    // CodeBase is a file URI; Uri.LocalPath turns it into a file system path, and
                    // backslashes are then replaced with forward slashes.
                    dllPath = Assembly.GetExecutingAssembly().CodeBase;
                    dllPath = new Uri(dllPath).LocalPath.Replace("\\", "/");
                    dllName = Path.GetFileName(dllPath);
                    // Cut at the first dot, e.g. "GalriDex.Api.dll" gives "GalriDex".
                    dllName = dllName.Split('.')[0];
                    dllVer = FileVersionInfo.GetVersionInfo(dllPath).FileVersion;
                    m_strErrMsg = "dll path:" + dllPath;
                    writeLog(this, m_strErrMsg);
                    m_strErrMsg = "dll version:" + dllVer;
                    writeLog(this, m_strErrMsg);
                }
                if (exePath == "")
                {
                    // Also guarded by an empty check, so the host process is read only once per
                    // process.
                    exePath = Process.GetCurrentProcess().MainModule.FileName;
                    exePath = exePath.Replace("\\", "/");
                    exeName = Path.GetFileName(exePath);
                    exeName = exeName.Split('.')[0];
                    exeVer = FileVersionInfo.GetVersionInfo(exePath).FileVersion;
                    m_strErrMsg = "exe path:" + exePath;
                    writeLog(this, m_strErrMsg);
                    m_strErrMsg = "exe version:" + exeVer;
                    writeLog(this, m_strErrMsg);
                }
            }
            catch (Exception e)
            {
                // A failure stops at the step that threw; fields set before it keep their values,
                // and an empty path later skips the matching upload.
                m_strErrMsg = "GetPathAndVer Exception:" + e.ToString();
                writeLog(this, m_strErrMsg);
            }
        }

        /// <summary>
        /// SQL字符串轉義
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Null becomes an empty string so that it can be placed inside the quotes of the SQL
            // text.
            if (value == null) return "";
            // Doubles backslashes and single quotes, e.g. O'Neil becomes O''Neil and a\b becomes
            // a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 上報dll及exe的路徑與版本
        /// </summary>
        private void UploadPathAndVer()
        {
            // The MySQL host is chosen by factory; INDIA maps to "SZ", and a code that MysqlOp
            // does not know gives an object whose queries return an empty table and whose commands
            // return 0.
            MysqlOp mysqlOp = new MysqlOp(GetDbFac(m_FactoryCode, "Mysql"));
            // The time stamps are fixed-width yyyyMMddHHmmss strings, so the textual comparison in
            // the query orders them like times; only rows from the last three months count as
            // existing.
            string strStartTime = DateTime.Now.AddMonths(-3).ToString("yyyyMMddHHmmss");
            try
            {
                // On success each software type is reported once per process: a recent existing
                // row is updated in place, otherwise a new row is inserted.
                if (!IsUploadDllVer && dllPath != "" && m_EquipNumber != "")
                {
                    int iRes = 0;
                    string command = string.Format("select ID from ate_sw_monitor_log where EquipNumber='{0}' and  SoftWareType='dll' and SoftWareName='{1}' and CreateTime >'{2}' and State='report'", EscapeSql(m_EquipNumber), EscapeSql(dllName), strStartTime);
                    DataTable dt = mysqlOp.QueryDb(command);
                    if (dt.Rows.Count > 0)
                    {
                        // When several rows match, only the first returned row is updated.
                        string id = dt.Rows[0]["ID"].ToString();
                        command = string.Format("update ate_sw_monitor_log set SoftWareVer='{0}',InstallPath='{1}',CreateTime='{2}' where ID={3}", EscapeSql(dllVer), EscapeSql(dllPath), DateTime.Now.ToString("yyyyMMddHHmmss"), id);
                        iRes = mysqlOp.ExecuteDb(command);
                    }
                    else
                    {
                        command = "insert into ate_sw_monitor_log (SoftWareName,SoftWareVer,SoftWareType,EquipNumber,CreateTime,InstallPath,State) VALUES "
                                + string.Format("('{0}','{1}','dll','{2}','{3}','{4}','report')", EscapeSql(dllName), EscapeSql(dllVer), EscapeSql(m_EquipNumber), DateTime.Now.ToString("yyyyMMddHHmmss"), EscapeSql(dllPath));
                        iRes = mysqlOp.ExecuteDb(command);
                    }
                    // ExecuteDb returns the affected row count, and also returns 0 when the
                    // connection or the statement failed, so any failure leaves the flag false and
                    // the upload is tried again later.
                    if (iRes != 0)
                    {
                        IsUploadDllVer = true;
                        m_strErrMsg = "UploadDllVer success";
                        writeLog(this, m_strErrMsg);
                    }
                    else
                    {
                        m_strErrMsg = "UploadDllVer fail";
                        writeLog(this, m_strErrMsg);
                    }
                }
                // Same steps for the host executable, stored with SoftWareType 'equip'.
                if (!IsUploadExeVer && exePath != "" && m_EquipNumber != "")
                {
                    int iRes = 0;
                    string command = string.Format("select ID from ate_sw_monitor_log where EquipNumber='{0}' and  SoftWareType='equip' and SoftWareName='{1}' and CreateTime >'{2}' and State='report'", EscapeSql(m_EquipNumber), EscapeSql(exeName), strStartTime);
                    DataTable dt = mysqlOp.QueryDb(command);
                    if (dt.Rows.Count > 0)
                    {
                        string id = dt.Rows[0]["ID"].ToString();
                        command = string.Format("update ate_sw_monitor_log set SoftWareVer='{0}',InstallPath='{1}',CreateTime='{2}' where ID={3}", EscapeSql(exeVer), EscapeSql(exePath), DateTime.Now.ToString("yyyyMMddHHmmss"), id);
                        iRes = mysqlOp.ExecuteDb(command);
                    }
                    else
                    {
                        command = "insert into ate_sw_monitor_log (SoftWareName,SoftWareVer,SoftWareType,EquipNumber,CreateTime,InstallPath,State) VALUES "
                                + string.Format("('{0}','{1}','equip','{2}','{3}','{4}','report')", EscapeSql(exeName), EscapeSql(exeVer), EscapeSql(m_EquipNumber), DateTime.Now.ToString("yyyyMMddHHmmss"), EscapeSql(exePath));
                        iRes = mysqlOp.ExecuteDb(command);
                    }
                    if (iRes != 0)
                    {
                        IsUploadExeVer = true;
                        m_strErrMsg = "UploadExeVer success";
                        writeLog(this, m_strErrMsg);
                    }
                    else
                    {
                        m_strErrMsg = "UploadExeVer fail";
                        writeLog(this, m_strErrMsg);
                    }
                }
            }
            catch (Exception e)
            {
                // A database exception ends both uploads for this run; any flag not yet set stays
                // false, so the next constructor tries again.
                m_strErrMsg = "PelvivioAlarm Init Exception:" + e.ToString();
                writeLog(this, m_strErrMsg);
            }
        }

        #region 事件
        public event Action<object, string> OnShowRunLogHandler = null;
        /// <summary>
        /// Raised by writeFile for every log line, whether it is buffered or written to disk, so a
        /// listener can mirror the log; it is virtual so that a subclass can intercept it.
        /// </summary>
        public virtual void OnShowRunLog(object obj, string msg)
        {
            OnShowRunLogHandler?.Invoke(obj, msg);
        }

        #endregion

        /// <summary>
        /// [Base] 數據集轉換
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public String[,] ConvertDataSet(DataSet d)
        {
            // Only the first table is converted; a null set, or one with no tables, gives null
            // rather than an empty array.
            if (d != null && d.Tables.Count > 0)
            {
                int rowCount = d.Tables[0].Rows.Count;
                int columnCount = d.Tables[0].Columns.Count;
                String[,] result = new String[rowCount, columnCount];
                for (int i = 0; i < rowCount; i++)
                {
                    for (int j = 0; j < columnCount; j++)
                    {
                        // Every cell becomes text through ToString, so DBNull becomes an empty
                        // string and numbers are formatted with the current culture.
                        result[i, j] = d.Tables[0].Rows[i][j].ToString();
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// 開始緩存寫入
        /// </summary>
        protected void writeLogBegin()
        {
            // The flag is static, so this switches writeFile into buffering for all instances;
            // lines then stay in memory until writeLogEnd.
            m_bufferWrite = true;
        }

        /// <summary>
        /// 結束緩存寫入
        /// </summary>
        protected void writeLogEnd()
        {
            // Calling it without a prior writeLogBegin does nothing.
            if (m_bufferWrite == false) return;
            try
            {
                string strDir = Directory.GetCurrentDirectory() + "\\GalriDex_log";
                // One file per month, named from dllName plus "_yyyyMM.log".
                string strPath = strDir + "\\" + dllName + string.Format("_{0}.log", DateTime.Now.ToString("yyyyMM"));
                if (!Directory.Exists(strDir))//判斷目錄存在性
                {
                    Directory.CreateDirectory(strDir);
                }
                else if (Directory.GetFiles(strDir).Length > 12)//目錄中log日誌過多，刪除
                {
                    // More than 12 files in the folder deletes the whole folder, older months
                    // included, and then recreates it empty.
                    Directory.Delete(strDir, true);
                    Directory.CreateDirectory(strDir);
                }
                // A file over 10 MB (10485760 bytes) is deleted and started again rather than
                // rolled over.
                if (File.Exists(strPath) && new FileInfo(strPath).Length > 1024 * 1024 * 10)//判斷log日誌大小
                {
                    File.Delete(strPath);
                }

                if (File.Exists(strPath) == false)
                {
                    // m_bufferWrite is still true here, so these header lines are added to the end
                    // of the buffer and reach the file after the lines already buffered.
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), string.Format("------------------------------{0}------------------------------", dllVer)));
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), string.Format("{0}", dllVer)));
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), "Environment:" + Environment.Version.ToString()));
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), "application:" + strDir));
                }

                // Turned off before writing, so a failure below cannot leave buffering on;
                // writeFile calls from this point on go straight to disk.
                m_bufferWrite = false;
                using (FileStream fs = new FileStream(strPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                    {
                        m_bufferLog.ForEach(delegate (String strMsg)
                        {
                            sw.WriteLine(strMsg);
                        });
                        sw.Close();
                        sw.Dispose();
                    }
                    fs.Close();
                    fs.Dispose();
                }
                // The buffer is emptied only after the whole list has been appended.
                m_bufferLog.Clear();
            }
            catch (Exception e)
            {
                // On failure the buffered lines are dropped and only the exception text is kept.
                m_bufferWrite = false;
                m_bufferLog.Clear();
                m_bufferLog.Add(e.ToString());
            }
        }

        /// <summary>
        /// 記錄log
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="msg"></param>
        /// <param name="bException">是否為異常開始</param>
        /// <param name="withTitle">是否有標示符號</param>
        protected void writeLog(Object obj, string msg, bool bException = false, bool withTitle = false)
        {
            try
            {
                string strDir = Directory.GetCurrentDirectory() + "\\GalriDex_log";
                string strPath = strDir + "\\" + dllName + string.Format("_{0}.log", DateTime.Now.ToString("yyyyMM"));
                // The four-line header is written when a new file is started or when bException
                // asks for a fresh block; in buffering mode only bException adds it, because the
                // file is not checked then.
                bool bStart = false;
                if (m_bufferWrite)
                {
                    if (bException)//异常强制写入
                        bStart = true;
                }
                else
                {
                    // Same folder and size limits as in writeLogEnd, applied only when writing
                    // directly to the file.
                    if (!Directory.Exists(strDir))//判斷目錄存在性
                    {
                        Directory.CreateDirectory(strDir);
                    }
                    else if (Directory.GetFiles(strDir).Length > 12)//目錄中log日誌過多，刪除
                    {
                        Directory.Delete(strDir, true);
                        Directory.CreateDirectory(strDir);
                    }
                    if (File.Exists(strPath) && new FileInfo(strPath).Length > 1024 * 1024 * 10)//判斷log日誌大小
                    {
                        File.Delete(strPath);
                    }

                    if (!File.Exists(strPath) || bException)
                        bStart = true;
                }
                if (bStart == true)
                {
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), string.Format("------------------------------{0}------------------------------", dllVer)));
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), string.Format("{0}", dllVer)));
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), "Environment:" + Environment.Version.ToString()));
                    writeFile(strPath, string.Format("[{0}]:{1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), "application:" + strDir));
                }

                string strTitle = "//////////////////////////////////////////////////////////////////////////////////";

                if (withTitle)
                {
                    // Each line carries the runtime type of obj, e.g. "GalriDex.PelvivioAlarm"
                    // when called from an alarm report, followed by the message.
                    writeFile(strPath, string.Format("[{0}]:{1}$ {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), obj.GetType().ToString(), strTitle));
                    writeFile(strPath, string.Format("[{0}]:{1}$ {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), obj.GetType().ToString(), msg));
                    writeFile(strPath, string.Format("[{0}]:{1}$ {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), obj.GetType().ToString(), strTitle));
                }
                else
                {
                    writeFile(strPath, string.Format("[{0}]:{1}$ {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), obj.GetType().ToString(), msg));
                }
            }
            catch (Exception e)
            {
                // Log failures never reach the caller; the exception text is kept in m_bufferLog
                // instead.
                m_bufferLog.Add(e.ToString());
            }
        }

        private void writeFile(string strPath, string strMsg)
        {
            if (m_bufferWrite)
            {
                // The buffer is capped: once it holds more than 10000 lines it is emptied, and a
                // single marker line stands for the lost ones.
                if (m_bufferLog.Count > 10000)
                {
                    m_bufferLog.Clear();
                    m_bufferLog.Add(">>>>>>The size of buffer more then 10000 can not saved! <<<<<<");
                }
                m_bufferLog.Add(strMsg);
                OnShowRunLog(this, strMsg);
            }
            else
            {
                // In direct mode each call opens the file for appending with FileShare.ReadWrite,
                // so other handles can read or write the same log at the same time.
                OnShowRunLog(this, strMsg);
                try
                {
                    using (FileStream fs = new FileStream(strPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                        {
                            sw.WriteLine(strMsg);
                            sw.Close();
                            sw.Dispose();
                        }
                        fs.Close();
                        fs.Dispose();
                    }
                    // A successful write also empties m_bufferLog, discarding exception texts
                    // stored by earlier failed writes.
                    m_bufferLog.Clear();
                }
                catch (Exception e)
                {
                    m_bufferLog.Add(e.ToString());
                }
            }
        }

        public string GetErrorMsg()
        {
            return m_strErrMsg;
        }

        public void ClearErrorMsg()
        {
            m_strErrMsg = "";
        }

        public List<string> getBufferLog()
        {
            // Returns the live shared list, not a copy; changes made by the caller affect pending
            // buffered lines.
            return m_bufferLog;
        }

        protected string GetDbFac(PELVIVIO_FACTORY fac, string db)
        {
            // Returns the code of the first entry for the factory, e.g. SZ_XFY gives "XFY" for
            // "Oracle" and "SZ" for "Mysql"; an unknown factory, or any db name other than these
            // two, gives an empty string.
            foreach (FactoryList fl in m_FactoryLists)
            {
                if (fl.fac == fac)
                {
                    if ("Oracle" == db)
                        return fl.oracle_fac;
                    else if ("Mysql" == db)
                        return fl.mysql_fac;
                }
            }
            return String.Empty;
        }

        private void InitFacList()
        {
            // Both SZ factories and INDIA share the SZ MySQL code, while each of them keeps its
            // own Oracle code.
            m_FactoryLists.Add(new FactoryList { fac = PELVIVIO_FACTORY.SZ_SG, mysql_fac = "SZ", oracle_fac = "SZ" });
            m_FactoryLists.Add(new FactoryList { fac = PELVIVIO_FACTORY.SZ_XFY, mysql_fac = "SZ", oracle_fac = "XFY" });
            m_FactoryLists.Add(new FactoryList { fac = PELVIVIO_FACTORY.QHD, mysql_fac = "QHD", oracle_fac = "QHD" });
            m_FactoryLists.Add(new FactoryList { fac = PELVIVIO_FACTORY.HA, mysql_fac = "HA", oracle_fac = "HA" });
            m_FactoryLists.Add(new FactoryList { fac = PELVIVIO_FACTORY.INDIA, mysql_fac = "SZ", oracle_fac = "IN" });
        }

        /// <summary>
        /// [Base] 獲取MAC地址
        /// </summary>
        /// <returns></returns>
        public string GetFirstMac()
        {
            // Cached in a static field; once a MAC is found, adapter changes later in the process
            // are not seen.
            if (m_FirstMac == "")
            {
                List<string> macList = GetMacList();
                if (macList.Count > 0)
                {
                    m_FirstMac = macList[0];
                }
            }
            return m_FirstMac;
        }

        /// <summary>
        /// 獲取MAC地址列表,從小到達排序
        /// </summary>
        /// <returns></returns>
        public List<string> GetMacList()
        {
            List<string> mac = new List<string>();
            try
            {
                NetworkInterface[] nic = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in nic)
                {
                    // Only adapters whose type name is exactly Ethernet are considered.
                    if (adapter.NetworkInterfaceType.ToString().ToUpper() == "ETHERNET")
                    {
                        // PhysicalAddress.ToString gives hex digits without separators, e.g.
                        // "001A2B3C4D5E".
                        string macAddress = adapter.GetPhysicalAddress().ToString();
                        Regex reg = new Regex("^([a-zA-Z0-9]{12})$");
                        if (reg.Match(macAddress).Groups.Count == 2)//字母+數字
                        {
                            mac.Add(macAddress.ToUpper());
                        }
                    }
                }
                // Sorted so that the first entry is the same on every call, whatever order the
                // system lists adapters in; GetFirstMac relies on this.
                mac.Sort();

            }
            catch (Exception e)
            {
                // On failure the list gathered so far is still returned, possibly empty or
                // unsorted.
                m_strErrMsg = "GetMacList Exception:" + e.ToString();
                writeLog(this, m_strErrMsg);
            }
            return mac;
        }

        /// <summary>
        /// 依Mac讀取設備編號
        /// </summary>
        /// <returns></returns>
        private void GetEquipNumberByMac()
        {
            try
            {
                if (m_FirstMac == "")
                {
                    m_FirstMac = GetFirstMac();
                }
                // Without a MAC the equipment number stays empty, and the version upload is
                // skipped.
                if (m_FirstMac == "")
                {
                    return;
                }

                // The raw MAC becomes the equipment number before the lookup, so it stays in use
                // whenever the database has no record or the record's license type does not
                // qualify.
                m_EquipNumber = m_FirstMac;//注：最新SZ需要，不進行任何轉換直接使用

                // Expects the 12-character form and inserts dashes for the database, e.g.
                // "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E".
                string mac = m_FirstMac.Substring(0, 2) + "-" + m_FirstMac.Substring(2, 2) + "-" + m_FirstMac.Substring(4, 2) + "-"
                            + m_FirstMac.Substring(6, 2) + "-" + m_FirstMac.Substring(8, 2) + "-" + m_FirstMac.Substring(10, 2);
                string command = String.Format("SELECT EquipNumber,LicType,EquipMac,EquipId FROM FPC_ET_EQUIP_NUMBER WHERE EquipMac = '{0}'", mac);
                string fac = GetDbFac(m_FactoryCode, "Oracle");
                OracleOp oracleOp = new OracleOp(fac);
                DataTable dt = oracleOp.ExecuteQuery(command);
                if (dt.Rows.Count == 0)
                {
                    // An unregistered MAC is not treated as an exception: the message is logged
                    // and the MAC remains the equipment number.
                    m_strErrMsg = string.Format("本機Mac地址{0}未在{1}註冊設備編號", mac, fac);
                    writeLog(this, m_strErrMsg);
                    return;
                }

                m_LicType = dt.Rows[0]["LicType"].ToString().Trim();
                m_EquipId = dt.Rows[0]["EquipId"].ToString().Trim();
                // && binds tighter than ||, so this accepts LicType "Mac", or "MacId" with a
                // non-empty EquipId; any other type keeps the MAC as the equipment number and
                // writes no license.
                if (m_LicType == "Mac" || m_LicType == "MacId" && m_EquipId != "")
                {
                    m_EquipNumber = dt.Rows[0]["EquipNumber"].ToString().Trim();
                    // The returned path is ignored; a failed license write shows up only in the
                    // error message and the log.
                    CreatEquipLicense(m_EquipNumber, m_LicType, m_FirstMac, m_EquipId);

                }


            }
            catch (Exception e)
            {
                m_strErrMsg = "GetEquipNumberByMac Exception:" + e.ToString();
                writeLog(this, m_strErrMsg);
            }
        }

        /// <summary>
        /// Writes a plain-text license named after the equipment number, replacing any old file,
        /// with the fields for its type, a time stamp and a hash over those fields. "Mac" stores
        /// the MAC, "Id" stores the id, and any other type, such as "MacId", stores both. Returns
        /// the path, or an empty string when hashing or writing fails.
        /// </summary>
        protected string CreatEquipLicense(string equip, string type, string mac, string id)
        {
            // The same time stamp is written to the file and included in the hash, so the hash can
            // be recomputed from the file's own lines.
            string strTime = string.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
            string strPath = licPath + equip + ".lic";
            try
            {
                if (!Directory.Exists(licPath))//判斷License目錄不存在則創建
                {
                    Directory.CreateDirectory(licPath);
                }

                if (type == "Mac")
                {
                    // The hash input is the plain concatenation, e.g. equip "E1", type "Mac", MAC
                    // "001A2B3C4D5E" and time t give "E1Mac001A2B3C4D5E" followed by t.
                    string strEncyp = MD5EncypStr(equip + type + mac + strTime);
                    if (strEncyp == "")
                        return "";

                    if (File.Exists(strPath))
                    {
                        File.Delete(strPath);
                    }
                    FileInfo fi = new FileInfo(strPath);
                    // Creating and closing first leaves an empty file, which AppendText then
                    // fills.
                    fi.Create().Close();
                    StreamWriter sw = File.AppendText(strPath);

                    sw.WriteLine("EquipNumber: " + equip);
                    sw.WriteLine("LicType: " + type);
                    sw.WriteLine("EquipMac: " + mac);
                    sw.WriteLine("DateTime: " + strTime);
                    sw.WriteLine(strEncyp);

                    sw.Flush();
                    sw.Close();
                }
                else if (type == "Id")
                {
                    string strEncyp = MD5EncypStr(equip + type + id + strTime);
                    if (strEncyp == "")
                        return "";

                    if (File.Exists(strPath))
                    {
                        File.Delete(strPath);
                    }
                    FileInfo fi = new FileInfo(strPath);
                    fi.Create().Close();
                    StreamWriter sw = File.AppendText(strPath);

                    sw.WriteLine("EquipNumber: " + equip);
                    sw.WriteLine("LicType: " + type);
                    sw.WriteLine("EquipId: " + id);
                    sw.WriteLine("DateTime: " + strTime);
                    sw.WriteLine(strEncyp);

                    sw.Flush();
                    sw.Close();
                }
                else
                {
                    // Used for "MacId" and for any other type value.
                    string strEncyp = MD5EncypStr(equip + type + mac + id + strTime);
                    if (strEncyp == "")
                        return "";

                    if (File.Exists(strPath))
                    {
                        File.Delete(strPath);
                    }
                    FileInfo fi = new FileInfo(strPath);
                    fi.Create().Close();
                    StreamWriter sw = File.AppendText(strPath);

                    sw.WriteLine("EquipNumber: " + equip);
                    sw.WriteLine("LicType: " + type);
                    sw.WriteLine("EquipMac: " + mac);
                    sw.WriteLine("EquipId: " + id);
                    sw.WriteLine("DateTime: " + strTime);
                    sw.WriteLine(strEncyp);

                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                m_strErrMsg = "CreatEquipLicense Exception:" + e.ToString();
                writeLog(this, m_strErrMsg);
                return "";
            }
            return strPath;
        }

        /// <summary>
        /// Returns the 32-character lowercase hex MD5 of the prepared text, or an empty string if
        /// encoding or hashing throws; callers treat an empty result as failure.
        /// </summary>
        protected string MD5EncypStr(string licStr)
        {
            string result = "";
            string key = "<license-salt>";//掩碼

            //移除非字母數字 & 拼接KEY
            string str = Regex.Replace(licStr.ToUpper() + key, @"[^a-zA-Z0-9]", "");
            str = str.ToUpper() + key;

            //MD5加密
            MD5CryptoServiceProvider md = new MD5CryptoServiceProvider();
            try
            {
                // Bytes come from the GB2312 code page, so the same text must be encoded the same
                // way to get a matching hash.
                byte[] strbyte = System.Text.Encoding.GetEncoding("GB2312").GetBytes(str);
                byte[] newstrbyte = md.ComputeHash(strbyte);
                md.Clear();
                result = BitConverter.ToString(newstrbyte);
                // BitConverter gives pairs such as "AB-CD-..."; removing the dashes and lowering
                // the case gives 32 hex digits.
                result = result.Replace("-", "").ToLower();
            }
            catch (Exception e)
            {
                m_strErrMsg = "EncypStr Exception:" + e.ToString();
                writeLog(this, m_strErrMsg);

            }
            return result;
        }
    }

    /// <summary>
    /// One row of the factory table: a factory and the database codes passed to MysqlOp and
    /// OracleOp.
    /// </summary>
    public class FactoryList
    {
        public PELVIVIO_FACTORY fac;
        public string mysql_fac;
        public string oracle_fac;
    }

    public class PelvivioAlarm : PelvivioBase
    {
        /// <summary>
        /// [A06] Alarm等級上報
        /// </summary>
        /// <param name="WarnGrade">報警等級</param>
        /// <param name="WarnId">報警ID</param>
        /// <param name="AlarmState">0：閉環狀態；1：報警狀態；正常傳入1</param>
        /// <param name="AlarmMsg">報警內容</param>
        /// <param name="Uuid">報警uuid</param>
        /// <param name="EquipNumber">設備編號</param>
        /// <param name="PartNumber">料號操作</param>
        /// <param name="WarnType2">備用，為空</param>
        /// <param name="WarnType3">備用操作，為空</param>
        /// <returns>正常返回報警次數【空為失敗】</returns>
        public string AlarmReport(string WarnGrade, string WarnId, string AlarmState, string AlarmMsg, string Uuid, string EquipNumber, string PartNumber, string WarnType2, string WarnType3)
        {
            try
            {
                // EquipNumber is required; a null value throws, and the catch below turns that
                // into an empty result with the exception in the error message.
                if (EquipNumber.Trim() == "")
                {
                    m_strErrMsg = "AteReportWarn參數【EquipNumber】不允許為空";
                    writeLog(this, m_strErrMsg);
                    return "";
                }

                // Oracle code of the shared static factory, passed to ate_ReportWarn.
                string fac = GetDbFac(m_FactoryCode, "Oracle");
                bool bRes = true;

                PelvivioMES mes = new PelvivioMES();
                PelvivioAMS_EtAlarm_Response resp;
                // The first report always passes "RUN" and trimmed values; its failure is logged
                // and makes the result empty, but the second report is still sent.
                mes.mes_reportEtAlarm(EquipNumber.Trim(), "RUN", WarnId.Trim(), AlarmMsg.Trim(), AlarmState.Trim(), out resp);
                if (!bRes || !resp.ExecSucc)
                {
                    m_strErrMsg = "ALM_ET fail:" + resp.RespMsg;
                    writeLog(this, m_strErrMsg);
                    bRes = false;
                }

                string Warnuuid = Uuid.Trim();
                string closeFlag = "closed";
                // AlarmState is compared untrimmed here and below, so only exactly "0" marks the
                // alarm closed; any other value opens it.
                if (AlarmState != "0")
                {
                    closeFlag = "open";
                    if (Warnuuid == "")
                    {
                        // A missing uuid for an open alarm is built from the current tick count
                        // plus the lowercased letters and digits of the equipment number, e.g.
                        // "AB-12" gives the ticks followed by "ab12".
                        Warnuuid = System.DateTime.Now.Ticks.ToString() + Regex.Replace(EquipNumber, @"[^A-Za-z0-9]", "").ToLower();
                    }
                }


                AteInfo ateInfo = new AteInfo();
                ApiPostModels respo;
                // Uses exeName and exeVer from base setup, so an empty exe name or version is sent
                // if GetPathAndVer failed.
                if (!ateInfo.ate_ReportWarn(fac, EquipNumber.Trim(), PartNumber, exeName, exeVer, "Equipment", WarnType2, WarnType3, WarnId, WarnGrade, AlarmMsg,
                                closeFlag, "", Warnuuid, out respo) || !respo.ExecSucc)
                {
                    m_strErrMsg = "AteReportWarn fail:" + respo.RespMsg;
                    writeLog(this, m_strErrMsg);
                    bRes = false;
                }

                // Reaching the empty return means at least one of the two reports failed; the
                // error message holds the last failure.
                if (bRes)
                {
                    if (AlarmState == "0")
                    {
                        return "closed";
                    }
                    else
                    {
                        return Warnuuid;
                    }
                }
            }
            catch (Exception e)
            {
                m_strErrMsg = "AlarmReport Exception:" + e.ToString();
                writeLog(this, m_strErrMsg);
            }
            return "";
        }
    }
}
