/*
 * xUnit tests for the helper library. They write files under the application path, read them back,
 * and wrap control use in Ui.Run. They cover CSV writing and loading of tables, grids and single
 * rows, the binary sample file and its CSV export, the short-form JSON reader and writer, the
 * property manager over JSON, the logs and several small helpers. Tests reuse the same files, such
 * as t.csv, s.csv and the log folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZALVARO.Tests
{
    public class DataTests
    {
        /// <summary>
        /// All test files are placed relative to VPath.GetAppPath().
        /// </summary>
        static string Path_(string name) { return Path.Combine(VPath.GetAppPath(), name); }

        /// <summary>
        /// This converts LoadCSV's list of row lists into string arrays so Assert.Equal can compare
        /// whole tables; each cell must be a string or the Cast throws.
        /// </summary>
        static string[][] Rows(List<object> t) { return t.Select(r => ((List<object>)r).Cast<string>().ToArray()).ToArray(); }

        [Fact]
        public void CsvWritesGridsAndTablesAndLoadsThemBack()
        {
            string f = Path_("t.csv");
            DataTable tbl = new DataTable();
            tbl.Columns.Add("名");
            tbl.Columns.Add("值");
            // The cells hold quotes, a comma, a line break and empty text, so a matching reload
            // shows that LoadCSV undoes the quoting.
            tbl.Rows.Add("a\"b", "z");
            tbl.Rows.Add("1,2", "\"");
            tbl.Rows.Add("", "x\r\ny");
            tbl.Rows.Add("\"", "");
            VCsvHelper.WriteCSV(f, tbl);
            // The header row comes first, then the rows in insertion order.
            Assert.Equal(new[] { new[] { "名", "值" }, new[] { "a\"b", "z" }, new[] { "1,2", "\"" }, new[] { "", "x\r\ny" }, new[] { "\"", "" } }, Rows(VCsvHelper.LoadCSV(f)));

            Ui.Run(() =>
            {
                DataGridView g = new DataGridView();
                g.Columns.Add("c1", "列1");
                g.Columns.Add("c2", "列2");
                g.Rows.Add("7", "\"q\"");
                VCsvHelper.WriteCSV(f, g, true);
                // The assert checks that writing the grid leaves AllowUserToAddRows at its default
                // of true.
                Assert.True(g.AllowUserToAddRows);
            });
            // Header texts, not column names, form the first row, and only two rows come back, so
            // this write replaced the earlier file.
            Assert.Equal(new[] { new[] { "列1", "列2" }, new[] { "7", "\"q\"" } }, Rows(VCsvHelper.LoadCSV(f)));
            // A plain value write appends one row: after header and grid row it is index 2, the
            // next one is index 3, and the int 9 reads back as "9".
            VCsvHelper.WriteCSV(f, "8", 9);
            Assert.Equal(new[] { "8", "9" }, Rows(VCsvHelper.LoadCSV(f))[2]);
            // Empty values at both ends survive as empty cells.
            VCsvHelper.WriteCSV(f, "", "a", "");
            Assert.Equal(new[] { "", "a", "" }, Rows(VCsvHelper.LoadCSV(f))[3]);
        }

        [Fact]
        public void SampleFileGoesToCsvAndIsQueriedBySeries()
        {
            DateTime day = new DateTime(2026, 1, 2);
            // The day's file is deleted first so the reads see only the two samples written here.
            File.Delete(Path_("samples/2026-01-02.bin"));
            Directory.CreateDirectory(Path_("samples"));
            VSampleApi.Write(day.AddSeconds(10), new short[] { 1, 2, 3 }, 3);
            VSampleApi.Write(day.AddSeconds(20), new short[] { 4, 5, 6 }, 3);
            VSampleApi.Close();
            // Series index 1 is the second value of each sample, so the query gives 2 and 5 at 10
            // and 20 seconds into the day; index 3 is past the three values and gives nothing.
            List<WDSample> s = VSampleApi.Query(day, 1);
            Assert.Equal(new[] { 10, 20 }, s.Select(x => x.secondes));
            Assert.Equal(new short[] { 2, 5 }, s.Select(x => x.val));
            Assert.Empty(VSampleApi.Query(day, 3));
            Assert.True(VSampleApi.ToCSV(Path_("samples/2026-01-02.bin"), Path_("s.csv")));
            // Each CSV line is the seconds followed by the sample's values.
            Assert.Equal(new[] { "10,1,2,3", "20,4,5,6" }, File.ReadAllLines(Path_("s.csv")));
            // A missing source file makes ToCSV return false.
            Assert.False(VSampleApi.ToCSV(Path_("samples/none.bin"), Path_("s.csv")));
        }

        [Fact]
        public void JsonDecodesTheShortFormAndEncodesBack()
        {
            // The short form allows unquoted keys, #RRGGBB colours, null and // comments; #FF0000
            // gives red 255.
            VJsonElement e = VJson.Decode("{ name: \"炉\\\"1\", n: 3, f: 1.5, ok: true, c: #FF0000, list: [1, \"a\", null], // 注释\n sub: { k: -2 } }");
            Assert.Equal("炉\"1", e["name"].asString());
            Assert.Equal(3, e["n"].asInt32());
            Assert.Equal(1.5, e["f"].asDouble());
            Assert.True(e["ok"].asBoolean());
            Assert.Equal(255, e["c"].asColor().R);
            Assert.Equal(3, e["list"].Length);
            Assert.True(e["list"][2].IsNull);
            Assert.Equal(-2, e["sub"]["k"].asInt32());
            // A missing key gives an element whose IsNull is true, while malformed text makes
            // Decode return null.
            Assert.True(e["missing"].IsNull);
            Assert.Null(VJson.Decode("{ broken: "));
            // Encoding and decoding again must keep the escaped quote and the array items.
            VJsonElement back = VJson.Decode(VJson.Encode(e));
            Assert.Equal("炉\"1", back["name"].asString());
            Assert.Equal("a", back["list"][1].asString());
            // Add with a key builds an object and Add with only a value builds an array; ToString
            // gives compact JSON.
            Assert.Equal("{\"x\":[1,\"y\"]}", new VJsonElement().Add("x", new VJsonElement().Add(1).Add("y")).ToString());
            // numbers: exponent, past the int range, leading point, a comment after the value,
            // and a decimal point under a culture that writes a comma
            System.Globalization.CultureInfo was = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so this checks that numbers are parsed and
            // written with a point whatever the culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                VJsonElement n = VJson.Decode("{ a: 1e3, b: 3000000000, c: .5, d: 7 // 注释\n , s: \"2.5\" }");
                // 3000000000 is past Int32.MaxValue and still reads as a double, and the comment
                // after 7 is skipped.
                Assert.Equal(new[] { 1000.0, 3000000000.0, 0.5, 7 }, new[] { "a", "b", "c", "d" }.Select(k => n[k].asDouble()));
                // asDouble also converts the string "2.5".
                Assert.Equal(2.5, n["s"].asDouble());
                // The float 0.25f is written as 0.25, not with float noise.
                Assert.Equal("[1.5,0.25]", new VJsonElement().Add(1.5).Add(0.25f).ToString());
            }
            finally
            {
                // The culture is restored in finally so a failed assert does not leave later tests
                // running under de-DE.
                System.Threading.Thread.CurrentThread.CurrentCulture = was;
            }
        }

        [Fact]
        public void PropertyManagerShowsAndEditsJsonValuesInAPropertyGrid()
        {
            // Each property is an object with Value and optional Category, Description and
            // IsColor.
            VJsonElement el = VJson.Decode("{ speed: { Value: 12, Category: \"电机\", Description: \"速度\" }, color: { Value: \"#00FF00\", IsColor: true } }");
            VPropertyManager pm = new VPropertyManager(el);
            Ui.Run(() =>
            {
                PropertyGrid grid = new PropertyGrid { SelectedObject = pm };
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(pm, new Attribute[0]);
                // Values come back typed: 12 as an int, and IsColor turns the "#00FF00" string
                // into a Color.
                Assert.Equal(12, props["speed"].GetValue(pm));
                Assert.Equal("电机", props["speed"].Category);
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), ((Color)props["color"].GetValue(pm)).ToArgb());
                props["speed"].SetValue(pm, 15);
                // Setting through the descriptors writes into the same JSON element, and Color.Red
                // is stored as "Red".
                props["color"].SetValue(pm, Color.Red);
            });
            Assert.Equal(15, el["speed"]["Value"].asInt32());
            Assert.Equal("Red", el["color"]["Value"].asString());
        }

        [Fact]
        public void LogsGoToFileTextBoxAndFilter()
        {
            // A unique marker keeps these lines apart from log lines of other runs that share the
            // folder.
            string marker = "日志-" + Guid.NewGuid().ToString("N");
            TextBox tb = Ui.Run(() => new TextBox { Multiline = true });
            Ui.Run(() => { VLog.UpdateTextBox(tb); VLog.AddLog(marker + " a"); VLog.AddError(marker + " b"); VLog.AddLog("other"); VLog.FlushLog(); });
            // Files are opened with FileShare.ReadWrite so reading does not fail while the logger
            // has them open for writing; OPT_ files are left out.
            string log = string.Concat(Directory.GetFiles(Path_("log"), "*.log").Where(f => !Path.GetFileName(f).StartsWith("OPT_")).Select(f => new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
            Assert.Contains(marker + " a", log);
            // Errors are written with an [ERROR] prefix right before the text.
            Assert.Contains("[ERROR]" + marker + " b", log);
            Ui.Run(() => VLog.Filter(marker));
            // After filtering by the marker, only the two marked lines are left in the text box.
            Assert.Equal(2, Ui.Run(() => tb.Lines.Count(l => l.Length > 0)));
            // Filter and text box are reset so later logging in other tests does not reach this
            // box.
            Ui.Run(() => { VLog.Filter(null); VLog.UpdateTextBox(null); });

            VOptLog.AddLog("D100", "温度", marker);
            // Operation log lines go to a per-day OPT_ file in the form [address][name]:text.
            Assert.Contains("[D100][温度]:" + marker, File.ReadAllText(Path_("log/OPT_" + DateTime.Now.ToString("yyyyMMdd") + ".log")));
        }

        [Fact]
        public void SmallHelpers()
        {
            // Check accepts the first string and rejects it with a different last character, with
            // different first two characters, and when truncated.
            Assert.True(VIDCard.Check("11010519491231002X"));
            Assert.False(VIDCard.Check("110105194912310021"));
            Assert.False(VIDCard.Check("99010519491231002X"));
            Assert.False(VIDCard.Check("1101051949"));

            // The TD call with two numbers leads to a colspan attribute, and SetColWidth(1, 80) to
            // a col element of 80px.
            string html = new VHtmlTable().SetHead("报表").SetCellWidth(50).SetColWidth(1, 80).TR().TD("a").TD(2, 1, "b").TR().TD("c").MakeHtml("T");
            Assert.Contains("<title>T</title>", html);
            Assert.Contains("<col style='width:80px'></col>", html);
            Assert.Contains("colspan", html);

            // The four added values hold one duplicate; RemoveSame leaves three, GetInStatement
            // lists them ascending in parentheses, and an empty set gives ().
            VStatistics st = VStatistics.FN;
            st.Clear();
            st.AddData(new[] { 5, 3 });
            st.AddData(new[] { 3, 9 });
            st.RemoveSame();
            Assert.Equal(3, st.GetCount());
            Assert.Equal("(3,5,9)", st.GetInStatement());
            st.Clear();
            Assert.Equal("()", st.GetInStatement());

            string flag = Path_("shell.flag");
            File.Delete(flag);
            // The file check right after each call relies on the command having finished, and
            // touch must be on the path.
            VShell.syncHideExec("touch", flag);
            Assert.True(File.Exists(flag));
            File.Delete(flag);
            VShell.syncShowExec("touch", flag);
            Assert.True(File.Exists(flag));

            // SWAP reverses byte order: 0x1234 gives 0x3412 and 0x12345678 gives 0x78563412.
            Assert.Equal((ushort)0x3412, VWin32Api.SWAP((ushort)0x1234));
            Assert.Equal(0x78563412u, VWin32Api.SWAP(0x12345678u));
            // Each byte becomes two upper-case hex digits followed by a space.
            Assert.Equal("01 AB ", VWin32Api.GetHexString(new byte[] { 1, 0xab }));
            RectangleF b = VWin32Api.CreateRoundedRectanglePath(new Rectangle(0, 0, 40, 20), 5).GetBounds();
            // After rounding, the rounded path's bounds equal the 40 by 20 rectangle.
            Assert.Equal(new[] { 0, 0, 40, 20 }, new[] { b.X, b.Y, b.Width, b.Height }.Select(v => (int)Math.Round(v)));
        }
    }
}
