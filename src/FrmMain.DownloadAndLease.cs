/*
 * Writes a battery board's parameter set over Modbus RTU, handles lease-day setting and clearing,
 * and provides CSV and numeric-check helpers for the main form. DownLoad is meant to run off the
 * UI thread. It touches controls only through Invoke, and writes each setpoint text box to the
 * register that CurrentPLCVariable maps to a named variable. It then sends the password, machine
 * code, Bluetooth string and BT code, writes register 0xE1 and reads back two register groups. The
 * double-click handlers copy the last read value into each setpoint box before a download. The
 * lease handlers need ConnectState and a 16-character key, and read cycle count, lease status and
 * remaining days from CurrentPLCValue before calling SetZulingDays.
 */
using SeeSharpTools.JY.GUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using NPOI.Util;
using System.Timers;
using BMSBatteryModels;
using BMSBatteryDAL;
using Microsoft.Win32;
using System.Management;

namespace TorvaLio
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// 批量下载参数，在线程中更新界面
        /// </summary>
        private void DownLoad()
        {
            // Control.Invoke blocks until the delegate has run, so all sixteen result icons are
            // hidden before any write starts. Each icon then shows only the outcome of this run,
            // not a tick or cross left from an earlier download.
            this.Invoke(new Action(() =>
            {
                //先全部设置为隐藏
                {
                    pictureBox1.Visible = pictureBox2.Visible = pictureBox3.Visible = pictureBox4.Visible = pictureBox5.Visible = pictureBox6.Visible = pictureBox7.Visible = pictureBox8.Visible = pictureBox9.Visible = pictureBox10.Visible = pictureBox11.Visible = pictureBox12.Visible = pictureBox13.Visible = pictureBox14.Visible = pictureBox15.Visible = pictureBox16.Visible = false;
                }
            }));
            // The progress value goes back to 0 here and is set to Down_progress.Maximum only
            // after every write below has been issued.
            DownProcess = 0;

            //批量下载时充电保护电压
            if (CurrentPLCVariable.ContainsKey("充电保护电压"))
            {
                // Every parameter block follows the same steps. It looks up a fixed Chinese
                // variable name in CurrentPLCVariable, converts that variable's VarAddress to an
                // int register address and the matching txt_setN text to Int16, then calls
                // PreSetSingleReg on SlaveId. A true result shows the done image in pictureBoxN,
                // and false shows the error image.
                ModbusRTUVariable ChargerProtectVoltage = CurrentPLCVariable["充电保护电压"];

                // Convert.ToInt16 throws on blank or non-numeric text, and on values outside
                // -32768..32767 such as "40000". That exception ends the whole method, so every
                // icon after this one stays hidden.
                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(ChargerProtectVoltage.VarAddress), Convert.ToInt16(txt_set1.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox1.Image = Properties.Resources.done;
                        pictureBox1.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox1.Image = Properties.Resources.error;
                        pictureBox1.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    // A missing variable name only shows a message with Show, which does not
                    // block, and the download carries on with the next parameter, leaving this
                    // icon hidden.
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "充电保护电压变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时充电恢复电压
            if (CurrentPLCVariable.ContainsKey("充电恢复电压"))
            {
                // Same steps as above, with txt_set2 reporting into pictureBox2.
                ModbusRTUVariable ChargerRecoverVoltage = CurrentPLCVariable["充电恢复电压"];
                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(ChargerRecoverVoltage.VarAddress), Convert.ToInt16(txt_set2.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox2.Image = Properties.Resources.done;
                        pictureBox2.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox2.Image = Properties.Resources.error;
                        pictureBox2.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "充电恢复电压变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时充电失效保护电压
            if (CurrentPLCVariable.ContainsKey("充电失效保护电压"))
            {
                // Same steps, with txt_set3 reporting into pictureBox3. A failed write here does
                // not stop the writes that follow.
                ModbusRTUVariable ChargerFailVoltage = CurrentPLCVariable["充电失效保护电压"];
                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(ChargerFailVoltage.VarAddress), Convert.ToInt16(txt_set3.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox3.Image = Properties.Resources.done;
                        pictureBox3.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox3.Image = Properties.Resources.error;
                        pictureBox3.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "充电失效保护电压变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时充电电流保护值
            if (CurrentPLCVariable.ContainsKey("充电电流保护值"))
            {
                // Same steps, with txt_set4 reporting into pictureBox4.
                ModbusRTUVariable ChargerProtectCurrent = CurrentPLCVariable["充电电流保护值"];

                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(ChargerProtectCurrent.VarAddress), Convert.ToInt16(txt_set4.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox4.Image = Properties.Resources.done;
                        pictureBox4.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox4.Image = Properties.Resources.error;
                        pictureBox4.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "充电电流保护值变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时放电保护电压
            if (CurrentPLCVariable.ContainsKey("放电保护电压"))
            {
                // Same steps, with txt_set5 reporting into pictureBox5.
                ModbusRTUVariable DisChargerProtectVoltage = CurrentPLCVariable["放电保护电压"];
                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(DisChargerProtectVoltage.VarAddress), Convert.ToInt16(txt_set5.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox5.Image = Properties.Resources.done;
                        pictureBox5.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox5.Image = Properties.Resources.error;
                        pictureBox5.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "放电保护电压变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时放电恢复电压
            if (CurrentPLCVariable.ContainsKey("放电恢复电压"))
            {
                // Same steps, with txt_set6 reporting into pictureBox6.
                ModbusRTUVariable DisChargerRecoverVoltage = CurrentPLCVariable["放电恢复电压"];
                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(DisChargerRecoverVoltage.VarAddress), Convert.ToInt16(txt_set6.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox6.Image = Properties.Resources.done;
                        pictureBox6.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox6.Image = Properties.Resources.error;
                        pictureBox6.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "放电恢复电压变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时放电失效保护电压
            if (CurrentPLCVariable.ContainsKey("放电失效保护电压"))
            {
                // Same steps, with txt_set7 reporting into pictureBox7.
                ModbusRTUVariable DisChargerFailVoltage = CurrentPLCVariable["放电失效保护电压"];
                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(DisChargerFailVoltage.VarAddress), Convert.ToInt16(txt_set7.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox7.Image = Properties.Resources.done;
                        pictureBox7.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox7.Image = Properties.Resources.error;
                        pictureBox7.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "放电失效保护电压变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时放电过流保护值
            if (CurrentPLCVariable.ContainsKey("放电过流保护值"))
            {
                // Same steps, with txt_set8 reporting into pictureBox8.
                ModbusRTUVariable disChargercurrentOver = CurrentPLCVariable["放电过流保护值"];

                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(disChargercurrentOver.VarAddress), Convert.ToInt16(txt_set8.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox8.Image = Properties.Resources.done;
                        pictureBox8.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox8.Image = Properties.Resources.error;
                        pictureBox8.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "放电过流保护值变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时放电峰值保护值
            if (CurrentPLCVariable.ContainsKey("放电峰值保护值"))
            {
                // Same steps, with txt_set9 reporting into pictureBox9.
                ModbusRTUVariable disChargercurrentPeak = CurrentPLCVariable["放电峰值保护值"];
                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(disChargercurrentPeak.VarAddress), Convert.ToInt16(txt_set9.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox9.Image = Properties.Resources.done;
                        pictureBox9.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox9.Image = Properties.Resources.error;
                        pictureBox9.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "放电峰值变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时均衡启控电压
            if (CurrentPLCVariable.ContainsKey("均衡启控电压"))
            {
                // Same steps, with txt_set10 reporting into pictureBox10.
                ModbusRTUVariable startEquilibriumVoltage = CurrentPLCVariable["均衡启控电压"];

                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(startEquilibriumVoltage.VarAddress), Convert.ToInt16(txt_set10.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox10.Image = Properties.Resources.done;
                        pictureBox10.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox10.Image = Properties.Resources.error;
                        pictureBox10.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "均衡启控电压变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时电池容量设置
            if (CurrentPLCVariable.ContainsKey("电池容量设置"))
            {
                // Same steps, with txt_set11 reporting into pictureBox11.
                ModbusRTUVariable batteryCapacity = CurrentPLCVariable["电池容量设置"];

                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(batteryCapacity.VarAddress), Convert.ToInt16(txt_set11.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox11.Image = Properties.Resources.done;
                        pictureBox11.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox11.Image = Properties.Resources.error;
                        pictureBox11.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电池容量设置变量名称不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            //批量下载时电池串数设置
            if (CurrentPLCVariable.ContainsKey("电池串数设置"))
            {
                // Same steps, with txt_set12 reporting into pictureBox12, which is the last
                // named-register write.
                ModbusRTUVariable SetBatteryNum = CurrentPLCVariable["电池串数设置"];

                if (modbus.modrtu.PreSetSingleReg(SlaveId, Convert.ToInt32(SetBatteryNum.VarAddress), Convert.ToInt16(txt_set12.Text.Trim())))
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox12.Image = Properties.Resources.done;
                        pictureBox12.Visible = true;
                    }));
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        pictureBox12.Image = Properties.Resources.error;
                        pictureBox12.Visible = true;
                    }));
                }
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电池串数设置不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
                }));
            }

            // Each password character becomes one byte holding its digit value, so "123456"
            // becomes {1,2,3,4,5,6}. A non-digit character such as 'a' makes Convert.ToInt16 throw
            // and ends the method. An empty password sends an empty array.
            List<byte> list = new List<byte>();
            string strPwd = txt_setPwd.Text.Trim();
            for (int i = 0; i < strPwd.Length; i++)
            {
                char str = strPwd[i];
                list.Add(Convert.ToByte(Convert.ToInt16(str.ToString())));
            }

            // ModifyPassword is called without SlaveId, unlike the register writes above. Its bool
            // result alone picks the icon for pictureBox13.
            if (modbus.modrtu.ModifyPassword(list.ToArray()))
            {
                this.Invoke(new Action(() =>
                {
                    pictureBox13.Image = Properties.Resources.done;
                    pictureBox13.Visible = true;
                }));
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    pictureBox13.Image = Properties.Resources.error;
                    pictureBox13.Visible = true;
                }));
            }


            //批量下载时机器编码
            if (modbus.modrtu.SetMachineCode(Convert.ToDateTime(dtp_Date.Text.Trim()), Convert.ToInt32(num_MachineCode.Text)))
            {
                // This done icon means SetMachineCode accepted the date parsed from dtp_Date's
                // text with Convert.ToDateTime and the number in num_MachineCode.
                this.Invoke(new Action(() =>
                {
                    pictureBox14.Image = Properties.Resources.done;
                    pictureBox14.Visible = true;
                }));
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    pictureBox14.Image = Properties.Resources.error;
                    pictureBox14.Visible = true;
                }));
            }


            // The machine code label is forced to exactly 12 characters. Shorter text is padded on
            // the left with '1', so "12345" becomes "111111112345" and empty text becomes
            // "111111111111". Longer text keeps only its first 12 characters.
            string bluetooth = lbl_MachineCode.Text.PadLeft(12, '1').Substring(0, 12);

            this.Invoke(new Action(() =>
            {
                txt_BlueToothCodeGet.Text = bluetooth;
                // The code box is bumped only after SetMachineCode has used the current value, so
                // the next download sends the following number whatever the outcome.
                num_MachineCode.Value += 1;
            }));


            // SetBlueTooth receives the same 12-character string just shown in
            // txt_BlueToothCodeGet.
            if (modbus.modrtu.SetBlueTooth(bluetooth))
            {
                this.Invoke(new Action(() =>
                {
                    pictureBox15.Image = Properties.Resources.done;
                    pictureBox15.Visible = true;
                }));
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    pictureBox15.Image = Properties.Resources.error;
                    pictureBox15.Visible = true;
                }));
            }



            //组装蓝牙码
            StringBuilder BTStr = new StringBuilder();
            // The BT code is "BT", then the type index plus one, then voltage and capacity each
            // left-padded with zeros to 3 characters, then the cycle, company, date and BT text
            // boxes as typed. For example, index 0, voltage "48" and capacity "20" begin
            // "BT1048020".
            BTStr.Append("BT");
            BTStr.Append((cmb_Type.SelectedIndex + 1).ToString());
            // PadLeft only pads and never truncates, so a value such as "1000" stays 4 characters
            // and moves every field after it.
            BTStr.Append(txt_Voltage.Text.PadLeft(3, '0'));
            BTStr.Append(txt_Capcity.Text.PadLeft(3, '0'));
            BTStr.Append(txt_CycleSet.Text);
            BTStr.Append(txt_CompanySet.Text);
            BTStr.Append(txt_Date.Text);
            BTStr.Append(txt_BT.Text);

            // Unlike ModifyPassword and SetBlueTooth, SetBTCode is given SlaveId explicitly.
            if (modbus.modrtu.SetBTCode(SlaveId, BTStr.ToString()))
            {
                this.Invoke(new Action(() =>
                {
                    pictureBox16.Image = Properties.Resources.done;
                    pictureBox16.Visible = true;

                    //保存成功后立即发送一条读蓝牙信息
                    System.Threading.Thread.Sleep(500);
                    // The read-back address is the other of the two ids. SlaveId 1 reads from
                    // 0x02, SlaveId 2 reads from 0x01, and any other SlaveId keeps the default
                    // 0x01.
                    byte id = 0X01;
                    if (SlaveId == 1)
                    {
                        id = 0X02;
                    }
                    else if (SlaveId == 2)
                    {
                        id = 0X01;
                    }

                    // This runs inside Invoke after the 500 ms sleep, so the UI thread waits for
                    // both the pause and the GetBT read before lbl_BTPrint shows the returned
                    // text.
                    lbl_BTPrint.Text = modbus.modrtu.GetBT(id);
                }));
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    pictureBox16.Image = Properties.Resources.error;
                    pictureBox16.Visible = true;
                }));
            }
            this.Invoke(new Action(() =>
            {
                // Value 1 is written to register 0xE1 on the UI thread after all the steps above.
                // Its result is not checked and no icon reports it.
                modbus.modrtu.PreSetSingleReg(SlaveId, 0xe1, 1);
            }));
            // The progress value jumps to the maximum once the writes are issued, whether or not
            // each of them succeeded.
            DownProcess = Down_progress.Maximum;
            //数据回读
            GetGroupValue(modbus.ModbusRTUGroupList[1], modbus);
            // Register groups at index 1 and 2 are read back after the writes, and the machine
            // code parts are looked up in CurrentPLCValue below.
            GetGroupValue(modbus.ModbusRTUGroupList[2], modbus);
            // Each half stays 0 when its name is absent from CurrentPLCValue.
            Int16 mac1 = 0;
            Int16 mac2 = 0;
            if (CurrentPLCValue.ContainsKey("机器编码1"))
            {
                // Going through ToString then Convert.ToInt16 throws OverflowException for values
                // outside the Int16 range, such as 40000.
                mac1 = Convert.ToInt16(CurrentPLCValue["机器编码1"].ToString());
            }
            if (CurrentPLCValue.ContainsKey("机器编码2"))
            {
                mac2 = Convert.ToInt16(CurrentPLCValue["机器编码2"].ToString());
            }
            // The buffer holds four bytes, the two from BitConverter for mac1 followed by the two
            // for mac2, in the machine's byte order.
            ByteArray ba = new ByteArray();
            ba.Add(BitConverter.GetBytes(mac1));
            ba.Add(BitConverter.GetBytes(mac2));
            // The four bytes are passed through Get32ByteArray with the DCBA format, read as an
            // unsigned 32-bit integer and turned into decimal text.
            string deviceid = BitConverter.ToUInt32(Get32ByteArray(ba.array, 0, DataFormat.DataFormatDCBA), 0).ToString();
            // The Bluetooth code stays an empty string when "BlueTooth" is not in CurrentPLCValue.
            string bluetoothcode = string.Empty;
            if (CurrentPLCValue.ContainsKey("BlueTooth"))
            {
                bluetoothcode = CurrentPLCValue["BlueTooth"].ToString();
            }
        }

        /// <summary>
        /// 判断哪些输入不能有非数字
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private bool VerifySetValue(List<string> list)
        {
            // The result is the AND of DataValidate.IsNumber over every string. Every entry is
            // checked with no early exit, and an empty list returns true.
            bool bResult = true;
            foreach(string str in list)
            {
                bResult &= DataValidate.IsNumber(str);
            }
            return bResult;
        }

        /// <summary>
        /// 写csv文件，非线程安全
        /// </summary>
        /// <param name="path"></param>
        /// <param name="dataList"></param>
        /// <param name="title"></param>
        /// <param name="remark"></param>
        public void WriteToCsv(string path, List<string> dataList, List<string> title = null, string remark = null)
        {
            // A new file gets the remark line and a comma-joined title line, each only if given,
            // before the data row. An existing file is opened for append and only the data row is
            // added, so remark and title are ignored there.
            StreamWriter sw = null;
            try
            {
                //文件不存在
                if (!File.Exists(path))
                {
                    // StreamWriter with Encoding.UTF8 writes a byte order mark at the start of a
                    // new file. When appending to an existing file it writes none, because the
                    // stream does not start at position 0.
                    sw = new StreamWriter(path, false, Encoding.UTF8);
                    if (remark != null) sw.WriteLine(remark);
                    if (title != null) sw.WriteLine(string.Join(",", title));
                }
                else
                {
                    sw = new StreamWriter(path, true, Encoding.UTF8);
                }

                // Values are joined with commas exactly as given, with no quoting or escaping.
                sw.WriteLine(string.Join(",", dataList));

                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with only the message, and the original exception type
                // and stack are not kept. A writer already opened is closed first.
                sw?.Close();
                throw new Exception("Csv写入失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Each txt_setN double-click copies the last read value from lbl_actualN into its setpoint
        /// box, ready for DownLoad to send.
        /// </summary>
        private void txt_set1_DoubleClick(object sender, EventArgs e)
        {
            txt_set1.Text = lbl_actual1.Text;
        }

        private void txt_set2_DoubleClick(object sender, EventArgs e)
        {
            txt_set2.Text = lbl_actual2.Text;
        }

        private void txt_set3_DoubleClick(object sender, EventArgs e)
        {
            txt_set3.Text = lbl_actual3.Text;
        }

        private void txt_set4_DoubleClick(object sender, EventArgs e)
        {
            txt_set4.Text = lbl_actual4.Text;
        }

        private void txt_set5_DoubleClick(object sender, EventArgs e)
        {
            txt_set5.Text = lbl_actual5.Text;
        }

        private void txt_set6_DoubleClick(object sender, EventArgs e)
        {
            txt_set6.Text = lbl_actual6.Text;

        }

        /// <summary>
        /// The password box is filled from txt_actualPwd, a text box, rather than from a label like
        /// the other setpoints.
        /// </summary>
        private void txt_setPwd_DoubleClick(object sender, EventArgs e)
        {
            txt_setPwd.Text = txt_actualPwd.Text;
        }

        /// <summary>
        /// The handlers from set7 on follow the same copy rule, pairing txt_setN with lbl_actualN.
        /// </summary>
        private void Txt_set7_DoubleClick(object sender, EventArgs e)
        {
            txt_set7.Text = lbl_actual7.Text;

        }

        private void Txt_set8_DoubleClick(object sender, EventArgs e)
        {
            txt_set8.Text = lbl_actual8.Text;

        }

        private void Txt_set9_DoubleClick(object sender, EventArgs e)
        {
            txt_set9.Text = lbl_actual9.Text;

        }

        private void Txt_set10_DoubleClick(object sender, EventArgs e)
        {
            txt_set10.Text = lbl_actual10.Text;
        }

        private void Txt_set11_DoubleClick(object sender, EventArgs e)
        {
            txt_set11.Text = lbl_actual11.Text;

        }

        private void txt_set12_DoubleClick(object sender, EventArgs e)
        {
            txt_set12.Text = lbl_actual12.Text;

        }

        /// <summary>
        /// 批量复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbl_Copy_DoubleClick(object sender, EventArgs e)
        {
            // Runs all thirteen single copies at once, using the same pairs as the individual
            // double-click handlers.
            txt_set1.Text = lbl_actual1.Text;
            txt_set2.Text = lbl_actual2.Text;
            txt_set3.Text = lbl_actual3.Text;
            txt_set4.Text = lbl_actual4.Text;
            txt_set5.Text = lbl_actual5.Text;
            txt_set6.Text = lbl_actual6.Text;
            txt_setPwd.Text = txt_actualPwd.Text;
            txt_set7.Text = lbl_actual7.Text;
            txt_set8.Text = lbl_actual8.Text;
            txt_set9.Text = lbl_actual9.Text;
            txt_set10.Text = lbl_actual10.Text;
            txt_set11.Text = lbl_actual11.Text;
            txt_set12.Text = lbl_actual12.Text;
        }

        /// <summary>
        /// 租赁天数设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Zuling_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless ConnectState is true. Every failure path below shows a
            // message and returns without sending SetZulingDays.
            if (ConnectState)
            {
                // The length check counts trimmed characters, not bytes. ASCII encoding then
                // yields 16 bytes for any 16-character key.
                if (txt_Key1.Text.Trim().Length != 16)
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "秘钥格式不正确，必须为16为有效字符！" : "Keys is not correct", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    return;
                }

                // The same key bytes go in as both arguments. A false result is reported as a
                // wrong original key and stops before the day count is even checked.
                if (!modbus.modrtu.SetZulingKeys(Encoding.ASCII.GetBytes(txt_Key1.Text.Trim()), Encoding.ASCII.GetBytes(txt_Key1.Text.Trim())))
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "原秘钥不正确" : "Key are not correct", Program.myLang == Language.Chinese ? "秘钥修改" : "Tips").Show();
                    return;
                }
               
                // The day count is validated with DataValidate.IsNumber before the conversion.
                if (DataValidate.IsNumber(txt_ZulingSet.Text.Trim()))
                {
                    // Convert.ToInt32 still throws for text that is numeric but beyond the int
                    // range.
                    int intSetValue = Convert.ToInt32(txt_ZulingSet.Text.Trim());

                    int useCount = 0;
                    int residueDay = 0;
                    int status = 0;  
                    // Cycle count, lease status and remaining days must all be present in
                    // CurrentPLCValue. They are checked in that order, and the first one missing
                    // shows its own message and aborts.
                    if (CurrentPLCValue.ContainsKey("电池使用循环次数"))
                    {
                        useCount = Convert.ToInt32(CurrentPLCValue["电池使用循环次数"]);
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电池使用循环次数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                        return;
                    }

                    if (CurrentPLCValue.ContainsKey("租赁状态"))
                    {
                        status = Convert.ToInt32(CurrentPLCValue["租赁状态"]);
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁状态不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                        return;
                    }

                    if (CurrentPLCValue.ContainsKey("租赁剩余天数"))
                    {
                        residueDay = Convert.ToInt32(CurrentPLCValue["租赁剩余天数"]);
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁剩余天数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                        return;
                    }


                    // SetZulingDays gets the requested days with the three current device values
                    // and the key bytes, and its bool result picks the success or failure message.
                    if (modbus.modrtu.SetZulingDays(intSetValue, useCount, residueDay, status,Encoding.ASCII.GetBytes(txt_Key1.Text.Trim())))
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁天数设置成功！" : "Lease Set Success", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁天数设置失败！" : "Lease Set Failed", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    }
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁天数必须为正整数！" : "Set Value must be Int", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
            }
        }

        /// <summary>
        /// 天数清零
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ClearDay_Click(object sender, EventArgs e)
        {
            // Unlike the lease-setting handler, clearing checks only the key length and does not
            // call SetZulingKeys first.
            if (ConnectState)
            {
                if (txt_Key1.Text.Trim().Length != 16)
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "秘钥格式不正确，必须为16为有效字符！" : "Keys is not correct", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    return;
                }

                // The displayed day count is negated, so a label showing 30 sends -30. No IsNumber
                // check runs here, so non-numeric label text makes Convert.ToInt32 throw.
                int intSetValue = Convert.ToInt32(lbl_days.Text.Trim()) * -1;

                int useCount = 0;
                int residueDay = 0;
                int status = 0;
                // The same three CurrentPLCValue lookups as in lease setting, in the same order
                // and with the same abort on a missing name.
                if (CurrentPLCValue.ContainsKey("电池使用循环次数"))
                {
                    useCount = Convert.ToInt32(CurrentPLCValue["电池使用循环次数"]);
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电池使用循环次数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    return;
                }

                if (CurrentPLCValue.ContainsKey("租赁状态"))
                {
                    status = Convert.ToInt32(CurrentPLCValue["租赁状态"]);
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁状态不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    return;
                }

                if (CurrentPLCValue.ContainsKey("租赁剩余天数"))
                {
                    residueDay = Convert.ToInt32(CurrentPLCValue["租赁剩余天数"]);
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁剩余天数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    return;
                }

                // The negated count goes through the same SetZulingDays call used for setting
                // days, with the current cycle count, remaining days, status and key.
                if (modbus.modrtu.SetZulingDays(intSetValue, useCount, residueDay,status, Encoding.ASCII.GetBytes(txt_Key1.Text.Trim())))
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "剩余天数清零成功！" : "Clear Success", Program.myLang == Language.Chinese ? "剩余天数清零" : "Tips").Show();
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "剩余天数清零失败！" : "Clear Failed", Program.myLang == Language.Chinese ? "剩余天数清零" : "Tips").Show();
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
            }
        }

    }
}
