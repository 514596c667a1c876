/*
 * End-to-end checks of the main window, each driving a real FrmMain on the shared UI thread and,
 * where data is needed, a Board process that serves register values over a pseudo-terminal. A test
 * usually writes the language into Config.ini first, opens a Window, connects it to a Board, and
 * then waits for polled values to reach labels, LEDs and alarm text. Registers are then rewritten
 * through the window's own Modbus link so the next poll shows the change. Config.ini is one file
 * shared by every test, so tests that change the language set it back to 中文, which later tests'
 * Chinese captions expect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BMSBatteryDAL;
using BMSBatteryModels;
using BMSBatteryUserControl;
using SeeSharpTools.JY.GUI;
using Xunit;

namespace TorvaLio.Tests
{
    /// <summary>
    /// The window's jobs: start, connect, live data, alarms, parameters, languages, closing.
    /// </summary>
    public class WindowTests
    {
        /// <summary>
        /// The copy next to the test binaries, which the window reads at start, not the one in src.
        /// </summary>
        static readonly string Ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Config.ini");

        /// <summary>
        /// Writes key 语言名称 in section 当前语言; a Window opened afterwards starts in that language.
        /// </summary>
        static void SaveLanguage(string name) => IniConfigHelper.WriteIniData("当前语言", "语言名称", name, Ini);

        /// <summary>
        /// The tab order must equal the order of the PageName enum names, and the startup language
        /// must reach both the captions and Program.myLang.
        /// </summary>
        [Fact]
        public void StartsOnMonitorPageWithEveryPageInSavedLanguage()
        {
            SaveLanguage("英文");
            using (var w = new Window())
            {
                var tab = w.Get<TabControl>("MainTab");
                Assert.Equal(Enum.GetNames(typeof(PageName)), Ui.Run(() => tab.TabPages.Cast<TabPage>().Select(p => p.Name).ToArray()));
                Assert.Equal("tp_数据监控", Ui.Run(() => tab.SelectedTab.Name));
                Assert.Equal("Connect", Ui.Run(() => w.Get<Button>("btn_Connect").Text));
                Assert.Equal(Language.English, typeof(FrmMain).Assembly.GetType("TorvaLio.Program").GetField("myLang").GetValue(null));

                // Inserts an XML comment right after <Settings> in a copy of the point table;
                // loading it must still yield one node with 5 groups.
                string table = Path.GetTempFileName();
                File.WriteAllText(table, File.ReadAllText(Path.Combine(Board.Root, "src", "Config", "BMSBattery.xml")).Replace("<Settings>", "<Settings><!-- point table -->"));
                // LoadXmlFile is private, so it is called by reflection on the UI thread.
                Ui.Run(() => typeof(FrmMain).GetMethod("LoadXmlFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(w.Form, new object[] { table }));
                Assert.Equal(5, w.Get<List<NodeModbusRTU>>("ModbusRTUList").Single().ModbusRTUGroupList.Count);
            }
            SaveLanguage("中文");
        }

        /// <summary>
        /// Switching cmb_Language between index 0 and 1 must change all five sampled captions,
        /// including custom controls' VarName. While connected the switch is refused and undone;
        /// after disconnecting it works, and the choice carries into the next window.
        /// </summary>
        [Fact]
        public void LanguageSwitchesCaptionsBothWaysIsRefusedWhileConnectedAndIsRestored()
        {
            SaveLanguage("中文");
            using (var board = new Board())
            {
                using (var w = new Window())
                {
                    // Reads one tab, one button and three custom controls so every kind of caption
                    // is covered.
                    string[] captions() => Ui.Run(() => new[]
                    {
                        w.Get<TabPage>("tp_参数设置").Text, w.Get<Button>("btn_Start").Text, w.Get<TextShow>("textShow2").VarName,
                        w.Get<StatusShow>("statusShow1").VarName, w.Get<TextSetShow>("tss_充电保护电压").VarName,
                    });
                    string[] chinese = captions();
                    Assert.Equal("开始采集", chinese[1]);

                    Ui.Run(() => w.Get<ComboBox>("cmb_Language").SelectedIndex = 1);
                    string[] english = captions();
                    Assert.Equal("Start", english[1]);
                    // Pairs each English caption with its Chinese one; every pair must differ.
                    Assert.All(english.Zip(chinese, (e, c) => e != c), Assert.True);
                    Assert.Equal(BMSBatteryUserControl.Language.English, Ui.Run(() => w.Get<StatusShow>("statusShow1").MyLang));

                    Ui.Run(() => w.Get<ComboBox>("cmb_Language").SelectedIndex = 0);
                    Assert.Equal(chinese, captions());

                    w.Connect(board);
                    // Connected now, so this change must show the message, and the combo box must
                    // fall back to index 0 with captions unchanged.
                    Ui.Run(() => w.Get<ComboBox>("cmb_Language").SelectedIndex = 1);
                    Assert.Equal("请先断开连接", Ui.Message());
                    Assert.Equal(0, Ui.Run(() => w.Get<ComboBox>("cmb_Language").SelectedIndex));
                    Assert.Equal(chinese, captions());

                    // btn_Connect toggles, so a second press disconnects.
                    Ui.Run(() => w.Get<Button>("btn_Connect").PerformClick());
                    Ui.Run(() => w.Get<ComboBox>("cmb_Language").SelectedIndex = 1);
                    Assert.Equal("Start", captions()[1]);
                }
                // A fresh window must open in English, set by the switch at index 1 above.
                using (var w = new Window())
                {
                    Assert.Equal(1, Ui.Run(() => w.Get<ComboBox>("cmb_Language").SelectedIndex));
                    Assert.Equal("Start", Ui.Run(() => w.Get<Button>("btn_Start").Text));
                }
            }
            SaveLanguage("中文");
        }

        /// <summary>
        /// Connecting must store the port under 当前串口 and the voltage class index under 电压等级 in
        /// Config.ini. Killing the board turns the status label to 未连接 while the window still
        /// counts as connected; pressing the button then disconnects.
        /// </summary>
        [Fact]
        public void ConnectSavesSettingsPollsAndDisconnectStops()
        {
            SaveLanguage("中文");
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board, 1);
                Assert.Equal(board.Port, IniConfigHelper.ReadIniData("当前串口", "串口名称", "", Ini));
                Assert.Equal("1", IniConfigHelper.ReadIniData("电压等级", "电压等级", "", Ini));
                Assert.Equal("断开连接", Ui.Run(() => w.Get<Button>("btn_Connect").Text));
                Ui.WaitFor(() => w.Get<ToolStripStatusLabel>("lbl_ConnectState").Text == "已连接");
                // Disposing early kills the stub; the later Dispose from the using block sends the
                // same kill again.
                board.Dispose();
                Ui.WaitFor(() => w.Get<ToolStripStatusLabel>("lbl_ConnectState").Text == "未连接");

                Ui.Run(() => w.Get<Button>("btn_Connect").PerformClick());
                Assert.Equal("建立连接", Ui.Run(() => w.Get<Button>("btn_Connect").Text));
                Assert.False(w.Get<bool>("ConnectState"));
                Ui.WaitFor(() => w.Get<ToolStripStatusLabel>("lbl_ConnectState").Text == "未连接");
                w.Show("tp_常规设置");
                // With no link, the 常规设置 mode button only reports 设备未连接！.
                Ui.Run(() => w.Get<Button>("btn_Mode2").PerformClick());
                Assert.Equal("设备未连接！", Ui.Message());
            }
        }

        /// <summary>
        /// A path that names no device must produce 端口打开失败！ and leave the button at 建立连接.
        /// </summary>
        [Fact]
        public void PortThatCannotOpenIsReported()
        {
            SaveLanguage("中文");
            using (var w = new Window())
            {
                Ui.Run(() =>
                {
                    w.Get<ComboBox>("cmb_Port").Text = "/nonexistent/ttyBMS";
                    w.Get<Button>("btn_Connect").PerformClick();
                });
                Assert.Equal("端口打开失败！", Ui.Message());
                Assert.Equal("建立连接", Ui.Run(() => w.Get<Button>("btn_Connect").Text));
            }
        }

        /// <summary>
        /// Braces in the remark, titles and values are written literally rather than read as format
        /// placeholders. The first call writes remark, title row and data row; the second, with
        /// only data, appends one more row.
        /// </summary>
        [Fact]
        public void CsvKeepsBracesInRemarkTitleAndData()
        {
            using (var w = new Window())
            {
                string path = Ui.TempFile(".csv");
                w.Form.WriteToCsv(path, new List<string> { "{0}", "5" }, new List<string> { "时间{", "电压" }, "备注}");
                w.Form.WriteToCsv(path, new List<string> { "{1}", "6" });
                Assert.Equal(new[] { "备注}", "时间{,电压", "{0},5", "{1},6" }, File.ReadAllLines(path));
            }
        }

        /// <summary>
        /// Each radio button writes its own number into txt_DevAdd.
        /// </summary>
        [Fact]
        public void RadioButtonsSetTheAddress()
        {
            using (var w = new Window())
            {
                Ui.Run(() => w.Get<RadioButton>("radioButton2").Checked = true);
                Assert.Equal("2", Ui.Run(() => w.Get<TextBox>("txt_DevAdd").Text));
                Ui.Run(() => w.Get<RadioButton>("radioButton1").Checked = true);
                Assert.Equal("1", Ui.Run(() => w.Get<TextBox>("txt_DevAdd").Text));
            }
        }

        /// <summary>
        /// Values come from stubs/bms-device/board.dat: 16 cells with the highest at B3 and the
        /// lowest at B9.
        /// </summary>
        [Fact]
        public void MonitorPageShowsPackCellsExtremesTemperaturesAndLeds()
        {
            SaveLanguage("中文");
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                // Both conditions are awaited, because the extremes label and the 16 cell controls
                // may fill on different polls.
                Ui.WaitFor(() => w.Get<Label>("lbl_Max").Text == "B3" && w.Get<TableLayoutPanel>("tlp_Voltage").Controls.Count == 16);
                Ui.Run(() =>
                {
                    Assert.Equal("52.8", w.Get<Label>("lbl_TotalVoltage").Text);
                    Assert.Equal("充电", w.Get<Label>("lbl_State").Text);
                    Assert.Equal("16", w.Get<Label>("lbl_BatteryCount").Text);
                    Assert.Equal("B9", w.Get<Label>("lbl_Min").Text);
                    Assert.Equal("3.342", w.Get<TextShow>("ts_VoltageMax").VarValue);
                    // Compared to 3 places, so a difference text such as 0.07400000000000029 still
                    // passes.
                    Assert.Equal(0.074, double.Parse(w.Get<TextShow>("ts_VoltageDiff").VarValue), 3);
                    Assert.Equal("25℃   26℃   24℃   27℃", w.Get<TextBox>("txt_Temp").Text);
                    Assert.Equal("31", w.Get<TextShow>("ts_TempMax").VarValue);
                    var cells = w.Get<TableLayoutPanel>("tlp_Voltage").Controls.OfType<BatteryArray>().ToList();
                    // The highest cell is red and the lowest blue.
                    Assert.Equal(Color.Red, cells.Single(c => c.BatteryNum == 3).BatteryColor);
                    Assert.Equal(Color.Blue, cells.Single(c => c.BatteryNum == 9).BatteryColor);
                    Assert.Equal(3.301f, cells.Single(c => c.BatteryNum == 1).BatteryVoltage, 3);
                    Assert.True(w.Get<LED>("led1").Value);
                    Assert.False(w.Get<LED>("led3").Value);
                    Assert.True(w.Get<LED>("ledHeater1").Value);
                    Assert.False(w.Get<LED>("ledHeater0").Value);
                });
                // Written through the window's own link; 10050 at 101 makes the next poll show 放电,
                // and 10000 shows 待机.
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 101, 10050));
                Ui.WaitFor(() => w.Get<Label>("lbl_State").Text == "放电");
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 101, 10000));
                Ui.WaitFor(() => w.Get<Label>("lbl_State").Text == "待机");
            }
        }

        /// <summary>
        /// board-48.dat with voltage class 1 must fill 48 cells, all above 3 V, which includes
        /// cells from the third and fourth groups.
        /// </summary>
        [Fact]
        public void HighVoltageClassShowsCellsFromGroupsThreeAndFour()
        {
            using (var board = new Board("board-48.dat"))
            using (var w = new Window())
            {
                w.Connect(board, 1);
                Ui.WaitFor(() => w.Get<TableLayoutPanel>("tlp_Voltage").Controls.OfType<BatteryArray>().Count(c => c.BatteryVoltage > 3) == 48);
                Assert.Equal("48", Ui.Run(() => w.Get<Label>("lbl_BatteryCount").Text));
            }
        }

        /// <summary>
        /// "113 17" is appended to a copy of board.dat. 17 is binary 10001, so bits 0 and 4 are
        /// set: 单体过压 and 短路保护 appear and statusShow1 and statusShow5 light, while statusShow2 stays
        /// off.
        /// </summary>
        [Fact]
        public void DiscreteAlarmLightsAndNoteComesAndGoesWithTheBit()
        {
            using (var board = new Board(extraLines: "113 17"))
            using (var w = new Window())
            {
                w.Show("tp_报警信息");
                w.Connect(board);
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text.Contains("短路保护"));
                Ui.Run(() =>
                {
                    Assert.Contains("单体过压", w.Get<Label>("lbl_Alarm").Text);
                    Assert.True(w.Get<StatusShow>("statusShow1").VarValue);
                    Assert.True(w.Get<StatusShow>("statusShow5").VarValue);
                    Assert.False(w.Get<StatusShow>("statusShow2").VarValue);
                });
                // 1 << 5 is 32, bit 5 alone: the text becomes only 电池超温 and statusShow6 lights.
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 113, 1 << 5));
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "电池超温");
                Assert.True(Ui.Run(() => w.Get<StatusShow>("statusShow6").VarValue));
                // Zero clears every bit, so the alarm text must become empty.
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 113, 0));
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "");
            }
        }

        /// <summary>
        /// Traces the limits on the value at 100: 4399 is low and 4400 is not, so the low limit
        /// sits at 4400; 5850 is high and 5840 is not, so the high limit lies between them. Each
        /// step must set the alarm text or clear it again.
        /// </summary>
        [Fact]
        public void AnalogAlarmTriggersAboveHighAndBelowLowAndClears()
        {
            using (var board = new Board(extraLines: "100 4300"))
            using (var w = new Window())
            {
                w.Show("tp_报警信息");
                w.Connect(board);
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "总电压过低");
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 100, 5280));
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "");
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 100, 5850));
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "总电压过高");
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 100, 5840));
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "");
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 100, 4399));
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "总电压过低");
                Assert.True(w.Modbus.modrtu.PreSetSingleReg(1, 100, 4400));
                Ui.WaitFor(() => w.Get<Label>("lbl_Alarm").Text == "");
            }
        }

        /// <summary>
        /// After connecting, the parameter page fills VarValue from the board; btn_Copy then copies
        /// every VarValue into its SetValue.
        /// </summary>
        [Fact]
        public void ParameterPageFillsFromBoardAndCopyFillsTheBoxes()
        {
            using (var board = new Board())
            using (var w = new Window())
            {
                w.Connect(board);
                w.Show("tp_参数设置");
                Ui.WaitFor(() => w.Get<TextSetShow>("tss_充电保护电压").VarValue == "3650");
                Ui.WaitFor(() => w.Get<TextSetShow>("tss_电池串数设置").VarValue == "16");
                Ui.Run(() => w.Get<Button>("btn_Copy").PerformClick());
                Ui.Run(() =>
                {
                    var boxes = w.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>().SelectMany(p => p.Controls.OfType<TextSetShow>()).ToList();
                    // Every TextSetShow on every page of tabControl1 is checked, at least 38 of
                    // them.
                    Assert.True(boxes.Count >= 38);
                    Assert.All(boxes, b => Assert.Equal(b.VarValue, b.SetValue));
                    Assert.Equal("3650", w.Get<TextSetShow>("tss_充电保护电压").SetValue);
                });
            }
        }

        /// <summary>
        /// Selecting the firmware tab must reset progress to 0, the section label to "0" and hide
        /// pic_Import, whatever they held before.
        /// </summary>
        [Fact]
        public void FirmwarePageResetsItsDisplay()
        {
            using (var w = new Window())
            {
                Ui.Run(() =>
                {
                    w.Get<ProcessEllipse>("Pro_Update").Value = 60;
                    w.Get<Label>("lbl_Section").Text = "12";
                    w.Get<PictureBox>("pic_Import").Visible = true;
                });
                w.Show("tp_固件更新");
                Ui.Run(() =>
                {
                    Assert.Equal(0, w.Get<ProcessEllipse>("Pro_Update").Value);
                    Assert.Equal("0", w.Get<Label>("lbl_Section").Text);
                    Assert.False(w.Get<PictureBox>("pic_Import").Visible);
                });
            }
        }

        /// <summary>
        /// Closing asks 是否确定要退出系统？. Cancel keeps the form open, while OK disposes it and closes the
        /// Modbus link.
        /// </summary>
        [Fact]
        public void ClosingAsksAndClosesTheLinkOnOk()
        {
            SaveLanguage("中文");
            using (var board = new Board())
            {
                var w = new Window();
                w.Connect(board);
                var link = w.Modbus.modrtu;
                // Posted rather than run, because Close blocks on the modal confirmation box until
                // Ui.Answer presses a button.
                var closing = Ui.Post(() => w.Form.Close());
                Assert.Equal("是否确定要退出系统？", Ui.Answer(false));
                // Returns once the cancelled Close has finished, and rethrows anything it threw.
                Ui.End(closing);
                Assert.True(Ui.Run(() => w.Form.Visible));

                Ui.Post(() => w.Form.Close());
                Ui.Answer(true);
                Ui.WaitFor(() => w.Form.IsDisposed);
                Ui.Set(w.Form, "isRunMode", false);
                // After the form is gone, a read on the saved link returns null, showing the port
                // was closed.
                Assert.Null(link.ReadInputReg(1, 100, 1));
            }
        }
    }
}
