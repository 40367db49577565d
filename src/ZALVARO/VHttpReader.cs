/*
 * Reads one HTTP/1.1 response from a stream. ReadHeader parses the status line and the header
 * lines into the public fields, and ReadBody then reads the body using IsChunked and ContentLength
 * from those fields. Both go through one VLineReader, so any bytes it buffered past the blank
 * header line are the first bytes the body sees. ReadHeader must therefore run before ReadBody.
 * Each ReadBody call empties a reused MemoryStream, fills it and returns it as an array.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace ZALVARO
{
    public class VHttpReader
    {
        /// <summary>
        /// Shared by header and body reading, so bytes read ahead while looking for line ends stay
        /// available to the body.
        /// </summary>
        private VLineReader m_reader;
        private MemoryStream m_ms = new MemoryStream();

        /// <summary>
        /// 协议头中HTTP的状态信息
        /// </summary>
        public string HttpStatus = "";

        /// <summary>
        /// body内容的长度
        /// </summary>
        public int ContentLength;

        /// <summary>
        /// body是否是chunked
        /// </summary>
        public bool IsChunked;

        /// <summary>
        /// response中HTTP状态码
        /// </summary>
        public int HttpCode = 0;

        /// <summary>
        /// http header内容
        /// </summary>
        public string HeaderContent = "";

        /// <summary>
        /// HTTP中content-type内容
        /// </summary>
        public string ContentType = "";

        public VHttpReader(Stream st)
        {
            m_reader = new VLineReader(st);
        }

        public bool ReadHeader()
        {
            string line = m_reader.ReadLine();
            // Restarts the header text on every call. A null first line still leaves "\r\n" here.
            HeaderContent = line + "\r\n";
            // "HTTP/1.1 200 X" shows the layout: 9-character prefix, 3-digit code at index 9,
            // status text from index 13. A stream already at its end gives no line.
            if (line == null || line.Length < 13)
            {
                return false;
            }
            if (!line.Substring(0, 9).Equals("HTTP/1.1 "))
            {
                return false;
            }
            // For "HTTP/1.1 404 Not Found" the code is 404 and HttpStatus becomes "Not Found". A
            // non-numeric code fails the whole header.
            if (!int.TryParse(line.Substring(9, 3), out HttpCode))
            {
                return false;
            }
            HttpStatus = line.Substring(13);

            // If the stream ends before the empty line, the loop exits and the method returns
            // false.
            while ((line = m_reader.ReadLine()) != null)
            {
                HeaderContent = HeaderContent + line + "\r\n";
                // 读完header
                if (line.Equals(""))
                {
                    return true;
                }

                // 分析HTTP内容长度
                int pos = line.IndexOf(':');
                // Lines without a colon go into HeaderContent but set no field. The key and value
                // are trimmed, and a repeated header overwrites the earlier value.
                if (pos >= 0)
                {
                    string strKey = line.Substring(0, pos).Trim();
                    string strValue = line.Substring(pos + 1).Trim();
                    if ("Content-Length".Equals(strKey, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // int.Parse throws on a non-numeric length instead of returning false.
                        ContentLength = int.Parse(strValue);
                    }
                    else if ("Transfer-Encoding".Equals(strKey, StringComparison.CurrentCultureIgnoreCase))
                    {
                        IsChunked = strValue.Equals("chunked", StringComparison.CurrentCultureIgnoreCase);
                    }
                    else if ("Content-Type".Equals(strKey, StringComparison.CurrentCultureIgnoreCase))
                    {
                        ContentType = strValue;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 读HTTP消息体
        /// </summary>
        public byte[] ReadBody()
        {
            m_ms.SetLength(0);
            // A chunked body ignores ContentLength even when both headers were sent.
            if (IsChunked)
            {
                ReadBodyChunk(m_reader, m_ms);
            }
            else
            {
                // A zero or missing length gives an empty array.
                if (ContentLength > 0)
                {
                    CopyData(m_reader, ContentLength, m_ms);
                }
            }
            return m_ms.ToArray();
        }

        /// <summary>
        /// Each chunk is a hexadecimal size line, the data, then CRLF. Reading ends at the first
        /// size of zero, and any lines after it stay unread in the reader.
        /// </summary>
        private void ReadBodyChunk(VLineReader reader, MemoryStream ms)
        {
            string line = reader.ReadLine();
            // For example, "1a" gives 26 bytes.
            int n = int.Parse(line, System.Globalization.NumberStyles.HexNumber);
            while (n > 0)
            {
                CopyData(reader, n, ms);
                line = reader.ReadLine();
                // The CRLF that ends the chunk data comes back from ReadLine as an empty line.
                // Anything else means the sizes and data are out of step.
                if (!line.Equals(""))
                {
                    throw new Exception("http read chunk error!");
                }

                line = reader.ReadLine();
                n = int.Parse(line, System.Globalization.NumberStyles.HexNumber);
            }
        }

        /// <summary>
        /// Copies in blocks of at most 4096 bytes. For n = 10000 the blocks are 4096, 4096 and
        /// 1808.
        /// </summary>
        private void CopyData(VLineReader reader, int n, MemoryStream ms)
        {
            while (n > 0)
            {
                byte[] bb = reader.ReadData(Math.Min(n, 4096));
                ms.Write(bb, 0, bb.Length);
                n -= bb.Length;
            }
        }
    }
}
