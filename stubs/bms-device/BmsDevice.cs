// Stands in for the battery management board (BMS) on its end of a serial line, so the PC tool can be
// run and tested without hardware. Modbus RTU slave that answers every address: functions 03 and 04
// (both read the same register table), 06 and 0x10; anything else gets exception 01.
// State: ushort[65536] registers loaded from a text file ("address value" per line, decimal, '#'
// comments), plus password, lease key, version text and the stored Bluetooth code/text.
// Command registers:
//   0x10 0x1000 x3  password check (6 digit values, two per register, first byte high)
//   0x10 0x1003 x6  new password, one digit per register
//   0x10 0x1010 x6  Bluetooth code (12 ASCII)     0x10 0x1020 x1..16  Bluetooth text (<= 32 ASCII)
//   0x10 0x1040 x16 old key (8 regs) + new key (8 regs)
//   0x10 0x1050 x12 days(int16), useCount(=reg103), residueDay(=reg116), status, key(8 regs)
//        -> reg116 = max(0, residueDay + days), reg115 = status
//   06 0x1030 = 1 LiFePO4 / 2 LTO preset into 300..311     06 0x1060 = 1  reg103 = 0
//   06 0x1070 = 0/1 protocol kept until 06 225 = 1 (apply: reg339 = kept protocol)
//   06 223 = A*10  current reg101 (raw 10000 - A*10) takes that magnitude, keeping its direction
// Reads: 0x0F00 x8 = version text, 0x1010 x6 = Bluetooth code, 0x1020 x16 = Bluetooth text
// (ASCII two per register, high byte first, NUL padded). Other writes store into the table.
// Run (Mono needs ptyshim on a pseudo-terminal): LD_PRELOAD=libptyshim.so mono BmsDevice.exe <port> <datafile>
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;

static class BmsDevice
{
    // Protection presets for registers 300..311, same units as board.dat: cell voltages mV,
    // currents 0.1 A, capacity Ah, series count.
    static readonly ushort[] PresetLiFePO4 = { 3650, 3400, 3800, 1000, 2500, 2900, 2200, 1000, 2000, 3400, 100, 16 };
    static readonly ushort[] PresetLTO = { 2800, 2600, 2900, 1000, 1600, 1900, 1500, 1000, 2000, 2500, 40, 22 };

    static readonly ushort[] Reg = new ushort[65536];
    static byte[] password = { 1, 2, 3, 4, 5, 6 };
    static byte[] leaseKey = Encoding.ASCII.GetBytes("ABCDEFGH12345678");
    static readonly byte[] version = Pad(Encoding.ASCII.GetBytes("BMS-V1.0.3"), 16);
    static byte[] btCode = new byte[12];
    static byte[] btText = new byte[32];
    static ushort keptProtocol;

    static int Main(string[] args)
    {
        if (args.Length != 2) { Console.Error.WriteLine("usage: mono BmsDevice.exe <port> <datafile>"); return 2; }
        try { Load(args[1]); }
        catch (Exception e) { Console.Error.WriteLine("data file: " + e.Message); return 2; }
        keptProtocol = Reg[339];
        var sp = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
        try { sp.Open(); }
        catch (Exception e) { Console.Error.WriteLine("open " + args[0] + ": " + e.Message); return 1; }
        Log("ready on " + args[0] + " with " + args[1]);
        var buf = new List<byte>();
        var tmp = new byte[512];
        try
        {
            while (true)
            {
                sp.ReadTimeout = buf.Count == 0 ? SerialPort.InfiniteTimeout : 30; // 30 ms silence ends a frame
                int n;
                try { n = sp.Read(tmp, 0, tmp.Length); }
                catch (TimeoutException) { n = -1; }
                if (n > 0) buf.AddRange(tmp.Take(n));
                Parse(buf, n < 0, sp);
            }
        }
        catch (Exception e) { Log("line closed: " + e.Message); return 1; }
    }

