/*
 * Exercises the PLC clients end to end against endpoints that Plc.Connect and Plc.Serve provide:
 * VPlcXinje over TCP and over a serial pseudo-terminal, address-text parsing, behaviour when no
 * PLC answers, VMELSEC, and ModbusTool. Each test writes values and reads them back, so a read
 * assertion holds only if the write before it reached the same address. The serial tests use socat
 * to bridge a pseudo-terminal to a served TCP port. socat must be on the path, and the tests kill
 * it in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Linq;
using System.Threading;
using Xunit;

namespace ZALVARO.Tests
{
    public class PlcProtocolTests
    {
        [Fact]
        public void EveryReadAndWriteKindOverTcp()
        {
            VPlcXinje plc = Plc.Connect("127.0.0.5");
            plc.WriteCoil("M10", true);
            Assert.True(plc.ReadCoil("M10"));
            // Reads M9, M10 and M11. Only M10 was set, so only the middle entry is true.
            Assert.Equal(new[] { false, true, false }, plc.ReadMultiCoil("M9", 3));
            plc.WriteWord("D10", -2);
            Assert.Equal(-2, plc.ReadWord("D10"));
            plc.WriteMultiWord("D20", new short[] { 1, 2, 3 });
            Assert.Equal(new short[] { 1, 2, 3 }, plc.ReadMultiWord("D20", 3));
            // dwords and floats: low word first
            plc.WriteDWord("HD30", 0x12345678);
            // 0x12345678 is stored as 0x5678 at HD30 and 0x1234 at HD31, which is the word order
            // ReadDWord must put back together.
            Assert.Equal(new short[] { 0x5678, 0x1234 }, plc.ReadMultiWord("HD30", 2));
            Assert.Equal(0x12345678, plc.ReadDWord("HD30"));
            plc.WriteMultiDWord("D40", new[] { 7, -8 });
            Assert.Equal(new[] { 7, -8 }, plc.ReadMultiDWord("D40", 2));
            plc.WriteFloat("D50", 1.5f);
            short[] single = plc.ReadMultiWord("D50", 2);
            plc.WriteMultiFloat("D52", new[] { 1.5f, -0.25f });
            // The first two words of a multi-float write must match what the single-float write
            // produced, so both paths share one encoding.
            Assert.Equal(single, plc.ReadMultiWord("D52", 2));
            Assert.Equal(new[] { 1.5f, -0.25f }, plc.ReadMultiFloat("D52", 2));
            Assert.Equal(1.5f, plc.ReadFloat("D50"));
            // Close ends the link and does not connect again
            object io = Ui.Field<object>(plc.MB, "mIO");
            TcpClient client = Ui.Field<TcpClient>(io, "mClient");
            VModbus mb = plc.MB;
            plc.Close();
            Assert.Same(client, Ui.Field<TcpClient>(io, "mClient"));
            Assert.False(mb.LinkStatus);
        }

        [Fact]
        public void BitsInsideAWordReadFromTheirOffset()
        {
            VPlcXinje plc = Plc.Connect("127.0.0.5");
            // (1 << 3) | (1 << 9) is 0x208, which sets only bits 3 and 9 of D5.
            plc.WriteWord("D5", (1 << 3) | (1 << 9));
            Assert.True(plc.ReadCoil("D5.3"));
            Assert.False(plc.ReadCoil("D5.2"));
            Assert.True(plc.ReadCoil("D5.9"));
            // Three bits from D5.2 are bits 2, 3 and 4, so only the middle one is set.
            Assert.Equal(new[] { false, true, false }, plc.ReadMultiCoil("D5.2", 3));
            plc.WriteWord("D6", 0x100);
            // 0x100 sets only bit 8 of D6, and the A form at offset 0 is expected to read it as
            // set.
            Assert.True(plc.ReadCoil("A6.0"));
            // These are bits 9 and 10 of D5. Bit 9 is still set from above, which shows that
            // writing D6 did not disturb D5.
            Assert.Equal(new[] { true, false }, plc.ReadMultiCoil("D5.9", 2));
        }

        /// <summary>
        /// Each row gives the address text, the flat Modbus address ParsePlcAddress must produce,
        /// and whether the text names a bit rather than a word. The dotted D and A forms count as
        /// bits.
        /// </summary>
        [Theory]
        [InlineData("D100", 100, false)]
        [InlineData("D5.3", 100091, true)]
        [InlineData("A5.A", 100090, true)]
        [InlineData("M7", 7, true)]
        [InlineData("SM2", 36866, true)]
        [InlineData("SD15", 28687, false)]
        [InlineData("S1", 28673, true)]
        [InlineData("TD3", 32771, false)]
        [InlineData("HD56", 41144, false)]
        [InlineData("HSD1", 47233, false)]
        [InlineData("HM20", 49428, true)]
        [InlineData("X17", 20495, true)]
        [InlineData("X10017", 20751, true)]
        [InlineData("Y21", 24593, true)]
        [InlineData("T4", 40964, true)]
        public void AddressTextMapsToTheFlatModbusAddress(string text, int addr, bool coil)
        {
            int a;
            bool c;
            Assert.True(VHmiApi.ParsePlcAddress(text, out a, out c));
            Assert.Equal(addr, a);
            Assert.Equal(coil, c);
        }

        [Fact]
        public void APlcThatIsDownGivesZerosOrThrows()
        {
            // Nothing is expected to answer here, so every read fails. With exceptions off, a
            // failed read returns zero, false, or a zeroed array of the requested length, and the
            // client reports that it is not connected.
            VPlcXinje plc = new VPlcXinje("127.0.0.9", 502);
            Assert.Equal(0, plc.ReadWord("D0"));
            Assert.False(plc.ReadCoil("M0"));
            Assert.Equal(new short[2], plc.ReadMultiWord("D0", 2));
            Assert.False(plc.IsConnected);
            // With m_bThrowException set, the same failures surface as Exception for reads, for
            // writes and for the address text Q1.
            plc.m_bThrowException = true;
            Assert.Throws<Exception>(() => plc.ReadDWord("D0"));
            Assert.Throws<Exception>(() => plc.WriteWord("D0", 1));
            Assert.Throws<Exception>(() => plc.ReadWord("Q1"));
        }

        [Fact]
        public void SerialRtuThroughAPseudoTerminal()
        {
            Plc.Serve("rtu:127.0.0.1:5020");
            string tty = Path.Combine(Path.GetTempPath(), "zalvaro-tty" + Process.GetCurrentProcess().Id);
            // socat creates a pseudo-terminal linked at tty and relays it to the served RTU port,
            // so the SerialPort below talks to that server. The process id keeps the link name
            // unique per test process.
            Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + tty + " tcp:127.0.0.1:5020") { UseShellExecute = false });
            try
            {
                // The link appears only once socat is up, and opening the port earlier would fail.
                Assert.True(Ui.Wait(() => File.Exists(tty)));
                using (SerialPort sp = new SerialPort(tty, 9600))
                {
                    // a pseudo-terminal has no modem lines: Mono leaves RTS alone with this handshake
                    sp.Handshake = Handshake.RequestToSend;
                    sp.Open();
                    VPlcXinje plc = new VPlcXinje(sp);
                    plc.m_bThrowException = true;
                    plc.WriteMultiWord("D100", new short[] { 11, -12 });
                    Assert.Equal(new short[] { 11, -12 }, plc.ReadMultiWord("D100", 2));
                    plc.WriteCoil("M3", true);
                    Assert.Equal(new[] { false, true }, plc.ReadMultiCoil("M2", 2));
                    Assert.True(plc.IsConnected);
                }
            }
            finally
            {
                // Killing socat in finally keeps it from outliving a failed test.
                socat.Kill();
            }
        }

        [Fact]
        public void MitsubishiWordsAndBits()
        {
            Plc.Serve("mc:127.0.0.1:5007");
            VMELSEC mc = new VMELSEC(new TcpClient("127.0.0.1", 5007));
            // Three bytes are written at 100. Reading four returns them followed by a zero byte.
            Assert.True(mc.WriteMultipleRegisters(100, new byte[] { 0x34, 0x12, 0x78 }));
            Assert.Equal(new byte[] { 0x34, 0x12, 0x78, 0 }, mc.ReadMultipleRegisters(100, 4));
            // SetRJY switches the device area and returns the same client, so calls chain. Area
            // RYJ_W holds nothing at 100.
            Assert.Equal(new byte[] { 0, 0 }, mc.SetRJY(VMELSEC.RYJ_W).ReadMultipleRegisters(100, 2));
            mc.SetRJY(VMELSEC.RYJ_D);
            // Sets bits 16 and 18 to 1. ReadBits(0, 4) returns four bytes, and byte 2 covers bits
            // 16 to 23, giving 1 + 4 = 5.
            mc.WriteBits(new[] { 16, 18 }, 2, 1);
            Assert.Equal(new byte[] { 0, 0, 5, 0 }, mc.ReadBits(0, 4));
            mc.WriteBits(new[] { 16 }, 1, 0);
            // After bit 16 is cleared, the two bytes from bit 16 hold only bit 18. That is bit 2
            // of the first byte, so it reads as 4.
            Assert.Equal(new byte[] { 4, 0 }, mc.ReadBits(16, 2));
            // a device the PLC refuses: its error answer is no data and no success
            mc.SetRJY(0x01);
            Assert.False(mc.WriteMultipleRegisters(100, new byte[] { 1, 0 }));
            Assert.Null(mc.ReadMultipleRegisters(100, 2));
            // Area D at 100 still holds the first two bytes written above, so the first writes
            // landed there.
            Assert.Equal(new byte[] { 0x34, 0x12 }, mc.SetRJY(VMELSEC.RYJ_D).ReadMultipleRegisters(100, 2));
        }
    
        [Fact]
        public void ModbusToolWritesAndReadsOverTcpAndSerial()
        {
            Plc.Serve("tcp:127.0.0.1:5503", "rtu:127.0.0.1:5021");
            string tty = Path.Combine(Path.GetTempPath(), "zalvaro-tool" + Process.GetCurrentProcess().Id);
            Process socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + tty + " tcp:127.0.0.1:5021") { UseShellExecute = false });
            try
            {
                Assert.True(Ui.Wait(() => File.Exists(tty)));
                // The same sequence runs over TCP and over the serial link, each against its own
                // served endpoint.
                ModbusTool[] tools = { new ModbusTool("TCP", null, 0, Parity.None, 8, StopBits.One, "127.0.0.1", 5503), new ModbusTool("SerialPort", tty, 9600, Parity.None, 8, StopBits.One, null, 0) };
                foreach (ModbusTool t in tools)
                {
                    t.WriteSingleCoil(1, 0x0102, true);
                    Assert.True(t.ReadCoilStatus(1, 0x0102));
                    // Nine coils need two bytes, so the ninth value checks that the second byte is
                    // packed and unpacked.
                    t.WriteMultipleCoils(1, 0x0200, new[] { true, false, true, false, false, false, false, false, true });
                    Assert.Equal(new[] { true, false, true, false, false, false, false, false, true }, t.ReadCoilStatuses(1, 0x0200, 9));
                    t.WriteSingleRegister(1, 0x0102, 0x1234);
                    Assert.Equal(0x1234, t.ReadHoldingRegister(1, 0x0102));
                    t.WriteMultipleRegisters(1, 0x0300, new ushort[] { 0x1234, 0xABCD });
                    Assert.Equal(new ushort[] { 0x1234, 0xABCD }, t.ReadHoldingRegisters(1, 0x0300, 2));
                }
                // a standard client finds them at the same addresses
                VPlcXinje plc = Plc.Connect("127.0.0.1", 5503);
                // 0x0102 is 258 and 0x0200 is 512, so the coils written above are M258 and M512.
                Assert.True(plc.ReadCoil("M258"));
                Assert.Equal(new[] { true, false, true }, plc.ReadMultiCoil("M512", 3));
                // 0x0102 and 0x0300 are D258 and D768. 0xABCD reads back as a negative short,
                // hence the unchecked cast.
                Assert.Equal(0x1234, plc.ReadWord("D258"));
                Assert.Equal(new short[] { 0x1234, unchecked((short)0xABCD) }, plc.ReadMultiWord("D768", 2));
            }
            finally
            {
                socat.Kill();
            }
        }
    }
}
