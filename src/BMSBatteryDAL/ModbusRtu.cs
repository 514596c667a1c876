using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace BMSBatteryDAL
{
    /// <summary>
    /// Modbus RTU 主站（串口），一问一答，失败返回 null / false / ""
    /// </summary>
    public class ModbusRtu
    {
        private const int TimeOut = 500;
        private const int DefaultSlave = 1;
        private readonly object lockObj = new object();
        private SerialPort port;

        #region 连接

        /// <summary>打开串口，失败返回 false</summary>
        public bool Connect(int baud, string portName, int dataBits, Parity parity, StopBits stopBits)
        {
            lock (lockObj)
            {
                try
                {
                    if (port != null && port.IsOpen) port.Close();
                    port = new SerialPort(portName, baud, parity, dataBits, stopBits);
                    port.ReadTimeout = TimeOut;
                    port.WriteTimeout = TimeOut;
                    port.Open();
                    return true;
                }
                catch
                {
                    port = null;
                    return false;
                }
            }
        }

        /// <summary>关闭串口，未打开时无影响</summary>
        public void DisConn()
        {
            lock (lockObj)
            {
                try
                {
                    if (port != null && port.IsOpen) port.Close();
                }
                catch { }
                port = null;
            }
        }

        #endregion

        #region 标准功能码

        /// <summary>01 读线圈</summary>
        public byte[] ReadOutputStatus(int slave, int start, int length)
        {
            return Read(slave, 0x01, start, length);
        }

        /// <summary>02 读离散输入</summary>
        public byte[] ReadInputStatus(int slave, int start, int length)
        {
            return Read(slave, 0x02, start, length);
        }

        /// <summary>03 读保持寄存器</summary>
        public byte[] ReadKeepReg(int slave, int start, int length)
        {
            return Read(slave, 0x03, start, length);
        }

        /// <summary>04 读输入寄存器</summary>
        public byte[] ReadInputReg(int slave, int start, int length)
        {
            return Read(slave, 0x04, start, length);
        }

        /// <summary>06 写单个寄存器</summary>
        public bool PreSetSingleReg(int slave, int address, short value)
        {
            List<byte> data = new List<byte>();
            PutReg(data, address);
            PutReg(data, value);
            byte[] req = Frame(slave, 0x06, data.ToArray());
            byte[] rsp = Transact(req, 8);
            if (rsp == null) return false;
            for (int i = 0; i < 8; i++)
            {
                if (rsp[i] != req[i]) return false;
            }
            return true;
        }

        #endregion

        #region 设备专用命令

        /// <summary>读设备版本号：03 0x0F00，8 个寄存器</summary>
        public string ReadDevCode()
        {
            return ToText(Read(DefaultSlave, 0x03, 0x0F00, 8));
        }

        /// <summary>验证密码：6 个数字值，两字节一寄存器写到 0x1000</summary>
        public bool VerifyPassword(byte[] pwd)
        {
            if (pwd == null || pwd.Length != 6) return false;
            return WriteRegs(DefaultSlave, 0x1000, pwd);
        }

        /// <summary>修改密码：每个数字值一个寄存器写到 0x1003</summary>
        public bool ModifyPassword(byte[] pwd)
        {
            if (pwd == null) return false;
            List<byte> data = new List<byte>();
            foreach (byte b in pwd) PutReg(data, b);
            return WriteRegs(DefaultSlave, 0x1003, data.ToArray());
        }

        /// <summary>机器编码 = yyMMdd × 10000 + 序号，写到 340，高字在前</summary>
        public bool SetMachineCode(DateTime date, int number)
        {
            uint code = (uint)((date.Year % 100) * 10000 + date.Month * 100 + date.Day) * 10000u + (uint)number;
            return WriteRegs(DefaultSlave, 340, new byte[] { (byte)(code >> 24), (byte)(code >> 16), (byte)(code >> 8), (byte)code });
        }

        /// <summary>蓝牙码：12 个 ASCII 字符写到 0x1010</summary>
        public bool SetBlueTooth(string code12)
        {
            return WriteRegs(DefaultSlave, 0x1010, Fixed(Encoding.ASCII.GetBytes(code12 ?? ""), 12));
        }

        /// <summary>蓝牙信息：32 个 ASCII 字符写到 0x1020</summary>
        public bool SetBTCode(int slave, string text)
        {
            return WriteRegs(slave, 0x1020, Fixed(Encoding.ASCII.GetBytes(text ?? ""), 32));
        }

        /// <summary>读蓝牙信息：03 0x1020，16 个寄存器</summary>
        public string GetBT(int id)
        {
            return ToText(Read(id, 0x03, 0x1020, 16));
        }

        /// <summary>磷酸铁锂模式</summary>
        public bool SetPAndFeMode()
        {
            return PreSetSingleReg(DefaultSlave, 0x1030, 1);
        }

        /// <summary>钛酸锂模式</summary>
        public bool SetTiAndLiMode()
        {
            return PreSetSingleReg(DefaultSlave, 0x1030, 2);
        }

        /// <summary>修改租赁秘钥：旧 16 字节 + 新 16 字节写到 0x1040</summary>
        public bool SetZulingKeys(byte[] oldKey, byte[] newKey)
        {
            List<byte> data = new List<byte>(Fixed(oldKey, 16));
            data.AddRange(Fixed(newKey, 16));
            return WriteRegs(DefaultSlave, 0x1040, data.ToArray());
        }

        /// <summary>设置租赁天数：days, useCount, residueDay, status, 16 字节秘钥写到 0x1050</summary>
        public bool SetZulingDays(int days, int useCount, int residueDay, int status, byte[] key)
        {
            List<byte> data = new List<byte>();
            PutReg(data, days);
            PutReg(data, useCount);
            PutReg(data, residueDay);
            PutReg(data, status);
            data.AddRange(Fixed(key, 16));
            return WriteRegs(DefaultSlave, 0x1050, data.ToArray());
        }

        /// <summary>清除循环次数记录</summary>
        public bool ClearRecord()
        {
            return PreSetSingleReg(DefaultSlave, 0x1060, 1);
        }

        /// <summary>通信协议：true 铁塔，false 其他；重启后生效</summary>
        public bool SetProtocol(int slave, bool tower)
        {
            return PreSetSingleReg(slave, 0x1070, (short)(tower ? 1 : 0));
        }

        #endregion

        #region 帧处理

        /// <summary>01~04 读，返回字节计数之后的数据</summary>
        private byte[] Read(int slave, byte func, int start, int length)
        {
            int count = func <= 0x02 ? (length + 7) / 8 : length * 2;
            if (length < 1 || count > 250) return null;
            List<byte> data = new List<byte>();
            PutReg(data, start);
            PutReg(data, length);
            byte[] rsp = Transact(Frame(slave, func, data.ToArray()), 5 + count);
            if (rsp == null || rsp[2] != count) return null;
            byte[] result = new byte[count];
            Array.Copy(rsp, 3, result, 0, count);
            return result;
        }

        /// <summary>0x10 写多个寄存器，regs 为大端寄存器字节</summary>
        private bool WriteRegs(int slave, int start, byte[] regs)
        {
            if (regs.Length > 246) return false;
            List<byte> data = new List<byte>();
            PutReg(data, start);
            PutReg(data, regs.Length / 2);
            data.Add((byte)regs.Length);
            data.AddRange(regs);
            byte[] req = Frame(slave, 0x10, data.ToArray());
            byte[] rsp = Transact(req, 8);
            if (rsp == null) return false;
            for (int i = 2; i < 6; i++)
            {
                if (rsp[i] != req[i]) return false;
            }
            return true;
        }

        /// <summary>发送请求并接收应答；地址、功能码、CRC 校验失败或超时返回 null</summary>
        private byte[] Transact(byte[] req, int length)
        {
            lock (lockObj)
            {
                try
                {
                    if (port == null || !port.IsOpen) return null;
                    port.DiscardInBuffer();
                    port.Write(req, 0, req.Length);
                    byte[] buf = new byte[length];
                    int got = 0;
                    int need = length;
                    DateTime deadline = DateTime.UtcNow.AddMilliseconds(TimeOut);
                    while (got < need)
                    {
                        int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                        if (left <= 0) return null;
                        port.ReadTimeout = left;
                        got += port.Read(buf, got, need - got);
                        if (got >= 2 && buf[1] == (req[1] | 0x80)) need = 5;//异常应答
                    }
                    if (buf[0] != req[0] || buf[1] != req[1]) return null;
                    ushort crc = Crc16(buf, need - 2);
                    if (buf[need - 2] != (byte)crc || buf[need - 1] != (byte)(crc >> 8)) return null;
                    return buf;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>地址 + 功能码 + 数据 + CRC（低字节在前）</summary>
        private static byte[] Frame(int slave, byte func, byte[] data)
        {
            byte[] frame = new byte[data.Length + 4];
            frame[0] = (byte)slave;
            frame[1] = func;
            Array.Copy(data, 0, frame, 2, data.Length);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>CRC-16/MODBUS</summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>追加一个大端 16 位寄存器（取低 16 位）</summary>
        private static void PutReg(List<byte> list, int value)
        {
            list.Add((byte)(value >> 8));
            list.Add((byte)value);
        }

        /// <summary>截断或以 0 补齐到固定长度</summary>
        private static byte[] Fixed(byte[] src, int length)
        {
            byte[] result = new byte[length];
            if (src != null) Array.Copy(src, result, Math.Min(src.Length, length));
            return result;
        }

        /// <summary>ASCII 转文本，去掉 NUL</summary>
        private static string ToText(byte[] data)
        {
            return data == null ? "" : Encoding.ASCII.GetString(data).Trim('\0');
        }

        #endregion
    }
}
