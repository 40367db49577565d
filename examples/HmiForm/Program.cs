using System;
using System.Drawing;
using System.Windows.Forms;
using ZALVARO;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Form f = new Form { Text = "HMI", Width = 300, Height = 180 };
        // the button comes first and takes the focus: a focused box is not refreshed
        f.Controls.Add(new PlcButton { Text = "风机", Left = 110, Top = 70, PlcAddressAction = "M21", PlcAddressWatch = "M21", PlcButtonType = ButtonType.Swap,
            PlcStyles = new[] { new ButtonStyle { Text = "风机停", Value = 0, BackColor = Color.Red }, new ButtonStyle { Text = "风机开", Value = 1, BackColor = Color.Lime } } });
        f.Controls.Add(new Label { Text = "温度(D100)", Left = 10, Top = 13, Width = 90 });
        // PlcNumberStyle = { ... } has no new, so it sets properties on the object the text box
        // already holds rather than replacing it.
        f.Controls.Add(new PlcTextBox { Tag = "温度", Left = 110, Top = 10, PlcShowSoon = true, PlcNumberStyle = { Address = "D100", Decimals = 1, IsDWord = false } });
        f.Controls.Add(new Label { Text = "状态(D120)", Left = 10, Top = 43, Width = 90 });
        f.Controls.Add(new PlcTextBox { Tag = "状态", Left = 110, Top = 40, PlcShowSoon = true, PlcNumberStyle = { Address = "D120", NumberType = VNumberType.Hex, IsDWord = false } });
        VHmiApi api = new VHmiApi();
        f.Load += (o, e) =>
        {
            VUiUpdater.InitUpdater(f.Handle);
            api.InitForm(f);
            api.MB = new VPlcXinje("127.0.0.1", 502);
            api.StartUpdate();
        };
        f.FormClosed += (o, e) => api.StopUpdate();
        Application.Run(f);
    }
}
