/*
 * GetEquipNumber should return the registered equipment number only when the licence type is met.
 * Id needs the fixture id, Mac needs this machine's MAC, and MacId needs both. The last row shows
 * that under Mac a given id is refused even with a matching MAC. A refusal returns empty with the
 * licence error message.
 */
using GalriDex;
using Xunit;

namespace GalriDex.Tests
{
    public class LicenseTests
    {
        [Theory]
        [InlineData("Id", false, "FX-01", "FX-01", "EQ-L1")]
        [InlineData("Mac", true, "", "", "EQ-L1")]
        [InlineData("MacId", true, "FX-01", "FX-01", "EQ-L1")]
        [InlineData("MacId", false, "FX-01", "FX-01", "")]
        [InlineData("Mac", true, "EQ-L2", "EQ-L2", "")]
        public void GetEquipNumberChecksTheLicence(string licType, bool withMac, string equipId, string id, string expected)
        {
            // Cases that must fail the MAC check register a fixed MAC instead of this machine's.
            TestState.Register("EQ-L1", licType, withMac ? TestState.DashedMac() : "11-22-33-44-55-66", equipId);
            GalriDexLib lib = new GalriDexLib(PELVIVIO_FACTORY.SZ_SG);

            Assert.Equal(expected, lib.GetEquipNumber(id));
            if (expected == "")
            {
                Assert.StartsWith("設備license校驗不通過", lib.GetErrorMsg());
            }
        }

        [Fact]
        public void UnregisteredIdIsRefused()
        {
            TestState.Register("EQ-L1", "Id", "", "FX-01");
            GalriDexLib lib = new GalriDexLib(PELVIVIO_FACTORY.SZ_SG);

            // An id missing from the register is refused with its own message, not the licence
            // one.
            Assert.Equal("", lib.GetEquipNumber("FX-99"));
            Assert.Contains("未在SZ註冊設備編號", lib.GetErrorMsg());
        }
    }
}
