/*
 * Builds and parses Modbus RTU frames for station 1. VBytesBuilder collects bytes fluently into a
 * list. Each request builder pushes the header fields and two zero placeholders, computes the CRC
 * over everything before them and writes it into the last two bytes, low byte first. On the reply
 * side, CheckPacket only verifies the trailing CRC, while GetReadResult scans the buffer for the
 * first read reply whose CRC matches and returns its data bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVARO
{
    class VBytesBuilder
    {
        public VBytesBuilder()
        {
            mBytes = new List<byte>();
        }
        public VBytesBuilder(int capacity)
        {
            mBytes = new List<byte>(capacity);
        }
        public byte[] ToBytes()
        {
            return mBytes.ToArray();
        }
        public VBytesBuilder push(byte b)
        {
            mBytes.Add(b);
            return this;
        }
        /// <summary>
        /// Keeps only the low 8 bits, which is why callers push addr&gt;&gt;8 and then addr to send
        /// the high and low bytes.
        /// </summary>
        public VBytesBuilder push(int v)
        {
            mBytes.Add((byte)v);
            return this;
        }
        public VBytesBuilder push(params byte[] arr)
        {
            mBytes.AddRange(arr);
            return this;
        }
        /// <summary>
        /// An odd length gets a zero byte added so the data fills whole 16-bit registers; for
        /// example, 3 bytes become 4.
        /// </summary>
        public VBytesBuilder push2(byte[] arr)
        {
             mBytes.AddRange(arr);
             if ((arr.Length & 1) > 0) // Length is odd
             {
                 mBytes.Add(0);
             }
             return this;
        }
        List<byte> mBytes;
    }
    class VSpModbus : IMakePacket
    {
        /// <summary>
        /// Runs one byte through the CRC-16 used by Modbus RTU: the reflected polynomial 0xA001,
        /// one shift per bit, least significant bit first.
        /// </summary>
        static UInt32 mb_crcByte(UInt32 crc, byte by)
        {
            crc ^= by;
            for (byte i = 0; i < 8; i++)
            {
                UInt32 b = ((crc & 1) == 1) ? (UInt32)1 : 0;
                crc >>= 1;
                crc &= 0x7fff;
                if (b == 1)
                {
                    crc ^= 0xa001;
                    crc &= 0xffff;
                }
            }
            return crc;
        }
        /// <summary>
        /// Starts from 0xFFFF and returns the CRC low byte first, which is the order the frames
        /// carry.
        /// </summary>
        internal static byte[] CalcCRC(byte[] arr, int offset, int count)
        {
            UInt32 crc = 0xffff;
            for (int i = 0; i < count; i++)
            {
                crc = mb_crcByte(crc, arr[offset + i]);
            }
            return new byte[] { (byte)crc, (byte)(crc >> 8) };
        }


        public byte[] MakeReqReadMultiRegister(int addr, int len)
        {
            // len counts bytes, so it is rounded up to registers; for example, len 5 asks for 3
            // registers.
            int count = (len + 1) / 2;
            VBytesBuilder lv_pack = new VBytesBuilder(8);
            byte[] lv_ret = lv_pack.push(1)           // 站地址, PLC 从站 ID = 1
                .push(0x03)        // 读多个寄存器
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(count >> 8)  // WORD个数，高字节
                .push(count)       // WORD个数，低字节
                .push(0)           // CRC 低字节
                .push(0)           // CRC 高字节
                .ToBytes();

            byte[] lv_crc = CalcCRC(lv_ret, 0, lv_ret.Length - 2);  //先计算出CRC
            lv_ret[lv_ret.Length - 2] = lv_crc[0];
            lv_ret[lv_ret.Length - 1] = lv_crc[1];

            return lv_ret;
        }

        public byte[] MakeReqWriteMultiRegister(int addr, byte[] content)
        {
            int count = (content.Length + 1) / 2;

            // The capacity covers 7 header bytes, the padded data and 2 CRC bytes.
            VBytesBuilder lv_pack = new VBytesBuilder(9 + count * 2);
            byte[] lv_ret = lv_pack.push(1)           // 站地址, PLC 从站 ID = 1
                .push(0x10)        // 写多个寄存器
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(count >> 8)  // WORD个数，高字节
                .push(count)       // WORD个数，低字节
                .push(count * 2)
                .push2(content)    //内存
                .push(0)           // CRC 低字节
                .push(0)           // CRC 高字节
                .ToBytes();
            byte[] lv_crc = CalcCRC(lv_ret, 0, lv_ret.Length - 2);  //先计算出CRC
            lv_ret[lv_ret.Length - 2] = lv_crc[0];
            lv_ret[lv_ret.Length - 1] = lv_crc[1];
            return lv_ret;
        }
        public byte[] MakeReqReadMultiCoils(int addr, int len)
        {
            VBytesBuilder lv_pack = new VBytesBuilder(12);
            // Function 1 reads coils; the request has the same layout as the register read.
            byte[] lv_ret = lv_pack.push(new byte[] { 1, 1 })        // 站地址, PLC 从站 ID = 1
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(len >> 8)    // 线圈个数:高位
                .push(len)         // 线圈个数:低位
                .push(0)           // CRC 低字节
                .push(0)           // CRC 高字节
                .ToBytes();
            byte[] lv_crc = CalcCRC(lv_ret, 0, lv_ret.Length - 2);  //先计算出CRC
            lv_ret[lv_ret.Length - 2] = lv_crc[0];
            lv_ret[lv_ret.Length - 1] = lv_crc[1];
            return lv_ret;
        }

        public byte[] MakeReqReadMultiCoilsReadOnly(int addr, int len)
        {
            VBytesBuilder lv_pack = new VBytesBuilder(12);
            // Function 2 reads discrete inputs.
            byte[] lv_ret = lv_pack.push(new byte[] { 1, 2 })        // 站地址, PLC 从站 ID = 1
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(len >> 8)    // 线圈个数:高位
                .push(len)         // 线圈个数:低位
                .push(0)           // CRC 低字节
                .push(0)           // CRC 高字节
                .ToBytes();
            byte[] lv_crc = CalcCRC(lv_ret, 0, lv_ret.Length - 2);  //先计算出CRC
            lv_ret[lv_ret.Length - 2] = lv_crc[0];
            lv_ret[lv_ret.Length - 1] = lv_crc[1];
            return lv_ret;
        }

        public byte[] MakeReqWriteCoil(int addr, bool value)
        {
            VBytesBuilder lv_pack = new VBytesBuilder(8);
            byte[] lv_ret = lv_pack.push(new byte[]{1, 5})        // 站地址, PLC 从站 ID = 1
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(value ? 0xff : 0)
                .push(0)
                .push(0)           // CRC 低字节
                .push(0)           // CRC 高字节
                .ToBytes();
            byte[] lv_crc = CalcCRC(lv_ret, 0, lv_ret.Length - 2);  //先计算出CRC
            lv_ret[lv_ret.Length - 2] = lv_crc[0];
            lv_ret[lv_ret.Length - 1] = lv_crc[1];
            return lv_ret;
        }

        /// <summary>
        /// Only the CRC of the whole reply is compared; the function code and length are not
        /// checked.
        /// </summary>
        public bool CheckPacket(byte[] buf, int offset, int count)
        {
            if (count < 3)
            {
                return false;
            }
            byte[] lv_crc = CalcCRC(buf, offset, count - 2);
            return lv_crc[0] == buf[offset + count - 2] && lv_crc[1] == buf[offset + count - 1];
        }

        public byte[] GetReadResult(byte[] buf, int offset, int count)
        {
            int lv_idx = offset;
            int lv_end = offset + count;
            // The start index moves one byte at a time, so leading stray bytes are skipped. Only
            // function bytes 1 and 3 are recognized.
            while (lv_idx + 3 < lv_end) // ignore 01/03 and CRC location
            {
                if ((buf[lv_idx + 1] == 3 || buf[lv_idx + 1] == 1) && lv_idx + buf[lv_idx + 2] + 5 <= lv_end)
                {
                    // The third byte of a read reply is the data byte count, so the CRC follows at
                    // offset count+3; a frame that would run past the bytes read is skipped.
                    int crc_loc = buf[lv_idx + 2];
                    byte[] lv_crc = CalcCRC(buf, lv_idx, 3 + buf[lv_idx + 2]);
                    // For example, 01 03 04 a b c d crcL crcH with count 9 matches at index 0 and
                    // yields the 4 data bytes.
                    if (lv_crc[0] == buf[lv_idx + crc_loc + 3] && lv_crc[1] == buf[lv_idx + crc_loc + 4])
                    {
                        break;
                    }
                }
                lv_idx++;
            }
            // This is reached without a match when no valid frame was found, and the result is
            // then null.
            if (lv_idx + 3 >= lv_end)
            {
                return null;
            }
            byte[] lv_ret = new byte[buf[lv_idx + 2]];
            Array.Copy(buf, lv_idx + 3, lv_ret, 0, lv_ret.Length);
            return lv_ret;
        }
    }
}
