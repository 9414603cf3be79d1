using System.Linq;
using GalriDex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalriDex.Tests
{
    /// <summary>
    /// The library keeps its state in static fields: this puts them back as a new process has them.
    /// </summary>
    public class TestState : PelvivioBase
    {
        /// <summary>
        /// Tests share these static fields, which is also why the assembly turns off parallel
        /// tests.
        /// </summary>
        public static void Reset()
        {
            m_EquipNumber = "";
            IsUploadDllVer = false;
            IsUploadExeVer = false;
        }

        /// <summary>
        /// Empties the register of machines and the version reports, then registers one machine.
        /// </summary>
        public static void Register(string equipNumber, string licType, string mac, string id)
        {
            MysqlOp db = new MysqlOp("SZ");
            // Names carry their schema because both databases sit on the one server MysqlOp("SZ")
            // reaches.
            db.ExecuteDb("DELETE FROM fksfcdb3.FPC_ET_EQUIP_NUMBER");
            db.ExecuteDb("DELETE FROM dcdb.ate_sw_monitor_log");
            // Values go by column position: number, licence type, MAC, ID.
            db.ExecuteDb(string.Format("INSERT INTO fksfcdb3.FPC_ET_EQUIP_NUMBER VALUES ('{0}','{1}','{2}','{3}')", equipNumber, licType, mac, id));
        }

        public static string Mac()
        {
            return new PelvivioBase().GetFirstMac();
        }

        public static string DashedMac()
        {
            string mac = Mac();
            // AABBCCDDEEFF becomes AA-BB-CC-DD-EE-FF, the form stored in the register.
            return string.Join("-", Enumerable.Range(0, 6).Select(i => mac.Substring(2 * i, 2)));
        }
    }
}
