/*
 * Runs Modbus requests over either TCP or a serial port by pairing a byte transport (IDataIO) with
 * a frame builder (IMakePacket) that matches it. Each request method builds a frame, writes it and
 * reads one reply into a 1024-byte buffer under a lock on this object. It raises Delink when
 * nothing came back while linked and Link when bytes came back while unlinked, then lets the frame
 * builder check or extract the reply. The object's own handlers keep LinkStatus in step with those
 * events, and for TCP a Delink starts a reconnect unless Close has run. The static helpers convert
 * values to and from the byte order used here: 16-bit values big-endian, and 32-bit and float
 * values with the low word first and each word big-endian.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows;


namespace ZALVARO
{
    public class VModbus : IModbus
    {
        /// <summary>
        /// 断开事件
        /// </summary>
        public event EventHandler Delink;
        /// <summary>
        /// 连接事件
        /// </summary>
        public event EventHandler Link;
        /// <summary>
        /// 通信状况 true 连接 false 断开
        /// </summary>
        public bool LinkStatus
        {
            get { return mLinkStatus; }
        }
        /// <summary>
        /// An already-open TcpClient is assumed to be linked. The object's own handlers are
        /// subscribed here, so the later Delink and Link invocations never find a null event.
        /// </summary>
        public VModbus(TcpClient conn)
        {
            mIO = new VTcpRead(conn);
            mMP = new VTcpModbus();
            Delink += VModbus_Delink;
            Link += VModbus_Link;
            mLinkStatus = true;
        }

        /// <summary>
        /// Starts unlinked, because VTcpRead only begins an asynchronous connect. The first reply
        /// that has bytes raises Link.
        /// </summary>
        public VModbus(string ip, int port)
        {
            mIO = new VTcpRead(ip, port);
            mMP = new VTcpModbus();
            Delink += VModbus_Delink;
            Link += VModbus_Link;
            mLinkStatus = false;
        }
        void VModbus_Link(object sender, EventArgs e)
        {
            mLinkStatus = true;
        }

        /// <summary>
        /// For TCP, losing the link starts a reconnect at once, unless Close ended it. For serial,
        /// only the status changes.
        /// </summary>
        void VModbus_Delink(object sender, EventArgs e)
        {
            mLinkStatus = false;
            VTcpRead lv_tr = mIO as VTcpRead;
            if (lv_tr != null && !mClosed)
            {
                lv_tr.Reconnect();
            }
        }

        /// <summary>
        /// mLinkStatus keeps its default of false, so the first reply from the port raises Link.
        /// </summary>
        public VModbus(SerialPort sp)
        {
            mIO = new VSpRead(sp);
            mMP = new VSpModbus();
            Delink += VModbus_Delink;
            Link += VModbus_Link;
        }
        public void Close()
        {
            VSpRead lv_sr = mIO as VSpRead;
            if (lv_sr != null)
            {
                lv_sr.mSP.Close();
                if (mLinkStatus)
                {
                    Delink(this, EventArgs.Empty);
                }
            }

            VTcpRead lv_tr = mIO as VTcpRead;
            if (lv_tr != null)
            {
                // Set before closing the client, so the Delink raised just below does not start a
                // reconnect.
                mClosed = true;
                lv_tr.mClient.Close();
                if (mLinkStatus)
                {
                    Delink(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// len is a byte count that the frame builders round up to whole registers. The result is
        /// the data bytes from GetReadResult, or null when no valid reply was found.
        /// </summary>
        public byte[] ReadMultipleRegisters(int addr, int len)
        {
            byte[] lv_req = null;
            byte[] lv_buf;
            int lv_count;
            byte[] data=null;
            // The lock keeps each request and its reply together when several threads share one
            // connection.
            lock (this)
            {
                lv_req = mMP.MakeReqReadMultiRegister(addr, len);
                mIO.Write(lv_req, 0, lv_req.Length);
                lv_buf = new byte[1024];
                lv_count = mIO.Read(lv_buf, 0, lv_buf.Length);
                // A read of zero bytes covers both a timeout and a transport that is not
                // connected; both count as lost.
                if (lv_count == 0 && mLinkStatus)
                {
                    Delink(this, EventArgs.Empty);
                }
                if (lv_count>0 && !mLinkStatus)
                {
                    Link(this, EventArgs.Empty);
                }


                 data = mMP.GetReadResult(lv_buf, 0, lv_count);
            }

            return data;
        }


        public List<short> ReadMultipleInt16(int addr, int len)
        {
            // Asks for len*2 bytes, which is len registers. The list is returned only when exactly
            // that many bytes come back; otherwise an empty list is returned. For example, len 3
            // needs a 6-byte reply that yields 3 values.
            byte[] lv_data = ReadMultipleRegisters(addr, len * 2);
            if (lv_data != null && lv_data.Length == len * 2)
            {
               
                List<short> lv_ret = new List<short>(len);
                for (int i = 0; i < len; i++)
                {
                    lv_ret.Add(MakeInt16(lv_data, i * 2));
                 
                    
                }
                return lv_ret;
            }
            return new List<short>(); // empty
        }
      
        
        /// <summary>
        /// content is raw bytes; an odd length is padded with a zero byte to fill the last
        /// register. The result is only the frame builder's CheckPacket verdict on the reply.
        /// </summary>
        public bool WriteMultipleRegisters(int addr, byte[] content)
        {
            byte[] lv_req;
            byte[] lv_buf;
            int lv_count;
            lock (this)
            {
                lv_req = mMP.MakeReqWriteMultiRegister(addr, content);
                mIO.Write(lv_req, 0, lv_req.Length);
                lv_buf = new byte[1024];
                lv_count = mIO.Read(lv_buf, 0, lv_buf.Length);
                if (lv_count == 0 && mLinkStatus)
                {
                    Delink(this, new EventArgs());
                }
                if (lv_count > 0&&!mLinkStatus)
                {
                    Link(this, new EventArgs());
                }
                if (!mMP.CheckPacket(lv_buf, 0, lv_count))
                {
                    return false;
                }
            }
            return true;
        }


        public Byte[] ReadMultipleCoils(int addr, int len)
        {
            byte[] lv_req;
            byte[] lv_buf;
            int lv_count;
            byte[] lv_data=new byte[0];
            // Addresses of 100000 and up name bits inside registers: 16 bits per register. The
            // registers that hold the bits are read and the bits from the offset on are packed as
            // a coil reply. For example, 100035 with len 10 reads registers 2 and 3 and returns
            // bits 3..12 of that stream in 2 bytes.
            if (addr >= 100000) // 寄存器转线圈
            {
                addr -= 100000;
                int off = addr % 16;
                // The register count is rounded up from the bit span; for example, offset 3 with
                // len 10 spans 13 bits and reads one register (2 bytes). Bit n of the stream is
                // bit n%8 of returned byte n/8, in the order the bytes arrived.
                byte[] regs = ReadMultipleRegisters(addr / 16, (off + len + 15) / 16 * 2);
                if (regs == null)
                {
                    // A failed register read gives null here, while the direct coil path below
                    // hands back whatever GetReadResult returns.
                    return null;
                }
                byte[] bits = new byte[(len + 7) / 8];
                for (int i = 0; i < len; i++)
                {
                    if ((regs[(off + i) / 8] & (1 << ((off + i) % 8))) != 0)
                    {
                        bits[i / 8] |= (byte)(1 << (i % 8));
                    }
                }
                return bits;
            }

            lock (this)
            {
                lv_req = mMP.MakeReqReadMultiCoils(addr, len);
                mIO.Write(lv_req, 0, lv_req.Length);
                lv_buf = new byte[1024];
                lv_count = mIO.Read(lv_buf, 0, lv_buf.Length);
                if (lv_count == 0 && mLinkStatus)
                {
                    Delink(this, new EventArgs());
                }
                if (lv_count > 0 && !mLinkStatus)
                {
                    Link(this, new EventArgs());
                }
               lv_data = mMP.GetReadResult(lv_buf, 0, lv_count);
            }
            return  lv_data;
        }

        /// <summary>
        /// Sends the read request for discrete inputs (function 2) with no mapping from register
        /// addresses to bits.
        /// </summary>
        public Byte[] ReadMultipleCoilsReadOnly(int addr, int len)
        {
            byte[] lv_req;
            byte[] lv_buf;
            int lv_count;
            byte[] lv_data = new byte[0];
         
            lock (this)
            {
                lv_req = mMP.MakeReqReadMultiCoilsReadOnly(addr, len);
                mIO.Write(lv_req, 0, lv_req.Length);
                lv_buf = new byte[1024];
                lv_count = mIO.Read(lv_buf, 0, lv_buf.Length);
                if (lv_count == 0 && mLinkStatus)
                {
                    Delink(this, new EventArgs());
                }
                if (lv_count > 0 && !mLinkStatus)
                {
                    Link(this, new EventArgs());
                }
               lv_data = mMP.GetReadResult(lv_buf, 0, lv_count);
            }
            return lv_data;
        }

        /// <summary>
        /// The frame carries 0xFF00 for true and 0x0000 for false.
        /// </summary>
        public bool WriteSingleCoil(int addr, bool val)
        {
            byte[] lv_req;
            byte[] lv_buf;
            int lv_count;
            lock (this)
            {
                lv_req = mMP.MakeReqWriteCoil(addr, val);
                mIO.Write(lv_req, 0, lv_req.Length);
                lv_buf = new byte[1024];
                lv_count = mIO.Read(lv_buf, 0, lv_buf.Length);
                if (lv_count == 0 && mLinkStatus)
                {
                    Delink(this, new EventArgs());
                }
                if (lv_count > 0 && !mLinkStatus)
                {
                    Link(this, new EventArgs());
                }
                if (!mMP.CheckPacket(lv_buf, 0, lv_count))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each element yields its low 16 bits with the high byte first; higher bits are dropped.
        /// For example, 0x1234 gives 12 34.
        /// </summary>
        public static byte[] FromInt16(int[] arr)
        {
            byte[] lv_buf = new byte[arr.Length * 2];
            for (int i = 0; i < arr.Length; i++)
            {
                lv_buf[i * 2] = (byte)((arr[i]>>8));
                lv_buf[i * 2 + 1] = (byte)arr[i];
            }
            return lv_buf;
        }
        public static byte[] FromInt16(UInt16 val)
        {
            return new byte[] {(byte)(val >> 8), (byte)val};
        }

        /// <summary>
        /// Low word first, each word big-endian; for example, 0x12345678 gives 56 78 12 34.
        /// MakeUInt32 reverses this.
        /// </summary>
        public static byte[] FromInt32(int[] arr)
        {
            byte[] lv_buf = new byte[arr.Length * 4];
            for (int i = 0; i < arr.Length; i++)
            {
                lv_buf[i * 4] = (byte)(arr[i] >> 8);
                lv_buf[i * 4 + 1] = (byte)arr[i];
                lv_buf[i * 4 + 2] = (byte)(arr[i] >> 24);
                lv_buf[i * 4 + 3] = (byte)(arr[i] >> 16);
            }
            return lv_buf;
        }
        public static byte[] FromInt32(UInt32 val)
        {
            return new byte[] { (byte)(val >> 8), (byte)val, (byte)(val >> 24), (byte)(val >> 16)};
        }
        public static byte[] FromFloat(float val)
        {
            // On a little-endian machine, 1.0f is 00 00 80 3F here and is sent as 00 00 3F 80.
            byte[] lv_buf = BitConverter.GetBytes(val);
            return new byte[] { lv_buf[1], lv_buf[0], lv_buf[3], lv_buf[2] };
        }
        public static byte[] FromFloat(float[] arr)
        {
            byte[] lv_buf = new byte[arr.Length * 4];
            for (int i = 0; i < arr.Length; i++)
            {
                // The same order as FromFloat(float): low word first, each word big-endian.
                byte[] lv_temp = BitConverter.GetBytes(arr[i]);
                lv_buf[i*4] = lv_temp[1];
                lv_buf[i * 4 + 1] = lv_temp[0];
                lv_buf[i * 4 + 2] = lv_temp[3];
                lv_buf[i * 4 + 3] = lv_temp[2];
            }
            return lv_buf;
        }
        /// <summary>
        /// Gives an unsigned value from 0 to 65535 built from a big-endian pair.
        /// </summary>
        public static int MakeWord(byte[] data)
        {
            int lv_ret = data[0];
            lv_ret <<= 8;
            lv_ret |= data[1] ;
            return lv_ret;          
        }

        public static Int16 MakeInt16(byte[] data)
        {
            return MakeInt16(data, 0);
        }
        /// <summary>
        /// Sign comes from the high byte; for example, FF FE gives -2.
        /// </summary>
        public static Int16 MakeInt16(byte[] data, int offset)
        {
            Int16 lv_ret = data[offset];
            lv_ret <<= 8;
            lv_ret |= data[offset+1];
            return lv_ret;
        }
        
        public static float MakeFloat(byte[] data)
        {
            // Undoes FromFloat by swapping the bytes back within each word.
            return BitConverter.ToSingle(new byte[] { data[1], data[0], data[3], data[2] }, 0);
        }
        public static float MakeFloat(byte[] data, int offset)
        {
            return BitConverter.ToSingle(new byte[] { data[offset + 1], data[offset+0], data[offset+3], data[offset+2] }, 0);
        }
        public static UInt32 MakeUInt32(byte[] data)
        {
            return MakeUInt32(data, 0);
        }
        /// <summary>
        /// The word at offset+2 is the high word; for example, 56 78 12 34 gives 0x12345678.
        /// </summary>
        public static UInt32 MakeUInt32(byte[] data, int offset)
        {
            UInt32 lv_ret = data[offset + 2];
            lv_ret <<= 8;
            lv_ret |= data[offset + 3];
            lv_ret <<= 8;
            lv_ret |= data[offset];
            lv_ret <<= 8;
            lv_ret |= data[offset + 1];
            return lv_ret;
        }
     

        /// <summary>
        /// Takes only the odd-index byte of each pair, which is the low byte of each big-endian
        /// word, stops at the first zero and decodes as UTF-8. For example, 00 41 00 42 00 00 gives
        /// "AB".
        /// </summary>
        public static string GetWordString(byte[] arr)
        {
            VBytesBuilder lv_ret = new VBytesBuilder((arr.Length + 1) / 2);
            for (int i = 1; i < arr.Length; i += 2)
            {
                if (arr[i] == 0)
                {
                    break;
                }
                lv_ret.push(arr[i]);
            }
            return Encoding.UTF8.GetString(lv_ret.ToBytes());
        }
        /// <summary>
        /// Each 16-bit value becomes one UTF-16 char, up to the first zero.
        /// </summary>
        public static string GetWordString(Int16[] arr)
        {
            StringBuilder lv_ret = new StringBuilder();
            foreach (Int16 n in arr)
            {
                if (n == 0)
                {
                    break;
                }
                lv_ret.Append((char)n);
            }
            return lv_ret.ToString();
        }
        bool mLinkStatus;
        /// <summary>
        /// Set only by Close on the TCP path; it stops the Delink handler from reconnecting.
        /// </summary>
        bool mClosed;
        /// <summary>
        /// The constructors fill mIO and mMP together, so a TCP transport always gets TCP frames
        /// and a serial transport gets RTU frames.
        /// </summary>
        IDataIO mIO;
        IMakePacket mMP;
    }
}
