using BMSBatteryDAL;
using BMSBatteryModels;
using BMSBatteryUserControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace TorvaLio
{
    /// <summary>
    /// 主窗体：启动、实时数据缓存与界面刷新
    /// </summary>
    public partial class FrmMain : Form
    {
        /// <summary>
        /// 变量名 → 最近一次读到的值
        /// </summary>
        private Dictionary<string, object> CurrentPLCValue = new Dictionary<string, object>();
        /// <summary>
        /// 变量名 → 点表中的变量
        /// </summary>
        private Dictionary<string, ModbusRTUVariable> CurrentPLCVariable = new Dictionary<string, ModbusRTUVariable>();
        private List<NodeModbusRTU> ModbusRTUList;
        private NodeModbusRTU modbus;
        private byte SlaveId = 1;
        private bool isHighVoltage;
        private bool isRunMode;
        private bool firstscan;
        private int devCount;
        private string DevCode = string.Empty;
        private bool ConnectState;
        private bool isBootLoading;
        private PageName SelectPage = PageName.tp_数据监控;
        private List<ModbusRTUVariable> AlarmVarList = new List<ModbusRTUVariable>();
        private List<string> AlarmInfoList = new List<string>();
        private List<int> MaxVoltageIndex = new List<int>();
        private List<int> MinVoltageIndex = new List<int>();
        private object hybridLock = new object();
        private int CurrentBatteryCount;
        private Stopwatch sw = new Stopwatch();
        private bool PwdHasVerified;
        private bool IsExit;
        private DateTime ChartStartTime;
        private DataTable ChartData = new DataTable();
        private int downProcess;
        private string SystemPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Config.ini");
        private string titleName = "BMS 电池管理系统上位机";
        private string titleNameEnglish = "BMS Battery Management Tool";
        private ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmMain));
        private List<string> ChineseNames1, ChineseNames2, ChineseNames3;
        private List<string> EnglishNames1, EnglishNames2, EnglishNames3;

        public FrmMain()
        {
            InitializeComponent();
            ChineseNames1 = NameList("ChineseNames1");
            ChineseNames2 = NameList("ChineseNames2");
            ChineseNames3 = NameList("ChineseNames3");
            EnglishNames1 = NameList("EnglishNames1");
            EnglishNames2 = NameList("EnglishNames2");
            EnglishNames3 = NameList("EnglishNames3");

            LoadXmlFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "BMSBattery.xml"));
            modbus = ModbusRTUList[0];
            foreach (ModbusRTUVariable var in modbus.ModbusRTUGroupList.SelectMany(gp => gp.varList))
            {
                CurrentPLCVariable[var.Name] = var;
                if (var.Alarm.AlarmEnable)
                {
                    AlarmVarList.Add(var);
                }
            }

            cmb_Port.Items.AddRange(SerialPort.GetPortNames());
            cmb_Port.Text = IniConfigHelper.ReadIniData("当前串口", "串口名称", cmb_Port.Items.Count > 0 ? cmb_Port.Items[0].ToString() : "", SystemPath);
            cmb_Power.SelectedIndex = IniConfigHelper.ReadIniData("电压等级", "电压等级", "0", SystemPath) == "1" ? 1 : 0;
            // 选择语言即应用该语言的界面资源
            cmb_Language.SelectedIndex = IniConfigHelper.ReadIniData("当前语言", "语言名称", "中文", SystemPath) == "英文" ? 1 : 0;
            UpdateTimer.Start();
        }

        private List<string> NameList(string name)
        {
            return resources.GetString(name).Split('|').ToList();
        }

        /// <summary>
        /// 刷新当前页面、连接状态与报警信息
        /// </summary>
        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            UpdateTabPage(MainTab.SelectedTab);
            if (Program.myLang == Language.Chinese)
            {
                lbl_ConnectState.Text = ConnectState ? "已连接" : "未连接";
            }
            else
            {
                lbl_ConnectState.Text = ConnectState ? "Connected" : "Disconnected";
            }
            lbl_Alarm.Text = string.Join(Environment.NewLine, AlarmInfoList.ToArray());
        }

        /// <summary>
        /// 按电池数量重建单体电压显示
        /// </summary>
        private void AddBattery(int count)
        {
            tlp_Voltage.SuspendLayout();
            foreach (Control ctr in tlp_Voltage.Controls.Cast<Control>().ToList())
            {
                ctr.Dispose();
            }
            for (int i = 1; i <= count; i++)
            {
                tlp_Voltage.Controls.Add(new BatteryArray() { BatteryNum = i, Tag = "串号" + i + "电压", Size = new System.Drawing.Size(130, 48) });
            }
            tlp_Voltage.ResumeLayout();
        }
    }
}
