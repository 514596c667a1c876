/*
 * Calls each ModbusRtu command directly against a fresh Board, checking both the return value and
 * the registers the board holds afterwards. xUnit builds a new instance for every test, so the
 * constructor opens a new Board and connection each time, and Dispose closes the connection before
 * the board. Reg reads one holding register over the same connection and joins its two bytes high
 * first. Slave addresses 1 and 2 both work, since the board answers every address.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using BMSBatteryDAL;
using Xunit;

namespace TorvaLio.Tests
{
    /// <summary>
    /// Every command of ModbusRtu against the board stand-in, and the refusals the jobs rely on.
    /// </summary>
    public class ModbusTests : IDisposable
    {
        readonly Board board = new Board();
        readonly ModbusRtu rtu = new ModbusRtu();

        public ModbusTests()
        {
            Assert.True(rtu.Connect(9600, board.Port, 8, Parity.None, StopBits.One));
        }

        public void Dispose()
        {
            rtu.DisConn();
            board.Dispose();
        }

        ushort Reg(int address)
        {
            byte[] data = rtu.ReadKeepReg(1, address, 1);
            return (ushort)(data[0] << 8 | data[1]);
        }

        static byte[] Key(string key) => Encoding.ASCII.GetBytes(key);

        [Fact]
        public void ReadsRegistersAndDeviceCode()
        {
            // Nineteen input registers from 100 come back as 38 bytes, with register 100 holding
            // 5280. The device code is the board's version text without its NUL padding.
            byte[] live = rtu.ReadInputReg(1, 100, 19);
            Assert.Equal(38, live.Length);
            Assert.Equal(5280, live[0] << 8 | live[1]);
            Assert.Equal(42 * 2, rtu.ReadKeepReg(2, 300, 42).Length);
            Assert.Equal("BMS-V1.0.3", rtu.ReadDevCode());
        }

        [Fact]
        public void PasswordIsCheckedAndChangedOnlyWithSixDigits()
        {
            // The initial password verifies and any other is refused. A four-digit new password is
            // refused, and after a six-digit change only the new digits verify.
            Assert.False(rtu.VerifyPassword(new byte[] { 6, 5, 4, 3, 2, 1 }));
            Assert.True(rtu.VerifyPassword(new byte[] { 1, 2, 3, 4, 5, 6 }));
            Assert.False(rtu.ModifyPassword(new byte[] { 9, 9, 9, 9 }));
            Assert.True(rtu.ModifyPassword(new byte[] { 6, 5, 4, 3, 2, 1 }));
            Assert.False(rtu.VerifyPassword(new byte[] { 1, 2, 3, 4, 5, 6 }));
            Assert.True(rtu.VerifyPassword(new byte[] { 6, 5, 4, 3, 2, 1 }));
        }

        [Fact]
        public void WritesRegistersMachineCodeAndBluetoothTexts()
        {
            Assert.True(rtu.PreSetSingleReg(1, 300, 3600));
            Assert.Equal(3600, Reg(300));
            Assert.True(rtu.SetMachineCode(new DateTime(2026, 12, 13), 7));
            // The machine code spans register 340 as the high word and 341 as the low word.
            Assert.Equal(2612130007u, (uint)(Reg(340) << 16 | Reg(341)));
            Assert.True(rtu.SetBlueTooth("111261213000"));
            // Bluetooth text written with address 1 is read back with address 2.
            Assert.True(rtu.SetBTCode(1, "BT1048100"));
            Assert.Equal("BT1048100", rtu.GetBT(2));
        }

        [Fact]
        public void ModesRecordCurrentAndProtocolCommands()
        {
            Assert.True(rtu.SetTiAndLiMode());
            Assert.Equal(2800, Reg(300));
            Assert.True(rtu.SetPAndFeMode());
            Assert.Equal(3650, Reg(300));
            Assert.True(rtu.ClearRecord());
            Assert.Equal(0, Reg(103));
            Assert.True(rtu.PreSetSingleReg(1, 223, 125));
            Assert.Equal(10000 - 125, Reg(101));
            // SetProtocol only stores the choice, so register 339 stays 0. It becomes 1 once
            // register 225 is written with 1.
            Assert.True(rtu.SetProtocol(1, true));
            Assert.Equal(0, Reg(339));
            Assert.True(rtu.PreSetSingleReg(2, 225, 1));
            Assert.Equal(1, Reg(339));
        }

        [Fact]
        public void LeaseKeyAndDaysNeedTheRightKeyAndCounts()
        {
            // A wrong old key is refused. After the change, days need the new key, and the use
            // count must equal register 103 (128), so 127 fails.
            Assert.False(rtu.SetZulingKeys(Key("WRONGKEY12345678"), Key("NEWKEY0123456789")));
            Assert.True(rtu.SetZulingKeys(Key("ABCDEFGH12345678"), Key("NEWKEY0123456789")));
            Assert.False(rtu.SetZulingDays(10, 128, 30, 1, Key("ABCDEFGH12345678")));
            Assert.False(rtu.SetZulingDays(10, 127, 30, 1, Key("NEWKEY0123456789")));
            Assert.True(rtu.SetZulingDays(10, 128, 30, 1, Key("NEWKEY0123456789")));
            Assert.Equal(40, Reg(116));
            // 40 - 50 = -10 is clamped to 0 remaining days, and status 0 is stored in register
            // 115.
            Assert.True(rtu.SetZulingDays(-50, 128, 40, 0, Key("NEWKEY0123456789")));
            Assert.Equal(0, Reg(116));
            Assert.Equal(0, Reg(115));
        }

        [Fact]
        public void NothingListeningTimesOutQuickly()
        {
            // The board is disposed right after Connect, so nothing answers. The three calls must
            // return null, false and empty text within 3 s in total, and opening a path that does
            // not exist must fail.
            var idle = new ModbusRtu();
            using (var quiet = new Board())
            {
                Assert.True(idle.Connect(9600, quiet.Port, 8, Parity.None, StopBits.One));
            }
            var watch = Stopwatch.StartNew();
            Assert.Null(idle.ReadInputReg(1, 100, 19));
            Assert.False(idle.VerifyPassword(new byte[] { 1, 2, 3, 4, 5, 6 }));
            Assert.Equal("", idle.ReadDevCode());
            Assert.True(watch.ElapsedMilliseconds < 3000, watch.ElapsedMilliseconds + " ms");
            idle.DisConn();
            Assert.False(new ModbusRtu().Connect(9600, "/nonexistent/tty", 8, Parity.None, StopBits.One));
        }
    }
}
