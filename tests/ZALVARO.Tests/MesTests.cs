using System;
using System.IO;
using SDL2.Dependency.Common;
using Xunit;

namespace ZALVARO.Tests
{
    public class MesTests
    {
        /// <summary>
        /// Packs one character per 16-bit word into 20 words with zero padding; text longer than 20
        /// characters throws.
        /// </summary>
        static short[] Text(string s)
        {
            short[] w = new short[20];
            for (int i = 0; i < s.Length; i++) w[i] = (short)s[i];
            return w;
        }

        [Fact]
        public void ExitReportGoesToTheMesAndItsAnswerBackToThePlc()
        {
            string appJson = Path.Combine(VPath.GetAppPath(), "app.json");
            File.WriteAllText(appJson, File.ReadAllText(Path.Combine(VPath.GetAppPath(), "default.json")).Replace("\"EnableXL\": false", "\"EnableXL\": true"));
            System.Net.HttpListener mes = MesStub.Program.Serve("http://127.0.0.1:8090/api/mes/", new[] { "EQ01" });
            VPlcXinje xl = Plc.Connect("127.0.0.4");
            MonitorWindow w = null;
            try
            {
                w = new MonitorWindow();
                MyDataGridView log = Ui.Field<MyDataGridView>(w.Form, "dgvMes");
                xl.WriteMultiWord("D6100", Text(" CARD001 "));
                xl.WriteWord("D6000", 3);
                // With HM20 off, D6000 must still read 3 after 1.5 s.
                Assert.False(Ui.Wait(() => xl.ReadWord("D6000") != 3, 1500));   // waits for HM20
                xl.WriteCoil("HM20", true);
                Assert.True(Ui.Wait(() => xl.ReadWord("D6000") == 10));
                Assert.True(Ui.Wait(() => Ui.Run(() => log.RowCount) == 1));
                // The card was written as " CARD001 " and is logged trimmed.
                Assert.Equal("CARD001", Ui.Run(() => log.Rows[0].Cells[1].Value));
                Assert.Contains("\"EqNo\":\"EQ01\",\"FlowCardNo\":\"CARD001\",\"Opt\":\"Exit\"", (string)log[0][5]);

                xl.WriteMultiWord("D6100", Text(""));
                xl.WriteWord("D6000", 3);
                Assert.True(Ui.Wait(() => xl.ReadWord("D6000") == 11));
                Assert.True(Ui.Wait(() => Ui.Run(() => log.RowCount) == 2));
                // Row 0 is the newest entry, so the second report's error is read from index 0 as
                // well.
                Assert.Contains("empty FlowCardNo", (string)log[0][6]);
            }
            finally
            {
                xl.WriteCoil("HM20", false);
                if (w != null) w.Dispose();
                mes.Close();
                File.Delete(appJson);
            }
        }
    }
}
