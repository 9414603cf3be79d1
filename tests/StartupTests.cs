/*
 * Checks what the first construction of the library in a process does: it writes the machine's
 * licence file and records two version rows in ate_sw_monitor_log. Register empties the tables
 * beforehand, and TestState.Reset clears the static state so that the next construction counts as
 * first.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using GalriDex;
using Xunit;

namespace GalriDex.Tests
{
    public class StartupTests
    {
        [Fact]
        public void FirstConstructionWritesLicenceAndReportsVersionsOnce()
        {
            string mac = TestState.Mac();
            TestState.Register("EQ-T1", "Mac", TestState.DashedMac(), "");
            TestState.Reset();

            new GalriDexLib(PELVIVIO_FACTORY.SZ_SG);

            // The file is named after the equipment number and holds the number, the type, the MAC
            // without dashes, a 14-digit timestamp and a 32-character lowercase hex line.
            string[] lic = File.ReadAllLines("C:\\AV\\AteAgent\\License\\EQ-T1.lic");
            Assert.Equal("EquipNumber: EQ-T1", lic[0]);
            Assert.Equal("LicType: Mac", lic[1]);
            Assert.Equal("EquipMac: " + mac, lic[2]);
            Assert.Matches("^DateTime: [0-9]{14}$", lic[3]);
            Assert.Matches("^[0-9a-f]{32}$", lic[4]);

            string dll = new System.Uri(typeof(GalriDexLib).Assembly.CodeBase).LocalPath;
            string query = "SELECT SoftWareType,SoftWareName,SoftWareVer,InstallPath FROM ate_sw_monitor_log WHERE EquipNumber='EQ-T1' ORDER BY SoftWareType";
            DataTable dt = new MysqlOp("SZ").QueryDb(query);
            // Rows are sorted by type, so the dll row comes before the equip row; the dll row
            // carries the library's file version and path.
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("dll", dt.Rows[0]["SoftWareType"]);
            Assert.Equal("GalriDex", dt.Rows[0]["SoftWareName"]);
            Assert.Equal(FileVersionInfo.GetVersionInfo(dll).FileVersion, dt.Rows[0]["SoftWareVer"]);
            Assert.Equal(dll, dt.Rows[0]["InstallPath"]);
            Assert.Equal("equip", dt.Rows[1]["SoftWareType"]);

            // After a second reset and construction the table still holds two rows, so reporting
            // again adds none.
            TestState.Reset();
            new GalriDexLib(PELVIVIO_FACTORY.SZ_SG);
            Assert.Equal(2, new MysqlOp("SZ").QueryDb(query).Rows.Count);
        }

        [Fact]
        public void UnregisteredMachineStandsAsItsMac()
        {
            TestState.Register("EQ-OTHER", "Mac", "00-00-00-00-00-00", "");
            TestState.Reset();

            // When this machine's MAC is not registered, its MAC is recorded as the equipment
            // number.
            new PelvivioBase(PELVIVIO_FACTORY.SZ_SG);

            DataTable dt = new MysqlOp("SZ").QueryDb("SELECT EquipNumber FROM ate_sw_monitor_log WHERE SoftWareType='dll'");
            Assert.Equal(TestState.Mac(), dt.Rows[0]["EquipNumber"]);
        }
    }
}
