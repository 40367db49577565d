/*
 * Buffers a stream so callers can mix CRLF-terminated text lines with exact-length byte blocks. A
 * 4096-byte buffer holds the valid bytes up to m_size, and reading resumes at m_pos. ReadLine
 * looks for CRLF in the buffer and refills at most once. If it still finds none, it returns
 * whatever is buffered. ReadData drains the buffer first and then reads the rest straight from the
 * stream.
 */
using System;
using System.Text;
using System.IO;
using System.Net.Sockets;

namespace ZALVARO
{
    public class VLineReader
    {
        private int m_pos = 0;
        private int m_size = 0;
        /// <summary>
        /// Set once a read returns no bytes. After that the stream is not read again for lines.
        /// </summary>
        private bool m_end = false;
        /// <summary>
        /// A line longer than this buffer never shows its CRLF. ReadLine then returns the full
        /// buffer as text.
        /// </summary>
        byte[] m_buffer = new byte[4096];
        Stream m_st = null;

        public VLineReader(Stream st)
        {
            m_st = st;
        }

        private bool PrepareBuffer()
        {
            if (m_end)
            {
                return false;
            }

            int copysize = m_size - m_pos;
            // Moves the unread bytes to the front so the stream read fills the free space after
            // them.
            for (int i = 0; i < copysize; i++)
            {
                m_buffer[i] = m_buffer[m_pos + i];
            }
            int readsize = m_st.Read(m_buffer, copysize, m_buffer.Length - copysize);
            // A zero-length read into free room marks end of stream; later calls return false
            // without touching the stream again.
            if (readsize <= 0 && copysize < m_buffer.Length)
            {
                m_end = true;
            }
            m_size = copysize + readsize;
            m_pos = 0;
            return true;
        }

        private string ReadLineInBuffer()
        {
            if (m_pos >= m_size)
            {
                return null;
            }
            // 在当前缓冲区查找回车
            int i;
            // Stops one short of m_size so that reading i + 1 stays in range. When no CRLF is
            // found, i ends at m_size - 1, which the next check turns into null.
            for (i = m_pos; i < m_size-1; i++)
            {
                if (m_buffer[i] == 0x0D && m_buffer[i + 1] == 0x0A)
                {
                    break;
                }
            }
            if (i == m_size - 1)
            {
                return null;
            }
            // The returned text excludes the CRLF. m_pos then skips both of its bytes.
            string ret = Encoding.UTF8.GetString(m_buffer, m_pos, i - m_pos);
            m_pos = i + 2;
            return ret;
        }

        /// <summary>
        /// 读剩余数据
        /// </summary>
        /// <returns></returns>
        private string ReadRest()
        {
            if (m_pos >= m_size)
            {
                return null;
            }
            // Returns the remaining bytes even without a CRLF, so an unterminated last line still
            // comes back.
            string ret = Encoding.UTF8.GetString(m_buffer, m_pos, m_size - m_pos);
            m_pos = m_size;
            return ret;
        }

        public string ReadLine()
        {
            string ret = ReadLineInBuffer();
            if (ret != null)
            {
                return ret;
            }

            if (m_end)
            {
                return ReadRest();
            }

            // Only one refill is tried. If the refilled buffer still lacks a CRLF, the buffered
            // bytes are returned as the line.
            PrepareBuffer();

            ret = ReadLineInBuffer();
            if (ret == null)
            {
                return ReadRest();
            }

            return ret;
        }

        public byte[] ReadData(int n)
        {
            byte[] ret = new byte[n];
            // Served from the buffer only when the bytes after the request stay buffered.
            if (m_pos + n < m_size)
            {
                Array.Copy(m_buffer, m_pos, ret, 0, n);
                m_pos = m_pos + n;
                return ret;
            }

            // 先读完现有缓冲区
            int pos = m_size - m_pos;
            if (pos > 0)
            {
                Array.Copy(m_buffer, m_pos, ret, 0, pos);
                m_size = 0;
                m_pos = 0;
            }

            // 读后面的
            while (pos < n)
            {
                // The remaining bytes go straight into the result, bypassing the buffer. A read of
                // no bytes before n is reached throws.
                int readsize = m_st.Read(ret, pos, n - pos);
                if (readsize <= 0)
                {
                    throw new Exception("tcp read error!");
                }
                pos += readsize;
            }
            return ret;
        }
    }
}
