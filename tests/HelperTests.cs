/*
 * Checks three helpers that need no server: the form and order of the MAC list, turning a
 * DataSet's first table into a string grid, and the date format used when ApiReportWarn is
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalriDex;
using GalriDex.Api;
using Newtonsoft.Json;
using Xunit;

namespace GalriDex.Tests
{
    public class HelperTests
    {
        [Fact]
        public void MacListIsSortedEthernetMacs()
        {
            PelvivioBase av = new PelvivioBase();
            List<string> macs = av.GetMacList();

            Assert.NotEmpty(macs);
            // Each MAC is twelve digits or capitals with no separators, and GetFirstMac is the
            // first entry of the sorted list.
            Assert.All(macs, mac => Assert.Matches("^[0-9A-Z]{12}$", mac));
            List<string> sorted = new List<string>(macs);
            sorted.Sort();
            Assert.Equal(sorted, macs);
            Assert.Equal(macs[0], av.GetFirstMac());
        }

        [Fact]
        public void ConvertDataSetTakesTheFirstTable()
        {
            DataSet ds = new DataSet();
            DataTable dt = ds.Tables.Add();
            dt.Columns.Add("A");
            dt.Columns.Add("B", typeof(int));
            dt.Rows.Add("x", 1);
            dt.Rows.Add("y", 2);
            PelvivioBase av = new PelvivioBase();

            // Every cell becomes a string, so the int 1 comes back as "1"; a DataSet with no table
            // gives null rather than an empty grid.
            Assert.Equal(new string[,] { { "x", "1" }, { "y", "2" } }, av.ConvertDataSet(ds));
            Assert.Null(av.ConvertDataSet(new DataSet()));
        }

        [Fact]
        public void JsonDatesUseTheCustomFormat()
        {
            string json = JsonConvert.SerializeObject(new ApiReportWarn { WarnTime = new DateTime(2026, 1, 2, 3, 4, 5) });
            // Dates are written as yyyy-MM-dd HH:mm:ss and read back to the same DateTime.
            Assert.Contains("\"WarnTime\":\"2026-01-02 03:04:05\"", json);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), JsonConvert.DeserializeObject<ApiReportWarn>(json).WarnTime);
        }
    }
}
