/*
 * Builds and checks Modbus TCP frames for unit 1, each made of a 7-byte MBAP header and a PDU with
 * no CRC. The transaction id is taken from mSeq, which advances only when a reply is checked or
 * parsed. In VModbus each request and its reply therefore share one id, but the reply's id is
 * never compared. Reply checks only test that the low byte of the header length field equals the
 * bytes after byte 6.
 */
using System;


namespace ZALVARO
{
    /// <summary>
    /// Modbus TCP frames. An MBAP header replaces the station byte and the CRC, and mSeq is the
    /// transaction identifier.
    /// </summary>
    class VTcpModbus : IMakePacket
    {
        int mSeq = 1;
        void AddSeq()
        {
            // Wraps from 65535 to 0 so the id always fits in two bytes.
            if (mSeq == UInt16.MaxValue)
            {
                mSeq = 0;
            }
            else
            {
                mSeq++;
            } 
        }
        public byte[] MakeReqReadMultiRegister(int addr, int len)
        {
            // len counts bytes, so it is rounded up to registers. The length field of 6 covers the
            // unit, function, address and count bytes.
            int lv_content = (len+1)/2;
            VBytesBuilder lv_pack = new VBytesBuilder(12);
            byte[] lv_ret = lv_pack.push(mSeq >> 8)   // 事务标识符,高位
                .push(mSeq)        // 事务标识符,低位
                .push(new byte[] { 0,0,0,6})
                .push(new byte[] { 1,3})
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(lv_content >> 8)  // WORD个数，高字节
                .push(lv_content)       // WORD个数，低字节
                .ToBytes();
            return lv_ret;
        }
        public byte[] MakeReqWriteMultiRegister(int addr, byte[] content)
        {
            int lv_content = (content.Length+1)/2;
            VBytesBuilder lv_pack = new VBytesBuilder(9 + lv_content * 2);
            byte[] lv_ret = lv_pack.push(mSeq >> 8)   // 事务标识符,高位
                .push(mSeq)        // 事务标识符,低位
                .push(new byte[] { 0, 0, 0, (byte)(7 + lv_content * 2) })
                .push(new byte[] { 1, 0x10 })
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(lv_content >> 8)  // WORD个数，高字节
                .push(lv_content)       // WORD个数，低字节
                .push(lv_content * 2)
                .push2(content)    //内存
                .ToBytes();
            return lv_ret;
        }
        public byte[] MakeReqReadMultiCoils(int addr, int len)
        {
            VBytesBuilder lv_pack = new VBytesBuilder(12);
            byte[] lv_ret = lv_pack.push(mSeq >> 8)   // 事务标识符,高位
                .push(mSeq)        // 事务标识符,低位
                .push(new byte[] { 0, 0, 0, 6 })
                .push(new byte[] { 1, 1 })        // 站地址, PLC 从站 ID = 1
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(len >> 8)    // 线圈个数:高位
                .push(len)         // 线圈个数:低位
                .ToBytes();
            return lv_ret;
        }
        public byte[] MakeReqReadMultiCoilsReadOnly(int addr, int len)
        {
            VBytesBuilder lv_pack = new VBytesBuilder(12);
            byte[] lv_ret = lv_pack.push(mSeq >> 8)   // 事务标识符,高位
                .push(mSeq)        // 事务标识符,低位
                .push(new byte[] { 0, 0, 0, 6 })
                .push(new byte[] { 1, 2 })        // 站地址, PLC 从站 ID = 1
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(len >> 8)    // 线圈个数:高位
                .push(len)         // 线圈个数:低位
                .ToBytes();
            return lv_ret;
        }
        public byte[] MakeReqWriteCoil(int addr, bool value)
        {
            VBytesBuilder lv_pack = new VBytesBuilder(12);
            byte[] lv_ret = lv_pack.push(mSeq >> 8)   // 事务标识符,高位
                .push(mSeq)        // 事务标识符,低位
                .push(new byte[] { 0, 0, 0, 6 })
                .push(new byte[] { 1, 5 })        // 站地址, PLC 从站 ID = 1
                .push(addr >> 8)   // 地址高位
                .push(addr)        // 地址底位
                .push(value ? 0xff : 0)
                .push(0)
                .ToBytes();
            return lv_ret;
        }

        public bool CheckPacket(byte[] buf, int offset, int count)
        {
            // Advances the id even when the reply is rejected, so the next request gets a new id.
            AddSeq();
            if (count <= 6)
            {
                return false;
            }
            // For example, a 12-byte write reply must carry 6 in byte 5.
            return buf[5 + offset] == count - 6;
        }
        public byte[] GetReadResult(byte[] buf, int offset, int count)
        {
            AddSeq();
            if (count <= 6)
            {
                return null;
            }
            if (buf[5 + offset] != count - 6)
            {
                return null;
            }
            // Byte 8 is the data byte count that follows the header and function code. For
            // example, a 2-register reply is 13 bytes, with 7 in byte 5 and 4 in byte 8.
            byte[] lv_ret = new byte[buf[offset+8]];
            Array.Copy(buf, offset + 9, lv_ret, 0, lv_ret.Length);
            return lv_ret;
        }
    }
}
