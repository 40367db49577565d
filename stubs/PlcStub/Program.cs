// STAND-IN for devices that can't be had here: the Xinje PLCs (Modbus TCP, Modbus RTU) and
// the Mitsubishi PLC (MC protocol 3E binary). Not part of the product.
// Each endpoint is one device with its own memory; memory starts at zero and changes only
// when a client writes it.
//   PlcStub.exe [tcp:IP:PORT]... [rtu:IP:PORT]... [mc:IP:PORT]...
// A bare IP means tcp:IP:502. RTU frames are served on a TCP port, which socat joins to a
// pseudo-terminal that the library opens as its SerialPort.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

class Memory
{
    public bool[] Coils = new bool[65536];
    public ushort[] Regs = new ushort[65536];
    public Dictionary<int, ushort[]> McWords = new Dictionary<int, ushort[]>();
    public bool[] McBits = new bool[65536];

    public ushort[] McDevice(int code)
    {
        if (!McWords.ContainsKey(code)) McWords[code] = new ushort[65536];
        return McWords[code];
    }

    // Modbus PDU in, PDU out (function code first).
    public byte[] Modbus(byte[] pdu)
    {
        lock (this)
        {
            // Quantities are not checked here. A Modbus device answers exception 3 for reads over
            // 125 registers or 2000 coils, but this stub serves any count and wraps addresses past
            // 65535 to 0.
            int fn = pdu[0], addr = (pdu[1] << 8) | pdu[2], n = (pdu[3] << 8) | pdu[4];
            if (fn == 1 || fn == 2)
            {
                byte[] r = new byte[2 + (n + 7) / 8];
                r[0] = (byte)fn; r[1] = (byte)(r.Length - 2);
                for (int i = 0; i < n; i++)
                    if (Coils[(addr + i) & 0xFFFF]) r[2 + i / 8] |= (byte)(1 << (i % 8));
                return r;
            }
            if (fn == 3 || fn == 4)
            {
                byte[] r = new byte[2 + n * 2];
                r[0] = (byte)fn; r[1] = (byte)(n * 2);
                for (int i = 0; i < n; i++)
                {
                    ushort v = Regs[(addr + i) & 0xFFFF];
                    r[2 + i * 2] = (byte)(v >> 8); r[3 + i * 2] = (byte)v;
                }
                return r;
            }
            if (fn == 5)
            {
                // This stub switches the coil off for any value other than 0xFF in the high byte.
                // The Modbus standard accepts only FF00 and 0000, and answers any other value with
                // exception 3.
                Coils[addr] = pdu[3] == 0xFF;
                return Sub(pdu, 0, 5);
            }
            if (fn == 6)
            {
                Regs[addr] = (ushort)n;
                return Sub(pdu, 0, 5);
            }
            if (fn == 15)
            {
                for (int i = 0; i < n; i++) Coils[(addr + i) & 0xFFFF] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                return Sub(pdu, 0, 5);
            }
            if (fn == 16)
            {
                for (int i = 0; i < n; i++) Regs[(addr + i) & 0xFFFF] = (ushort)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]);
                return Sub(pdu, 0, 5);
            }
            return new byte[] { (byte)(fn | 0x80), 1 };
        }
    }

    // MC 3E binary request data (after the length field) in, response data (end code first) out.
    public byte[] Mc(byte[] req)
    {
        lock (this)
        {
            int cmd = req[2] | (req[3] << 8), sub = req[4] | (req[5] << 8);
            List<byte> r = new List<byte> { 0, 0 };
            // a device code it does not hold is refused, as an unknown command is
            if (cmd != 0x1402 && Array.IndexOf(new[] { 0x90, 0xA8, 0xAF, 0xB4 }, (int)req[9]) < 0) cmd = 0;
            if (cmd == 0x0401)
            {
                int addr = req[6] | (req[7] << 8) | (req[8] << 16), code = req[9], n = req[10] | (req[11] << 8);
                for (int i = 0; i < n; i++)
                {
                    int v = 0;
                    if (code == 0x90)
                        for (int b = 0; b < 16; b++) v |= McBits[(addr + i * 16 + b) & 0xFFFF] ? 1 << b : 0;
                    else
                        v = McDevice(code)[(addr + i) & 0xFFFF];
                    r.Add((byte)v); r.Add((byte)(v >> 8));
                }
            }
            else if (cmd == 0x1401)
            {
                int addr = req[6] | (req[7] << 8) | (req[8] << 16), code = req[9], n = req[10] | (req[11] << 8);
                for (int i = 0; i < n; i++) McDevice(code)[(addr + i) & 0xFFFF] = (ushort)(req[12 + i * 2] | (req[13 + i * 2] << 8));
            }
            else if (cmd == 0x1402 && sub == 1)
            {
                int n = req[6];
                for (int i = 0; i < n; i++)
                {
                    int p = 7 + i * 5;
                    McBits[(req[p] | (req[p + 1] << 8) | (req[p + 2] << 16)) & 0xFFFF] = req[p + 4] != 0;
                }
            }
            else
            {
                // end code, then the error information: network, PC, module I/O, station, command
                r[0] = 0x59; r[1] = 0xC0;
                r.AddRange(new byte[] { 0, 0xFF, 0xFF, 0x03, 0, req[2], req[3], req[4], req[5] });
            }
            return r.ToArray();
        }
    }

    public static byte[] Sub(byte[] a, int off, int len)
    {
        byte[] r = new byte[len];
        Array.Copy(a, off, r, 0, len);
        return r;
    }
}

