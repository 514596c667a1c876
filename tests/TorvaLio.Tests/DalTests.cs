/*
 * Checks the data helpers the command jobs rest on: INI reading and writing with Chinese section
 * and key names, Excel save and load of a chart-style table in both file formats, and the
 * digits-only rule for typed numbers.
 */
using System;
using System.Data;
using System.IO;
using BMSBatteryDAL;
using Xunit;

namespace TorvaLio.Tests
{
    /// <summary>
    /// The INI, Excel and input rules that the batch-config, chart and download jobs rest on.
    /// </summary>
    public class DalTests
    {
        [Fact]
        public void IniKeepsChineseKeysAndOtherSectionsAndGivesDefaultForMissingKey()
        {
            // The file sits in a new directory that does not exist yet, so the first read must
            // fall back to the default.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "批量生产参数.ini");
            Assert.Equal("默认", IniConfigHelper.ReadIniData("批量参数", "充电保护电压", "默认", path));

            // Setting filePath lets the calls without a path use this file. A second write to the
            // same key keeps the last value, and the other section survives.
            IniConfigHelper.filePath = path;
            Assert.True(IniConfigHelper.WriteIniData("批量参数", "充电保护电压", "3650"));
            Assert.True(IniConfigHelper.WriteIniData("当前语言", "语言名称", "英文", path));
            Assert.True(IniConfigHelper.WriteIniData("批量参数", "充电保护电压", "3600"));
            Assert.True(IniConfigHelper.WriteIniData("批量参数", "机器码序号", "7"));

            Assert.Equal("3600", IniConfigHelper.ReadIniData("批量参数", "充电保护电压", ""));
            Assert.Equal("7", IniConfigHelper.ReadIniData("批量参数", "机器码序号", "", path));
            Assert.Equal("英文", IniConfigHelper.ReadIniData("当前语言", "语言名称", "中文", path));
            // A missing key in an existing section, and an existing key asked for in another
            // section, both return the given default.
            Assert.Equal("", IniConfigHelper.ReadIniData("批量参数", "电池密码设置", ""));
            Assert.Equal("x", IniConfigHelper.ReadIniData("其他", "充电保护电压", "x"));
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void ChartTableSavedAndLoadedBackWithHeaderRow(string extension)
        {
            var table = new DataTable();
            table.Columns.Add("采集时间", typeof(string));
            table.Columns.Add("电压", typeof(string));
            table.Columns.Add("电流", typeof(string));
            // Numbers go into string columns as floats. On reading back, the voltage is compared
            // to three decimals, and the time text must convert to a DateTime with that time of
            // day.
            table.Rows.Add("10:00:01", 52.8f, 5f);
            table.Rows.Add("10:00:02", 52.81f, 4.9f);
            string path = Ui.TempFile(extension);

            Assert.True(NPOIExcel.DataTableToExcel(table, path));
            DataTable back = NPOIExcel.ExcelToDataTable(path, true);

            Assert.Equal(new[] { "采集时间", "电压", "电流" }, new[] { back.Columns[0].ColumnName, back.Columns[1].ColumnName, back.Columns[2].ColumnName });
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal(52.81, Convert.ToDouble(back.Rows[1][1]), 3);
            Assert.Equal(new TimeSpan(10, 0, 2), Convert.ToDateTime(back.Rows[1][0]).TimeOfDay);
        }

        /// <summary>
        /// Only plain digit strings pass. Empty text, a decimal point, a sign, a letter and a
        /// leading space all fail.
        /// </summary>
        [Theory]
        [InlineData("3650", true)]
        [InlineData("0", true)]
        [InlineData("", false)]
        [InlineData("36.5", false)]
        [InlineData("-5", false)]
        [InlineData("12a", false)]
        [InlineData(" 1", false)]
        public void IsNumberAcceptsDigitsOnly(string text, bool expected)
        {
            Assert.Equal(expected, DataValidate.IsNumber(text));
        }
    }
}
