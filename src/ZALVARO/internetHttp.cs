/*
 * Runs a small HTTP server for GET requests to a /VCApi? path. VHttpService accepts TCP
 * connections on a background thread, reads one buffer from each and wraps it in a VHttpRequest,
 * which checks the request line and splits the head from the body. A valid request goes to an
 * IHttpRequest handler, and the string it returns is sent back as a 200 response. That happens
 * either at once on the accepting thread or, when UseQueue is set before Start, through a locked
 * queue that a second thread drains when an AutoResetEvent wakes it. Invalid requests, and
 * requests with no handler set, get a 400 reply with a short JSON body.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace ZALVARO
{
    public class VHttpRequest
    {
        private TcpClient m_conn;
        private byte[] m_data;
        private string m_head = "";
        private string m_url = "";

        public VHttpRequest(TcpClient conn)
        {
            m_conn = conn;
        }

        public String Head
        {
            get { return m_head; }
        }

        public byte[] Data
        {
            get { return m_data; }
        }

        public String URL
        {
            get { return m_url; }
        }

        public string ClientAddress
        {
            get { return m_conn.Client.RemoteEndPoint.ToString(); }
        }

        /// <summary>
        /// 配置http头，如果格式不正确，返回false
        /// </summary>
        public bool SetHead(byte[] buffer, int offset, int count)
        {
            // The buffer is decoded only to find the blank line that ends the head; the body is
            // then copied from the raw bytes.
            string str = Encoding.UTF8.GetString(buffer, offset, count);
            int nEnd = str.IndexOf("\r\n\r\n");
            if (nEnd < 0)
                return false;
            // checkURL runs before m_head is set, so after a rejected request Head and URL are
            // still empty and Data is null.
            if (!checkURL(str))
                return false;
            m_head = str.Substring(0, nEnd);
            // The body is every byte after the four-byte blank line; for example, 100 bytes with
            // the head ending at 90 leave a 6-byte body, and only what arrived in the first read
            // is included.
            m_data = new byte[count - nEnd - 4];
            Array.Copy(buffer, offset + nEnd + 4, m_data, 0, m_data.Length);
            return true;
        }

        public string readQueryField(string field)
        {
            // A head shorter than 4 characters gives an empty string, while a missing '?' or field
            // gives null, so callers must handle both.
            if (m_head.Length < 4)
                return "";

            string[] headers = m_head.Split(new char[] {'\r','\n'});
            string line1 = headers[0];

            int p = line1.IndexOf('?');
            if (p < 0)
                return null;

            // For GET /VCApi?a=1&b=2 HTTP/1.1 and field b, the search finds b= after the '?', no
            // '&' follows it, so the value runs to the space before HTTP and is 2.
            p = line1.IndexOf(field + "=", p);
            if (p < 0)
                return null;

            int ed = line1.IndexOf('&', p + field.Length + 1);
            if(ed<0)
                ed = line1.IndexOf(" HTTP");
            return line1.Substring(p + field.Length + 1, ed - p - field.Length - 1);
        }

        public void WriteClient(string status,Dictionary<string,string> map, byte[] data)
        {
            // Builds the response head by hand with a fixed HTML content type and a Content-Length
            // of data.Length bytes, writes it as UTF-8 and then writes the body on the same
            // stream; a null data throws.
            StringBuilder sb = new StringBuilder(4096);
            DateTime now = DateTime.Now;
            string[] Months = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sept", "Oct", "Nov", "Dec" };
            string[] Weeks = new string[] { "Sun", "Mon", "Tue", "Wed", "THur", "Fri", "Sat" };
            sb.Append("HTTP/1.1 " + status + "\r\n");
            // Day and month names are looked up by DayOfWeek, where Sunday is 0, and by Month - 1,
            // since Month runs from 1 to 12.
            sb.Append("Date: " + Weeks[(int)now.DayOfWeek] + ", " + now.Day + " " + Months[now.Month - 1] + " " + now.Year + " ");
            sb.Append(string.Format("{0:00}:{1:00}:{2:00} GMT\r\n", now.Hour, now.Minute, now.Second));

            sb.Append("Content-Type: text/html; charset=utf-8\r\n");
            sb.Append(string.Format("Content-Length: {0:d}\r\n\r\n", data.Length));

            byte[] tmp = Encoding.UTF8.GetBytes(sb.ToString());
            m_conn.GetStream().Write(tmp, 0, tmp.Length);
            m_conn.GetStream().Write(data, 0, data.Length);
        }

        public void Close()
        {
            m_conn.Close();
        }

        /// <summary>
        /// 检查url格式是否正确
        /// </summary>
        private bool checkURL(string url)
        {
            // SetHead calls this only after finding a CRLF CRLF, so the text has at least four
            // characters and Substring cannot go past its end.
            if (!"GET ".Equals(url.Substring(0, 4)))
                return false;

            int p = url.IndexOf(" HTTP/1.1");
            if (p < 0)
                return false;

            // The /VCApi? marker must come before the protocol version; for GET /VCApi?x=1
            // HTTP/1.1 the stored URL is /VCApi?x=1.
            int q = url.IndexOf("/VCApi?");
            if (q < 0 || p < q)
                return false;

            m_url = url.Substring(4, p - 4);
            return true;
        }
    }
    public class VHttpService 
    {
        /// <summary>
        /// Start creates the queue thread only if this is set when it runs, and ProcRequest reads
        /// it for each request to choose between queueing and answering at once.
        /// </summary>
        private bool useQueue = false;
        public bool UseQueue
        {
            get { return useQueue; }
            set { useQueue = value; }
        }
        /// <summary>
        /// Cleared by Stop; both threads check it between iterations.
        /// </summary>
        bool m_loop;
        Thread m_threadAccept;
        TcpListener m_listener;
        IHttpRequest m_handler;

        Queue<VHttpRequest> m_queueRequest = new Queue<VHttpRequest>();
        /// <summary>
        /// Set for each enqueue and by Stop; since it auto-resets, several enqueues before the
        /// thread wakes collapse into one wake, so the thread drains the whole queue each time.
        /// </summary>
        System.Threading.AutoResetEvent m_evt = new AutoResetEvent(false);
        Thread m_thdHandleQueue;

        private const string STR_NOT_FOUND = "{\"Status\":0, \"Message\":\"400 NOT FOUND\"}";
        private const string STR_NO_HANDLER = "{\"Status\":0, \"Message\":\"400 NO HANDLER\"}";

        /// <summary>
        /// Stores the handler, stops any earlier listener, binds to every interface on port and
        /// starts the accept thread, plus the queue thread when UseQueue is set; a failure such as
        /// a port already in use is shown in a message box, not thrown.
        /// </summary>
        public void Start(int port, IHttpRequest handler)
        {
            m_handler = handler;
            if (m_listener != null)
                Close();

            try
            {
                m_listener = new TcpListener(new IPEndPoint(IPAddress.Any, port));
                m_listener.Start();
                m_loop = true;
                m_threadAccept = new Thread(ThreadAccept);
                m_threadAccept.IsBackground = true;
                m_threadAccept.Name = "Http Service Thread";
                m_threadAccept.Start(); 

                if (useQueue)
                {
                    m_thdHandleQueue = new Thread(ThreadHandleQueue);
                    m_thdHandleQueue.IsBackground = true;
                    m_thdHandleQueue.Name = "Http Handle Queue Thread";
                    m_thdHandleQueue.Start();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message,"错误",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }

        public void Stop()
        {
            if (null == m_threadAccept)
                return;
            // The flag is cleared before the listener stops, so when AcceptTcpClient throws, the
            // accept thread leaves its loop instead of accepting again, and Join can return.
            m_loop = false;
            Close();
            m_threadAccept.Join();
            m_threadAccept = null;

            if (m_thdHandleQueue != null)
            {
                // Wakes the queue thread so it sees the cleared flag and ends.
                m_evt.Set();
                m_thdHandleQueue.Join();
                m_thdHandleQueue = null;
            }
        }

        void Close()
        {
            m_listener.Stop();
        }

        /// <summary>
        /// Handles one connection at a time: it accepts, sets a 10-second receive timeout, reads up
        /// to 4096 bytes once and passes them to ProcRequest; a zero-byte read means the client
        /// closed.
        /// </summary>
        private void ThreadAccept()
        {
            VLog.AddLog("thread start: ThreadAccept");
            while (m_loop)
            {
                TcpClient conn = null;
                byte[] buffer = new byte[4096];
                try
                {
                    conn = m_listener.AcceptTcpClient();
                    conn.ReceiveTimeout = 10000;
                    // Only this first read is used, so the head must arrive whole within it for
                    // SetHead to find its end.
                    int n = conn.GetStream().Read(buffer, 0, buffer.Length);
                    if (0 < n)
                        ProcRequest(conn,buffer, 0, n);
                    else
                        conn.Close();
                }
                catch (Exception)
                {
                    // A receive timeout, a failed accept or a stopped listener all land here; the
                    // connection, if one was accepted, is closed, and m_loop decides whether to
                    // continue.
                    if (conn != null)
                        conn.Close();
                }
            }
            VLog.AddLog("thread stop: ThreadAccept");
        }


        private void ThreadHandleQueue()
        {
            VLog.AddLog("thread start: ThreadHandleQueue");
            while (m_loop)
            {
                m_evt.WaitOne();
                // Checked after waking, so the Set from Stop ends the thread instead of starting
                // another drain.
                if (!m_loop)
                    break;
                try
                {
                    while (m_queueRequest.Count > 0)
                    {
                        VHttpRequest request;
                        // The accepting thread enqueues while this one dequeues.
                        lock (m_queueRequest) request = m_queueRequest.Dequeue();
                        if (null == m_handler)
                        {
                            request.WriteClient("400 NOT FOUND", null, Encoding.UTF8.GetBytes(STR_NO_HANDLER));
                        }
                        else
                        {
                            // The handler runs on this thread, so queued requests are answered one
                            // at a time in arrival order.
                            string ret = m_handler.Handle(request);
                            byte[] buf = Encoding.UTF8.GetBytes(ret);
                            request.WriteClient("200 OK", null, buf);
                        }
                        request.Close();
                    }
                }
                catch (Exception e)
                {
                    // An exception ends this drain and is logged; requests still queued are
                    // handled after the next Set.
                    VLog.AddLog(e.Message);
                    VLog.AddLog(e.StackTrace);
                }
            }
            VLog.AddLog("thread stop: ThreadHandleQueue");
        }
        

        private void ProcRequest(TcpClient conn, byte[] buffer, int offset, int count)
        {
            try
            {
                VHttpRequest request = new VHttpRequest(conn);
                // A malformed request, or one that does not target /VCApi?, gets the NOT FOUND
                // body and its connection is closed right away.
                if (!request.SetHead(buffer, offset, count))
                {
                    request.WriteClient("400 NOT FOUND", null, Encoding.UTF8.GetBytes(STR_NOT_FOUND));
                    conn.Close();
                    return;
                }
                if (useQueue)
                {
                    // In queue mode the connection goes into the queue with the request and the
                    // method returns before the Close below; the queue thread closes it after
                    // replying.
                    lock (m_queueRequest) m_queueRequest.Enqueue(request);
                    m_evt.Set();
                    return;
                }
                else if (null != this.m_handler)
                {
                    string ret = this.m_handler.Handle(request);
                    byte[] buf = Encoding.UTF8.GetBytes(ret);
                    request.WriteClient("200 OK", null, buf); 
                }
                else
                {
                    request.WriteClient("400 NOT FOUND", null, Encoding.UTF8.GetBytes(STR_NO_HANDLER));
                }
            }
            catch (Exception e)
            {
                VLog.AddLog(e.Message);
                VLog.AddLog(e.StackTrace); 
            }
            // Reached after an immediate reply, a missing handler or a caught exception, so the
            // connection is closed in each of these cases.
            conn.Close();
        }
    }
}
