/*
 * Keeps the main form in step with the device and handles connecting to it. UpdateTabPage walks a
 * control tree and copies values from the shared CurrentPLCValue dictionary into labels, custom
 * display controls, LEDs, battery cells and buttons, using each control's Tag as the key and its
 * Name or Tag to pick special handling. While it does so it computes the highest and lowest cell
 * voltages into MaxVoltageIndex and MinVoltageIndex, and those fields then decide how BatteryArray
 * cells are coloured. LoadXmlFile builds ModbusRTUList from an XML settings file, with
 * XMLAttributeGetValue as its attribute reader. The connect button opens a new ModbusRtu and
 * starts GetModbusRTUValue on the thread pool, and the closing handler asks for confirmation
 * before the port is closed.
 */
using BMSBatteryDAL;
using BMSBatteryModels;
using TorvaLio.Properties;
using BMSBatteryUserControl;
using SeeSharpTools.JY.GUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace TorvaLio
{
    /// <summary>
    /// 主窗体
    /// </summary>
    public partial class FrmMain : Form
    {
        /// <summary>
        /// 更新界面显示
        /// </summary>
        private void UpdateTabPage(Control control)
        {
            // The as-cast chain picks at most one branch per control, so the first matching type
            // wins. A control with a null or empty Tag is skipped, and a Tag that is not a key in
            // CurrentPLCValue leaves the control showing its previous value.
            foreach (Control ctr in control.Controls)
            {
                if (ctr as Label != null)
                {
                    Label label = ctr as Label;
                    // The special labels below read fixed keys rather than their Tag, but they
                    // still need a non-empty Tag to get past this check.
                    if (label.Tag != null && label.Tag.ToString().Length > 0)
                    {
                        string varName = label.Tag.ToString();
                        if (label.Name == "lbl_State")//充放电状态
                        {
                            if (CurrentPLCValue.ContainsKey("电池总电流"))
                            {
                                // The raw value is subtracted from 10000 and scaled by 0.1. For
                                // example, a raw 9950 gives 5.0 and shows Charge, a raw 10050
                                // gives -5.0 and shows DisCha, and exactly 10000 gives Stand.
                                float current = (10000 - Convert.ToInt32(CurrentPLCValue["电池总电流"])) * 0.1f;
                                // Because this is an exact float comparison, standby shows only
                                // when the raw reading is exactly 10000.
                                if (current == 0)//待机
                                {
                                    lbl_State.Text = Program.myLang == Language.Chinese ? "待机" : "Stand";
                                    lbl_State.ForeColor = Color.White;
                                    lbl_State.BackColor = Color.LimeGreen;
                                }
                                else if (current > 0)//充电
                                {
                                    lbl_State.Text = Program.myLang == Language.Chinese ? "充电" : "Charge";
                                    lbl_State.ForeColor = Color.White;
                                    lbl_State.BackColor = Color.Teal;
                                }
                                else//放电
                                {
                                    lbl_State.Text = Program.myLang == Language.Chinese ? "放电" : "DisCha";
                                    lbl_State.ForeColor = Color.White;
                                    lbl_State.BackColor = Color.Blue;
                                }
                            }
                        }
                        else if (label.Name == "lbl_ZulingState")//租赁状态
                        {
                            if (CurrentPLCValue.ContainsKey("租赁状态"))
                            {
                                // Convert.ToUInt16 throws if the stored value cannot be converted.
                                // Only a value of exactly 1 counts as leasing, and every other
                                // number counts as stopped.
                                bool state = Convert.ToUInt16(CurrentPLCValue["租赁状态"]) == 1;
                                if (Program.myLang == Language.Chinese)
                                {
                                    lbl_ZulingState.Text = state ? "正常租赁" : "租赁停止";
                                }
                                else
                                {
                                    lbl_ZulingState.Text = state ? "LeaseOK" : "LeaseStop";
                                }
                                // The lease panel can only be used while leasing. Whichever mode
                                // button matches the current state is drawn green with white text,
                                // and the other gets system colours.
                                panel_Zuling.Enabled = state;
                                btn_NormalMode.BackColor = !state ? Color.FromArgb(0, 192, 0) : SystemColors.Control;
                                btn_NormalMode.ForeColor = !state ? Color.White : SystemColors.ControlText;
                                btn_ZulingMode.BackColor = state ? Color.FromArgb(0, 192, 0) : SystemColors.Control;
                                btn_ZulingMode.ForeColor = state ? Color.White : SystemColors.ControlText;
                            }
                        }
                        else if (label.Name == "lbl_BatteryCount")//单体电池个数
                        {
                            // Both voltage levels read the same "电池数量" key, so isHighVoltage does
                            // not change what this label shows.
                            if (isHighVoltage)
                            {
                                if (CurrentPLCValue.ContainsKey("电池数量"))//高压模块
                                {
                                    lbl_BatteryCount.Text = CurrentPLCValue["电池数量"].ToString();
                                }
                            }
                            else
                            {
                                if (CurrentPLCValue.ContainsKey("电池数量"))//低压模块
                                {
                                    lbl_BatteryCount.Text = CurrentPLCValue["电池数量"].ToString();
                                }
                            }
                        }
                        else
                        {
                            // Any other tagged label simply shows the dictionary value's
                            // ToString().
                            if (CurrentPLCValue.ContainsKey(varName))
                            {
                                label.Text = CurrentPLCValue[varName].ToString();
                            }
                        }
                    }
                }
                else if (ctr as TextShow != null)
                {
                    TextShow tshow = ctr as TextShow;
                    if (tshow.Tag != null && tshow.Tag.ToString().Length > 0)
                    {
                        string varName = tshow.Tag.ToString();
                        // Visiting ts_VoltageMax also writes lbl_Max, lbl_Min, ts_VoltageMin,
                        // ts_VoltageDiff, ts_TempMax, ts_TempMin and txt_Temp. If one of those
                        // controls is visited later with a Tag that is a key in CurrentPLCValue,
                        // the generic branches overwrite it with that raw value.
                        if (tshow.Name == "ts_VoltageMax")//最高最低电压
                        {
                            int numbatteryvoltage = 0;
                            int numbatterytemp = 0;
                            if (CurrentPLCValue.ContainsKey("电池数量"))
                            {
                                // The cell count must parse as an int greater than zero. Otherwise
                                // the voltage readouts and MaxVoltageIndex/MinVoltageIndex keep
                                // their previous values.
                                if (int.TryParse(CurrentPLCValue["电池数量"].ToString(), out numbatteryvoltage))
                                {
                                    if (numbatteryvoltage > 0)
                                    {
                                        List<float> batteryvoltage = new List<float>();
                                        // Cells are numbered from 1 to the count. A cell whose key
                                        // is missing or whose value does not parse as a float is
                                        // left out, so the list can be shorter than the count.
                                        for (int i = 1; i <= numbatteryvoltage; i++)
                                        {
                                            string varname = "串号" + i.ToString() + "电压";
                                            if (CurrentPLCValue.ContainsKey(varname))
                                            {
                                                float batval = 0;
                                                if (float.TryParse(CurrentPLCValue[varname].ToString(), out batval))
                                                {
                                                    batteryvoltage.Add(batval);
                                                }
                                            }
                                        }
                                        float maxvoltage = 0;
                                        float minvoltage = 0;
                                        if (batteryvoltage.Count > 0)
                                        {
                                            // GetMax and GetMin fill maxvoltage and minvoltage
                                            // through ref and return index collections. These
                                            // collections are read again in the BatteryArray
                                            // branch to colour the cells, so a cell array visited
                                            // before ts_VoltageMax in the same pass uses the
                                            // indexes from the previous update.
                                            MaxVoltageIndex = GetMax(batteryvoltage, ref maxvoltage);
                                            MinVoltageIndex = GetMin(batteryvoltage, ref minvoltage);
                                            // Only the first index of each collection is shown,
                                            // with a "B" prefix. For cells at 3.30, 3.35 and 3.28,
                                            // the max shows 3.35, the min shows 3.28, and the
                                            // difference is about 0.07, subject to float rounding
                                            // in ToString.
                                            lbl_Max.Text = "B" + MaxVoltageIndex[0].ToString();
                                            lbl_Min.Text = "B" + MinVoltageIndex[0].ToString();
                                            ts_VoltageMax.VarValue = maxvoltage.ToString();
                                            ts_VoltageMin.VarValue = minvoltage.ToString();
                                            ts_VoltageDiff.VarValue = (maxvoltage - minvoltage).ToString();
                                        }
                                    }
                                }
                            }
                            // The temperature readouts, including the two board temperatures, are
                            // refreshed only when the sensor count key exists and parses as an int
                            // greater than zero.
                            if (CurrentPLCValue.ContainsKey("电池温度传感器数量"))
                            {
                                if (int.TryParse(CurrentPLCValue["电池温度传感器数量"].ToString(), out numbatterytemp))
                                {
                                    if (numbatterytemp > 0)
                                    {
                                        List<float> envtemp = new List<float>();
                                        for (int i = 1; i <= numbatterytemp; i++)
                                        {
                                            string varname = "电池温度" + i.ToString();
                                            if (CurrentPLCValue.ContainsKey(varname))
                                            {
                                                float temval = 0;
                                                if (float.TryParse(CurrentPLCValue[varname].ToString(), out temval))
                                                {
                                                    envtemp.Add(temval);
                                                }
                                            }
                                        }
                                        // The power board and balance board temperatures are added
                                        // after the cell temperatures, so they take part in the
                                        // max/min values. The text below shows the cell
                                        // temperatures alone.
                                        int celltempcount = envtemp.Count;
                                        if (CurrentPLCValue.ContainsKey("功率板温度"))
                                        {
                                            float temval = 0;
                                            if (float.TryParse(CurrentPLCValue["功率板温度"].ToString(), out temval))
                                            {
                                                envtemp.Add(temval);
                                            }
                                        }
                                        if (CurrentPLCValue.ContainsKey("均衡板温度"))
                                        {
                                            float temval = 0;
                                            if (float.TryParse(CurrentPLCValue["均衡板温度"].ToString(), out temval))
                                            {
                                                envtemp.Add(temval);
                                            }
                                        }
                                        // Until a temperature has been read, the max/min values are
                                        // left as they are.
                                        if (envtemp.Count > 0)
                                        {
                                            // Max and Min are LINQ calls, which is why they are
                                            // guarded by the count check above, since both throw
                                            // on an empty float list.
                                            float maxtempvalue = envtemp.Max();
                                            float mintempvalue = envtemp.Min();
                                            ts_TempMax.VarValue = maxtempvalue.ToString();
                                            ts_TempMin.VarValue = mintempvalue.ToString();
                                        }
                                        // Only the first celltempcount entries are joined, each
                                        // followed by "℃" and three spaces, and Trim drops the
                                        // trailing spaces. For example, cells at 25 and 27 plus a
                                        // 40 power board give a max of 40 and text "25℃   27℃".
                                        string strtemp = string.Empty;
                                        for (int i = 0; i < celltempcount; i++)
                                        {
                                            strtemp += envtemp[i].ToString() + "℃   ";
                                        }
                                        txt_Temp.Text = strtemp.Trim();
                                    }
                                }
                            }
                        }
                        else if (tshow.Name == "ts_Fangdian")//放电时间特殊处理
                        {
                            if (CurrentPLCValue.ContainsKey(varName))
                            {
                                // Convert.ToUInt32 throws on text that is not a non-negative
                                // integer within the UInt32 range.
                                uint inttime = Convert.ToUInt32(CurrentPLCValue[varName].ToString());
                                ByteArray byteArray = new ByteArray();
                                byteArray.Add(BitConverter.GetBytes(inttime));
                                // BitConverter.GetBytes yields the four bytes in machine byte
                                // order. They are passed through Get32ByteArray with
                                // DataFormatDCBA and then read back as a UInt32 for display.
                                tshow.VarValue = BitConverter.ToUInt32(Get32ByteArray(byteArray.array, 0, DataFormat.DataFormatDCBA), 0).ToString();
                            }
                        }
                        else
                        {
                            if (CurrentPLCValue.ContainsKey(varName))
                            {
                                tshow.VarValue = CurrentPLCValue[varName].ToString();
                            }
                        }
                    }
                }
                else if (ctr as StatusShow != null)
                {
                    StatusShow sshow = ctr as StatusShow;
                    if (sshow.Tag != null && sshow.Tag.ToString().Length > 0)
                    {
                        string varName = sshow.Tag.ToString();
                        // The combined over-temperature indicator is on when either of the two
                        // source flags reads as set. If neither key exists it is set to false
                        // rather than left as it was.
                        if (varName == "电池超温状态")
                        {
                            bool isOverTemp = false;
                            if (CurrentPLCValue.ContainsKey("电池超温1"))
                            {
                                // A flag counts as set when its text is "1" or "true" in any
                                // letter case. The same test is used for StatusShow and LED values
                                // below.
                                isOverTemp |= CurrentPLCValue["电池超温1"].ToString() == "1" || CurrentPLCValue["电池超温1"].ToString().ToLower() == "true";
                            }
                            if (CurrentPLCValue.ContainsKey("电池超温2"))
                            {
                                isOverTemp |= CurrentPLCValue["电池超温2"].ToString() == "1" || CurrentPLCValue["电池超温2"].ToString().ToLower() == "true";
                            }
                            sshow.VarValue = isOverTemp;
                        }
                        else
                        {
                            if (CurrentPLCValue.ContainsKey(varName))
                            {
                                sshow.VarValue = CurrentPLCValue[varName].ToString() == "1" || CurrentPLCValue[varName].ToString().ToLower() == "true";
                            }
                        }
                    }
                }
                else if (ctr as TextSetShow != null)
                {
                    TextSetShow tsetshow = ctr as TextSetShow;
                    if (tsetshow.Tag != null && tsetshow.Tag.ToString().Length > 0)
                    {
                        string varName = tsetshow.Tag.ToString();
                        if (CurrentPLCValue.ContainsKey(varName))
                        {
                            tsetshow.VarValue = CurrentPLCValue[varName].ToString();
                        }
                    }
                }
                else if (ctr as LED != null)
                {
                    LED LedControl = ctr as LED;
                    if (LedControl.Tag != null && LedControl.Tag.ToString().Length > 0)
                    {
                        string varName = LedControl.Tag.ToString();
                        // Every LED whose name starts with ledHeater compares the shared "低温加热开关"
                        // value with its own Tag. This makes its Tag the value it stands for
                        // rather than a dictionary key, so only the LED whose Tag equals the
                        // current value lights.
                        if (LedControl.Name.StartsWith("ledHeater"))
                        {
                            if (CurrentPLCValue.ContainsKey("低温加热开关"))
                            {
                                LedControl.Value = CurrentPLCValue["低温加热开关"].ToString() == varName;
                            }
                        }
                        else
                        {
                            if (CurrentPLCValue.ContainsKey(varName))
                            {
                                LedControl.Value = CurrentPLCValue[varName].ToString() == "1" || CurrentPLCValue[varName].ToString().ToLower() == "true";
                            }
                        }
                    }
                }
                else if (ctr as BatteryArray != null)
                {
                    BatteryArray barry = ctr as BatteryArray;
                    if (barry.Tag != null && barry.Tag.ToString().Length > 0)
                    {
                        string varName = barry.Tag.ToString();
                        if (CurrentPLCValue.ContainsKey(varName))
                        {
                            // The highest-voltage check comes first, so a cell in both index
                            // collections, for example when all cells read the same, is drawn red.
                            // Cells in neither collection return to system colours.
                            if (MaxVoltageIndex.Contains(barry.BatteryNum) || MinVoltageIndex.Contains(barry.BatteryNum))
                            {
                                if (MaxVoltageIndex.Contains(barry.BatteryNum))
                                {
                                    barry.BatteryColor = Color.Red;
                                    barry.BatteryforeColor = Color.White;
                                }
                                else
                                {
                                    barry.BatteryColor = Color.Blue;
                                    barry.BatteryforeColor = Color.White;
                                }
                            }
                            else
                            {
                                barry.BatteryColor = SystemColors.Control;
                                barry.BatteryforeColor = SystemColors.ControlText;
                            }
                            // The voltage is set after the colours on every visit.
                            // Convert.ToSingle throws if the stored value cannot be converted.
                            barry.BatteryVoltage = Convert.ToSingle(CurrentPLCValue[varName]);
                        }
                    }
                }
                else if (ctr as Button != null)
                {
                    Button btn = ctr as Button;
                    if (btn.Tag != null && btn.Tag.ToString().Length > 0)
                    {
                        string varName = btn.Tag.ToString();
                        // Only the two Liechi buttons carry a Tag handled here, and each one also
                        // sets the colour of its paired Tower button.
                        if (btn.Name == "btn_LiechiProtocal")
                        {
                            if (CurrentPLCValue.ContainsKey(varName))
                            {
                                string tagvalue = CurrentPLCValue[varName].ToString();
                                // A value of "0" marks the Liechi button green. Any other text,
                                // including non-numeric text, marks the Tower button green
                                // instead.
                                if (tagvalue == "0")
                                {
                                    btn_LiechiProtocal.BackColor = Color.FromArgb(0, 192, 0);
                                    btn_TowerProtocal.BackColor = SystemColors.Control;
                                }
                                else
                                {
                                    btn_LiechiProtocal.BackColor = SystemColors.Control;
                                    btn_TowerProtocal.BackColor = Color.FromArgb(0, 192, 0);
                                }
                            }
                        }
                        else if (btn.Name == "btn_LiechiProtocal2")
                        {
                            if (CurrentPLCValue.ContainsKey(varName))
                            {
                                string tagvalue = CurrentPLCValue[varName].ToString();
                                if (tagvalue == "0")
                                {
                                    btn_LiechiProtocal2.BackColor = Color.FromArgb(0, 192, 0);
                                    btn_TowerProtocal2.BackColor = SystemColors.Control;
                                }
                                else
                                {
                                    btn_LiechiProtocal2.BackColor = SystemColors.Control;
                                    btn_TowerProtocal2.BackColor = Color.FromArgb(0, 192, 0);
                                }
                            }
                        }
                    }
                }
                else if (ctr.HasChildren)
                {
                    UpdateTabPage(ctr);
                }
            }
        }


        /// <summary>
        /// 加载XML文件
        /// </summary>
        /// <param name="xml"></param>
        private void LoadXmlFile(string xml)
        {
            // The list is replaced before parsing. A node is added only once all its groups are
            // built, so if parsing fails partway the list keeps the nodes completed before the
            // failing one.
            ModbusRTUList = new List<NodeModbusRTU>();
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(xml);
                // If the document has no top-level Settings element, xnroot is null and the next
                // line throws, and the catch below rethrows that to the caller.
                XmlNode xnroot = xDoc.SelectSingleNode("Settings");
                XmlNodeList nodes1 = xnroot.ChildNodes;
                foreach (XmlNode node1 in nodes1)
                {
                    // Non-element children such as comments give null here and are skipped.
                    XmlElement element1 = node1 as XmlElement;
                    if (element1 == null) continue;
                    XmlNodeList nodes2 = element1.ChildNodes;
                    foreach (XmlNode node2 in nodes2)
                    {
                        // Only children named ModbusNode inside each section are read, and any
                        // other names are ignored.
                        if (node2.Name == "ModbusNode")
                        {
                            string modbusType = XMLAttributeGetValue(node2, "ModbusType");
                            // ModbusType "1000" is the only handled case. ModbusNode entries with
                            // any other type, or with no type attribute, are skipped silently.
                            switch (modbusType)
                            {
                                case "1000"://串口连接的Modbus Master
                                    {
                                        ///读取节点名称
                                        NodeModbusRTU nodeModbus = new NodeModbusRTU()
                                        {
                                            Name = XMLAttributeGetValue(node2, "Name"),
                                            Description = XMLAttributeGetValue(node2, "Description"),
                                            PortNum = XMLAttributeGetValue(node2, "PortNum"),
                                            Paud = int.Parse(XMLAttributeGetValue(node2, "Paud")),
                                            Parity = (Parity)Enum.Parse(typeof(Parity), XMLAttributeGetValue(node2, "Parity"), true),
                                            DataBits = XMLAttributeGetValue(node2, "DataBits"),
                                            StopBits = (StopBits)Enum.Parse(typeof(StopBits), XMLAttributeGetValue(node2, "StopBits"), true),
                                            IsActive = bool.Parse(XMLAttributeGetValue(node2, "IsActive")),
                                            DataFormat = (DataFormat)Enum.Parse(typeof(DataFormat), XMLAttributeGetValue(node2, "DataFormat"), true),
                                            SleepTime = int.Parse(XMLAttributeGetValue(node2, "SleepTime")),
                                            ConnectTimeOut = int.Parse(XMLAttributeGetValue(node2, "ConnectTimeOut")),
                                            ReConnectTime = int.Parse(XMLAttributeGetValue(node2, "ReConnectTime")),
                                            MaxErrorTimes = int.Parse(XMLAttributeGetValue(node2, "MaxErrorTimes")),
                                        };
                                        // From here nodes2 refers to the children of this
                                        // ModbusNode. The outer foreach keeps the enumerator it
                                        // already took, so reusing the variable does not affect
                                        // that loop.
                                        nodes2 = node2.ChildNodes;
                                        foreach (XmlNode node3 in nodes2)
                                        {
                                            ///读取连接器属性
                                            ModbusRTUGroup mbGroup = new ModbusRTUGroup()
                                            {
                                                IsActive = bool.Parse(XMLAttributeGetValue(node3, "IsActive")),
                                                Name = XMLAttributeGetValue(node3, "Name"),
                                                Description = XMLAttributeGetValue(node3, "Description"),
                                                SlaveID = int.Parse(XMLAttributeGetValue(node3, "SlaveID")),
                                                StoreArea = (ModbusStoreArea)Enum.Parse(typeof(ModbusStoreArea), XMLAttributeGetValue(node3, "StoreArea"), true),
                                                Start = int.Parse(XMLAttributeGetValue(node3, "Start")),
                                                Length = int.Parse(XMLAttributeGetValue(node3, "Length")),
                                            };
                                            // Each child of a group becomes one variable. A
                                            // missing attribute comes back as an empty string,
                                            // which the enum, bool, int and float parses reject
                                            // with an exception.
                                            foreach (XmlNode node4 in node3)
                                            {
                                                ModbusRTUVariable modbusRTU = new ModbusRTUVariable()
                                                {
                                                    Name = XMLAttributeGetValue(node4, "Name"),
                                                    Description = XMLAttributeGetValue(node4, "Description"),
                                                    VarType = (DataType)Enum.Parse(typeof(DataType), XMLAttributeGetValue(node4, "VarType"), true),
                                                    VarAddress = XMLAttributeGetValue(node4, "VarAddress"),
                                                    Scale = XMLAttributeGetValue(node4, "Scale"),
                                                    Offset = XMLAttributeGetValue(node4, "Offset"),
                                                    AccessProperty = (ReadWrite)Enum.Parse(typeof(ReadWrite), XMLAttributeGetValue(node4, "AccessProperty"), true)
                                                };

                                                // The three flags below are required on every
                                                // variable. The attributes each flag guards are read
                                                // only when that flag is true, so they may be absent
                                                // otherwise.
                                                AlarmEnitity alarm = new AlarmEnitity()
                                                {
                                                    AlarmEnable = bool.Parse(XMLAttributeGetValue(node4, "AlarmEnable")),
                                                    ArchiveEnable = bool.Parse(XMLAttributeGetValue(node4, "ArchiveEnable")),
                                                    SetLimitEnable = bool.Parse(XMLAttributeGetValue(node4, "SetLimitEnable")),
                                                };
                                                // With alarms enabled, all twenty alarm attributes
                                                // must be present. Every one of them except the five
                                                // notes must parse.
                                                if (alarm.AlarmEnable)//报警设置--离散量
                                                {
                                                    alarm.AlarmType = bool.Parse(XMLAttributeGetValue(node4, "AlarmType"));
                                                    alarm.DiscreteAlarmType = bool.Parse(XMLAttributeGetValue(node4, "DiscreteAlarmType"));
                                                    alarm.DiscreteAlarmPriority = int.Parse(XMLAttributeGetValue(node4, "DiscreteAlarmPriority"));
                                                    alarm.DiscreteAlarmNote = XMLAttributeGetValue(node4, "DiscreteAlarmNote");
                                                    alarm.LoLoAlarmEnable = bool.Parse(XMLAttributeGetValue(node4, "LoLoAlarmEnable"));
                                                    // float.Parse uses the current culture, so the
                                                    // decimal separator in the file has to match the
                                                    // machine's regional settings.
                                                    alarm.LoLoAlarmValue = float.Parse(XMLAttributeGetValue(node4, "LoLoAlarmValue"));
                                                    alarm.LoLoAlarmPriority = int.Parse(XMLAttributeGetValue(node4, "LoLoAlarmPriority"));
                                                    alarm.LoLoAlarmNote = XMLAttributeGetValue(node4, "LoLoAlarmNote");
                                                    alarm.LowAlarmEnable = bool.Parse(XMLAttributeGetValue(node4, "LowAlarmEnable"));
                                                    alarm.LowAlarmValue = float.Parse(XMLAttributeGetValue(node4, "LowAlarmValue"));
                                                    alarm.LowAlarmPriority = int.Parse(XMLAttributeGetValue(node4, "LowAlarmPriority"));
                                                    alarm.LowAlarmNote = XMLAttributeGetValue(node4, "LowAlarmNote");
                                                    alarm.HighAlarmEnable = bool.Parse(XMLAttributeGetValue(node4, "HighAlarmEnable"));
                                                    alarm.HighAlarmValue = float.Parse(XMLAttributeGetValue(node4, "HighAlarmValue"));
                                                    alarm.HighAlarmPriority = int.Parse(XMLAttributeGetValue(node4, "HighAlarmPriority"));
                                                    alarm.HighAlarmNote = XMLAttributeGetValue(node4, "HighAlarmNote");
                                                    alarm.HiHiAlarmEnable = bool.Parse(XMLAttributeGetValue(node4, "HiHiAlarmEnable"));
                                                    alarm.HiHiAlarmValue = float.Parse(XMLAttributeGetValue(node4, "HiHiAlarmValue"));
                                                    alarm.HiHiAlarmPriority = int.Parse(XMLAttributeGetValue(node4, "HiHiAlarmPriority"));
                                                    alarm.HiHiAlarmNote = XMLAttributeGetValue(node4, "HiHiAlarmNote");
                                                }
                                                if (alarm.ArchiveEnable)//数据归档设置
                                                {
                                                    alarm.ArchivePeriod = int.Parse(XMLAttributeGetValue(node4, "ArchivePeriod"));
                                                }

                                                if (alarm.SetLimitEnable)//量程限制设置
                                                {
                                                    alarm.SetLimitMax = float.Parse(XMLAttributeGetValue(node4, "SetLimitMax"));
                                                    alarm.SetLimitMin = float.Parse(XMLAttributeGetValue(node4, "SetLimitMin"));
                                                }

                                                modbusRTU.Alarm = alarm;
                                                mbGroup.varList.Add(modbusRTU);//将当前Modbus变量添加到设备连接列表中
                                            }
                                            nodeModbus.ModbusRTUGroupList.Add(mbGroup);//将当前Modbus连接添加到Modbus终端节点中
                                        }
                                        // Nodes are appended in file order, each after all of its
                                        // groups and variables have been attached.
                                        ModbusRTUList.Add(nodeModbus);            //将Modbus终端节点添加到集合列表中
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception err) { throw err; }
        }

        /// <summary>
        /// 获取XMl文件中的子节点
        /// </summary>
        private string XMLAttributeGetValue(XmlNode rootxml, string name)
        {
            // An empty string is returned, never null, when the node is null, has no attribute
            // collection as with text or comment nodes, or lacks the named attribute.
            string TagNumValue = string.Empty;
            if (rootxml != null)
            {
                if (rootxml.Attributes != null)
                {
                    if (rootxml.Attributes[name] != null)
                    {
                        TagNumValue = rootxml.Attributes[name].Value;
                    }
                }
            }
            return TagNumValue;
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When IsExit is already set, the form closes without asking.
            if (!IsExit)
            {
                string strText = Program.myLang == Language.Chinese ? "是否确定要退出系统？" : "Are you sure to Exit";
                FrmMsgWithAck frmack = new FrmMsgWithAck(strText, Program.myLang == Language.Chinese ? "退出询问" : "Exit");
                DialogResult dresult = frmack.ShowDialog();
                if (dresult == DialogResult.OK)
                {
                    // Confirming closes the session: the timer stops first, so no more updates
                    // run, and then the Modbus link is closed.
                    UpdateTimer.Stop();
                    modbus.modrtu.DisConn();
                }
                else
                {
                    // Choosing anything but OK cancels the close and keeps the form open.
                    e.Cancel = true;
                }
            }
        }

        private void btn_Connect_Click(object sender, EventArgs e)
        {
            // The button's caption serves as the connection state. The caption that reads as
            // connect in the current language means the next click connects, and any other caption
            // disconnects.
            bool flag = Program.myLang == Language.Chinese ? btn_Connect.Text == "建立连接" : btn_Connect.Text == "Connect";
            if (flag)//建立连接
            {
                modbus.PortNum = cmb_Port.Text.Trim();
                // byte.Parse throws on non-numeric text or values above 255. It runs before the
                // port or INI file is touched, but after modbus.PortNum has already been changed.
                SlaveId = byte.Parse(txt_DevAdd.Text.Trim());
                // The port and voltage level are saved to the INI file before the connection is
                // tried, so they are kept even when opening the port fails.
                IniConfigHelper.WriteIniData("当前串口", "串口名称", cmb_Port.Text.Trim(), SystemPath);
                IniConfigHelper.WriteIniData("电压等级", "电压等级", cmb_Power.SelectedIndex.ToString(), SystemPath);
                isHighVoltage = cmb_Power.SelectedIndex == 1;
                modbus.modrtu = new ModbusRtu();
                // A fresh ModbusRtu is created for every attempt. The baud rate comes from
                // modbus.Paud, while data bits, parity and stop bits are fixed at 8, None and One.
                if (modbus.modrtu.Connect(modbus.Paud, modbus.PortNum, 8, Parity.None, StopBits.One))
                {
                    isRunMode = true;
                    btn_Connect.Image = Resources.poweroff;
                    btn_Connect.Text = Program.myLang == Language.Chinese ? "断开连接" : "DisConn";
                    firstscan = true;
                    devCount = 0;
                    // Polling runs on a thread-pool thread, so the click handler returns at once.
                    // firstscan and devCount are reset just before it starts.
                    Task.Run(() =>
                    {
                        GetModbusRTUValue(modbus);
                    });
                }
                else
                {
                    FrmMsgWithoutAck frmw = new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "端口打开失败！" : "SerialPort Open Failed", Program.myLang == Language.Chinese ? "连接设备" : "Connect");
                    frmw.Show();
                }
            }
            else
            {
                // Clearing isRunMode and the password flag comes before the 100 ms pause on the UI
                // thread. Anything that checks isRunMode during that pause sees false while the
                // port is still open.
                isRunMode = false;
                PwdHasVerified = false;
                Thread.Sleep(100);
                // The null-conditional call allows disconnecting when no ModbusRtu was ever
                // created. The caption is then set back so the next click connects again.
                modbus.modrtu?.DisConn();
                ConnectState = false;
                btn_Connect.Image = Resources.poweron;
                btn_Connect.Text = Program.myLang == Language.Chinese ? "建立连接" : "Connect";
            }
        }
    }
}
