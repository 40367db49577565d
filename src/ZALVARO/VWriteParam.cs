/*
 * Groups a socket, an address, a count, a coil flag, a register array and a coil array, with no
 * behavior of its own.
 */
using System;
using System.Net.Sockets;

namespace ZALVARO
{
    public class VWriteParam
    {
        public Socket m_socket;
        public int m_address;
        public int m_count;
        public bool m_bCoil;
        public Int16[] m_register;
        public byte[] m_coil;
    }
}
