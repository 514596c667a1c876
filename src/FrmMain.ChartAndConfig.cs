/*
 * Provides the main form's handlers for two battery protection-mode buttons, live voltage and
 * current charting, Excel export and import of chart data, INI parameter files, and batch download
 * to a connected device. btn_Start_Click both starts and stops recording. It uses the button's own
 * text as its on/off state. When starting, it resets ChartStartTime, MainChart and ChartData. Each
 * ChartTimer tick then plots one reading and appends a row to ChartData, which can be saved to
 * Excel when recording stops. The INI open and save handlers use the same section and key names,
 * so a saved file loads back into the same fields. Batch download checks the values and the
 * password before it runs DownLoad on a background task.
 */
using BMSBatteryDAL;
using BMSBatteryModels;
using SeeSharpTools.JY.GUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TorvaLio
{
    public partial class FrmMain : Form
    {
        private void btn_Mode2_Click(object sender, EventArgs e)
        {
            // Without a connection, only a notice is shown and no command is sent.
            if (ConnectState)
            {
                // isBootLoading is raised before the mode command and lowered after the result is
                // shown. Thread.Sleep blocks the UI thread for 500 ms before the exchange.
                isBootLoading = true;
                Thread.Sleep(500);
                // The command is retried once, so it is sent at most twice. Failure is reported
                // only if both tries return false.
                if (modbus.modrtu.SetPAndFeMode())
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "磷酸铁电池保护模式设置成功！" : " Success", "磷酸铁电池保护模式").Show();
                }
                else
                {
                    if (modbus.modrtu.SetPAndFeMode())
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "磷酸铁电池保护模式设置成功！" : " Success", "磷酸铁电池保护模式").Show();
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "磷酸铁电池保护模式设置失败！" : " Fail", "磷酸铁电池保护模式").Show();
                    }
                }
                isBootLoading = false;
            }
            else
            {
                if (Program.myLang == Language.Chinese)
                {
                    new FrmMsgWithoutAck("设备未连接！", "重启电池").Show();
                }
                else
                {
                    new FrmMsgWithoutAck("Device is not Connected！", "Tips").Show();
                }

            }
        }

        private void btn_Mode3_Click(object sender, EventArgs e)
        {
            // Same flow as btn_Mode2_Click, with SetTiAndLiMode in place of SetPAndFeMode and its
            // own messages.
            if (ConnectState)
            {
                isBootLoading = true;
                Thread.Sleep(500);
                // A false result gets exactly one retry before the failure message is shown.
                if (modbus.modrtu.SetTiAndLiMode())
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "钛酸锂电池保护模式设置成功！" : " Success", "钛酸锂电池保护模式").Show();
                }
                else
                {
                    if (modbus.modrtu.SetTiAndLiMode())
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "钛酸锂电池保护模式设置成功！" : " Success", "钛酸锂电池保护模式").Show();
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "钛酸锂电池保护模式设置失败！" : " Fail", "钛酸锂电池保护模式").Show();
                    }
                }
                isBootLoading = false;
            }
            else
            {
                if (Program.myLang == Language.Chinese)
                {
                    new FrmMsgWithoutAck("设备未连接！", "重启电池").Show();
                }
                else
                {
                    new FrmMsgWithoutAck("Device is not Connected！", "Tips").Show();
                }

            }
        }

        private void btn_Start_Click(object sender, EventArgs e)
        {
            // Recording state comes from the button caption, compared against the label for the
            // current language. "Start" or "开始采集" means the next click starts recording, and any
            // other text means it stops.
            bool isStart = Program.myLang == Language.Chinese ? btn_Start.Text == "开始采集" : btn_Start.Text == "Start";
            if (isStart)
            {
                // ChartTimer_Tick measures elapsed time from ChartStartTime, so it must be reset
                // here before the timer starts.
                ChartStartTime = DateTime.Now;
                //电压电流图表
                MainChart.Clear();
                MainChart.XDataType = StripChartX.XAxisDataType.TimeStamp;
                MainChart.TimeStampFormat = "HH:mm:ss";
                // The chart keeps a window of 5000 points. At one point per tick, that covers 5000
                // ticks of history.
                MainChart.DisplayPoints = 5000;
                MainChart.SeriesCount = 2;
                MainChart.Series[0].Name = Program.myLang == Language.Chinese ? "电池电压" : "Voltage";
                MainChart.Series[1].Name = Program.myLang == Language.Chinese ? "电池电流" : "Current";
                // Both Y axes are fixed at 0 to 120, and neither autoscales. Voltage and current
                // readings outside that range are drawn off-scale.
                MainChart.AxisY.AutoScale = false;
                MainChart.AxisY.Maximum = 120;
                MainChart.AxisY.Minimum = 0;
                MainChart.AxisY2.AutoScale = false;
                MainChart.AxisY2.Maximum = 120;
                MainChart.AxisY2.Minimum = 0;
                // A new table is made on every start, so the rows from an earlier run are dropped.
                // The columns are, in order, time, voltage and current. ChartTimer_Tick adds rows
                // in that order, and the import handler reads them back in that order.
                ChartData = new System.Data.DataTable();
                ChartData.Columns.Add("采集时间", Type.GetType("System.String"));
                ChartData.Columns.Add("电压", Type.GetType("System.String"));
                ChartData.Columns.Add("电流", Type.GetType("System.String"));
                //开始采集
                ChartTimer.Start();
                btn_Start.Text = Program.myLang == Language.Chinese ? "停止采集" : "Stop";
                btn_Start.Image = Properties.Resources.stop;
            }
            else
            {
                //将数据记录保存下来
                if (ChartData.Rows.Count > 0)
                {
                    DialogResult dialogResult = new FrmMsgWithAck(Program.myLang == Language.Chinese ? "是否保存数据至文件?" : "Save Data To File?",
                        Program.myLang == Language.Chinese ? "生成记录" : "Save").ShowDialog();
                    if (dialogResult== DialogResult.OK)
                    {
                        SaveFileDialog saveDialog = new SaveFileDialog();
                        saveDialog.Title = Program.myLang == Language.Chinese ? "请选择数据路径" : "Please Select File";
                        saveDialog.Filter = "excel | *.xls;*.xlsx";
                        saveDialog.OverwritePrompt = true;
                        saveDialog.FileName = Program.myLang == Language.Chinese ? "数据记录" : "Data";
                        if (saveDialog.ShowDialog()==DialogResult.OK)
                        {
                            // A false return from DataTableToExcel shows no message, and recording
                            // stops anyway.
                            if (NPOIExcel.DataTableToExcel(ChartData, saveDialog.FileName))
                            {
                                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "生成记录成功！" : "Save Success", Program.myLang == Language.Chinese ? "生成记录" : "Save").Show();
                            }
                        }
                    }
                 
                }
                //停止采集
                ChartTimer.Stop();
                btn_Start.Text = Program.myLang == Language.Chinese ? "开始采集" : "Start";
                btn_Start.Image = Properties.Resources.start;
            }

        }
        private void MainChart_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Multiselect = false;
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                openFileDialog.Title = Program.myLang == Language.Chinese ? "请选择要打开CSV文件" : "Please Select CSV File";
                openFileDialog.Filter = "excel | *.xls;*.xlsx";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The second argument is passed as true. The check below then requires every
                    // first-column cell to parse as a date or time.
                    System.Data.DataTable dt = NPOIExcel.ExcelToDataTable(openFileDialog.FileName, true);
                    // A table without the three columns, or with a time cell that is not a time,
                    // is reported as a failed import.
                    if (dt != null && dt.Columns.Count >= 3 && dt.Rows.Cast<System.Data.DataRow>().All(row => DateTime.TryParse(Convert.ToString(row[0]), out _)))
                    {
                        // values holds series in its first index and rows in its second, so each
                        // row becomes one column. Column 1 feeds series 0 (voltage) and column 2
                        // feeds series 1 (current).
                        int rowCou = dt.Rows.Count;

                        double[,] values = new double[2, rowCou];
                        DateTime[] dateTimes = new DateTime[rowCou];
                        for (int i = 0; i < rowCou; i++)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                // Empty cells plot as zero rather than aborting the import.
                                if (dt.Rows[i][j + 1] is DBNull)
                                {
                                    values[j, i] = 0;
                                }
                                else
                                {
                                    try
                                    {
                                        // Text that cannot be converted also becomes 0. For
                                        // example, a row "12:00:05", "52.3", "abc" gives a voltage
                                        // of 52.3 and a current of 0.
                                        values[j, i] = Convert.ToDouble(dt.Rows[i][j + 1]);
                                    }
                                    catch (Exception)
                                    {
                                        values[j, i] = 0;
                                    }
                                }
                            }
                            // Rows saved by btn_Start_Click hold only "HH:mm:ss", so they parse as
                            // that time on the current day.
                            dateTimes[i] = Convert.ToDateTime(dt.Rows[i][0]);
                        }
                        // The axis is set to time stamps here as well. Importing without a prior
                        // start then still shows times on the X axis.
                        MainChart.XDataType = StripChartX.XAxisDataType.TimeStamp;
                        MainChart.TimeStampFormat = "HH:mm:ss";
                        MainChart.Plot(values, dateTimes);
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "导入失败，请检查文件内容" : "Import Failed", Program.myLang == Language.Chinese ? "导入数据" : "Import Data").Show();
                    }
                }
            }
        }

        private void ChartTimer_Tick(object sender, EventArgs e)
        {
            // While disconnected, a tick adds neither a row nor a point.
            if (ConnectState)
            {
                // A reading is added to values only when its key exists in CurrentPLCValue. If a
                // key is missing, fewer than two values are plotted for that tick.
                List<double> values = new List<double>();
                //电压
                float voltage = 0;
                if (CurrentPLCValue.ContainsKey("电池总电压"))
                {
                    // The total voltage is charted exactly as parsed, with no scaling. If parsing
                    // fails, 0 is charted and the label shows "0.0".
                    if (float.TryParse(CurrentPLCValue["电池总电压"].ToString(), out voltage))
                    {
                        values.Add(voltage);
                        lbl_Voltage.Text = voltage.ToString();
                    }
                    else
                    {
                        voltage = 0;
                        values.Add(0);
                        lbl_Voltage.Text = "0.0";
                    }
                }
                float current = 0;
                if (CurrentPLCValue.ContainsKey("电池总电流"))
                {
                    //电流
                    if (float.TryParse(CurrentPLCValue["电池总电流"].ToString(), out current))
                    {
                        // The register holds 10000 − A×10, as lbl_State reads it. Current is
                        // charted and stored as a magnitude in A, so charge and discharge plot the
                        // same way and fit the 0–120 axis.
                        current = Math.Abs((10000 - current) * 0.1f);
                        // For example, a raw value of 9980 gives |20 × 0.1| = 2.0 A, and 10020
                        // gives |−20 × 0.1| = 2.0 A as well.
                        values.Add(current);
                        lbl_Current.Text = current.ToString();
                    }
                    else
                    {
                        current = 0;
                        values.Add(0);
                        lbl_Current.Text = "0.0";
                    }
                    // Whole seconds since the start are counted, days included, and fractions of
                    // a second are ignored. The figure is the current reading times
                    // elapsed hours, not a running sum. For example, 2 A after 1800 s gives
                    // 2*1800/3600 = 1.
                    var duration = DateTime.Now - ChartStartTime;
                    int timesec = (int)duration.TotalSeconds;
                    // This label changes only when the current key is present, so without it the
                    // label keeps its last value.
                    lbl_Total.Text = (current* timesec/3600F).ToString();
                }

                //保存数据，生成数据表
                ChartData.Rows.Add(DateTime.Now.ToString("HH:mm:ss"), voltage, current);

                //绘制图形
                MainChart.PlotSingle(values.ToArray());
            }
        }

        /// <summary>
        /// 打开预设参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_OpenConfig_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Multiselect = false;
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                openFileDialog.Title = Program.myLang == Language.Chinese ? "请选择要打开INI文件" : "Please Select Ini File";
                openFileDialog.Filter = "INI文件 | *.ini";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // IniConfigHelper.filePath is shared state. The next read or write through
                    // IniConfigHelper, including btn_SaveConfig_Click, starts from this path until
                    // it is reassigned.
                    IniConfigHelper.filePath = openFileDialog.FileName;
                    // Every key is read from the "批量参数" section with an empty default. A key
                    // missing from the file clears its text box instead of keeping the old entry.
                    txt_set1.Text = IniConfigHelper.ReadIniData("批量参数", "充电失效保护电压", "");
                    txt_set2.Text = IniConfigHelper.ReadIniData("批量参数", "充电保护电压", "");
                    txt_set3.Text = IniConfigHelper.ReadIniData("批量参数", "充电保护电流", "");
                    txt_set4.Text = IniConfigHelper.ReadIniData("批量参数", "充电恢复电压", "");
                    txt_set5.Text = IniConfigHelper.ReadIniData("批量参数", "放电失效保护电压", "");
                    txt_set6.Text = IniConfigHelper.ReadIniData("批量参数", "放电保护电压", "");
                    txt_set7.Text = IniConfigHelper.ReadIniData("批量参数", "放电保护电流", "");
                    txt_set8.Text = IniConfigHelper.ReadIniData("批量参数", "放电恢复电压", "");

                    txt_set9.Text = IniConfigHelper.ReadIniData("批量参数", "放电峰值电流", "");
                    txt_set10.Text = IniConfigHelper.ReadIniData("批量参数", "均衡启控电压", "");
                    txt_set11.Text = IniConfigHelper.ReadIniData("批量参数", "电池容量设置", "");
                    txt_set12.Text = IniConfigHelper.ReadIniData("批量参数", "电池串数设置", "");
                    txt_actualPwd.Text = IniConfigHelper.ReadIniData("批量参数", "电池密码实际", "");
                    txt_setPwd.Text = IniConfigHelper.ReadIniData("批量参数", "电池密码设置", "");
                    dtp_Date.Text = IniConfigHelper.ReadIniData("批量参数", "机器码时间", "");
                    // An absent or empty key leaves the number as it is. Every other field simply
                    // becomes empty.
                    decimal machineCode;
                    if (decimal.TryParse(IniConfigHelper.ReadIniData("批量参数", "机器码序号", ""), out machineCode))
                    {
                        num_MachineCode.Value = machineCode;
                    }
                }
            }
        }

        /// <summary>
        /// 存储参数，便于下次打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_SaveConfig_Click(object sender, EventArgs e)
        {
            // The dialog asks before overwriting. The keys and section match those read in
            // btn_OpenConfig_Click.
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.Title = Program.myLang == Language.Chinese ? "请选择数据路径" : "Please Select Path";
            saveDialog.Filter = "INI文件 | *.ini";
            saveDialog.OverwritePrompt = true;
            saveDialog.FileName = Program.myLang == Language.Chinese ? "批量生产参数" : "Params ";
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                bool Success = true;
                // IniConfigHelper.filePath is pointed at the chosen file before any write, so
                // every key below goes to that file.
                IniConfigHelper.filePath = saveDialog.FileName;
                // &= does not short-circuit, so all sixteen keys are written even after one write
                // fails. A single false result makes the whole save report failure.
                Success &= IniConfigHelper.WriteIniData("批量参数", "充电失效保护电压", txt_set1.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "充电保护电压", txt_set2.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "充电保护电流", txt_set3.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "充电恢复电压", txt_set4.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "放电失效保护电压", txt_set5.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "放电保护电压", txt_set6.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "放电保护电流", txt_set7.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "放电恢复电压", txt_set8.Text.Trim());

                Success &= IniConfigHelper.WriteIniData("批量参数", "放电峰值电流", txt_set9.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "均衡启控电压", txt_set10.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "电池容量设置", txt_set11.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "电池串数设置", txt_set12.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "电池密码实际", txt_actualPwd.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "电池密码设置", txt_setPwd.Text.Trim());
                Success &= IniConfigHelper.WriteIniData("批量参数", "机器码时间", dtp_Date.Text.Trim());
                // The machine-code number is stored as its displayed text. On load,
                // decimal.TryParse reads it back.
                Success &= IniConfigHelper.WriteIniData("批量参数", "机器码序号", num_MachineCode.Text.Trim());
                if (!Success)
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "参数存储失败" : "Save Fail", Program.myLang == Language.Chinese ? "存储参数" : "Save Param").Show();
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "参数存储成功" : "Save Success", Program.myLang == Language.Chinese ? "存储参数" : "Save Param").Show();
                }
            }
        }

        /// <summary>
        /// 批量下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_DownLoad_Click(object sender, EventArgs e)
        {
            // Without a connection, nothing is checked or sent.
            if (ConnectState)
            {
                List<string> SetValue = new List<string>();
                // Only text boxes that sit directly in tp_批量生产 and have a non-empty Tag are
                // collected. They go into SetValue in the order of the page's Controls collection,
                // so VerifySetValue receives them in that order.
                for (int i = 0; i < tp_批量生产.Controls.Count; i++)
                {
                    var textBox = tp_批量生产.Controls[i] as TextBox;
                    if (textBox != null)
                    {
                        if (textBox.Tag != null && textBox.Tag.ToString().Length > 0)
                        {
                            SetValue.Add(textBox.Text.Trim());
                        }
                    }
                }

                if (VerifySetValue(SetValue) == false)
                {
                    new FrmMsgWithoutAck("请检查数据格式是否正确！", "批量下载").Show();
                }
                else
                {
                    // The password is checked locally for format first. Only a six-digit string
                    // reaches the device check.
                    if (VerifyPassword(txt_actualPwd.Text.Trim()))
                    {
                        //下载前进行密码验证，密码正确才能下载
                        var listPWD = new List<byte>();
                        var pwd = txt_actualPwd.Text.Trim();
                        for (int i = 0; i < pwd.Length; i++)
                        {
                            char p = pwd[i];
                            // VerifyPassword has confirmed that each character is a digit, so each
                            // one becomes a byte holding its digit value. For example, "123456"
                            // becomes bytes 1, 2, 3, 4, 5, 6.
                            listPWD.Add((byte)Convert.ToInt16(p.ToString()));
                        }
                        // If the device rejects the password, the handler returns, and DownLoad is
                        // never started.
                        if (modbus.modrtu.VerifyPassword(listPWD.ToArray()) == false)
                        {
                            new FrmMsgWithoutAck("密码错误，无法进行批量下载", "批量下载").Show();
                            return;
                        }
                    }
                    else
                    {
                        new FrmMsgWithoutAck("原始密码格式不正确", "批量下载").Show();
                        return;
                    }

                    // DownLoad runs on a long-running task so the UI thread stays free during the
                    // transfer. The handler returns without waiting for it to finish.
                    var downloadTask = new Task(() =>
                    {
                        DownLoad();
                    }, TaskCreationOptions.LongRunning);
                    downloadTask.Start();
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！",
                    Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
            }

        }

        /// <summary>
        /// Accepts only exactly six decimal digits. So "123456" passes, while "12345", "12a456",
        /// "-12345" and "+12345" fail. This check guarantees every character is a decimal digit
        /// before the caller converts them to bytes one by one.
        /// </summary>
        private bool VerifyPassword(string pwd)
        {
            // Checking the length first keeps the string within six digits, which always fits in a
            // ulong. The parse below is therefore only a character check.
            if (pwd.Length != 6)
                return false;
            ulong a = 0;
            // NumberStyles.None also rejects leading or trailing whitespace. The parsed value is
            // discarded, and only success matters.
            if (!ulong.TryParse(pwd, System.Globalization.NumberStyles.None, null, out a))
                return false;
            return true;
        }

    }
}