public static class Program
{
    static byte[] ReadFull(Stream s, int n)
    {
        byte[] buf = new byte[n];
        int got = 0;
        while (got < n)
        {
            int k = s.Read(buf, got, n - got);
            if (k <= 0) throw new EndOfStreamException();
            got += k;
        }
        return buf;
    }

    public static ushort Crc(byte[] a, int len)
    {
        int crc = 0xFFFF;
        for (int i = 0; i < len; i++)
        {
            crc ^= a[i];
            for (int b = 0; b < 8; b++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
        }
        return (ushort)crc;
    }

    static void ServeTcp(Stream s, Memory m)
    {
        while (true)
        {
            byte[] head = ReadFull(s, 7);
            byte[] pdu = ReadFull(s, ((head[4] << 8) | head[5]) - 1);
            byte[] r = m.Modbus(pdu);
            byte[] frame = new byte[7 + r.Length];
            Array.Copy(head, frame, 4);
            frame[4] = (byte)((r.Length + 1) >> 8); frame[5] = (byte)(r.Length + 1); frame[6] = head[6];
            Array.Copy(r, 0, frame, 7, r.Length);
            s.Write(frame, 0, frame.Length);
        }
    }

    static void ServeRtu(Stream s, Memory m)
    {
        while (true)
        {
            byte[] head = ReadFull(s, 7);
            int len = head[1] == 15 || head[1] == 16 ? 7 + head[6] + 2 : 8;
            byte[] req = new byte[len];
            Array.Copy(head, req, 7);
            Array.Copy(ReadFull(s, len - 7), 0, req, 7, len - 7);
            if (Crc(req, len - 2) != (req[len - 2] | (req[len - 1] << 8))) continue;
            // The slave address in req[0] is never compared, so this stub answers every unit
            // number, broadcast 0 included. A Modbus RTU slave answers only its own address and
            // sends no reply to a broadcast.
            byte[] r = m.Modbus(Memory.Sub(req, 1, len - 3));
            byte[] frame = new byte[r.Length + 3];
            frame[0] = req[0];
            Array.Copy(r, 0, frame, 1, r.Length);
            ushort crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc; frame[frame.Length - 1] = (byte)(crc >> 8);
            s.Write(frame, 0, frame.Length);
        }
    }

    static void ServeMc(Stream s, Memory m)
    {
        while (true)
        {
            byte[] head = ReadFull(s, 9);
            byte[] req = ReadFull(s, head[7] | (head[8] << 8));
            byte[] r = m.Mc(req);
            byte[] frame = new byte[9 + r.Length];
            frame[0] = 0xD0; frame[2] = head[2]; frame[3] = head[3]; frame[4] = head[4]; frame[5] = head[5]; frame[6] = head[6];
            frame[7] = (byte)r.Length; frame[8] = (byte)(r.Length >> 8);
            Array.Copy(r, 0, frame, 9, r.Length);
            s.Write(frame, 0, frame.Length);
        }
    }

    public static void Listen(string kind, string ip, int port)
    {
        Memory m = new Memory();
        TcpListener l = new TcpListener(IPAddress.Parse(ip), port);
        l.Start();
        Console.WriteLine("PlcStub " + kind + " " + ip + ":" + port);
        new Thread(() =>
        {
            while (true)
            {
                TcpClient c = l.AcceptTcpClient();
                new Thread(() =>
                {
                    try
                    {
                        using (c)
                        {
                            Stream s = c.GetStream();
                            if (kind == "rtu") ServeRtu(s, m);
                            else if (kind == "mc") ServeMc(s, m);
                            else ServeTcp(s, m);
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static void Main(string[] args)
    {
        foreach (string a in args)
        {
            string[] p = a.Split(':');
            if (p.Length == 1) Listen("tcp", p[0], 502);
            else Listen(p[0], p[1], p.Length > 2 ? int.Parse(p[2]) : 502);
        }
        Thread.Sleep(Timeout.Infinite);
    }
}
