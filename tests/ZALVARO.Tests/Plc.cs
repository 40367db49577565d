using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZALVARO.Tests
{
    /// <summary>
    /// The PLC stand-in served from the test process, and clients on it.
    /// </summary>
    public static class Plc
    {
        static HashSet<string> s_started = new HashSet<string>();

        /// <summary>"127.0.0.1" (Modbus TCP on 502), or "rtu:IP:PORT", "mc:IP:PORT".</summary>
        public static void Serve(params string[] endpoints)
        {
            lock (s_started)
            {
                foreach (string e in endpoints)
                {
                    // A repeated endpoint is skipped, so calling Serve again for a running server
                    // does nothing.
                    if (!s_started.Add(e)) continue;
                    string[] p = e.Split(':');
                    // A bare IP means Modbus TCP on 502; otherwise the string is protocol:IP:port,
                    // the form Connect builds for other ports.
                    if (p.Length == 1) global::Program.Listen("tcp", p[0], 502);
                    else global::Program.Listen(p[0], p[1], int.Parse(p[2]));
                }
            }
        }

        public static VPlcXinje Connect(string ip, int port = 502)
        {
            Serve(port == 502 ? ip : "tcp:" + ip + ":" + port);
            VPlcXinje plc = new VPlcXinje(ip, port);
            // Up to 50 tries 20 ms apart, so about one second, before the client is returned,
            // connected or not.
            for (int i = 0; i < 50 && !plc.IsConnected; i++)
            {
                plc.ReadWord("D0");
                Thread.Sleep(20);
            }
            // Set only after the polling loop, so failed reads while connecting do not throw.
            plc.m_bThrowException = true;
            return plc;
        }

        /// <summary>Sends one raw HTTP request and returns the whole answer.</summary>
        public static string Http(int port, string requestLine)
        {
            using (TcpClient c = new TcpClient("127.0.0.1", port))
            {
                c.ReceiveTimeout = 5000;
                // The request line gets a Host header and the blank line that ends the header
                // block.
                byte[] req = Encoding.ASCII.GetBytes(requestLine + "\r\nHost: 127.0.0.1\r\n\r\n");
                c.GetStream().Write(req, 0, req.Length);
                // ReadToEnd returns when the server closes the connection; with no close, the 5 s
                // receive timeout makes the read throw.
                return new StreamReader(c.GetStream(), Encoding.UTF8).ReadToEnd();
            }
        }
    }
}
