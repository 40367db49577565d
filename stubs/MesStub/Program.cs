// STAND-IN for the MES that VMesHelperXL posts to (xl.MesApi). Not part of the product.
//   MesStub.exe URL EQNO...    e.g. MesStub.exe http://127.0.0.1:8090/api/mes/ EQ01
// A POST of {"EqNo","FlowCardNo","Opt":"Exit"} succeeds when the equipment number is one it was
// given, the flow card is not empty and Opt is Exit; the answer is {"Success":true|false,...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace MesStub
{
    public static class Program
    {
        public static string Answer(string body, ICollection<string> eqNos)
        {
            Dictionary<string, object> req;
            try { req = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body); }
            catch (Exception) { return "{\"Success\":false,\"Message\":\"bad json\"}"; }
            object eq, card, opt;
            req.TryGetValue("EqNo", out eq);
            req.TryGetValue("FlowCardNo", out card);
            req.TryGetValue("Opt", out opt);
            if (eq == null || !eqNos.Contains(eq.ToString()))
                return "{\"Success\":false,\"Message\":\"unknown EqNo\"}";
            if (card == null || card.ToString().Trim().Length == 0)
                return "{\"Success\":false,\"Message\":\"empty FlowCardNo\"}";
            if (!"Exit".Equals(opt))
                return "{\"Success\":false,\"Message\":\"unknown Opt\"}";
            return "{\"Success\":true,\"Message\":\"" + card + " exit\"}";
        }

        public static HttpListener Serve(string prefix, ICollection<string> eqNos)
        {
            HttpListener l = new HttpListener();
            l.Prefixes.Add(prefix);
            l.Start();
            new Thread(() =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = l.GetContext(); } catch (Exception) { return; }
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string ans = Answer(body, eqNos);
                    Console.WriteLine("MES " + body + " -> " + ans);
                    byte[] b = Encoding.UTF8.GetBytes(ans);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return l;
        }

        static void Main(string[] args)
        {
            List<string> eqNos = new List<string>(args);
            eqNos.RemoveAt(0);
            Serve(args[0], eqNos);
            Console.WriteLine("MesStub " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
