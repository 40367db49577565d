/*
 * Tests the HTTP helper, the SOAP call and the raw response reader against a loopback server that
 * answers with the request it got. For each request the server joins method, path and query,
 * content type, the X-Token and SOAPAction headers and the UTF-8 body with '|'; for /file it sends
 * five fixed binary bytes instead. xUnit builds one EchoServer for the class through IClassFixture
 * and disposes it after the last test, so every test here shares the listener on port 8095. The
 * reader test uses no network: it feeds prepared bytes through memory streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace ZALVARO.Tests
{
    /// <summary>
    /// A local HTTP server on loopback stands in for the far end: it answers with what it got.
    /// </summary>
    public class EchoServer : IDisposable
    {
        /// <summary>
        /// Fixed port; the expected paths in the tests are built from this prefix, so a busy port
        /// fails the whole class.
        /// </summary>
        public const string Url = "http://127.0.0.1:8095/";
        /// <summary>
        /// Owned by the fixture; closing it in Dispose is also what stops the serving thread.
        /// </summary>
        HttpListener l = new HttpListener();

        public EchoServer()
        {
            l.Prefixes.Add(Url);
            l.Start();
            // Requests are served one at a time in arrival order; IsBackground keeps the thread
            // from holding the test process open.
            new Thread(() =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext c;
                    // After Dispose closes the listener, GetContext throws and the thread ends
                    // here.
                    try { c = l.GetContext(); } catch (Exception) { return; }
                    byte[] body;
                    // The whole body is read before answering, so the echo holds exactly what the
                    // client sent.
                    using (MemoryStream ms = new MemoryStream()) { c.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
                    // An absent header or content type adds nothing between the bars, so a plain
                    // GET with one custom header echoes as "GET|/a?b=1||t1||".
                    string ans = c.Request.HttpMethod + "|" + c.Request.Url.PathAndQuery + "|" + c.Request.ContentType + "|" + c.Request.Headers["X-Token"] + "|" + c.Request.Headers["SOAPAction"] + "|" + Encoding.UTF8.GetString(body);
                    // The binary payload holds 0 and 255 so that the download check fails if the
                    // bytes are passed through a text decoding.
                    byte[] b = c.Request.Url.AbsolutePath == "/file" ? new byte[] { 1, 2, 3, 0, 255 } : Encoding.UTF8.GetBytes(ans);
                    c.Response.ContentLength64 = b.Length;
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { l.Close(); }
    }

    public class HttpTests : IClassFixture<EchoServer>
    {
        [Fact]
        public void HelperGetsPostsDownloadsAndUploads()
        {
            // The header is kept by VHttpHelper across calls, so it is removed in finally; the
            // failing GET further down runs after the cleanup.
            VHttpHelper.HeaderAdd("X-Token", "t1");
            try
            {
                Assert.Equal("GET|/a?b=1||t1||", VHttpHelper.HttpGet(EchoServer.Url + "a?b=1"));
                // With no type argument the post goes out form-urlencoded, and the Chinese
                // character must round-trip through the server's UTF-8 decoding.
                Assert.Equal("POST|/p|application/x-www-form-urlencoded|t1||x=1&y=中", VHttpHelper.HttpPost(EchoServer.Url + "p", "x=1&y=中"));
                Assert.Equal("POST|/j|application/json|t1||{\"a\":1}", VHttpHelper.HttpPost(EchoServer.Url + "j", "{\"a\":1}", "", "json"));
                // The assertions fix the layout of the logged entry: index 1 name, 2 URL, 4
                // method, 5 request body, 6 response.
                string[] last = VHttpHelper.PrintLog("j");
                Assert.Equal(new[] { "j", EchoServer.Url + "j", "POST", "{\"a\":1}" }, new[] { last[1], last[2], last[4], last[5] });
                Assert.StartsWith("POST|/j", last[6]);
            }
            finally
            {
                VHttpHelper.HeaderClean();
            }
            // Nothing listens on 8096, so the call must return the supplied default and log a
            // response starting with "[exception]".
            Assert.Equal("def", VHttpHelper.HttpGet("http://127.0.0.1:8096/none", "def"));
            Assert.StartsWith("[exception]", VHttpHelper.LastLog.RESPONSE);

            string file = Path.Combine(VPath.GetAppPath(), "dl.bin");
            Assert.True(VHttpHelper.HttpDownload(EchoServer.Url + "file", file));
            Assert.Equal(new byte[] { 1, 2, 3, 0, 255 }, File.ReadAllBytes(file));
            Assert.Equal("download finish", VHttpHelper.LastLog.RESPONSE);

            string png = Path.Combine(VPath.GetAppPath(), "up.png");
            // Only these four bytes are needed as file content; the expected part type image/png
            // and file name come from the up.png path.
            File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4e, 0x47 });
            // The expected body shows the third argument sent as a form field named folder; the
            // title argument is not checked.
            string up = VHttpHelper.HttpUpload(EchoServer.Url + "up", png, "pics", "标题");
            Assert.StartsWith("POST|/up|multipart/form-data; boundary=----WebKitFormBoundary", up);
            Assert.Contains("name=\"folder\"\r\n\r\npics\r\n", up);
            Assert.Contains("filename=\"up.png\"\r\nContent-Type: image/png", up);
        }

        [Fact]
        public void SoapCallPostsTheEnvelopeFromItsIniSection()
        {
            string path = Path.Combine(VPath.GetAppPath(), "app.ini");
            // Any existing app.ini is kept and restored in finally, or deleted if there was none.
            string old = File.Exists(path) ? File.ReadAllText(path) : null;
            // The mes section gives the service URL, the envelope namespace and prefix, the
            // SOAPAction value, the method name with its namespace, and the parameter element
            // name.
            File.WriteAllText(path, "[mes]\r\nprefix=soap\r\nurl=" + EchoServer.Url + "svc.asmx\r\nsoap.nsurl=http://schemas.xmlsoap.org/soap/envelope/\r\nsoap.action=http://tempuri.org/Report\r\napi=Report\r\napi.nsurl=http://tempuri.org/\r\napi.param=xmlParam\r\n");
            try
            {
                VSoapInfo soap = new VSoapInfo();
                soap.Load(VIniFile.getInstance(), "mes");
                string ans = soap.DoPost("<a>1</a>");
                // The payload is XML-escaped inside the parameter element, e.g. <a>1</a> becomes
                // &lt;a&gt;1&lt;/a&gt;, and SOAPAction carries soap.action.
                Assert.StartsWith("POST|/svc.asmx|text/xml; charset=utf-8||http://tempuri.org/Report|<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><Report xmlns=\"http://tempuri.org/\"><xmlParam>&lt;a&gt;1&lt;/a&gt;</xmlParam>", ans);
            }
            finally
            {
                if (old == null) File.Delete(path); else File.WriteAllText(path, old);
            }
        }

        [Fact]
        public void ReaderParsesLengthAndChunkedResponsesThroughALoggingStream()
        {
            byte[] raw = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 5\r\n\r\nhello");
            VLogStream log = new VLogStream(new MemoryStream(raw));
            VHttpReader r = new VHttpReader(log);
            Assert.True(r.ReadHeader());
            Assert.Equal(200, r.HttpCode);
            Assert.Equal(5, r.ContentLength);
            Assert.Equal("text/plain", r.ContentType);
            Assert.Equal("hello", Encoding.UTF8.GetString(r.ReadBody()));
            Assert.Equal(Encoding.UTF8.GetString(raw), log.GetRead(Encoding.UTF8));

            // The chunks are 4 bytes "abcd" and 3 bytes "efg", ended by a zero-size chunk; the
            // body is "abcdefg", and a 404 still counts as a header that was read.
            raw = Encoding.UTF8.GetBytes("HTTP/1.1 404 Not Found\r\nTransfer-Encoding: chunked\r\n\r\n4\r\nabcd\r\n3\r\nefg\r\n0\r\n\r\n");
            r = new VHttpReader(new MemoryStream(raw));
            Assert.True(r.ReadHeader());
            Assert.Equal(404, r.HttpCode);
            Assert.True(r.IsChunked);
            Assert.Equal("abcdefg", Encoding.UTF8.GetString(r.ReadBody()));

            VLineReader lr = new VLineReader(new MemoryStream(Encoding.UTF8.GetBytes("一行\r\ntwo\r\nxyz")));
            Assert.Equal("一行", lr.ReadLine());
            Assert.Equal("two", lr.ReadLine());
            // ReadData takes raw bytes starting right after the last line read.
            Assert.Equal("xy", Encoding.UTF8.GetString(lr.ReadData(2)));
            // a line longer than the buffer comes in pieces, and the unterminated tail once
            string text = new string('a', 5000) + "\r\nb\r\nrest";
            // The 5000 a's come back as 4096 and then 904, followed by "b" and the unterminated
            // "rest"; the count cap of 10 stops the loop if ReadLine never returns null.
            lr = new VLineReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
            List<string> lines = new List<string>();
            for (string l = lr.ReadLine(); l != null && lines.Count < 10; l = lr.ReadLine()) lines.Add(l);
            Assert.Equal(new[] { new string('a', 4096), new string('a', 904), "b", "rest" }, lines);

            MemoryStream sink = new MemoryStream();
            VLogStream w = new VLogStream(sink);
            // Bytes written pass through to the inner stream and are also logged as hex, each byte
            // followed by a space.
            w.Write(new byte[] { 0x41, 0x0a }, 0, 2);
            Assert.Equal("41 0A ", w.GetWriteHex());
            Assert.Equal(2, sink.Length);
        }
    }
}
