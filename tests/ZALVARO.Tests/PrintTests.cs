/*
 * Prints a label page two ways, directly with VPrintHelper and through VPeachServer. It then finds
 * the resulting PDF in the CUPS PDF spool folders and checks its text with pdftotext. The static
 * constructor writes app.ini before calling InitPrinter, so both the printer and the server's port
 * come from that file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace ZALVARO.Tests
{
    /// <summary>
    /// Labels go to the CUPS PDF printer that printer.sh sets up.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// The &amp;amp; is XML escaping, so the info text holds a literal ampersand between the
        /// two parts the tests look for.
        /// </summary>
        const string Page = "<page><title text=\"烤炉标签\"/><code text=\"ABC12345\"/><qr text=\"https://127.0.0.1/card/001\"/><info text=\"批次 7&amp;温度 180\"/></page>";

        static string[] Pdfs()
        {
            return new[] { "/var/spool/cups-pdf/ANONYMOUS", "/root/PDF" }.Where(Directory.Exists)
                .SelectMany(d => Directory.GetFiles(d, "*.pdf")).ToArray();
        }

        /// <summary>
        /// A PDF counts as new when its write time is at or after since and it is not empty. The
        /// extra one-second pause, a wait on a condition that never holds, gives the printer time
        /// to finish writing the file.
        /// </summary>
        static string NewPdf(DateTime since)
        {
            string pdf = null;
            Assert.True(Ui.Wait(() => (pdf = Pdfs().FirstOrDefault(f => File.GetLastWriteTime(f) >= since)) != null && new FileInfo(pdf).Length > 0, 30000), "no PDF printed");
            Ui.Wait(() => false, 1000);
            return pdf;
        }

        static string Text(string pdf)
        {
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a large output cannot fill
            // the pipe and block pdftotext.
            string t = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return t;
        }

        static PrintTests()
        {
            // Sets printer=PDF and the server's address and port 8899, which the Peach test
            // connects to.
            File.WriteAllText(Path.Combine(VPath.GetAppPath(), "app.ini"), "[print]\r\nprinter=PDF\r\n[peach]\r\nip=127.0.0.1\r\nport=8899\r\n");
            VPrintHelper.InitPrinter();
        }

        [Fact]
        public void LabelWithTextBarcodeAndQrPrintsToThePdfPrinter()
        {
            // Starting a second early lets a PDF whose timestamp rounds down still count as new.
            DateTime before = DateTime.Now.AddSeconds(-1);
            VPrintHelper.PrintText(Page);
            string pdf = NewPdf(before);
            string text = Text(pdf);
            Assert.Contains("烤炉标签", text);
            Assert.Contains("批次 7", text);
            // a bar code with nothing to encode still lets the rest of the page print
            before = DateTime.Now.AddSeconds(-1);
            VPrintHelper.PrintText(Page.Replace("ABC12345", ""));
            Assert.Contains("批次 7", Text(NewPdf(before)));
        }

        [Fact]
        public void PeachServerPrintsAPageAndAnswersFinish()
        {
            Assert.True(VPeachServer.Start());
            try
            {
                DateTime before = DateTime.Now.AddSeconds(-1);
                using (TcpClient c = new TcpClient("127.0.0.1", 8899))
                {
                    // The receive timeout keeps the read of the answer from hanging forever if the
                    // server never replies.
                    c.ReceiveTimeout = 30000;
                    byte[] b = Encoding.Default.GetBytes("noise" + Page);
                    // sent in two reads that split the first character of the title
                    int cut = Encoding.Default.GetByteCount("noise" + Page.Substring(0, Page.IndexOf('烤'))) + 1;
                    c.GetStream().Write(b, 0, cut);
                    // The pause makes it likely that the two writes arrive at the server as
                    // separate reads.
                    System.Threading.Thread.Sleep(300);
                    c.GetStream().Write(b, cut, b.Length - cut);
                    byte[] buf = new byte[64];
                    int n = c.GetStream().Read(buf, 0, buf.Length);
                    // The server's whole reply must be exactly the text [finish].
                    Assert.Equal("[finish]", Encoding.Default.GetString(buf, 0, n));
                }
                Assert.Contains("烤炉标签", Text(NewPdf(before)));
            }
            finally
            {
                VPeachServer.Stop();
            }
        }
    }
}
