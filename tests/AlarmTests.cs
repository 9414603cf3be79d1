/*
 * Runs GalriDexLib.AlarmReport against the HTTP server on GALRIDEX_SERVER_PORT (18080 when unset).
 * Each test checks both the value it returns and the JSON bodies recorded in received.jsonl.
 * Opening an alarm is expected to send two requests, an alarm record and then a warn report, and
 * to return the uuid. Closing returns "closed", and a refused close returns empty and sets the
 * error message.
 */
using System;
using System.IO;
using System.Linq;
using GalriDex;
using GalriDex.Api;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GalriDex.Tests
{
    public class AlarmTests
    {
        /// <summary>
        /// Four levels up from the test output folder reaches the folder that holds stubs.
        /// </summary>
        private static readonly string Received = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "received.jsonl");

        public AlarmTests()
        {
            // xUnit makes a new instance for every test, so the static endpoints are set again
            // each time; both come from one port, with MES under /wsrv.
            string server = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("GALRIDEX_SERVER_PORT") ?? "18080");
            PelvivioMES.cfgStr = server + "/wsrv";
            AteInfo.cfgStr = server;
        }

        private static JObject[] LastReceived(int count)
        {
            // Reverse, Take, Reverse keeps the last count lines in file order, so sent[0] is the
            // earlier request; only each line's body field is returned.
            return File.ReadAllLines(Received).Reverse().Take(count).Reverse().Select(l => (JObject)JObject.Parse(l)["body"]).ToArray();
        }

        [Fact]
        public void OpenThenCloseAlarm()
        {
            GalriDexLib lib = new GalriDexLib(PELVIVIO_FACTORY.SZ_SG);

            string uuid = lib.AlarmReport("2", "W01", "1", "door open", "", "EQ-A1", "PN1", "", "");
            // The uuid is digits followed by the equipment number lowercased with its dash
            // dropped: EQ-A1 ends in eqa1.
            Assert.Matches("^[0-9]+eqa1$", uuid);
            JObject[] sent = LastReceived(2);
            Assert.Equal("EQ-A1", (string)sent[0]["EQP_ID"]);
            Assert.Equal("W01", (string)sent[0]["data"]["ALMCODE"]);
            Assert.Equal("door open", (string)sent[0]["data"]["ALM_MSG"]);
            JToken warn = sent[1]["Content"];
            Assert.Equal("EQ-A1", (string)warn["EquipNumber"]);
            Assert.Equal("W01", (string)warn["WarnId"]);
            Assert.Equal("2", (string)warn["WarnGrade"]);
            Assert.Equal("open", (string)warn["State"]);
            Assert.Equal(uuid, (string)warn["Uuid"]);

            // Closing passes the uuid from the open call with state "0".
            Assert.Equal("closed", lib.AlarmReport("2", "W01", "0", "door open", uuid, "EQ-A1", "PN1", "", ""));
            Assert.Equal("closed", (string)LastReceived(1)[0]["Content"]["State"]);
        }

        [Fact]
        public void ServerRefusalReturnsEmpty()
        {
            GalriDexLib lib = new GalriDexLib(PELVIVIO_FACTORY.SZ_SG);

            // A uuid the server does not hold makes the close fail.
            Assert.Equal("", lib.AlarmReport("2", "W01", "0", "door open", "not-held", "EQ-A1", "PN1", "", ""));
            Assert.StartsWith("AteReportWarn fail:", lib.GetErrorMsg());
        }
    }
}
