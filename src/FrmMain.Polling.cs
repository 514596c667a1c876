/*
 * Polls a Modbus RTU battery device in a loop. Each pass reads the register or coil groups that
 * the selected tab needs, decodes the returned bytes into typed values, and stores each value
 * under its variable name in CurrentPLCValue, the map that the alarm check, the tab handler and
 * the parameter page all read from. After the reads, each configured alarm variable is compared
 * with its cached last value, so only crossings add or remove notes in AlarmInfoList. A failed
 * read leads to a serial-port presence check, and a missing port drops the connection so the next
 * pass reconnects. The remaining helpers pick bits out of bytes and reorder 2, 4 or 8 reply bytes
 * for BitConverter according to the device's DataFormat.
 */
using BMSBatteryDAL;
using BMSBatteryModels;
using BMSBatteryUserControl;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SeeSharpTools.JY.GUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZXing;
using ZXing.Common;

namespace TorvaLio
{
    /// <summary>
    /// 客户端
    /// </summary>
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Runs until isRunMode is cleared and blocks its calling thread the whole time. Each pass
        /// either reads the groups the current page needs and then runs the alarm check, or, when
        /// modbus.IsConnected is false, rebuilds the ModbusRtu connection. SelectPage,
        /// isHighVoltage and isBootLoading are read again on every pass, so changes made elsewhere
        /// take effect on the next pass.
        /// </summary>
        private void GetModbusRTUValue(NodeModbusRTU modbus)
        {
            while (isRunMode)//运行模式
            {
                if (modbus.IsConnected)
                {
                    // While isBootLoading is set, the loop only sleeps in 50 ms steps. No reads,
                    // no alarm checks and no reconnect attempts happen until the flag clears.
                    if (isBootLoading)
                    {
                        Thread.Sleep(50);
                        continue;//固件更新中
                    }
                    int sumDisconnect = 0;
                    // The ModbusRTUGroupList indexes each page reads are fixed here. The
                    // monitoring page reads groups 0 to 2, plus 3 and 4 in high-voltage mode. The
                    // alarm and chart pages read group 1, the parameter and rental pages groups 1
                    // and 2, and the general and firmware pages group 2. The list must hold every
                    // index a reachable page uses, or the indexer throws. A SelectPage value with
                    // no case here reads nothing.
                    switch (SelectPage)
                    {
                        case PageName.tp_数据监控:
                            // GetGroupValue also returns false for a group whose IsActive is
                            // false, so an inactive group counts as a failed read and leads to the
                            // port check below.
                            if (GetGroupValue(modbus.ModbusRTUGroupList[0], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            // ConnectState ends up reflecting only the last group read in this
                            // pass. A success after a failure resets sumDisconnect to 0, so an
                            // earlier failure is forgotten.
                            if (GetGroupValue(modbus.ModbusRTUGroupList[1], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            if (GetGroupValue(modbus.ModbusRTUGroupList[2], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            // Groups 3 and 4 are read only in high-voltage mode; otherwise their
                            // variables keep whatever entries CurrentPLCValue already has, or
                            // none.
                            if (isHighVoltage)
                            {
                                if (GetGroupValue(modbus.ModbusRTUGroupList[3], modbus))
                                {
                                    ConnectState = true;
                                    sumDisconnect = 0;
                                }
                                else
                                {
                                    ConnectState = false;
                                    sumDisconnect += 1;
                                }
                                if (GetGroupValue(modbus.ModbusRTUGroupList[4], modbus))
                                {
                                    ConnectState = true;
                                    sumDisconnect = 0;
                                }
                                else
                                {
                                    ConnectState = false;
                                    sumDisconnect += 1;
                                }
                            }
                            // Reads the device code on the monitoring page until a non-empty
                            // string comes back. Each empty result increments devCount, and
                            // retries stop once devCount exceeds 3; if it starts at 0, that allows
                            // four attempts while firstscan stays true.
                            if (devCount <= 3 && firstscan)
                            {
                                DevCode = modbus.modrtu.ReadDevCode();//读设备版本号
                                if (DevCode.Length > 0)
                                {
                                    firstscan = false;
                                }
                                else
                                {
                                    devCount += 1;
                                }
                            }
                            // The 10 ms pause at the end of every page case spaces out consecutive
                            // passes on the bus.
                            Thread.Sleep(10);
                            break;
                        case PageName.tp_报警信息:
                            if (GetGroupValue(modbus.ModbusRTUGroupList[1], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            Thread.Sleep(10);
                            break;
                        case PageName.tp_参数设置:
                            if (GetGroupValue(modbus.ModbusRTUGroupList[1], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            if (GetGroupValue(modbus.ModbusRTUGroupList[2], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            Thread.Sleep(10);
                            break;
                        case PageName.tp_常规设置:
                            if (GetGroupValue(modbus.ModbusRTUGroupList[2], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            Thread.Sleep(10);
                            break;
                        // The batch page reads nothing, so sumDisconnect stays 0 and the alarm
                        // check below runs against whatever values CurrentPLCValue already holds.
                        case PageName.tp_批量生产:
                            Thread.Sleep(10);
                            break;
                        case PageName.tp_图表分析:
                            if (GetGroupValue(modbus.ModbusRTUGroupList[1], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            Thread.Sleep(10);
                            break;
                        case PageName.tp_固件更新:
                            if (GetGroupValue(modbus.ModbusRTUGroupList[2], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            Thread.Sleep(10);
                            break;
                        // On this page a failed group 1 read only increments sumDisconnect and
                        // leaves ConnectState unchanged, so ConnectState follows group 2 alone.
                        case PageName.tp_租赁设置:
                            if (GetGroupValue(modbus.ModbusRTUGroupList[1], modbus))
                            {
                                sumDisconnect = 0;
                            }
                            else
                            {
                                sumDisconnect += 1;
                            }
                            if (GetGroupValue(modbus.ModbusRTUGroupList[2], modbus))
                            {
                                ConnectState = true;
                                sumDisconnect = 0;
                            }
                            else
                            {
                                ConnectState = false;
                                sumDisconnect += 1;
                            }
                            Thread.Sleep(10);
                            break;
                    }

                    // sumDisconnect is declared inside the loop body, so it restarts at 0 every
                    // pass; any single failed group read in this pass is enough to reach this
                    // check.
                    if (sumDisconnect >= 1)
                    {
                        sumDisconnect = 0;
                        // A failed read while the port is still listed is treated as transient:
                        // the pass ends after 10 ms without running the alarm check, and the same
                        // connection is tried again. GetPortNames returns an empty array if its
                        // WMI query throws, which makes this test fail and drops the connection.
                        if (GetPortNames().Contains(modbus.PortNum))
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                        else
                        {
                            // The alarm check still runs once on this pass. Because IsConnected is
                            // now false, the next pass takes the reconnect branch.
                            modbus.IsConnected = false;//设置连接失败
                        }
                    }

                    //报警检测
                    foreach (ModbusRTUVariable var in AlarmVarList)
                    {
                        // Analog alarms (AlarmType true) compare a float against four
                        // independently enabled thresholds; discrete alarms compare a boolean with
                        // its last value. Variables with no entry in CurrentPLCValue are skipped,
                        // and their caches stay as they were.
                        if (var.Alarm.AlarmType)//模拟量
                        {
                            if (CurrentPLCValue.ContainsKey(var.Name))
                            {
                                string val = CurrentPLCValue[var.Name].ToString();
                                float value = 0f;
                                // Values are parsed from their string form, so scaled floats and
                                // integers both work. Text that does not parse as a float, such as
                                // "True", skips every threshold for this pass and leaves every
                                // cache untouched.
                                if (float.TryParse(val, out value))
                                {
                                    if (var.Alarm.HiHiAlarmEnable)
                                    {
                                        // Edge-triggered: a note is added only on the pass where
                                        // the value moves from at or below the limit to above it.
                                        // With HiHiAlarmValue 60, a cache of 58 and a value of 61,
                                        // the alarm triggers. The next pass at 62 logs nothing,
                                        // and a later 60 clears it, because 60 <= 60 while the
                                        // cache of 62 is above the limit.
                                        if (value > var.Alarm.HiHiAlarmValue && var.Alarm.HiHiCacheValue <= var.Alarm.HiHiAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.HiHiAlarmPriority, AlarmState = "触发", Note = var.Alarm.HiHiAlarmNote });
                                        }
                                        if (value <= var.Alarm.HiHiAlarmValue && var.Alarm.HiHiCacheValue > var.Alarm.HiHiAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.HiHiAlarmPriority, AlarmState = "消除", Note = var.Alarm.HiHiAlarmNote });
                                        }
                                        // The cache is written after both comparisons, so the next
                                        // pass compares against this pass's value. Writing it
                                        // first would make value and cache equal, and neither
                                        // condition could ever be met.
                                        var.Alarm.HiHiCacheValue = value;
                                    }
                                    if (var.Alarm.HighAlarmEnable)
                                    {
                                        if (value > var.Alarm.HighAlarmValue && var.Alarm.HighCacheValue <= var.Alarm.HighAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.HighAlarmPriority, AlarmState = "触发", Note = var.Alarm.HighAlarmNote });
                                        }
                                        if (value <= var.Alarm.HighAlarmValue && var.Alarm.HighCacheValue > var.Alarm.HighAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.HighAlarmPriority, AlarmState = "消除", Note = var.Alarm.HighAlarmNote });
                                        }
                                        var.Alarm.HighCacheValue = value;
                                    }
                                    if (var.Alarm.LowAlarmEnable)
                                    {
                                        // Low limits mirror the high ones with the inequalities
                                        // flipped, and a value exactly on the limit counts as
                                        // normal. With LowAlarmValue 10, a cache of 11 and a value
                                        // of 9, the alarm triggers; a later 10 clears it.
                                        if (value < var.Alarm.LowAlarmValue && var.Alarm.LowCacheValue >= var.Alarm.LowAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.LowAlarmPriority, AlarmState = "触发", Note = var.Alarm.LowAlarmNote });
                                        }
                                        if (value >= var.Alarm.LowAlarmValue && var.Alarm.LowCacheValue < var.Alarm.LowAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.LowAlarmPriority, AlarmState = "消除", Note = var.Alarm.LowAlarmNote });
                                        }
                                        var.Alarm.LowCacheValue = value;
                                    }
                                    if (var.Alarm.LoLoAlarmEnable)
                                    {
                                        if (value < var.Alarm.LoLoAlarmValue && var.Alarm.LoLoCacheValue >= var.Alarm.LoLoAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.LoLoAlarmPriority, AlarmState = "触发", Note = var.Alarm.LoLoAlarmNote });
                                        }
                                        if (value >= var.Alarm.LoLoAlarmValue && var.Alarm.LoLoCacheValue < var.Alarm.LoLoAlarmValue)
                                        {
                                            AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.LoLoAlarmPriority, AlarmState = "消除", Note = var.Alarm.LoLoAlarmNote });
                                        }
                                        var.Alarm.LoLoCacheValue = value;
                                    }
                                }
                            }
                        }
                        else//离散量
                        {
                            if (CurrentPLCValue.ContainsKey(var.Name))
                            {
                                string val = CurrentPLCValue[var.Name].ToString();
                                // A discrete value counts as on when its text is "1" or any casing
                                // of "true"; everything else, including "0", counts as off.
                                bool boolval = (val == "1" || val.ToLower() == "true");
                                // With DiscreteAlarmType true, the alarm triggers on a rising edge
                                // (off to on) and clears on a falling one; false inverts this.
                                // Because the cache holds last pass's state, a value that stays
                                // the same logs nothing.
                                if (var.Alarm.DiscreteAlarmType)//高电平
                                {
                                    if (boolval && var.Alarm.DiscreteCacheValue == false)
                                    {
                                        AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.DiscreteAlarmPriority, AlarmState = "触发", Note = var.Alarm.DiscreteAlarmNote });
                                    }
                                    if (boolval == false && var.Alarm.DiscreteCacheValue == true)
                                    {
                                        AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.DiscreteAlarmPriority, AlarmState = "消除", Note = var.Alarm.DiscreteAlarmNote });
                                    }
                                    var.Alarm.DiscreteCacheValue = boolval;
                                }
                                else//低电平
                                {
                                    if (boolval == false && var.Alarm.DiscreteCacheValue == true)
                                    {
                                        AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.DiscreteAlarmPriority, AlarmState = "触发", Note = var.Alarm.DiscreteAlarmNote });
                                    }
                                    if (boolval == true && var.Alarm.DiscreteCacheValue == false)
                                    {
                                        AddLog(new AlarmInfo() { VarName = var.Name, Priority = var.Alarm.DiscreteAlarmPriority, AlarmState = "消除", Note = var.Alarm.DiscreteAlarmNote });
                                    }
                                    var.Alarm.DiscreteCacheValue = boolval;
                                }
                            }
                        }
                    }

                }
                else//上位机与设备通讯断开或者设备未连接时
                {
                    // The old connection is closed and replaced by a fresh ModbusRtu object before
                    // Connect is called. This branch has no pause, so a failed Connect is retried
                    // on the very next loop pass.
                    PwdHasVerified = false;//通讯断开后，有可能设备已重新开机，需要重新输入密码
                    modbus.modrtu.DisConn();
                    modbus.modrtu = new ModbusRtu();
                    // Opens modbus.PortNum at modbus.Paud baud with 8 data bits, no parity and one
                    // stop bit. The result becomes IsConnected, so a true return sends the next
                    // pass back to the reading branch.
                    modbus.IsConnected = modbus.modrtu.Connect(modbus.Paud, modbus.PortNum, 8, Parity.None, StopBits.One);
                }

            }
        }
        /// <summary>
        /// 根据点位信息，获取对应寄存器值
        /// </summary>
        /// <param name="gp"></param>
        /// <param name="modrtu"></param>
        /// <returns></returns>
        private bool GetGroupValue(ModbusRTUGroup gp, NodeModbusRTU modrtu)
        {
            // Reads one group and stores each decoded variable in CurrentPLCValue, returning true
            // only when a reply arrived. The loop body returns on its first pass whenever
            // gp.IsActive is true, so an active group is read exactly once. An inactive group runs
            // three empty passes and falls through to return false, which the polling loop counts
            // as a failure.
            int j = 0;
            for (; j < 3; j++)
            {
                if (gp.IsActive)
                {
                    // ret starts as a 512-byte zeroed buffer and is replaced by the reply of the
                    // read chosen by StoreArea; a null reply means the read failed.
                    byte[] ret = new byte[512];
                    // Coil and discrete-input replies pack one bit per point, eight points per
                    // byte, so they are decoded here. This branch returns before the register
                    // switch below.
                    if (gp.StoreArea == ModbusStoreArea.离散输入 | gp.StoreArea == ModbusStoreArea.线圈)
                    {
                        switch (gp.StoreArea)
                        {
                            case ModbusStoreArea.离散输入:
                                ret = modrtu.modrtu.ReadInputStatus(SlaveId, gp.Start, gp.Length);
                                break;
                            case ModbusStoreArea.线圈:
                                ret = modrtu.modrtu.ReadOutputStatus(SlaveId, gp.Start, gp.Length);
                                break;
                            default:
                                break;
                        }
                        //根据返回数据将数据对应到变量上,先转换为布尔型数组表示寄存器，0表示False，1表示True，
                        if (ret != null)
                        {
                            foreach (ModbusRTUVariable var in gp.varList)
                            {
                                switch (var.VarType)
                                {
                                    case DataType.BOOL:
                                        // Netaddress is the point's offset from the group start.
                                        // The byte holding it is offset / 8, and the bit within
                                        // that byte is offset % 8, counted from the least
                                        // significant bit. With Start 100 and VarAddress "113",
                                        // offset 13 gives byte 1, bit 5. Only BOOL variables are
                                        // decoded; any other type keeps its previous Value but is
                                        // still copied into CurrentPLCValue.
                                        int Netaddress = int.Parse(var.VarAddress) - gp.Start;
                                        int intindex = Netaddress / 8;
                                        int bitindex = Netaddress % 8;
                                        var.Value = (GetbitValue(GetByteArray(ret, intindex, 1)[0], bitindex) == "1");
                                        break;
                                }

                                // Entries are keyed by variable name, so two variables with the
                                // same name in different groups overwrite each other's entry.
                                if (CurrentPLCValue.ContainsKey(var.Name))
                                {
                                    CurrentPLCValue[var.Name] = var.Value;
                                }
                                else
                                {
                                    CurrentPLCValue.Add(var.Name, var.Value);
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                        return true;
                    }
                    // Register replies carry two bytes per register, which is why every offset
                    // below is (address - Start) * 2.
                    switch (gp.StoreArea)
                    {
                        case ModbusStoreArea.输入寄存器:
                            ret = modrtu.modrtu.ReadInputReg(SlaveId, gp.Start, gp.Length);
                            break;
                        case ModbusStoreArea.保持寄存器:
                            ret = modrtu.modrtu.ReadKeepReg(SlaveId, gp.Start, gp.Length);
                            break;
                        default:
                            break;
                    }
                    //根据返回数据将数据对返回到变量上,将寄存器对应的数据转换为需要的数据
                    if (ret != null)
                    {
                        for (int n = 0; n < gp.varList.Count; n++)
                        {
                            ModbusRTUVariable variable = gp.varList[n];
                            switch (variable.VarType)
                            {
                                case DataType.BOOL:
                                    string[] intArr = gp.varList[n].VarAddress.Split('.');
                                    // Register BOOL addresses take the form "register.bit". With
                                    // Start 100 and address "105.3", register offset 5 becomes
                                    // byte offset 10, and bit 3 is read from the bytes at 10 and
                                    // 11 by GetbitValueWord. An address without a "." part makes
                                    // intArr[1] throw.
                                    int index = (int.Parse(intArr[0]) - gp.Start) * 2;
                                    int bitIndex = int.Parse(intArr[1]);
                                    variable.Value = GetbitValueWord(GetByteArray(ret, index, 2), bitIndex) == "1";
                                    break;
                                case DataType.USHORT:
                                    // Each numeric type takes 2, 4 or 8 bytes starting at its
                                    // register's byte offset, reordered by modrtu.DataFormat so
                                    // BitConverter reads them in machine order. With Start 100, a
                                    // FLOAT at "102" uses bytes 4 to 7. The whole value must lie
                                    // inside the reply; a short reply makes the helper return
                                    // null, and BitConverter then throws.
                                    variable.Value = BitConverter.ToUInt16(Get16ByteArray(ret, (int.Parse(variable.VarAddress) - gp.Start) * 2, modrtu.DataFormat), 0);
                                    break;
                                case DataType.SHORT:
                                    variable.Value = BitConverter.ToInt16(Get16ByteArray(ret, (int.Parse(variable.VarAddress) - gp.Start) * 2, modrtu.DataFormat), 0);
                                    break;
                                case DataType.UINT:
                                    variable.Value = BitConverter.ToUInt32(Get32ByteArray(ret, (int.Parse(variable.VarAddress) - gp.Start) * 2, modrtu.DataFormat), 0);
                                    break;
                                case DataType.INT:
                                    variable.Value = BitConverter.ToInt32(Get32ByteArray(ret, (int.Parse(variable.VarAddress) - gp.Start) * 2, modrtu.DataFormat), 0);
                                    break;
                                case DataType.FLOAT:
                                    variable.Value = BitConverter.ToSingle(Get32ByteArray(ret, (int.Parse(variable.VarAddress) - gp.Start) * 2, modrtu.DataFormat), 0);
                                    break;
                                case DataType.DOUBLE:
                                    variable.Value = BitConverter.ToDouble(Get64ByteArray(ret, (int.Parse(variable.VarAddress) - gp.Start) * 2, modrtu.DataFormat), 0);
                                    break;
                            }
                            // Scaling runs for every variable, BOOLs included, right after
                            // decoding. When Scale and Offset are not exactly "1" and "0", the
                            // stored value becomes a float.
                            variable.Value = MigrationHandle(variable.Value, variable.Scale, variable.Offset);

                            //将电池数量实时显示在界面上
                            if (isHighVoltage)
                            {
                                // The battery count is parsed back from its string form, so a
                                // scaled value such as "12.5" fails ushort.TryParse and is
                                // ignored. Only a change from CurrentBatteryCount triggers an
                                // update. Invoke runs that update synchronously on the UI thread
                                // while hybridLock is held, so this loop waits until AddBattery
                                // returns. The high- and low-voltage branches contain the same
                                // code.
                                if (variable.Name == "电池数量")
                                {
                                    ushort number;
                                    if (ushort.TryParse(variable.Value.ToString(), out number))
                                    {
                                        if (number != CurrentBatteryCount)
                                        {
                                            lock (hybridLock)
                                            {
                                                Invoke((Action)(() =>
                                                {
                                                    AddBattery(number);
                                                    CurrentBatteryCount = number;
                                                }));
                                            }
                                        }
                                    }

                                }
                            }
                            else//若为低压，则在主界面中实时显示设备参数上电池数量
                            {
                                if (variable.Name == "电池数量")
                                {
                                    ushort number;
                                    if (ushort.TryParse(variable.Value.ToString(), out number))
                                    {
                                        if (number != CurrentBatteryCount)
                                        {
                                            lock (hybridLock)
                                            {
                                                Invoke((Action)(() =>
                                                {
                                                    AddBattery(number);
                                                    CurrentBatteryCount = number;
                                                }));
                                            }
                                        }
                                    }

                                }
                            }
                            // The value is stored after scaling, so CurrentPLCValue holds
                            // converted values rather than raw register contents.
                            if (CurrentPLCValue.ContainsKey(variable.Name))
                            {
                                CurrentPLCValue[variable.Name] = variable.Value;
                            }
                            else
                            {
                                CurrentPLCValue.Add(variable.Name, variable.Value);
                            }
                        }
                    }
                    // For register areas the result depends only on whether a reply arrived; a
                    // non-null reply returns true even when the group lists no variables.
                    return ret != null;
                }
            }
            // Reached only for inactive groups, after three loop passes that do nothing.
            return false;
        }

        /// <summary>
        /// 获取串口的名字列表(当前可用的)
        /// </summary>
        /// <param name="usefullName">返回完整名字，例如COM9 USB-SERIAL</param>
        /// <returns>所有可用串口的名字</returns>
        private string[] GetPortNames(bool usefullName = false)
        {
            // Builds the list from Windows Plug and Play device names, keeping only names that
            // contain "(COM" and end with ")".
            List<string> list = new List<string>();
            try
            {
                // Queries every Win32_PnPEntity and inspects its Name property; entries whose Name
                // is null are skipped.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity"))
                {
                    ManagementObjectCollection collection = searcher.Get();
                    foreach (ManagementObject port in collection)
                    {
                        if (port.Properties["Name"].Value != null)
                        {
                            string temp = port.Properties["Name"].Value.ToString();
                            if (temp.Contains("(COM") && temp.EndsWith(")"))
                            {
                                if (usefullName)
                                {
                                    list.Add(temp);
                                }
                                else
                                {
                                    if (temp.Contains("->"))
                                    {
                                        // For names holding a "->" pair, the short form ends two
                                        // characters before the first '-'. In "Bridge
                                        // (COM3->COM4)", '(' is at index 7, the first '-' at 12
                                        // and ')' at 18, so the substring starts at 8 with length
                                        // 18 - 12 - 2 = 4, giving "COM3".
                                        list.Add(temp.Substring((temp.IndexOf('(') + 1), (temp.IndexOf(')') - temp.IndexOf('-')) - 2));
                                    }
                                    else
                                    {
                                        // Otherwise the text between the first '(' and the first
                                        // ')' is taken, so "USB Serial Port (COM9)" gives "COM9".
                                        list.Add(temp.Substring((temp.IndexOf('(') + 1), (temp.IndexOf(')') - temp.IndexOf('(')) - 1));
                                    }
                                }
                            }
                        }
                    }
                    searcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the WMI query yields an empty array, which callers cannot
                // tell apart from having no ports.
                list = new List<string>();
            }
            return list.ToArray();
        }

        /// <summary>
        /// 报警触发与消除写入日志
        /// </summary>
        /// <param name="info">写入日志的内容</param>
        public void AddLog(AlarmInfo info)
        {
            // AlarmInfoList holds alarm notes only, so alarms are matched by their Note text. "触发"
            // appends the note, once per trigger, and repeats are allowed. Any other non-empty
            // state removes matching notes, and an empty state is ignored.
            if (info.AlarmState.Length > 0)
            {
                if (info.AlarmState == "触发")
                {
                    AlarmInfoList.Add(info.Note);
                }
                else
                {
                    // Scans forward and removes notes equal to info.Note. Alarms that share a note
                    // text share list entries, so clearing one alarm can remove the other's entry.
                    for (int i = 0; i < AlarmInfoList.Count; i++)
                    {
                        if (AlarmInfoList[i] == info.Note)
                        {
                            AlarmInfoList.RemoveAt(i);
                        }
                    }
                }
            }
        }


        #region 本文件内可重用的业务逻辑处理
        private void MainTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectPage comes from the selected tab's Name via Enum.Parse, so each tab name must
            // match a PageName member exactly or this throws. The polling loop picks up the new
            // page on its next pass.
            SelectPage = (PageName)Enum.Parse(typeof(PageName), MainTab.SelectedTab.Name);

            switch (SelectPage)
            {
                case PageName.tp_参数设置:
                    LoadParamSet();
                    break;
                case PageName.tp_固件更新:
                    ClearLoadInfo();
                    break;
                case PageName.tp_租赁设置:
                    // Sets the SOC toggle from the last polled SOC_Enable value, accepting "1" or
                    // any casing of "true", and enables the SOC panel to match. If SOC_Enable has
                    // never been read, both controls are left as they were.
                    if (CurrentPLCValue.ContainsKey("SOC_Enable"))
                    {
                        toggle_SOC.Checked = (CurrentPLCValue["SOC_Enable"].ToString() == "1" || CurrentPLCValue["SOC_Enable"].ToString().ToLower() == "true");
                        panel_SOC.Enabled = toggle_SOC.Checked;
                    }
                    break;
                case PageName.tp_常规设置:
                    //无需刷新
                    break;
            }
        }

        /// <summary>
        /// 刷新界面上的参数设置
        /// </summary>
        private void LoadParamSet()
        {
            //响应当前客户的页面
            foreach (TabPage tab in tabControl1.Controls.OfType<TabPage>())
            {
                //响应当前界面的多组参数
                foreach (TextSetShow tab2 in tab.Controls.OfType<BMSBatteryUserControl.TextSetShow>())
                {
                    // Only TextSetShow controls placed directly on a tabControl1 page are
                    // refreshed. Each Tag names a CurrentPLCValue key; controls with an empty Tag,
                    // or a key not yet read, keep their current text. Values are copied when this
                    // runs; later polls do not update these controls.
                    if (tab2.Tag != null && tab2.Tag.ToString().Length > 0)
                    {
                        string key = tab2.Tag.ToString();
                        if (CurrentPLCValue.ContainsKey(key))
                        {
                            tab2.VarValue = CurrentPLCValue[key].ToString();
                        }
                    }
                }
            }
        }
        private void ClearLoadInfo()
        {
            // Returns the firmware page to its idle look: each step indicator is hidden and given
            // the done image, the progress bar is zeroed, and the section and elapsed-time labels
            // are reset.
            pic_Import.Visible = false;
            pic_Restart.Visible = false;
            pic_HighBaud.Visible = false;
            pic_Send0x20.Visible = false;
            pic_Send0x31.Visible = false;
            pic_Receive0x43.Visible = false;
            pic_SendFirmware.Visible = false;

            pic_Import.Image = pic_Restart.Image = pic_HighBaud.Image = pic_Send0x20.Image = pic_Send0x31.Image = pic_Receive0x43.Image = pic_SendFirmware.Image = TorvaLio.Properties.Resources.done;

            Pro_Update.Value = 0;
            lbl_Section.Text = "0";
            lbl_UpdateTime.Text = "00：00：00";
        }
        /// <summary>
        /// 数据补偿
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private object MigrationHandle(object value, string scale, string offset)
        {
            // The pass-through needs the exact strings "1" and "0". Inputs such as "1.0" or "0.0"
            // take the float path and change the value's type to float even though the number is
            // unchanged.
            if (scale == "1" && offset == "0")
            {
                return value;
            }
            else
            {
                // The result is raw * scale + offset. With raw 3250, scale "0.01" and offset "0",
                // this gives 32.5f; with raw 500, scale "1" and offset "-40", it gives 460f.
                // Convert.ToSingle parses scale and offset with the current culture and throws on
                // text that is not a number; a bool raw value converts to 1 or 0.
                return Convert.ToSingle(value) * Convert.ToSingle(scale) + Convert.ToSingle(offset);
            }
        }
        /// <summary>
        /// 获得8位Byte型数值对象中某一比特位的相应ASICII编码值字符串
        /// </summary>
        /// <param name="input"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetbitValue(byte input, int index)//位计算
        {
            // Returns the bit at index, counted from the least significant bit, as "0" or "1", or
            // "-1" for an index outside 0 to 7. Callers compare the string with "1", so "-1" reads
            // as false. With input 0x24 and index 5, it returns "1".
            switch (index)
            {
                case 0:
                    return (input & 0x1).ToString();
                case 1:
                    return (input >> 1 & 0x1).ToString();
                case 2:
                    return (input >> 2 & 0x1).ToString();
                case 3:
                    return (input >> 3 & 0x1).ToString();
                case 4:
                    return (input >> 4 & 0x1).ToString();
                case 5:
                    return (input >> 5 & 0x1).ToString();
                case 6:
                    return (input >> 6 & 0x1).ToString();
                case 7:
                    return (input >> 7 & 0x1).ToString();
                default: return "-1";
            }
        }

        /// <summary>
        /// 置1某字节中的某一位，返回置1后的字节
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        private byte SetbitValue(byte data, int index, bool val)
        {
            // Unlike the read helpers, index here is 1-based, from 1 to 8; anything else throws
            // ArgumentOutOfRangeException.
            if (index > 8 || index < 1) throw new ArgumentOutOfRangeException();
            // temp is the mask for bit index - 1: index 1 gives 1, index 2 gives 2 << 0 = 2, index
            // 5 gives 2 << 3 = 16, and index 8 gives 2 << 6 = 128. A true val ORs the mask in and
            // a false one ANDs it out, so setting index 3 on 0x01 returns 0x05.
            int temp = index < 2 ? index : 2 << (index - 2);
            return val ? (byte)(data | temp) : (byte)(data & ~temp);
        }

        /// <summary>
        /// 获得16位Byte型数值对象中某一比特位的相应数值
        /// </summary>
        /// <param name="input"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetbitValueWord(byte[] input, int index)
        {
            //大端放置
            if (input.Length == 2 && index >= 0 && index < 16)
            {
                // Bits 0 to 7 are taken from input[1] and bits 8 to 15 from input[0], so the first
                // byte of the pair supplies the upper bits. With input {0x01, 0x80}, index 7 and
                // index 8 both return "1". A non-null input of any length other than two, or an
                // index outside 0 to 15, returns "-1"; a null input throws on input.Length.
                byte high = input[1];//高位
                byte low = input[0];//低位
                switch (index)
                {
                    case 0:
                        return (high & 0x1).ToString();
                    case 1:
                        return (high >> 1 & 0x1).ToString();
                    case 2:
                        return (high >> 2 & 0x1).ToString();
                    case 3:
                        return (high >> 3 & 0x1).ToString();
                    case 4:
                        return (high >> 4 & 0x1).ToString();
                    case 5:
                        return (high >> 5 & 0x1).ToString();
                    case 6:
                        return (high >> 6 & 0x1).ToString();
                    case 7:
                        return (high >> 7 & 0x1).ToString();
                    case 8:
                        return (low & 0x1).ToString();
                    case 9:
                        return (low >> 1 & 0x1).ToString();
                    case 10:
                        return (low >> 2 & 0x1).ToString();
                    case 11:
                        return (low >> 3 & 0x1).ToString();
                    case 12:
                        return (low >> 4 & 0x1).ToString();
                    case 13:
                        return (low >> 5 & 0x1).ToString();
                    case 14:
                        return (low >> 6 & 0x1).ToString();
                    case 15:
                        return (low >> 7 & 0x1).ToString();
                    default: return "-1";
                }
            }
            return "-1";
        }

        /// <summary>
        /// Its body matches GetbitValueWord case for case, so it returns the same result for the
        /// same input and does not reverse the bit order.
        /// </summary>
        private string GetbitValueWordReverse(byte[] input, int index)
        {
            //大端放置
            if (input.Length == 2 && index >= 0 && index < 16)
            {
                byte high = input[1];//高位
                byte low = input[0];//低位
                switch (index)
                {
                    case 0:
                        return (high & 0x1).ToString();
                    case 1:
                        return (high >> 1 & 0x1).ToString();
                    case 2:
                        return (high >> 2 & 0x1).ToString();
                    case 3:
                        return (high >> 3 & 0x1).ToString();
                    case 4:
                        return (high >> 4 & 0x1).ToString();
                    case 5:
                        return (high >> 5 & 0x1).ToString();
                    case 6:
                        return (high >> 6 & 0x1).ToString();
                    case 7:
                        return (high >> 7 & 0x1).ToString();
                    case 8:
                        return (low & 0x1).ToString();
                    case 9:
                        return (low >> 1 & 0x1).ToString();
                    case 10:
                        return (low >> 2 & 0x1).ToString();
                    case 11:
                        return (low >> 3 & 0x1).ToString();
                    case 12:
                        return (low >> 4 & 0x1).ToString();
                    case 13:
                        return (low >> 5 & 0x1).ToString();
                    case 14:
                        return (low >> 6 & 0x1).ToString();
                    case 15:
                        return (low >> 7 & 0x1).ToString();
                    default: return "-1";
                }
            }
            return "-1";
        }
        /// <summary>
        /// Returns the bit of _Resource at position _Mask, counted from the least significant bit,
        /// as 0 or 1; _Mask is used as the shift count. getIntegerSomeBit(0x0008, 3) returns 1.
        /// </summary>
        private int getIntegerSomeBit(ushort _Resource, int _Mask)
        {
            return (_Resource >> _Mask) & 0x1;
        }

        /// <summary>
        /// 辅助方法 置位位运算
        /// </summary>
        private ushort setIntegerSomeBit(int _Mask, ushort a, bool flag)
        {
            // Sets or clears the bit at position _Mask: setIntegerSomeBit(2, 0x0001, true) returns
            // 0x0005, and setIntegerSomeBit(0, 0x0005, false) returns 0x0004. Positions must be 0
            // to 15, because setting a higher bit produces a value outside ushort range and
            // Convert.ToUInt16 throws OverflowException.
            if (flag)
            {
                a = Convert.ToUInt16(a | (1 << _Mask));
            }
            else
            {
                a = Convert.ToUInt16(a & (~(1 << _Mask)));
            }
            return a;
        }
        /// <summary>
        /// 比较两个Byte对变相等
        /// </summary>
        /// <param name="b1">Byte数组A</param>
        /// <param name="b2">Byte数组B</param>
        /// <returns>相等为True 不相等为False</returns>
        private bool ByteArrayEquals(byte[] b1, byte[] b2)
        {
            // Two null arrays compare as unequal here, just like one null and one non-null array;
            // otherwise the lengths and each byte must match.
            if (b1 == null || b2 == null) return false;
            if (b1.Length != b2.Length) return false;
            for (int i = 0; i < b1.Length; i++) if (b1[i] != b2[i]) return false;
            return true;
        }
        /// <summary>
        /// 比较两个列表值是否一样
        /// </summary>
        /// <param name="s1">列表A</param>
        /// <param name="s2">列表B</param>
        /// <returns>一样为True，不一样为False</returns>
        private bool ListStringEquals(List<string> s1, List<string> s2)
        {
            // The comparison is order-sensitive and ordinal: the same strings in a different order
            // compare unequal, and null lists never compare equal.
            if (s1 == null || s2 == null) return false;
            if (s1.Count != s2.Count) return false;
            for (int i = 0; i < s1.Count; i++) if (s1[i] != s2[i]) return false;
            return true;
        }


        /// <summary>
        /// 返回指定位置的部分字节数组 其他位置为0 常用于只需要 1位Bool或2位Ushort情况
        /// </summary>
        /// <param name="byteArr">字节数组</param>
        /// <param name="start">起始位置 从0开始</param>
        /// <param name="length">字节长度</param>
        /// <returns>字节数组</returns>
        private byte[] GetByteArray(byte[] byteArr, int start, int length)
        {
            // Copies length bytes starting at start into a new array. A null source, or one too
            // short for start + length, yields null, and callers that index the result directly,
            // such as the coil decoding, then throw.
            byte[] ret = new byte[length];
            if (byteArr != null)
            {
                if (byteArr.Length >= (start + length))
                {
                    for (int i = 0; i < length; i++)
                    {
                        ret[i] = byteArr[i + start];
                    }
                    return ret;
                }
            }
            return null;
        }
        /// <summary>
        /// 获得两个字节数的字节数组
        /// </summary>
        /// <param name="byteArray">字节数组</param>
        /// <param name="start">起始位置</param>
        /// <param name="type">转换类型 0 ABCD  1 CDAB  2 BADC  3 DCBA</param>
        /// <returns>字节数组 如果字节数组为null或长度小于起始位置与需求的长度和， 则返回null</returns>
        private byte[] Get16ByteArray(byte[] byteArray, int start, DataFormat type)
        {
            // Reorders one register for BitConverter.ToUInt16 or ToInt16, which read the low-order
            // byte first on a little-endian machine. ABCD and BADC swap the pair; CDAB and DCBA
            // keep it. With bytes 0x01, 0x2C under ABCD, ret becomes {0x2C, 0x01}, and ToUInt16
            // yields 0x012C = 300. A DataFormat outside these four returns {0, 0}.
            byte[] ret = new byte[2];
            if (byteArray != null)
            {
                if (byteArray.Length >= (start + 2))
                {
                    byte[] nval = new byte[2];
                    for (int i = 0; i < 2; i++)
                    {
                        nval[i] = byteArray[i + start];
                    }
                    switch (type)
                    {
                        case DataFormat.DataFormatABCD:
                        case DataFormat.DataFormatBADC:
                            ret[0] = nval[1];
                            ret[1] = nval[0];
                            break;
                        case DataFormat.DataFormatCDAB:
                        case DataFormat.DataFormatDCBA:
                            ret = nval;
                            break;
                    }
                    return ret;
                }
            }
            return null;
        }
        /// <summary>
        /// 获得四个字节数的字节数组
        /// </summary>
        /// <param name="byteArray">字节数组</param>
        /// <param name="start">起始位置</param>
        /// <param name="type">转换类型 0 ABCD  1 CDAB  2 BADC  3 DCBA</param>
        /// <returns>字节数组 如果字节数组为null或长度小于起始位置与需求的长度和， 则返回null</returns>
        private byte[] Get32ByteArray(byte[] byteArray, int start, DataFormat type)
        {
            byte[] ret = new byte[4];
            if (byteArray != null)
            {
                if (byteArray.Length >= (start + 4))
                {
                    byte[] nval = new byte[4];
                    for (int i = 0; i < 4; i++)
                    {
                        nval[i] = byteArray[i + start];
                    }
                    // ABCD reverses all four bytes, BADC swaps the bytes inside each register,
                    // CDAB swaps the two registers while keeping each byte pair in order, and DCBA
                    // returns the bytes unchanged. With reply bytes 42 48 00 00 under ABCD, ret is
                    // 00 00 48 42, which BitConverter.ToSingle reads as 50.0 on a little-endian
                    // machine. A DataFormat outside these four returns four zero bytes.
                    switch (type)
                    {
                        case DataFormat.DataFormatABCD:
                            ret[0] = nval[3];
                            ret[1] = nval[2];
                            ret[2] = nval[1];
                            ret[3] = nval[0];
                            break;
                        case DataFormat.DataFormatBADC:
                            ret[0] = nval[1];
                            ret[1] = nval[0];
                            ret[2] = nval[3];
                            ret[3] = nval[2];
                            break;
                        case DataFormat.DataFormatCDAB:
                            ret[0] = nval[2];
                            ret[1] = nval[3];
                            ret[2] = nval[0];
                            ret[3] = nval[1];
                            break;
                        case DataFormat.DataFormatDCBA:
                            ret = nval;
                            break;
                    }
                    return ret;
                }
            }
            return null;
        }
        /// <summary>
        /// 获得八个字节数的字节数组
        /// </summary>
        /// <param name="byteArray">字节数组</param>
        /// <param name="start">起始位置</param>
        /// <param name="type">转换类型 0 ABCD  1 CDAB  2 BADC  3 DCBA</param>
        /// <returns>字节数组 如果字节数组为null或长度小于起始位置与需求的长度和， 则返回null</returns>
        private byte[] Get64ByteArray(byte[] byteArray, int start, DataFormat type)
        {
            byte[] ret = new byte[8];
            if (byteArray != null)
            {
                if (byteArray.Length >= (start + 8))
                {
                    byte[] nval = new byte[8];
                    for (int i = 0; i < 8; i++)
                    {
                        nval[i] = byteArray[i + start];
                    }
                    switch (type)
                    {
                        case DataFormat.DataFormatABCD:
                            ret[0] = nval[7];
                            ret[1] = nval[6];
                            ret[2] = nval[5];
                            ret[3] = nval[4];
                            ret[4] = nval[3];
                            ret[5] = nval[2];
                            ret[6] = nval[1];
                            ret[7] = nval[0];
                            break;
                        case DataFormat.DataFormatBADC:
                            ret[0] = nval[1];
                            ret[1] = nval[0];
                            ret[2] = nval[3];
                            ret[3] = nval[2];
                            ret[4] = nval[5];
                            ret[5] = nval[4];
                            ret[6] = nval[7];
                            ret[7] = nval[6];
                            break;
                        case DataFormat.DataFormatCDAB:
                            ret[0] = nval[6];
                            ret[1] = nval[7];
                            ret[2] = nval[4];
                            ret[3] = nval[5];
                            ret[4] = nval[2];
                            ret[5] = nval[3];
                            ret[6] = nval[0];
                            ret[7] = nval[1];
                            break;
                        case DataFormat.DataFormatDCBA:
                            ret = nval;
                            break;
                    }
                    return ret;
                }
            }
            return null;
        }
        /// <summary>
        /// 通过两个Short型数值获得一个Single值,可用与获得跨过掉地址的浮点型数据
        /// </summary>
        /// <param name="v1">低位Short数据</param>
        /// <param name="v2">高位Short数据</param>
        /// <param name="dataformat">内部Byte的处理方式</param>
        /// <returns>Single数据</returns>
        private float GetSingleByTwoShort(short v1, short v2, int dataformat)
        {
            // Combines two 16-bit values into the four bytes of a float. dataformat is a plain int
            // here, 1 to 4, and any other number is treated like 1. Each short's bytes come from
            // BitConverter.GetBytes in machine order. Case 1 puts v1 first, case 2 does the same
            // with each short's bytes swapped, case 3 puts v2 first, and case 4 puts v2 first with
            // swapped bytes. With v1 = 0 and v2 = 0x4248 under case 1, s is 00 00 48 42, giving
            // 50.0 on a little-endian machine.
            byte[] s = new byte[4];
            byte[] v1B = BitConverter.GetBytes(v1);
            byte[] v2B = BitConverter.GetBytes(v2);
            switch (dataformat)
            {
                case 1:
                    s[0] = v1B[0];
                    s[1] = v1B[1];
                    s[2] = v2B[0];
                    s[3] = v2B[1];
                    break;
                case 2:
                    s[0] = v1B[1];
                    s[1] = v1B[0];
                    s[2] = v2B[1];
                    s[3] = v2B[0];
                    break;
                case 3:
                    s[0] = v2B[0];
                    s[1] = v2B[1];
                    s[2] = v1B[0];
                    s[3] = v1B[1];
                    break;
                case 4:
                    s[0] = v2B[1];
                    s[1] = v2B[0];
                    s[2] = v1B[1];
                    s[3] = v1B[0];
                    break;
                default:
                    s[0] = v1B[0];
                    s[1] = v1B[1];
                    s[2] = v2B[0];
                    s[3] = v2B[1];
                    break;
            }
            return BitConverter.ToSingle(s, 0);
        }

        /// <summary>
        /// Returns the maximum through the ref parameter, plus the 1-based positions of each
        /// element equal to it, so ties give several positions: for {3.2, 3.5, 3.5}, max is 3.5 and
        /// the list is {2, 3}. An empty list makes res.Max() throw InvalidOperationException, and a
        /// null list throws ArgumentNullException.
        /// </summary>
        private List<int> GetMax(List<float> res, ref float max)//从列表中获取最大值
        {
            List<int> ret = new List<int>();

            max = res.Max();

            for (int i = 0; i < res.Count; i++)
            {
                if (res[i] == max)
                {
                    ret.Add(i + 1);
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirrors GetMax: for {3.4, 3.1, 3.3}, min is 3.1 and the list is {2}. Empty and null
        /// lists throw in the same way.
        /// </summary>
        private List<int> GetMin(List<float> res, ref float min)//从列表中获取最小值
        {
            List<int> ret = new List<int>();
            min = res.Min();
            for (int i = 0; i < res.Count; i++)
            {
                if (res[i] == min)
                {
                    ret.Add(i + 1);
                }
            }
            return ret;
        }
        #endregion
    }
}
