/*
 * Drives the program's main window, connected to a running Board, through each command page: chart
 * capture with its Excel round trip, batch download and its refusals, INI save and reopen, machine
 * code, protection presets, current calibration, record clearing, protocol switch and lease
 * settings. Each test opens the Board and the Window in using blocks, so both are closed even when
 * an assertion fails. Results are mostly confirmed by values the program reads back from the
 * board, not by the boxes the test typed into. Poll waits on the data page until a value has been
 * polled, then returns to the page under test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BMSBatteryDAL;
using BMSBatteryUserControl;
using SeeSharpTools.JY.GUI;
using Xunit;

namespace TorvaLio.Tests
{
    /// <summary>
    /// The command jobs: chart, batch production, general settings, lease, each from the window.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// Twelve values for txt_set1 to txt_set12. The first, 3600, differs from the 3650 the
        /// board starts with, so a successful download shows up as a changed charge protection
        /// value.
        /// </summary>
        static readonly string[] BatchValues = { "3600", "3350", "3750", "900", "2600", "2950", "2300", "1100", "2100", "3350", "120", "16" };

        /// <summary>
        /// Copies one series' points inside Ui.Run with ToList, so the caller keeps a snapshot that
        /// later samples don't change. The chart test's asserts show series 0 holding voltage and
        /// series 1 current.
        /// </summary>
        static List<double> Points(Window w, int series)
        {
            var all = w.Get<StripChartX>("MainChart").Series[series];
            return Ui.Run(() => Ui.Get<List<double>>(all, "Values").ToList());
        }

        /// <summary>
        /// Fills every batch box: BatchValues, the given current password, new password 654321,
        /// machine number 5 and a fixed date. The default password is the one the board accepts;
        /// any other value drives the format or wrong-password refusal.
        /// </summary>
        static void FillBatch(Window w, string password = "123456")
        {
            Ui.Run(() =>
            {
                for (int i = 0; i < 12; i++)
                {
                    w.Get<TextBox>("txt_set" + (i + 1)).Text = BatchValues[i];
                }
                w.Get<TextBox>("txt_actualPwd").Text = password;
                w.Get<TextBox>("txt_setPwd").Text = "654321";
                w.Get<NumericUpDown>("num_MachineCode").Value = 5;
                w.Get<DateTimePicker>("dtp_Date").Value = new DateTime(2026, 12, 13);
            });
        }

        /// <summary>
        /// Builds a workbook whose first row names the columns and whose other rows are data, and
        /// asserts that the write succeeds. Used to make files the chart loader must refuse.
        /// </summary>
        static void SaveTable(string path, params string[][] rows)
        {
            var table = new DataTable();
            foreach (string name in rows[0])
            {
                table.Columns.Add(name);
            }
            foreach (string[] row in rows.Skip(1))
            {
                table.Rows.Add(row);
            }
            Assert.True(NPOIExcel.DataTableToExcel(table, path));
        }

        /// <summary>Shows the data page until the program has polled the value, then the page given.</summary>
        static void Poll(Window w, string name, object expected, string page)
        {
            w.Show("tp_数据监控");
            // Both sides are compared as text, so a uint, an int or a string expectation matches
            // whatever type the polled value has.
            Ui.WaitFor(() => Equals(w.Value(name)?.ToString(), expected.ToString()));
            w.Show(page);
        }

        /// <summary>
        /// The second btn_Start click stops capture and asks whether to save. Answering yes and
        /// giving a path writes the samples, and double-clicking the cleared chart must load them
        /// back.
        /// </summary>
        [Fact]
        public void ChartPlotsEachSecondSavesToExcelAndLoadsItBack()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                w.Show("tp_图表分析");
                w.Click("btn_Start");
                // Two current points mean at least two polls have been plotted before every point
                // is checked.
                Ui.WaitFor(() => Points(w, 1).Count >= 2);
                // Register 100 reads as 5280 on the board and is shown as 52.8. Every voltage and
                // current point must match to three decimals.
                Assert.All(Points(w, 0), v => Assert.Equal(52.8, v, 3));
                Assert.All(Points(w, 1), v => Assert.Equal(5.0, v, 3));
                Assert.Equal("5", w.Text("lbl_Current"));
                Assert.Equal("52.8", w.Text("lbl_Voltage"));
                Assert.True(double.Parse(w.Text("lbl_Total")) > 0);

                string path = Ui.TempFile(".xls");
                w.Click("btn_Start");
                Assert.Equal("是否保存数据至文件?", Ui.Answer(true));
                Ui.AnswerFile(path);
                Assert.Equal("生成记录成功！", Ui.Message());
                Assert.Equal("开始采集", w.Text("btn_Start"));

                var chart = w.Get<StripChartX>("MainChart");
                // Clearing first means the wait below passes only once points come from the file.
                // The double-click is posted rather than run, so the test thread is free to answer
                // the file dialog it opens.
                Ui.Run(() => chart.Clear());
                Ui.Post(() => Ui.Raise(chart, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 20, 20, 0)));
                Ui.AnswerFile(path);
                Ui.WaitFor(() => Points(w, 1).Count > 0);
                Assert.All(Points(w, 1), v => Assert.Equal(5.0, v, 3));

                // The loader must refuse three files with the same message: plain text, a workbook
                // without the current column, and a workbook whose first column is not the time
                // header.
                string[] notCharts = { Ui.TempFile(".xls"), Ui.TempFile(".xls"), Ui.TempFile(".xls") };
                File.WriteAllText(notCharts[0], "not a workbook");
                SaveTable(notCharts[1], new[] { "采集时间", "电压" }, new[] { "10:00:01", "52.8" });
                SaveTable(notCharts[2], new[] { "编号", "电压", "电流" }, new[] { "A1", "52.8", "5" });
                foreach (string file in notCharts)
                {
                    Ui.Post(() => Ui.Raise(chart, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 20, 20, 0)));
                    Ui.AnswerFile(file);
                    Assert.Equal("导入失败，请检查文件内容", Ui.Message());
                }
            }
        }

        [Fact]
        public void BatchDownloadWritesParametersPasswordMachineCodeAndBluetooth()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                // Waits for the machine code the board starts with, so the new code written by the
                // download is a visible change.
                Poll(w, "机器编码", 2612010005u, "tp_批量生产");
                Ui.WaitFor(() => w.Text("lbl_MachineCode") == "2612010005");
                FillBatch(w);
                Ui.Run(() =>
                {
                    w.Get<TextBox>("txt_Voltage").Text = "48";
                    w.Get<TextBox>("txt_Capcity").Text = "100";
                    w.Get<TextBox>("txt_CycleSet").Text = "2000";
                    w.Get<TextBox>("txt_BT").Text = "A";
                });
                w.Click("btn_DownLoad");
                // The print label joins txt_Voltage, txt_Capcity, txt_CycleSet and txt_BT as typed
                // above.
                Ui.WaitFor(() => w.Text("lbl_BTPrint") == "BT1048100" + "2000A", 20);
                Ui.WaitFor(() => w.Get<ProgressBar>("Down_progress").Value == 100);
                Ui.Run(() =>
                {
                    // All sixteen step pictures must be visible, and the machine number must have
                    // stepped from 5 to 6.
                    Assert.All(Enumerable.Range(1, 16), i => Assert.True(w.Get<PictureBox>("pictureBox" + i).Visible));
                    Assert.Equal(6, w.Get<NumericUpDown>("num_MachineCode").Value);
                    // The Bluetooth code read back is 11 followed by the machine code polled
                    // before the download, not the code the download wrote.
                    Assert.Equal("112612010005", w.Text("txt_BlueToothCodeGet"));
                });
                // Read back from the board: the first and last BatchValues, the machine code made
                // from the picker's date digits and number 5, and the new password, which now
                // verifies as 6 5 4 3 2 1.
                Ui.WaitFor(() => w.Value("充电保护电压")?.ToString() == "3600");
                Assert.Equal("16", w.Value("电池串数设置").ToString());
                Assert.Equal("2612130005", w.Value("机器编码").ToString());
                Assert.True(w.Modbus.modrtu.VerifyPassword(new byte[] { 6, 5, 4, 3, 2, 1 }));
            }
        }

        [Fact]
        public void BatchDownloadRefusesWhenNotConnectedBadValuesBadOrWrongPassword()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                // Download is tried before Connect, so the first refusal is the not-connected
                // message.
                w.Show("tp_批量生产");
                w.Click("btn_DownLoad");
                Assert.Equal("设备未连接！", Ui.Message());

                w.Show("tp_数据监控");
                w.Connect(board);
                w.Show("tp_批量生产");
                FillBatch(w);
                // Each later refusal needs exactly one fault: a letter in one value, a five-digit
                // current password, then a well-formed but wrong password.
                w.Type("txt_set3", "38a0");
                w.Click("btn_DownLoad");
                Assert.Equal("请检查数据格式是否正确！", Ui.Message());

                FillBatch(w, "12345");
                w.Click("btn_DownLoad");
                Assert.Equal("原始密码格式不正确", Ui.Message());

                FillBatch(w, "111111");
                w.Click("btn_DownLoad");
                Assert.Equal("密码错误，无法进行批量下载", Ui.Message());
                // Charge protection still polls as 3650, not BatchValues' 3600, so none of the
                // refused attempts reached the board.
                Poll(w, "充电保护电压", 3650, "tp_批量生产");
            }
        }

        [Fact]
        public void BatchConfigSavedToIniAndOpenedBackIntoEveryBox()
        {
            // No Board is needed: saving and reopening the INI only touches the page's boxes.
            using (var w = new Window())
            {
                w.Show("tp_批量生产");
                FillBatch(w);
                string path = Ui.TempFile(".ini");
                w.Click("btn_SaveConfig");
                Ui.AnswerFile(path);
                Assert.Equal("参数存储成功", Ui.Message());

                Ui.Run(() =>
                {
                    // Every text box on the page is blanked, and the number and date are moved
                    // away, so each equality below proves the value came from the file.
                    foreach (var box in w.Get<TabPage>("tp_批量生产").Controls.OfType<TextBox>())
                    {
                        box.Text = "";
                    }
                    w.Get<NumericUpDown>("num_MachineCode").Value = 1;
                    w.Get<DateTimePicker>("dtp_Date").Value = new DateTime(2020, 1, 1);
                });
                w.Click("btn_OpenConfig");
                Ui.AnswerFile(path);
                Ui.WaitFor(() => w.Text("txt_setPwd") == "654321");
                Ui.Run(() =>
                {
                    Assert.Equal(BatchValues, Enumerable.Range(1, 12).Select(i => w.Text("txt_set" + i)).ToArray());
                    Assert.Equal("123456", w.Text("txt_actualPwd"));
                    Assert.Equal(5, w.Get<NumericUpDown>("num_MachineCode").Value);
                    Assert.Equal(new DateTime(2026, 12, 13), w.Get<DateTimePicker>("dtp_Date").Value.Date);
                });

                // A copy of the saved file without the machine number key. Reopening it must still
                // fill txt_setPwd and leave num_MachineCode at 5. The click is waited on with
                // Ui.End before the plain asserts, because nothing here polls.
                string noNumber = Ui.TempFile(".ini");
                File.WriteAllLines(noNumber, File.ReadAllLines(path).Where(line => !line.StartsWith("机器码序号")));
                w.Type("txt_setPwd", "");
                var open = w.Click("btn_OpenConfig");
                Ui.AnswerFile(noNumber);
                Ui.End(open);
                Assert.Equal("654321", w.Text("txt_setPwd"));
                Assert.Equal(5, Ui.Run(() => w.Get<NumericUpDown>("num_MachineCode").Value));
            }
        }

        [Fact]
        public void DoubleClickCopiesReadValuesIntoSetBoxes()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                Poll(w, "电池串数设置", 16, "tp_批量生产");
                // Waits until the read labels hold board values. Double-clicking txt_set1 copies
                // only its own read value and leaves txt_set2 empty. Double-clicking lbl_Copy
                // copies all twelve values, and copies txt_actualPwd into txt_setPwd. The twelve
                // expected values equal the board's LiFePO4 preset table.
                Ui.WaitFor(() => w.Text("lbl_actual12") == "16");
                Ui.Run(() => Ui.Raise(w.Get<TextBox>("txt_set1"), "OnDoubleClick", EventArgs.Empty));
                Assert.Equal("3650", w.Text("txt_set1"));
                Assert.Equal("", w.Text("txt_set2"));
                w.Type("txt_actualPwd", "123456");
                Ui.Run(() => Ui.Raise(w.Get<Label>("lbl_Copy"), "OnDoubleClick", EventArgs.Empty));
                Assert.Equal(new[] { "3650", "3400", "3800", "1000", "2500", "2900", "2200", "1000", "2000", "3400", "100", "16", "123456" },
                    Enumerable.Range(1, 12).Select(i => w.Text("txt_set" + i)).Concat(new[] { w.Text("txt_setPwd") }).ToArray());
            }
        }

        [Fact]
        public void SetMachineCodeWritesCodeAndStepsTheNumber()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                w.Show("tp_批量生产");
                FillBatch(w);
                // Number 7 becomes the last four digits of the code. The box then steps to 8, and
                // the code polls back as the picker's date digits followed by 0007.
                Ui.Run(() => w.Get<NumericUpDown>("num_MachineCode").Value = 7);
                w.Click("btn_SetMachineCode");
                Assert.Equal("机器码修改成功", Ui.Message());
                Assert.Equal(8, Ui.Run(() => w.Get<NumericUpDown>("num_MachineCode").Value));
                Poll(w, "机器编码", 2612130007u, "tp_批量生产");
                Ui.WaitFor(() => w.Text("lbl_MachineCode") == "2612130007");
            }
        }

        [Fact]
        public void ModesLoadPresetsAndCalibrationSetsCurrent()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                w.Show("tp_常规设置");
                // btn_Mode3 loads the LTO preset, whose first value is 2800, and btn_Mode2 loads
                // the LiFePO4 preset with 3650. A single write makes the board copy the whole
                // preset into registers 300 to 311.
                w.Click("btn_Mode3");
                Assert.Equal("钛酸锂电池保护模式设置成功！", Ui.Message());
                w.Show("tp_参数设置");
                Ui.WaitFor(() => w.Get<TextSetShow>("tss_充电保护电压").VarValue == "2800");
                w.Show("tp_常规设置");
                w.Click("btn_Mode2");
                Assert.Equal("磷酸铁电池保护模式设置成功！", Ui.Message());
                w.Show("tp_参数设置");
                Ui.WaitFor(() => w.Get<TextSetShow>("tss_充电保护电压").VarValue == "3650");

                w.Show("tp_常规设置");
                // Calibrating at 12.5 A writes 125 to register 223. The board keeps the current's
                // direction, which here is the 10000-or-below side, so register 101 becomes 10000
                // - 125 = 9875.
                Ui.Run(() => w.Get<NumericUpDown>("num_Current").Value = 12.5m);
                w.Click("btn_VerifyCurrent");
                Assert.Equal("电流校准成功", Ui.Message());
                Ui.WaitFor(() => w.Value("电池总电流").ToString() == "9875");
            }
        }

        [Fact]
        public void ClearRecordAsksPasswordAndClearsCycles()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                w.Show("tp_常规设置");
                w.Click("btn_ClearRecord");
                // A wrong password shows an error and keeps the password form open. Cancelling it
                // with null must leave the cycle count at 128 and PwdHasVerified false. The right
                // password then clears register 103, so the count polls as 0.
                Ui.AnswerPassword("000000");
                Assert.Equal("密码错误", Ui.Message());
                Assert.True(Ui.WaitForm<FrmPasswordVerify>().Visible);
                Ui.AnswerPassword(null);
                Poll(w, "电池使用循环次数", 128, "tp_常规设置");
                Assert.False(w.Get<bool>("PwdHasVerified"));

                w.Click("btn_ClearRecord");
                Ui.AnswerPassword("123456");
                Assert.Equal("清除记录成功！", Ui.Message());
                Poll(w, "电池使用循环次数", 0, "tp_常规设置");
            }
        }

        [Fact]
        public void ProtocolSwitchAsksAppliesAfterRestartAndButtonFollows()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                w.Show("tp_常规设置");
                // The green back colour marks the active protocol button, starting on
                // btn_LiechiProtocal.
                Ui.WaitFor(() => w.Get<Button>("btn_LiechiProtocal").BackColor == Color.FromArgb(0, 192, 0));
                w.Click("btn_TowerProtocal");
                Assert.Equal("是否确定切换协议", Ui.Answer(true));
                // Both dialogs need yes. The board copies the value written to 0x1070 into
                // register 339 only when register 225 is set to 1, and the test expects "协议类型" at
                // 1 after both answers.
                Assert.Equal("协议修改成功", Ui.Answer(true));
                Ui.WaitFor(() => w.Get<Button>("btn_TowerProtocal").BackColor == Color.FromArgb(0, 192, 0));
                Assert.Equal("1", w.Value("协议类型").ToString());
                w.Click("btn_LiechiProtocal");
                // Declining the confirmation must leave the protocol at 1.
                Ui.Answer(false);
                Assert.Equal("1", w.Value("协议类型").ToString());
            }
        }

        [Fact]
        public void LeaseKeyIsChangedOnlyWithTheRightSixteenCharacterKey()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                w.Show("tp_租赁设置");
                // A twelve-character old key fails the sixteen-character format rule. A
                // well-formed wrong key is refused, and only the board's initial key lets the
                // change through.
                w.Type("txt_Key1", "ABCDEFGH1234");
                w.Type("txt_Key2", "NEWKEY0123456789");
                w.Click("btn_Modify");
                Assert.Equal("秘钥格式必须为有效16位字符", Ui.Message());
                w.Type("txt_Key1", "WRONGKEY12345678");
                w.Click("btn_Modify");
                Assert.Equal("原秘钥不正确", Ui.Message());
                w.Type("txt_Key1", "ABCDEFGH12345678");
                w.Click("btn_Modify");
                Assert.Equal("秘钥修改成功", Ui.Message());
                byte[] key = System.Text.Encoding.ASCII.GetBytes("NEWKEY0123456789");
                // Setting the new key to itself succeeds only if the board now holds
                // NEWKEY0123456789, because the board refuses any old key that differs from the
                // stored one.
                Assert.True(w.Modbus.modrtu.SetZulingKeys(key, key));
            }
        }

        [Fact]
        public void LeaseDaysAddClearAndModesSwitchStatePanelAndButtons()
        {
            // Register 338 starts at 0, so "SOC_Enable" polls as 0 and both the SOC toggle and the
            // SOC panel start off.
            using (var board = new Board(extraLines: "338 0"))
            using (var w = new Window())
            {
                w.Connect(board);
                Poll(w, "SOC_Enable", 0, "tp_租赁设置");
                Assert.False(Ui.Run(() => w.Get<Toggle>("toggle_SOC").Checked || w.Get<Panel>("panel_SOC").Enabled));
                w.Type("txt_Key1", "ABCDEFGH12345678");
                w.Type("txt_ZulingSet", "10");
                // lbl_days shows the board's remaining days, 30. Adding 10 with the initial key
                // sets register 116 to 30 + 10 = 40, and clearing brings it to 0.
                Ui.WaitFor(() => w.Text("lbl_days") == "30");
                w.Click("btn_Zuling");
                Assert.Equal("租赁天数设置成功！", Ui.Message());
                Ui.WaitFor(() => w.Text("lbl_days") == "40");
                w.Click("btn_ClearDay");
                Assert.Equal("剩余天数清零成功！", Ui.Message());
                Ui.WaitFor(() => w.Text("lbl_days") == "0");

                w.Click("btn_NormalMode");
                Assert.Equal("普通模式设置成功！", Ui.Message());
                // Normal mode stops the lease: the state label changes, panel_Zuling is disabled
                // and btn_NormalMode turns green. Lease mode reverses all of this.
                Ui.WaitFor(() => w.Text("lbl_ZulingState") == "租赁停止" && !w.Get<Panel>("panel_Zuling").Enabled);
                Assert.Equal(Color.FromArgb(0, 192, 0), Ui.Run(() => w.Get<Button>("btn_NormalMode").BackColor));
                w.Click("btn_ZulingMode");
                Assert.Equal("租赁模式设置成功！", Ui.Message());
                Ui.WaitFor(() => w.Text("lbl_ZulingState") == "正常租赁" && w.Get<Panel>("panel_Zuling").Enabled);

                // Writes 338 = 1 through the program's own connection. The toggle and panel only
                // follow once the polled value is 1 and the page is left and shown again.
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 338, 1));
                Ui.WaitFor(() => w.Value("SOC_Enable").ToString() == "1");
                w.Show("tp_数据监控");
                w.Show("tp_租赁设置");
                Assert.True(Ui.Run(() => w.Get<Toggle>("toggle_SOC").Checked && w.Get<Panel>("panel_SOC").Enabled));
            }
        }
    }
}