    static void Load(string path)
    {
        int lineNo = 0;
        foreach (string raw in File.ReadAllLines(path))
        {
            lineNo++;
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int a, v;
            if (p.Length != 2 || !int.TryParse(p[0], out a) || !int.TryParse(p[1], out v) || a < 0 || a > 65535 || v < -32768 || v > 65535)
                throw new FormatException("line " + lineNo + ": expected 'address value', got '" + raw + "'");
            Reg[a] = (ushort)v;
        }
    }

    // Frames by the function code's length; on a bad CRC or after silence drops one byte and retries.
    static void Parse(List<byte> buf, bool silence, SerialPort sp)
    {
        while (buf.Count >= 2)
        {
            int need = FrameLength(buf);
            if (need > 0 && buf.Count >= need)
            {
                byte[] f = buf.GetRange(0, need).ToArray();
                if (Crc(f, need - 2) == (f[need - 2] | f[need - 1] << 8))
                {
                    buf.RemoveRange(0, need);
                    byte[] reply = Handle(f);
                    sp.Write(reply, 0, reply.Length);
                    continue;
                }
                Log("bad CRC, resync: " + Hex(f));
                buf.RemoveAt(0);
                continue;
            }
            if (!silence) return;
            if (need < 0 && buf.Count >= 4 && Crc(buf.ToArray(), buf.Count - 2) == (buf[buf.Count - 2] | buf[buf.Count - 1] << 8))
            {
                byte[] f = buf.ToArray();
                buf.Clear();
                byte[] reply = ExReply(f, 1);
                Log("unknown function: " + Hex(f));
                sp.Write(reply, 0, reply.Length);
                return;
            }
            buf.RemoveAt(0);
        }
        if (silence && buf.Count > 0) { Log("garbage dropped: " + Hex(buf.ToArray())); buf.Clear(); }
    }

    // Total frame length for known function codes, 0 if more bytes are needed to tell, -1 if unknown.
    static int FrameLength(List<byte> b)
    {
        switch (b[1])
        {
            case 1: case 2: case 3: case 4: case 5: case 6: return 8;
            case 0x0F: case 0x10: return b.Count < 7 ? 0 : 9 + b[6];
            default: return -1;
        }
    }

    static byte[] Handle(byte[] f)
    {
        int fn = f[1], start = f[2] << 8 | f[3], count = f[4] << 8 | f[5];
        switch (fn)
        {
            case 3:
            case 4:
                {
                    if (count < 1 || count > 125) return ExReply(f, 3);
                    if (start + count > 65536) return ExReply(f, 2);
                    var r = new List<byte> { f[0], f[1], (byte)(count * 2) };
                    for (int i = 0; i < count; i++) { ushort v = Read(start + i); r.Add((byte)(v >> 8)); r.Add((byte)v); }
                    return WithCrc(r);
                }
            case 6:
                {
                    int code = Write06(start, (ushort)count);
                    Log("06 " + start + " = " + count + (code == 0 ? " ok" : " refused"));
                    return code == 0 ? WithCrc(f.Take(6)) : ExReply(f, code);
                }
            case 0x10:
                {
                    if (count < 1 || count > 123 || f[6] != count * 2) return ExReply(f, 3);
                    if (start + count > 65536) return ExReply(f, 2);
                    var regs = new ushort[count];
                    for (int i = 0; i < count; i++) regs[i] = (ushort)(f[7 + 2 * i] << 8 | f[8 + 2 * i]);
                    int code = Write10(start, regs);
                    Log("10 " + start + " x" + count + " [" + string.Join(" ", regs) + "]" + (code == 0 ? " ok" : " refused"));
                    return code == 0 ? WithCrc(f.Take(6)) : ExReply(f, code);
                }
            default:
                Log("unsupported function " + fn);
                return ExReply(f, 1);
        }
    }

