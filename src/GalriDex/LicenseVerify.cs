/*
 * Resolves this machine's equipment number from a license row in an Oracle table. GetEquipNumber
 * chooses the lookup key: the given fixture id, or the local MAC address when the id is blank. It
 * queries through OracleOp, stores the row's license type and equipment id in inherited fields,
 * and passes the values to LicenseCheckStr. m_EquipNumber is set only when that check passes.
 * Failures return an empty string and, except when no MAC is found, leave a reason in m_strErrMsg.
 */
using System;
using System.Text.RegularExpressions;

namespace GalriDex
{
    public class LicenseVerify : PelvivioBase
    {
        /// <summary>
        /// 根据id获得EquipNumber供init函数调用
        /// </summary>
        /// <returns></returns>
        public string GetEquipNumber(string id)
        {
            try
            {
                // The MAC is fetched once and cached in m_FirstMac; if none is found the lookup
                // stops without setting m_strErrMsg.
                if (m_FirstMac == "")
                {
                    m_FirstMac = GetFirstMac();
                }
                if (m_FirstMac == "")
                {
                    return "";
                }
                // Single quotes are doubled so an id containing one stays inside the SQL string
                // literal; a null id throws here and ends in the catch, returning an empty string.
                string sql = string.Format("SELECT EquipNumber,LicType,EquipMac,EquipId FROM FPC_ET_EQUIP_NUMBER WHERE EquipId = '{0}'", id.Trim().Replace("'", "''"));
                if (id.Trim() == "")
                {
                    // Reformats the first twelve characters of the cached MAC into dash-separated
                    // pairs, e.g. "AABBCCDDEEFF" becomes "AA-BB-CC-DD-EE-FF"; a shorter value
                    // makes Substring throw.
                    string licmac = m_FirstMac.Substring(0,2) + "-" + m_FirstMac.Substring(2,2) + "-" + m_FirstMac.Substring(4,2) +
                        "-" + m_FirstMac.Substring(6,2) + "-" + m_FirstMac.Substring(8,2) + "-" + m_FirstMac.Substring(10,2);
                    sql = string.Format("SELECT EquipNumber,LicType,EquipMac,EquipId FROM FPC_ET_EQUIP_NUMBER WHERE EquipMac = '{0}'", licmac.Replace("'", "''"));
                }                

                string db = "";
                // OracleOp recognises only "SZ", "XFY" and "IN". Its ExecuteQuery catches
                // connection errors and returns an empty table, so a database failure also shows
                // up as the not-registered message below.
                db = GetDbFac(m_FactoryCode, "Oracle");
                OracleOp dbop = new OracleOp(db);
                System.Data.DataTable dt = dbop.ExecuteQuery(sql);
                if (dt.Rows.Count == 0)
                {
                    m_strErrMsg = string.Format("本機Mac地址【{0}】或治具id【{1}】未在{2}註冊設備編號",
                        m_FirstMac, id, db);
                    writeLog(this,m_strErrMsg);
                    return "";
                }
                // Only the first matching row is used; m_LicType and m_EquipId are stored before
                // the check, so they keep these values even when it fails.
                string tmpNum = dt.Rows[0]["EquipNumber"].ToString().Trim();
                string tmpMac = dt.Rows[0]["EquipMac"].ToString().Trim();
                m_LicType = dt.Rows[0]["LicType"].ToString().Trim();
                m_EquipId = dt.Rows[0]["EquipId"].ToString().Trim();
                if (LicenseCheckStr(m_FirstMac,id, tmpNum, m_LicType, tmpMac, m_EquipId))
                {
                    m_EquipNumber = tmpNum;
                    return m_EquipNumber;
                }
            }
            catch (Exception ex)
            {
                m_strErrMsg = "GetEquipNumber Init Exception:" + ex.ToString();
                writeLog(this, m_strErrMsg);
            }
            return "";
        }

        /// <summary>
        /// Mac地址或Id必須有且只能有一個匹配校驗通過，license與上位系統映射關系
        /// </summary>
        /// <param name="licMac"></param>
        /// <param name="licId"></param>
        /// <param name="strEquipNumber"></param>
        /// <param name="strType"></param>
        /// <param name="strMac"></param>
        /// <param name="strId"></param>
        /// <returns></returns>
        private bool LicenseCheckStr(string licMac,string licId, string strEquipNumber, string strType, string strMac, string strId)
        {
            // MACs are upper-cased and stripped of every non-alphanumeric character, so "aa:bb-cc"
            // and "AABBCC" compare equal; ids lose only spaces and colons and stay case-sensitive.
            string st_licMac = Regex.Replace(licMac.ToUpper(), "[^a-zA-Z0-9]", "");
            string st_mac = Regex.Replace(strMac.ToUpper(), "[^a-zA-Z0-9]", "");
            string st_licId = licId.Replace(" ", "").Replace(":", "");
            string st_id = strId.Replace(" ", "").Replace(":", "");
            
            int sucess = 1;
            // For the Mac type the local MAC must match a non-empty registered MAC. A given id
            // must equal the equipment number rather than EquipId, and an empty id is accepted.
            if (strType == "Mac")
            {
                if (licId != "" && licId != strEquipNumber)
                {
                    m_strErrMsg = string.Format("設備license校驗不通過:license類型為{0},license中機台編號:{1},輸入的機台編號(治具ID):{2}",
                    strType,strEquipNumber, licId);
                    sucess = 0;
                }
                
                if (st_mac == "" || st_licMac != st_mac)
                {
                    m_strErrMsg = string.Format("設備license校驗不通過:license類型為{0},license中的mac地址:{1},本機mac地址:{2}",
                    strType,strMac, licMac);
                    sucess = 0;
                }
            }
            else if(strType == "Id")
            {
                // The Id type needs a non-empty id equal to EquipId after normalising, e.g. "AB
                // 12:3" matches "AB123"; a MAC-based lookup with a blank id therefore fails here.
                if (licId == "" || st_licId != st_id)
                {
                    m_strErrMsg = string.Format("設備license校驗不通過:license類型為{0},license中的治具ID:{1},輸入的治具ID:{2}",
                    strType, strId, licId);
                    sucess = 0;
                }
            }
            else if (strType == "MacId")
            {
                // MacId requires both the id check and the MAC check to pass.
                if (licId == "" || st_licId != st_id)
                {
                    m_strErrMsg = string.Format("設備license校驗不通過:license類型為{0},license中的治具ID:{1},輸入的治具ID:{2}",
                    strType, strId, licId);
                    sucess = 0;
                }

                if (st_mac == "" || st_licMac != st_mac)
                {
                    m_strErrMsg = string.Format("設備license校驗不通過:license類型為{0},license中的mac地址:{1},本機mac地址:{2}",
                    strType, strMac, licMac);
                    sucess = 0;
                }
            }
            else
            {
                m_strErrMsg = string.Format("設備license校驗不通過:license類型無效{0}", strType);
                sucess = 0;
            }
            // Every check runs even after one fails, so when several fail, m_strErrMsg and the log
            // keep only the last message.
            if (sucess == 0)
            {
                writeLog(this, m_strErrMsg);
            }
            return sucess == 0 ? false : true;
        }
    }
}
