/*
 * Byte transport over a serial port. Write discards pending output, sends the frame, then sleeps
 * 200 ms so the reply has time to arrive. Read returns only what is already buffered, and 0 when
 * nothing is waiting, which VModbus treats as a lost link.
 */
using System.Net.Sockets;
using System.IO.Ports;
using System.Threading;
namespace ZALVARO
{
    class VSpRead : IDataIO
    {
        public VSpRead(SerialPort sp)
        {
            mSP = sp;       
        }
        public int Read(byte[] buf, int offset, int count)
        {
            if (mSP.BytesToRead > 0)
            {
                // One Read can return part of a frame if the device is still sending.
                return mSP.Read(buf, offset, count);
            }
            return 0;
        }
        public void Write(byte[] buf, int offset, int count)
        {
            mSP.DiscardOutBuffer();
            mSP.Write(buf, offset, count);
            Thread.Sleep(200);
        }
        public SerialPort mSP;
    }
}
