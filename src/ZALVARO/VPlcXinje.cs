/*
 * Turns PLC address strings into Modbus reads and writes of coils, 16-bit words, 32-bit integers
 * and floats over one VModbus link, built over TCP or a serial port. Each public method parses the
 * address with parseAddr, makes one VModbus request, then decodes or encodes the bytes with
 * VModbus's static helpers. All of them share m_mb, and failures are handled the same way, through
 * m_bThrowException. Close drops the link, and SetIP replaces it with a new TCP one, so any call
 * between Close and SetIP has no VModbus to use.
 */
using System;
using System.Linq;
using System.IO.Ports;

namespace ZALVARO
{
    public class VPlcXinje
    {

        /// <summary>
        /// The one VModbus that every call goes through. Its lock keeps each request paired with
        /// its reply even when callers share this instance.
        /// </summary>
        VModbus m_mb;
        /// <summary>
        /// Set only by the TCP constructor and SetIP, so Host is null for an instance built from a
        /// SerialPort until SetIP is called.
        /// </summary>
        string m_ip;
        int m_port;
        /// <summary>
        /// When this is false, failed reads return zeros or all-false arrays and failed writes
        /// return silently, so callers cannot tell a failure from a real zero.
        /// </summary>
        public bool m_bThrowException;
        /// <summary>
        /// The new VModbus starts with its link down, so IsConnected is false until the first
        /// request returns any bytes.
        /// </summary>
        public VPlcXinje(string ip, int port)
        {
            m_ip = ip;
            m_port = port;
            m_mb = new VModbus(ip, port);
        }

