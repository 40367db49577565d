/*
 * Wraps another stream and passes every call through to it, while copying each byte written or
 * read into one of two in-memory buffers and logging one numbered line per write or read via
 * VLog.AddLog. The captured bytes can be read back as text in a chosen encoding or as hex, and
 * Clean empties both buffers. Seek, SetLength, Flush and the properties go straight to the wrapped
 * stream and capture nothing.
 */
using System.IO;
using System.Text;

namespace ZALVARO
{
    public class VLogStream : Stream
    {
        public VLogStream(Stream st)
        {
            m_st = st;
        }

        private Stream m_st;
        /// <summary>
        /// One counter shared by reads and writes, so the log numbers show their order across both.
        /// </summary>
        private int m_seq;

        private MemoryStream m_msRead = new MemoryStream();
        private MemoryStream m_msWrite = new MemoryStream();

        public void Clean()
        {
            m_msRead.SetLength(0);
            m_msWrite.SetLength(0);
        }

        public string GetRead(Encoding encoding)
        {
            // GetBuffer returns the whole backing array, which can be longer than the captured
            // data, so only the first Length bytes are decoded.
            return encoding.GetString(m_msRead.GetBuffer(), 0, (int)m_msRead.Length);

        }
        public string GetWrite(Encoding encoding)
        {
            return encoding.GetString(m_msWrite.GetBuffer(), 0, (int)m_msWrite.Length);
        }
        public string GetReadHex()
        {
            byte[] b = m_msRead.GetBuffer();
            // Each byte becomes two hex digits and a space, so bytes 0x0A and 0xFF give "0A FF "
            // with a trailing space.
            StringBuilder sb = new StringBuilder(b.Length * 3);
            for (int i = 0; i < m_msRead.Length; i++)
            {
                sb.AppendFormat("{0:X2} ", b[i]);
            }
            return sb.ToString();
        }

        public string GetWriteHex()
        {
            byte[] b = m_msWrite.GetBuffer();
            StringBuilder sb = new StringBuilder(b.Length * 3);
            for (int i = 0; i < m_msWrite.Length; i++)
            {
                sb.AppendFormat("{0:X2} ", b[i]);
            }
            return sb.ToString();

        }

        #region 重载




        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            return m_st.Seek(offset, origin);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The bytes are captured before the wrapped write, so they stay recorded even if that
            // write throws.
            m_msWrite.Write(buffer, offset, count);
            m_st.Write(buffer, offset, count);

            // The current number is logged, then incremented: a 16-byte write at number 3 logs
            // "[WRITE][3]16".
            VLog.AddLog("[WRITE][" + (m_seq++) + "]" + count);



        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = m_st.Read(buffer, offset, count);

            // Only the bytes actually read are captured, so a zero-byte read at end of stream adds
            // nothing but is still logged.
            m_msRead.Write(buffer, offset, read);

            VLog.AddLog("[READ][" + (m_seq++) + "]" + read);



            return read;
        }

        public override void SetLength(long value)
        {
            m_st.SetLength(value);
        }


        public override void Flush()
        {
            m_st.Flush();
        }
        public override bool CanRead
        {
            get { return m_st.CanRead; }
        }

        public override bool CanSeek
        {
            get { return m_st.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return m_st.CanWrite; }
        }

        public override long Length
        {
            get { return m_st.Length; }
        }

        public override long Position
        {
            get
            {
                return m_st.Position;
            }
            set
            {
                m_st.Position = value;
            }
        }

        #endregion
    }
}
