/*
 * Handles the main form's language switching and its device-management actions. Switching language
 * sets the UI culture, and then ApplyResource walks the control tree. It reapplies localized
 * resources and swaps the display names of the battery user controls between parallel Chinese and
 * English name lists. Each device button first checks ConnectState, then sends Modbus RTU commands
 * through modbus.modrtu to the address in SlaveId, and reports the outcome in a non-modal message
 * window. The radio buttons in Panel_Control set SlaveId, and DownProcess lets other threads push
 * progress into Down_progress.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BMSBatteryModels;
using BMSBatteryDAL;
using System.Threading;
namespace TorvaLio
{
    public partial class FrmMain : Form
    {
        #region 界面
        /// <summary>
        /// Recursively localizes the control tree under control, using the shared resources
        /// manager, which reads the thread's CurrentUICulture. Callers must set that culture before
        /// calling, as cmb_Language_SelectedIndexChanged does. Each control type has its own
        /// branch. Only leaf controls in the final branch, tab pages, tool strip items and
        /// PanelHead panels get ApplyResources. The three custom display controls get only their
        /// VarName swapped.
        /// </summary>
        private void ApplyResource(Control control)
        {
            // The title is set on every recursive call, not just the top one. The "$this" resource
            // applied at the end of the method runs after this, so any Text in that entry replaces
            // titleName or titleNameEnglish.
            if (Program.myLang == Language.Chinese)
            {
                this.Text = titleName;
            }
            else
            {
                this.Text = titleNameEnglish;
            }
            foreach (Control childCtrl in control.Controls)
            {
                // Each tab page gets its own resources applied and is then searched for nested
                // controls. The TabControl itself receives no ApplyResources call.
                if (childCtrl is TabControl tabControl)
                {
                    foreach (TabPage item in tabControl.TabPages)
                    {
                        resources.ApplyResources(item, item.Name);
                        ApplyResource(item);
                    }
                }
                else if (childCtrl is ToolStrip tsItem)
                {
                    // Only the top-level items of a ToolStrip are localized. Drop-down sub-items
                    // are not visited by this loop.
                    foreach (ToolStripItem toolItem in tsItem.Items)
                    {
                        resources.ApplyResources(toolItem, toolItem.Name);
                    }
                }
                else if (childCtrl is BMSBatteryUserControl.PanelHead panel)
                {
                    // PanelHead is both localized itself and recursed into, unlike the plain
                    // containers in the final branch.
                    resources.ApplyResources(panel, panel.Name);
                    ApplyResource(panel);
                }
                else if (childCtrl is BMSBatteryUserControl.TextShow textShow)
                {
                    if (Program.myLang == Language.Chinese)
                    {
                        // EnglishNames1 and ChineseNames1 are parallel: the name at index i in one
                        // matches index i in the other. For example, if VarName is at index 3 in
                        // EnglishNames1, it becomes ChineseNames1[3]. A name in neither list is
                        // left unchanged. If a name is duplicated, IndexOf picks its first
                        // position.
                        if (EnglishNames1.Contains(textShow.VarName))
                        {
                            textShow.VarName = ChineseNames1[EnglishNames1.IndexOf(textShow.VarName)];
                        }
                    }
                    else
                    {
                        if (ChineseNames1.Contains(textShow.VarName))
                        {
                            textShow.VarName = EnglishNames1[ChineseNames1.IndexOf(textShow.VarName)];
                        }
                    }
                }
                else if (childCtrl is BMSBatteryUserControl.StatusShow statusShow)
                {
                    if (Program.myLang == Language.Chinese)
                    {
                        // StatusShow also carries its own language setting, which is set before
                        // its VarName is translated through the second name-list pair.
                        statusShow.MyLang = BMSBatteryUserControl.Language.Chinese;
                        if (EnglishNames2.Contains(statusShow.VarName))
                        {
                            statusShow.VarName = ChineseNames2[EnglishNames2.IndexOf(statusShow.VarName)];
                        }
                    }
                    else
                    {
                        statusShow.MyLang = BMSBatteryUserControl.Language.English;
                        if (ChineseNames2.Contains(statusShow.VarName))
                        {
                            statusShow.VarName = EnglishNames2[ChineseNames2.IndexOf(statusShow.VarName)];
                        }
                    }
                }
                else if (childCtrl is BMSBatteryUserControl.TextSetShow textSetShow)
                {
                    if (Program.myLang == Language.Chinese)
                    {
                        // TextSetShow uses the third pair of parallel lists, with the same index
                        // mapping as TextShow.
                        if (EnglishNames3.Contains(textSetShow.VarName))
                        {
                            textSetShow.VarName = ChineseNames3[EnglishNames3.IndexOf(textSetShow.VarName)];
                        }
                    }
                    else
                    {
                        if (ChineseNames3.Contains(textSetShow.VarName))
                        {
                            textSetShow.VarName = EnglishNames3[ChineseNames3.IndexOf(textSetShow.VarName)];
                        }
                    }
                }
                else if (childCtrl is SeeSharpTools.JY.GUI.StripChartX stripChart)
                {
                    // The chart is forced to exactly two series so that Series[0] and Series[1]
                    // exist before they are renamed. Its own resources are not applied.
                    stripChart.SeriesCount = 2;
                    stripChart.Series[0].Name = Program.myLang == Language.Chinese ? "电池电压" : "Voltage";
                    stripChart.Series[1].Name = Program.myLang == Language.Chinese ? "电池电流" : "Current";
                }
                else
                {
                    // Containers such as Panel or GroupBox are only recursed into and do not get
                    // their own resources applied. Only controls without children are localized
                    // directly.
                    if (childCtrl.HasChildren)
                    {
                        ApplyResource(childCtrl);//将窗体上Panel、groupbox或其他容器中的控件下的资源应用于对应的语言  
                    }
                    else
                    {
                        resources.ApplyResources(childCtrl, childCtrl.Name);//此时只可能是control，不为container控件，将窗体上的其他控件的资源应用于对应的语言  
                    }
                }
            }

            // Because ApplyResource recurses, this layout pass and the "$this" resource
            // application below run once per visited container, not once per language change.
            this.ResumeLayout(false);
            this.PerformLayout();
            resources.ApplyResources(this, "$this");//当前窗体的资源更改为对应语言  
        }

        private void cmb_Language_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Language cannot change while connected. The combo is reset to match Program.myLang
            // with this handler detached, so the message is shown once.
            if (ConnectState)
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "请先断开连接" : "Please DisConn First", Program.myLang == Language.Chinese ? "提示" : "Tips").Show();
                cmb_Language.SelectedIndexChanged -= cmb_Language_SelectedIndexChanged;
                cmb_Language.SelectedIndex = Program.myLang == Language.Chinese ? 0 : 1;
                cmb_Language.SelectedIndexChanged += cmb_Language_SelectedIndexChanged;
                return;
            }
            // Index 0 means Chinese; any other index means English. The UI culture must be set
            // before ApplyResource, because the resource lookup reads it. The choice is then
            // written to the INI file at SystemPath so it persists.
            if (cmb_Language.SelectedIndex == 0)
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("zh-CN");
                Program.myLang = Language.Chinese;
                ApplyResource(this);
                MainPic.Image = Properties.Resources.chinaflag;
                IniConfigHelper.WriteIniData("当前语言", "语言名称", "中文", SystemPath);
            }
            else
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                Program.myLang = Language.English;
                ApplyResource(this);
                MainPic.Image = Properties.Resources.americanflag;
                IniConfigHelper.WriteIniData("当前语言", "语言名称", "英文", SystemPath);
            }

        }
        #endregion

        #region 设备管理
        /// <summary>
        /// 修改秘钥
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Modify_Click(object sender, EventArgs e)
        {
            // Changing the key takes two SetZulingKeys calls, each sending ASCII bytes of the
            // trimmed text boxes. Encoding.ASCII turns each of the 16 characters into one byte and
            // any non-ASCII character into '?'. The first call sends txt_Key1 in both positions,
            // and a false result there is reported as the original key being wrong. Only if it
            // succeeds is the second call made, with txt_Key1 and then txt_Key2.
            if (ConnectState)
            {
                if (VerifyKey(txt_Key1.Text.Trim()) && VerifyKey(txt_Key2.Text.Trim()))
                {//验证格式
                    if (modbus.modrtu.SetZulingKeys(System.Text.Encoding.ASCII.GetBytes(txt_Key1.Text.Trim()), System.Text.Encoding.ASCII.GetBytes(txt_Key1.Text.Trim())))
                    {//设置临时秘钥
                        if (modbus.modrtu.SetZulingKeys(System.Text.Encoding.ASCII.GetBytes(txt_Key1.Text.Trim()), System.Text.Encoding.ASCII.GetBytes(txt_Key2.Text.Trim())))
                        {//设置最终秘钥
                            new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "秘钥修改成功" : "Key Modify Success", Program.myLang == Language.Chinese ? "秘钥修改" : "Tips").Show();
                        }
                        else
                        {
                            new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "秘钥修改失败" : "Key Modify Fail", Program.myLang == Language.Chinese ? "秘钥修改" : "Tips").Show();
                        }
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "原秘钥不正确" : "Key are not correct", Program.myLang == Language.Chinese ? "秘钥修改" : "Tips").Show();
                    }
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "秘钥格式必须为有效16位字符" : "Key Format Wrong", Program.myLang == Language.Chinese ? "秘钥修改" : "Tips").Show();
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接，请检查" : "Device Is Not Connected", Program.myLang == Language.Chinese ? "秘钥修改" : "Tips").Show();
            }
        }
        /// <summary>
        /// Checks only that the already trimmed key is exactly 16 characters long. The characters
        /// themselves are not inspected, so "0123456789abcdef" and sixteen spaces inside other text
        /// both pass if the length fits.
        /// </summary>
        bool VerifyKey(string pwd)
        {
            if (pwd.Length != 16)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 普通模式设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_NormalMode_Click(object sender, EventArgs e)
        {
            if (ConnectState)
            {
                // Same 16-character rule as VerifyKey, written inline.
                if (txt_Key1.Text.Trim().Length != 16)
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "秘钥格式不正确，必须为16为有效字符！" : "Keys is not correct", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    return;
                }

                // The cycle count and remaining lease days come from the latest polled values in
                // CurrentPLCValue and are written back unchanged. If either key has not been read
                // yet, the command is not sent.
                int NcTimes = 0;
                if (CurrentPLCValue.ContainsKey("电池使用循环次数"))
                {
                    NcTimes = Convert.ToInt32(CurrentPLCValue["电池使用循环次数"]);
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电池使用循环次数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                    return;
                }
                int ZulingDays = 0;
                if (CurrentPLCValue.ContainsKey("租赁剩余天数"))
                {
                    ZulingDays = Convert.ToInt32(CurrentPLCValue["租赁剩余天数"]);
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁剩余天数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                    return;
                }
                // The fourth argument selects the mode: 0 here for normal mode, and 1 in
                // btn_ZulingMode_Click for lease mode. The first argument is 0 in both handlers.
                if (modbus.modrtu.SetZulingDays(0, NcTimes, ZulingDays, 0, System.Text.Encoding.ASCII.GetBytes(txt_Key1.Text.Trim())))
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "普通模式设置成功！" : "Normal Mode Success", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "普通模式设置失败！" : "Normal  Mode Failed", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
            }
        }
        /// <summary>
        /// 租赁模式设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ZulingMode_Click(object sender, EventArgs e)
        {
            if (ConnectState)
            {
                // Mirrors btn_NormalMode_Click step for step, except that SetZulingDays receives 1
                // as its mode argument.
                if (txt_Key1.Text.Trim().Length != 16)
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "秘钥格式不正确，必须为16为有效字符！" : "Keys is not correct", Program.myLang == Language.Chinese ? "租赁设置" : "Tips").Show();
                    return;
                }
                int NcTimes = 0;
                if (CurrentPLCValue.ContainsKey("电池使用循环次数"))
                {
                    NcTimes = Convert.ToInt32(CurrentPLCValue["电池使用循环次数"]);
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电池使用循环次数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                    return;
                }
                int ZulingDays = 0;
                if (CurrentPLCValue.ContainsKey("租赁剩余天数"))
                {
                    ZulingDays = Convert.ToInt32(CurrentPLCValue["租赁剩余天数"]);
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁剩余天数不存在！" : "Not Exits", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                    return;
                }
                // The mode argument 1 is the only difference from the normal-mode command. The
                // cycle count and days are echoed back as read.
                if (modbus.modrtu.SetZulingDays(0, NcTimes, ZulingDays, 1, System.Text.Encoding.ASCII.GetBytes(txt_Key1.Text.Trim())))
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁模式设置成功！" : "Lease Mode Success", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "租赁模式设置失败！" : "Lease  Mode Failed", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "模式设置" : "Tips").Show();
            }
        }
        /// <summary>
        /// 清除记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ClearRecord_Click(object sender, EventArgs e)
        {
            if (ConnectState)
            {
                // The password dialog is shown only until one successful verification. Any result
                // other than Cancel sets PwdHasVerified, and later clicks skip the dialog. The
                // stopwatch sw is restarted at that moment.
                if (!PwdHasVerified)
                {
                    FrmPasswordVerify frm = new FrmPasswordVerify(modbus);
                    if (frm.ShowDialog() == DialogResult.Cancel)
                    {
                        return;
                    }
                    else
                    {
                        PwdHasVerified = true;
                        sw.Restart();
                    }
                }

                // Both the first and the second ClearRecord call must succeed before success is
                // reported. If either call fails, the failure is shown.
                if (modbus.modrtu.ClearRecord())
                {
                    // This pause blocks the UI thread for 200 ms between the two clear commands.
                    Thread.Sleep(200);
                    if (modbus.modrtu.ClearRecord())
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "清除记录成功！" : " Success", Program.myLang == Language.Chinese ? "清除记录" : "ClearRocord").Show();
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "清除记录失败！" : " Fail", Program.myLang == Language.Chinese ? "清除记录" : "ClearRocord").Show();
                    }
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "清除记录失败！" : " Fail", Program.myLang == Language.Chinese ? "清除记录" : "ClearRocord").Show();
                }
            }
            else
            {
                if (Program.myLang == Language.Chinese)
                {
                    new FrmMsgWithoutAck("设备未连接！", "清除记录").Show();
                }
                else
                {
                    new FrmMsgWithoutAck("Device is not Connected！", "Tips").Show();
                }
            }
        }
        /// <summary>
        /// 设置机器码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_SetMachineCode_Click(object sender, EventArgs e)
        {
            if (ConnectState)
            {
                // The date is parsed from the picker's text with Convert.ToDateTime, which uses
                // the current culture. The machine code is taken from the numeric control's text.
                if (modbus.modrtu.SetMachineCode(Convert.ToDateTime(dtp_Date.Text.Trim()), Convert.ToInt32(num_MachineCode.Text)))
                {
                    // After a successful write the number is advanced by one. For example, after
                    // writing 41 the control shows 42, ready for the next device.
                    num_MachineCode.Value = num_MachineCode.Value + 1;
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "机器码修改成功" : "Modify MachineCode Success", Program.myLang == Language.Chinese ? "修改机器码" : "Modify MachineCode").Show();
                }
                else
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "机器码修改失败" : "Modify MachineCode Fail", Program.myLang == Language.Chinese ? "修改机器码" : "Modify MachineCode").Show();
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
            }
        }
        /// <summary>
        /// 电流校准
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_VerifyCurrent_Click(object sender, EventArgs e)
        {
            if (ConnectState)
            {
                float current = 0;
                // Zero is not sent as zero; it is replaced by 0.1. The register value is the
                // current times ten, formatted as text and parsed as Int16. For example, 0 becomes
                // 0.1, and 0.1 × 10 is sent as 1.
                if (num_Current.Value == 0)
                {
                    current = 0.1f;
                }
                else
                {
                    current = Convert.ToSingle(num_Current.Value);
                }
                // Register 223 on SlaveId receives the scaled value. If this write fails, the else
                // branch repeats it once with the same value before reporting failure.
                if (modbus.modrtu.PreSetSingleReg(SlaveId, 223, Convert.ToInt16((current * 10).ToString())))
                {
                    new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电流校准成功" : "Modify Current Success", Program.myLang == Language.Chinese ? "电流校验" : "Modify Current").Show();
                    // After success, group 1 of ModbusRTUGroupList is read twice, each time after
                    // a 500 ms pause. This keeps the UI thread busy for about one second.
                    Thread.Sleep(500);
                    GetGroupValue(modbus.ModbusRTUGroupList[1], modbus);
                    Thread.Sleep(500);
                    GetGroupValue(modbus.ModbusRTUGroupList[1], modbus);
                }
                else
                {
                    // The single retry has the same effect as the first attempt on success. There
                    // is no further retry after it.
                    if (modbus.modrtu.PreSetSingleReg(SlaveId, 223, Convert.ToInt16((current * 10).ToString())))
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电流校准成功" : "Modify Current Success", Program.myLang == Language.Chinese ? "电流校验" : "Modify Current").Show();
                        Thread.Sleep(500);
                        GetGroupValue(modbus.ModbusRTUGroupList[1], modbus);
                        Thread.Sleep(500);
                        GetGroupValue(modbus.ModbusRTUGroupList[1], modbus);
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "电流校准失败" : "Modify Current Fail", Program.myLang == Language.Chinese ? "电流校验" : "Modify Current").Show();
                    }
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "批量下载" : "Tips").Show();
            }
        }

        #region 协议转换
        private void btn_LiechiProtocal_Click(object sender, EventArgs e)
        {
            if (ConnectState)
            {
                // The protocol is changed only after the user confirms with OK. The SetProtocol
                // flag is false for this button and true for btn_TowerProtocal_Click.
                DialogResult result = new FrmMsgWithAck(Program.myLang == Language.Chinese ? "是否确定切换协议" : "Are you sure to change Protocol", Program.myLang == Language.Chinese ? "协议切换" : "Tips").ShowDialog();
                if (result == DialogResult.OK)
                {
                    if (modbus.modrtu.SetProtocol(SlaveId, false))
                    {
                        var result2 = new FrmMsgWithAck(Program.myLang == Language.Chinese ? "协议修改成功" : "Modify Protocol Success", Program.myLang == Language.Chinese ? "协议切换" : "Tips").ShowDialog();
                        if (result2 == DialogResult.OK)//重启生效
                        {
                            // The follow-up write of 1 to register 225 goes to address 2 when
                            // SlaveId is 1, and to address 1 otherwise. It happens only if the
                            // success dialog is closed with OK. A failed write is retried once
                            // after 500 ms, and the retry's result is ignored.
                            if (!modbus.modrtu.PreSetSingleReg(SlaveId == 1 ? 2 : 1, 225, 1))
                            {
                                Thread.Sleep(500);
                                modbus.modrtu.PreSetSingleReg(SlaveId == 1 ? 2 : 1, 225, 1);//重启生效
                            }
                        }
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "协议修改失败" : "Modify Protocol Fail", Program.myLang == Language.Chinese ? "协议切换" : "Tips").Show();
                    }
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "协议切换" : "Tips").Show();
            }
        }
        private void btn_TowerProtocal_Click(object sender, EventArgs e)
        {
            if (ConnectState)
            {
                DialogResult result = new FrmMsgWithAck(Program.myLang == Language.Chinese ? "是否确定切换协议" : "Are you sure to change Protocol", Program.myLang == Language.Chinese ? "协议切换" : "Tips").ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Same sequence as btn_LiechiProtocal_Click, with SetProtocol called with
                    // true.
                    if (modbus.modrtu.SetProtocol(SlaveId, true))
                    {
                        var result2 = new FrmMsgWithAck(Program.myLang == Language.Chinese ? "协议修改成功" : "Modify Protocol Success", Program.myLang == Language.Chinese ? "协议切换" : "Tips").ShowDialog();
                        if (result2 == DialogResult.OK)//重启生效
                        {
                            if (!modbus.modrtu.PreSetSingleReg(SlaveId == 1 ? 2 : 1, 225, 1))
                            {
                                Thread.Sleep(500);
                                modbus.modrtu.PreSetSingleReg(SlaveId == 1 ? 2 : 1, 225, 1);//重启生效
                            }
                        }
                    }
                    else
                    {
                        new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "协议修改失败" : "Modify Protocol Fail", Program.myLang == Language.Chinese ? "协议切换" : "Tips").Show();
                    }
                }
            }
            else
            {
                new FrmMsgWithoutAck(Program.myLang == Language.Chinese ? "设备未连接！" : "Device is not Connected！", Program.myLang == Language.Chinese ? "协议切换" : "Tips").Show();
            }
        }
        #endregion
        private void CommonRadio_CheckedChanged(object sender, EventArgs e)
        {
            // The first checked radio button whose Tag parses as a byte sets SlaveId and copies it
            // into txt_DevAdd. For example, Tag "2" makes SlaveId 2 and the text "2". If no
            // checked button has a valid Tag, SlaveId keeps its previous value.
            foreach(RadioButton radio1 in Panel_Control.Controls.OfType<RadioButton>())
            {
                if (radio1.Checked)
                {
                    if (radio1.Tag != null && byte.TryParse(radio1.Tag.ToString(), out _))
                    {
                        SlaveId = Convert.ToByte(radio1.Tag.ToString());
                        txt_DevAdd.Text = SlaveId.ToString();
                        break;
                    }
                }
            }
        }
        #endregion

        #region 复制
        /// <summary>
        /// Calls Clone on every TextSetShow that is a direct child of a tab page in tabControl1, or
        /// of socPanel. Controls nested deeper inside those pages or panels are not visited.
        /// </summary>
        private void btn_Copy_Click(object sender, EventArgs e)
        {
            foreach(TabPage item in tabControl1.Controls.OfType<TabPage>())
            {
                foreach(BMSBatteryUserControl.TextSetShow textSetShow in item.Controls.OfType<BMSBatteryUserControl.TextSetShow>())
                {
                    textSetShow.Clone();
                }
            }
            foreach (BMSBatteryUserControl.TextSetShow textSetShow in socPanel.Controls.OfType<BMSBatteryUserControl.TextSetShow>())
            {
                textSetShow.Clone();
            }
        }
        #endregion

        #region 进度条
        /// <summary>
        /// The setter stores the value and then uses Invoke to update Down_progress on the UI
        /// thread, so a worker thread can set it. Invoke waits until the UI thread has run the
        /// update, and the progress bar's Value must stay within its Minimum and Maximum.
        /// </summary>
        public int DownProcess
        {
            get
            {
                return downProcess;
            }
            set
            {
                downProcess = value;
                this.Invoke(new Action(() =>
                {
                    Down_progress.Value = downProcess;
                }));
            }
        }
        #endregion
    }
}
