/*
 * A refused alarm (equipment number of only a space) should set the error message and raise
 * OnShowRunLogHandler with a line ending in the class name and message. That line should also
 * appear in the monthly log file under the working directory, the buffer log should stay empty,
 * and ClearErrorMsg then empties the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalriDex;
using Xunit;

namespace GalriDex.Tests
{
    public class LogTests
    {
        [Fact]
        public void RefusedAlarmIsLoggedToFileAndEvent()
        {
            List<string> shown = new List<string>();
            PelvivioAlarm alarm = new PelvivioAlarm();
            alarm.OnShowRunLogHandler += (obj, msg) => shown.Add(msg);

            Assert.Equal("", alarm.AlarmReport("2", "W01", "1", "door open", "", " ", "PN1", "", ""));

            string message = "AteReportWarn參數【EquipNumber】不允許為空";
            Assert.Equal(message, alarm.GetErrorMsg());
            Assert.Contains(shown, line => line.EndsWith("GalriDex.PelvivioAlarm$ " + message));
            string log = Directory.GetCurrentDirectory() + "\\GalriDex_log\\GalriDex_" + DateTime.Now.ToString("yyyyMM") + ".log";
            Assert.Contains(shown[shown.Count - 1], File.ReadAllText(log));
            Assert.Empty(alarm.getBufferLog());

            alarm.ClearErrorMsg();
            Assert.Equal("", alarm.GetErrorMsg());
        }
    }
}
