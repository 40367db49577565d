/*
 * Checks that MyDataGridView keeps the rows added from the test thread in its own data and changes
 * the visible grid only on RefreshData, and that InputBox.ShowInput writes the typed text to its
 * ref argument on OK and leaves it unchanged on Cancel.
 */
using System.Windows.Forms;
using Xunit;

namespace ZALVARO.Tests
{
    public class LibraryFormsTests
    {
        [Fact]
        public void MyDataGridViewKeepsRowsFilledOffTheUiThreadAndShowsThemOnRefresh()
        {
            MyDataGridView dgv = Ui.Run(() =>
            {
                MyDataGridView g = new MyDataGridView();
                g.Columns.Add("a", "a");
                g.Columns.Add("b", "b");
                Ui.Host.Controls.Add(g);
                return g;
            });
            // worker thread, as VAlarmMan and VMesHelperXL fill it
            dgv.AddRow(new string[] { "M100", "超温" });
            // The second argument is the row tag; after the Insert at 0 this row moves to index 2,
            // where GetRowTag reads "7".
            dgv.AddRow(new string[] { "k1", "v1" }, "7");
            dgv.Insert(0, new string[] { "top", "row" });
            // A match needs every cell to be equal; one differing cell is enough for false.
            Assert.True(dgv.IsExist(new string[] { "M100", "超温" }));
            Assert.False(dgv.IsExist(new string[] { "M100", "x" }));
            Assert.Equal(0, Ui.Run(() => dgv.RowCount));

            Ui.Run(() => dgv.RefreshData());
            Assert.Equal(3, Ui.Run(() => dgv.RowCount));
            Assert.Equal("top", Ui.Run(() => dgv.Rows[0].Cells[0].Value));
            Assert.Equal("7", dgv.GetRowTag(2));

            // dgv[1] is the M100 row; after RemoveRow(0) takes away "top", it becomes row 0, so
            // the refreshed grid shows 改 there.
            dgv[1][1] = "改";
            dgv.RemoveRow(0);
            Ui.Run(() => dgv.RefreshData());
            Assert.Equal("改", Ui.Run(() => dgv.Rows[0].Cells[1].Value));
            Assert.Equal(2, dgv.GetDataCount());
            dgv.CleanRow();
            Ui.Run(() => dgv.RefreshData());
            Assert.Equal(0, Ui.Run(() => dgv.RowCount));
        }

        [Fact]
        public void InputBoxGivesTheTypedTextOnOkAndKeepsTheOldOneOnCancel()
        {
            string v = "old";
            // ShowInput returns the dialog result, and v changes only when OK closes the dialog.
            DialogResult r = Ui.Modal<InputBox, DialogResult>(() => InputBox.ShowInput("输入", "标题", ref v), dlg =>
            {
                Ui.Field<TextBox>(dlg, "tbValue").Text = "new";
                Ui.Field<Button>(dlg, "btnOK").PerformClick();
            });
            Assert.Equal(DialogResult.OK, r);
            Assert.Equal("new", v);

            r = Ui.Modal<InputBox, DialogResult>(() => InputBox.ShowInput("输入", "标题", ref v), dlg =>
            {
                Ui.Field<TextBox>(dlg, "tbValue").Text = "other";
                Ui.Field<Button>(dlg, "btnCancel").PerformClick();
            });
            Assert.Equal(DialogResult.Cancel, r);
            Assert.Equal("new", v);
        }
    }
}