        /// <summary>
        /// m_ip stays null and m_port stays 0 here.
        /// </summary>
        public VPlcXinje(SerialPort sp)
        {
            m_mb = new VModbus(sp);
        }
        public void Close()
        {
            if (m_mb != null)
            {
                m_mb.Close();
            }
            // After Close, m_mb is null and every read or write throws until SetIP creates a new
            // VModbus.
            m_mb = null;
        }
        public string Host
        {
            get { return m_ip; }
        }
        public VModbus MB
        {
            get { return m_mb; }
        }
        /// <summary>
        /// This reflects the outcome of the most recent request, not a live check. It is false
        /// after Close because m_mb is null.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (m_mb != null && m_mb.LinkStatus)
                {
                    return true;
                }
                return false;
            }
        }
        public void SetIP(string ip)
        {
            m_ip = ip;
            // Closing first lets the old TCP link set its closed flag, so its Delink handler
            // raises the event without starting a reconnect.
            if (m_mb != null)
            {
                m_mb.Close();
            }
            // m_port keeps the value from the constructor. An instance built from a SerialPort has
            // m_port 0 here.
            m_mb = new VModbus(ip, m_port);
        }

        /// <summary>
        /// The coil flag is discarded, so the caller picks the coil or register access through the
        /// method it calls.
        /// </summary>
        int parseAddr(string addr)
        {
            int lv_addr;
            bool lv_coil;
            if (!VHmiApi.ParsePlcAddress(addr, out lv_addr, out lv_coil))
            {
                // A bad address always throws, whatever m_bThrowException says.
                throw new Exception("不能解析的MODBUS地址!");
            }
            return lv_addr;
        }

        public bool ReadCoil(string addr)
        {
            int lv_addr = parseAddr(addr);
            // Addresses of 100000 and up are served by VModbus from bits inside registers. A count
            // of 1 still returns a whole byte.
            Byte[] lv_data = m_mb.ReadMultipleCoils(lv_addr, 1);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读单个线圈出错!");
                }
                // With the fallback byte 0, the coil reads as false.
                lv_data = new Byte[] {0};
            }
            // The reply's first byte holds up to 8 coils; the asked coil is its lowest bit.
            return (lv_data[0] & 1) != 0;
        }
        public bool[] ReadMultiCoil(string addr, int count)
        {
            int lv_addr = parseAddr(addr);
            Byte[] lv_data = m_mb.ReadMultipleCoils(lv_addr, count);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读多个线圈出错!");
                }
                // On failure the array still has count entries, all false, the same shape as a
                // success.
                return new bool[count];
            }
            bool[] lv_ret = new bool[count];
            for (int i = 0; i < count; i++)
            {
                // Coil i is bit i%8 of byte i/8, least significant bit first, as Modbus packs coil
                // replies.
                lv_ret[i] = (lv_data[i / 8] & (1 << (i % 8))) > 0;
            }
            return lv_ret;
        }
        public Int16 ReadWord(string addr)
        {
            int lv_addr = parseAddr(addr);
            // The length is in bytes, so 2 reads one register and 4 reads two.
            byte[] lv_data = m_mb.ReadMultipleRegisters(lv_addr, 2);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读单个WORD出错!");
                }
                return 0;
            }
            // The first byte is the high byte, so FF FE gives -2.
            return VModbus.MakeInt16(lv_data);
        }
        public int ReadDWord(string addr)
        {
            int lv_addr = parseAddr(addr);
            // Four bytes are two registers. MakeUInt32 treats the register at lv_addr as the low
            // word, so 56 78 12 34 gives 0x12345678.
            byte[] lv_data = m_mb.ReadMultipleRegisters(lv_addr, 4);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读单个DWORD出错!");
                }
                return 0;
            }
            // The cast keeps the bit pattern, so values at 0x80000000 and above come back
            // negative.
            return (int)VModbus.MakeUInt32(lv_data);
        }
        public float ReadFloat(string addr)
        {
            int lv_addr = parseAddr(addr);
            byte[] lv_data = m_mb.ReadMultipleRegisters(lv_addr, 4);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读单个FLOAT出错!");
                }
                return 0;
            }
            // Decoded with the same word order as the DWORD read: the register at lv_addr holds
            // the low half of the float.
            return VModbus.MakeFloat(lv_data);
        }
        public Int16[] ReadMultiWord(string addr, int count)
        {
            int lv_addr = parseAddr(addr);
            // count words need 2*count bytes, so count 3 reads 3 registers starting at lv_addr.
            byte[] lv_data = m_mb.ReadMultipleRegisters(lv_addr, 2 * count);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读多个WORD出错!");
                }
                // On failure the array still has count entries, all zero.
                return new Int16[count];
            }
            Int16[] lv_ret = new Int16[count];
            for (int i = 0; i < count; i++)
            {
                lv_ret[i] = VModbus.MakeInt16(lv_data, i * 2);
            }
            return lv_ret;
        }

        public int[] ReadMultiDWord(string addr, int count)
        {
            int lv_addr = parseAddr(addr);
            // Each DWORD takes 4 bytes, so count 3 reads 6 registers, and value i starts at byte
            // i*4.
            byte[] lv_data = m_mb.ReadMultipleRegisters(lv_addr, 4 * count);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读多个DWORD出错!");
                }
                return new int[count];
            }
            int[] lv_ret = new int[count];
            for (int i = 0; i < count; i++)
            {
                lv_ret[i] = (int)VModbus.MakeUInt32(lv_data, i * 4);
            }
            return lv_ret;
        }

        public float[] ReadMultiFloat(string addr, int count)
        {
            int lv_addr = parseAddr(addr);
            // Each float takes two registers, decoded at byte i*4 in the same word order as
            // ReadFloat.
            byte[] lv_data = m_mb.ReadMultipleRegisters(lv_addr, 4 * count);
            if (lv_data == null)
            {
                if (m_bThrowException)
                {
                    throw new Exception("读多个DWORD出错!");
                }
                return new float[count];
            }
            float[] lv_ret = new float[count];
            for (int i = 0; i < count; i++)
            {
                lv_ret[i] = VModbus.MakeFloat(lv_data, i * 4);
            }
            return lv_ret;
        }

        public void WriteCoil(string addr, bool val)
        {
            int lv_addr = parseAddr(addr);
            // WriteSingleCoil reports success when the reply passes the transport's packet check.
            if (!m_mb.WriteSingleCoil(lv_addr, val))
            {
                if (m_bThrowException)
                {
                    throw new Exception("MODBUS 写单个线圈出错!");
                }
            }
        }
        public void WriteWord(string addr, Int16 val)
        {
            int lv_addr = parseAddr(addr);
            // The cast to UInt16 keeps the bit pattern, so -1 is sent as FF FF.
            if (!m_mb.WriteMultipleRegisters(lv_addr, VModbus.FromInt16((UInt16)val)))
            {
                if (m_bThrowException)
                {
                    throw new Exception("MODBUS 写单个WORD出错!");
                }
            }
        }
        public void WriteDWord(string addr, int val)
        {
            int lv_addr = parseAddr(addr);
            // The cast keeps the bit pattern, so -1 is sent as FF FF FF FF. The four bytes fill
            // the register at lv_addr with the low word and the next register with the high word.
            if (!m_mb.WriteMultipleRegisters(lv_addr, VModbus.FromInt32((UInt32)val)))
            {
                if (m_bThrowException)
                {
                    throw new Exception("MODBUS 写单个DWORD出错!");
                }
            }
        }
        public void WriteFloat(string addr, float val)
        {
            int lv_addr = parseAddr(addr);
            // The float becomes 4 bytes in two registers, low word at lv_addr, matching what
            // ReadFloat decodes.
            if (!m_mb.WriteMultipleRegisters(lv_addr, VModbus.FromFloat(val)))
            {
                if (m_bThrowException)
                {
                    throw new Exception("MODBUS 写单个FLOAT出错!");
                }
            }
        }
        public void WriteMultiWord(string addr, Int16[] val)
        {
            int lv_addr = parseAddr(addr);
            // Each value is widened to int only because FromInt16 takes int[]. The low 16 bits are
            // sent.
            if (!m_mb.WriteMultipleRegisters(lv_addr, VModbus.FromInt16(val.Select(i => (int)i).ToArray())))
            {
                if (m_bThrowException)
                {
                    throw new Exception("MODBUS 写多个WORD出错!");
                }
            }
        }
        
        public void WriteMultiDWord(string addr, int[] val)
        {
            int lv_addr = parseAddr(addr);
            // val.Length values become val.Length*4 bytes, so 3 values write 6 registers starting
            // at lv_addr.
            if (!m_mb.WriteMultipleRegisters(lv_addr, VModbus.FromInt32(val)))
            {
                if (m_bThrowException)
                {
                    throw new Exception("MODBUS 写多个DWORD出错!");
                }
            }
        }


        public void WriteMultiFloat(string addr, float[] val)
        {
            int lv_addr = parseAddr(addr);
            // Each float fills two consecutive registers, low word first, so the data read back
            // with ReadMultiFloat decodes to the same values.
            if (!m_mb.WriteMultipleRegisters(lv_addr, VModbus.FromFloat(val)))
            {
                if (m_bThrowException)
                {
                    throw new Exception("MODBUS 写多个FLOAT出错!");
                }
            }
        }
    }
}