    static ushort Read(int a)
    {
        if (a >= 0x0F00 && a < 0x0F08) return Word(version, a - 0x0F00);
        if (a >= 0x1010 && a < 0x1016) return Word(btCode, a - 0x1010);
        if (a >= 0x1020 && a < 0x1030) return Word(btText, a - 0x1020);
        return Reg[a];
    }

    // Returns 0 on success or the Modbus exception code.
    static int Write06(int a, ushort v)
    {
        switch (a)
        {
            case 0x1030:
                if (v != 1 && v != 2) return 3;
                Array.Copy(v == 1 ? PresetLiFePO4 : PresetLTO, 0, Reg, 300, 12);
                return 0;
            case 0x1060:
                if (v != 1) return 3;
                Reg[103] = 0;
                return 0;
            case 0x1070:
                if (v > 1) return 3;
                keptProtocol = v;
                return 0;
            case 223:
                if (v > 10000) return 3;
                Reg[101] = (ushort)(Reg[101] > 10000 ? 10000 + v : 10000 - v);
                return 0;
            case 225:
                if (v != 1) return 3;
                Reg[339] = keptProtocol;
                return 0;
            default:
                Reg[a] = v;
                return 0;
        }
    }

    static int Write10(int a, ushort[] r)
    {
        byte[] bytes = r.SelectMany(x => new[] { (byte)(x >> 8), (byte)x }).ToArray();
        switch (a)
        {
            case 0x1000:
                return r.Length == 3 && bytes.SequenceEqual(password) ? 0 : 3;
            case 0x1003:
                if (r.Length != 6 || r.Any(d => d > 9)) return 3;
                password = r.Select(d => (byte)d).ToArray();
                return 0;
            case 0x1010:
                if (r.Length != 6) return 3;
                btCode = bytes;
                Log("bluetooth code = " + Encoding.ASCII.GetString(btCode));
                return 0;
            case 0x1020:
                if (r.Length > 16) return 3;
                btText = Pad(bytes, 32);
                Log("bluetooth text = " + Encoding.ASCII.GetString(btText).TrimEnd('\0'));
                return 0;
            case 0x1040:
                if (r.Length != 16 || !bytes.Take(16).SequenceEqual(leaseKey)) return 3;
                leaseKey = bytes.Skip(16).ToArray();
                Log("lease key = " + Encoding.ASCII.GetString(leaseKey));
                return 0;
            case 0x1050:
                {
                    if (r.Length != 12 || !bytes.Skip(8).SequenceEqual(leaseKey) || r[1] != Reg[103] || r[2] != Reg[116]) return 3;
                    int days = (short)r[0];
                    Reg[116] = (ushort)Math.Min(65535, Math.Max(0, r[2] + days));
                    Reg[115] = r[3];
                    return 0;
                }
            default:
                Array.Copy(r, 0, Reg, a, r.Length);
                return 0;
        }
    }

    static byte[] ExReply(byte[] f, int code)
    {
        if (code != 1) Log("exception " + code + " for " + Hex(f));
        return WithCrc(new[] { f[0], (byte)(f[1] | 0x80), (byte)code });
    }

    static byte[] WithCrc(IEnumerable<byte> body)
    {
        var b = body.ToList();
        int crc = Crc(b.ToArray(), b.Count);
        b.Add((byte)crc);
        b.Add((byte)(crc >> 8));
        return b.ToArray();
    }

    // CRC-16/Modbus: polynomial 0xA001 (reflected), init 0xFFFF; sent low byte first.
    static int Crc(byte[] d, int len)
    {
        int crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= d[i];
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
        }
        return crc;
    }

    static ushort Word(byte[] b, int i) { return (ushort)(b[2 * i] << 8 | b[2 * i + 1]); }
    static byte[] Pad(byte[] b, int n) { var r = new byte[n]; Array.Copy(b, r, Math.Min(n, b.Length)); return r; }
    static string Hex(byte[] b) { return BitConverter.ToString(b).Replace('-', ' '); }
    static void Log(string s) { Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff ") + s); Console.Out.Flush(); }
}
