/*
 * Runs a small TCP listener on a background thread that collects text framed as <page>...</page>
 * from up to five clients. It passes each complete frame, with the client's socket, to
 * VPrintHelper.PrintText. Start loads peach.xml and the ip/port settings, binds the socket and
 * spawns thread_server; that thread multiplexes the listening socket and every client socket
 * through Socket.Select and owns the connection list. Stop clears mLooping and joins the thread,
 * which then closes all sockets. Each VConnection buffers partial input in strRecv between reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;


namespace ZALVARO
{
    public class VPeachServer
    {
        /// <summary>
        /// Per-client state used only by the server thread; strRecv carries text across reads until
        /// a full frame arrives.
        /// </summary>
        class VConnection
        {
            public Socket sock;
            public string strRecv;
            public string remoteAddress;
            // Keeps the bytes of a character that a read splits until the rest arrives.
            Decoder decoder = Encoding.Default.GetDecoder();

            public enum WSAError : int
            {
                WSAEWOULDBLOCK = 10035, // 用非闭锁套接口执行的操作不能立即完成。

                WSAEINPROGRESS = 10036, // 正在通讯

            }
            [DllImport("ws2_32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            static extern int WSAGetLastError();


            /// <summary>
            /// Returns false once the socket has been closed, so the caller drops the connection;
            /// otherwise it returns true, even when no frame was completed.
            /// </summary>
            public bool onRead()
            {
                byte[] buf = new byte[2048];
                try
                {
                    int iRecvCount = sock.Receive(buf);
                    int lasterror;
                    // A zero-byte receive after Select reported the socket readable normally means
                    // the peer closed. The last Winsock error is consulted only so that
                    // in-progress and would-block codes count as no data yet.
                    if (iRecvCount <= 0)
                    {
                        lasterror = WSAGetLastError();
                        if (lasterror == (int)WSAError.WSAEINPROGRESS || lasterror == (int)WSAError.WSAEWOULDBLOCK)
                            return true;//没有读出数据
                        sock.Shutdown(SocketShutdown.Both);
                        sock.Close();
                        return false;
                    }

                    // Decoding through the kept Decoder instead of a fresh one keeps a multi-byte
                    // character that is split across two reads intact.
                    char[] chars = new char[decoder.GetCharCount(buf, 0, iRecvCount)];
                    decoder.GetChars(buf, 0, iRecvCount, chars, 0);
                    strRecv += new string(chars);
                    int f = strRecv.IndexOf("<page>");
                    // With no opening tag present, a buffer longer than 2040 characters is cut
                    // down to its last 8, so a partly received "<page>" at the end survives.
                    if (strRecv.Length > (2048 - 8) && f < 0)
                    {
                        VLog.AddLog("drop:" + strRecv.Substring(0, strRecv.Length - 8));
                        strRecv = strRecv.Substring(strRecv.Length - 8);//剩下开头
                    }
                    // Text before the opening tag is discarded only when at least three characters
                    // precede it; with one or two, f stays as found and the Substring below still
                    // starts at the tag.
                    if (f > 2)
                    {
                        VLog.AddLog("drop:" + strRecv.Substring(0, f));
                        strRecv = strRecv.Substring(f);//剩下开头
                        f = 0;
                    }
                    // Only one frame is taken per read. For "xx<page>A</page>y", f is 2 and l is
                    // 9, so cmd is Substring(2, 14) = "<page>A</page>" and "y" stays buffered. A
                    // second complete frame already in the buffer waits for the next readable
                    // event.
                    int l = strRecv.IndexOf("</page>");
                    if (f >= 0 && l > f)
                    {
                        string cmd = strRecv.Substring(f, l + 7 - f);
                        VLog.AddLog("receive[" + cmd + "]");
                        VPrintHelper.PrintText(cmd.Trim(), sock);
                        strRecv = strRecv.Substring(l + 7);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    // Any exception closes the socket and reports failure, so the connection is
                    // removed from the list.
                    VLog.AddLog("onRead:" + e.Message);
                    sock.Close();
                    return false;
                }
            }
        }
        /// <summary>
        /// Read by the server thread on each loop pass; Stop clears it to end the loop.
        /// </summary>
        static bool mLooping = false;
        static Thread mThread = null;
        static Socket theSock = null;
        public static string mIp = "127.0.0.1";
        public static int mPort = 8899;

        /// <summary>
        /// Returns false when bind or listen fails; mLooping and the thread are set up only after
        /// both succeed.
        /// </summary>
        public static bool Start()
        {
            VPrintHelper.LoadConfig(VPath.GetAppPath() + @"\peach.xml");
            VIniFile ini = VIniFile.getInstance();
            string port = ini.GetSetting("peach", "port");
            // On a missing or non-numeric setting, TryParse leaves mPort at 0.
            int.TryParse(port, out mPort);

            mIp = ini.GetSetting("peach", "ip");
            theSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // IPAddress.Parse sits outside the try, so an invalid ip setting throws out of Start
            // instead of returning false.
            IPEndPoint iep = new IPEndPoint(IPAddress.Parse(mIp), mPort);

            try
            {
                theSock.Bind(iep);
                theSock.Listen(10);
                VLog.AddLog("启动服务 ip:" + mIp + ", port:" + mPort);
                mLooping = true;
                mThread = new Thread(new ParameterizedThreadStart(thread_server));
                mThread.IsBackground = true;
                mThread.Start(theSock);
            }
            catch (Exception r)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Join blocks until the thread sees mLooping cleared, which happens after the current
        /// Select and its handling finish. A second call does nothing because mThread is nulled.
        /// </summary>
        public static void Stop()
        {
            if (mThread != null)
            {
                mLooping = false;
                mThread.Join();
                mThread = null;
                VLog.AddLog("停止服务 ip:" + mIp + ", port:" + mPort);
            }
        }
        /// <summary>
        /// Linear lookup of the connection that owns a socket returned by Select; returns null if
        /// that connection was already removed.
        /// </summary>
        static VConnection FindConn(List<VConnection> lstConn, Socket sock)
        {
            foreach (VConnection ch in lstConn)
            {
                if (ch.sock == sock)
                    return ch;
            }
            return null;
        }
        /// <summary>
        /// Runs until mLooping is cleared, then closes the listener and all remaining client
        /// sockets.
        /// </summary>
        private static void thread_server(object obj)
        {
            Socket theSock = (Socket)obj;
            List<VConnection> lstConn = new List<VConnection>();

            while (mLooping)
            {
                // The read list is rebuilt on every pass because Select removes the sockets that
                // are not readable.
                ArrayList rs = new ArrayList();
                rs.Add(theSock);
                foreach (VConnection conn in lstConn)
                {
                    rs.Add(conn.sock);
                }

                try
                {
                    // The timeout is in microseconds, so the loop wakes every half millisecond to
                    // recheck mLooping.
                    Socket.Select(rs, null, null, 500);
                    foreach (object obj1 in rs)
                    {
                        Socket sock = (Socket)obj1;
                        // A readable listening socket means a connection is waiting, so Accept
                        // does not block here.
                        if (sock == theSock)
                        {
                            VConnection conn = new VConnection();

                            conn.sock = sock.Accept();
                            conn.remoteAddress = conn.sock.RemoteEndPoint.ToString();
                            // Clients beyond five are accepted and immediately shut down, so they
                            // do not stay queued.
                            if (lstConn.Count >= 5)
                            {
                                VLog.AddLog("lstConn.Count > 4:" + conn.remoteAddress);
                                conn.sock.Shutdown(SocketShutdown.Both);
                                conn.sock.Close();

                            }
                            else
                            {
                                lstConn.Add(conn);
                                VLog.AddLog("Accept:" + conn.remoteAddress);
                            }
                        }
                        else
                        {
                            VConnection conn = FindConn(lstConn, sock);
                            if (conn != null)
                            {
                                // A false result means onRead has already closed the socket.
                                if (!conn.onRead())
                                {
                                    VLog.AddLog("Disconnect:" + conn.remoteAddress);
                                    lstConn.Remove(conn);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    VLog.AddLog("Thread:" + e.Message);
                }
            }
            theSock.Close();
            foreach (VConnection conn in lstConn)
            {
                conn.sock.Close();
            }
        }
    }
}
