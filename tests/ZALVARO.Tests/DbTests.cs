/*
 * Integration tests for the database layer, run against a MySQL test database. The static
 * constructor points VDBApi at that database once. Table rebuilds tb_oven with numbered rows
 * before a test reads it. Each test then covers one area: plain queries, JSON record sets and
 * transactions, login against tb_user, VSqlMaker statements, the RecordDialog add, edit and browse
 * flows, DBInput types, VPageMan paging and deletion, and the dlgQueryCustom condition builder
 * with its saved files. The tests' own inserts and checks go through the parameterised Sql helper,
 * so the expected values do not depend on the quoting done by the code under test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Xunit;

namespace ZALVARO.Tests
{
    /// <summary>
    /// A record dialog as a caller of the library hands one in: a subclass with strTblName.
    /// </summary>
    public class OvenRecordDialog : RecordDialog
    {
        /// <summary>
        /// Names the same table that each test also passes to SetTblName.
        /// </summary>
        public static string strTblName = "tb_oven";
        /// <summary>
        /// Each DBInput ties its control to one tb_oven column through DBField, and DBInputType
        /// picks the editor; the tests later cast DBControl to TextBox for Integer and to CheckBox
        /// for CheckBox.
        /// </summary>
        public DBInput dbiName = new DBInput { Name = "dbiName", DBField = "name", DBInputType = DBInputType.Text };
        public DBInput dbiTemp = new DBInput { Name = "dbiTemp", DBField = "temp", DBInputType = DBInputType.Integer };
        public DBInput dbiOn = new DBInput { Name = "dbiOn", DBField = "enabled", DBInputType = DBInputType.CheckBox };

        public OvenRecordDialog()
        {
            // The inputs are children of the dialog before it loads, so they already exist when
            // OnLoaded runs.
            Controls.AddRange(new Control[] { dbiName, dbiTemp, dbiOn });
            // OnLoaded is hooked to Load, so it runs when ShowAdd or ShowRecord shows the dialog,
            // after the constructor has finished.
            Load += (o, e) => OnLoaded();
        }
    }

    public class DbTests
    {
        static DbTests()
        {
            // Runs once, before the first test of the class, so every VDBApi call in these tests
            // uses the test database.
            VDBApi.Init(Conn);
        }

        /// <summary>
        /// Shared by VDBApi.Init and the Sql helper, so both sides see the same database.
        /// </summary>
        const string Conn = "server=127.0.0.1;port=3307;user id=zalvaro;password=zalvaro;database=zalvaro_test;charset=utf8mb4;SslMode=none";

        /// <summary>
        /// The tests' own SQL, with its values as parameters @p0, @p1 ...
        /// </summary>
        static object Sql(string sql, params object[] args)
        {
            // Each call opens its own connection, and the using blocks dispose it, so the helper
            // keeps no state between tests.
            using (MySqlConnection c = new MySqlConnection(Conn))
            using (MySqlCommand cmd = new MySqlCommand(sql, c))
            {
                c.Open();
                // Argument i binds to @pi, so the SQL must name @p0, @p1 ... in argument order;
                // ("... VALUES (@p0, @p1 ...", "炉1", 101) binds @p0 to 炉1 and @p1 to 101.
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                object o = cmd.ExecuteScalar();
                // No row gives null, which lets a test assert that a deleted row is gone; DBNull
                // converts to an empty string and numbers become text, so a count of 3 comes back
                // as "3".
                return o == null ? null : Convert.ToString(o);
            }
        }

        /// <summary>
        /// Row i gets name 炉i, temp 100+i, enabled 1 and rate 0.5, and ids start at 1 because the
        /// table is dropped first; rows = 0 leaves it empty.
        /// </summary>
        static void Table(int rows)
        {
            VDBApi.Execute("DROP TABLE IF EXISTS tb_oven");
            // CREATE TABLE affects no rows, so success returns 0, which differs from the -1 a
            // failing statement gives below.
            Assert.Equal(0, VDBApi.Execute("CREATE TABLE tb_oven (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40), temp INT, enabled INT, rate DOUBLE)"));
            for (int i = 1; i <= rows; i++)
            {
                Sql("INSERT INTO tb_oven (name, temp, enabled, rate) VALUES (@p0, @p1, 1, 0.5)", "炉" + i, 100 + i);
            }
        }

        [Fact]
        public void ExecuteQueryReadJsonAndTransactions()
        {
            Table(3);
            VDataReader r = VDBApi.Query("SELECT name, temp FROM tb_oven ORDER BY id");
            Assert.True(r.HasRows);
            Assert.True(r.Read());
            // ReadRow returns every selected column as text, so temp 101 comes back as "101".
            Assert.Equal(new[] { "炉1", "101" }, r.ReadRow());
            // GetFieldIndex maps "temp" to its position, 1 here, for the typed ReadInt32.
            Assert.Equal(101, r.ReadInt32(r.GetFieldIndex("temp")));
            Assert.Equal("3", VDBApi.Read("SELECT count(*) FROM tb_oven"));

            // DESC puts id 3 first, so row 0 is 炉3 and row 2 is id 1; cells are addressed as (row,
            // field), both from zero.
            VJsonRecordSet rs = VDBApi.QueryJson("SELECT id, name, rate FROM tb_oven ORDER BY id DESC");
            Assert.Equal(3, rs.RowCount);
            Assert.Equal(3, rs.FieldCount);
            Assert.Equal("name", rs.GetFieldName(1));
            Assert.Equal("炉3", rs.ReadText(0, rs.GetFieldIndex("name")));
            // Row 2, field 2 is the rate of id 1, which Table set to 0.5.
            Assert.Equal(0.5, rs.ReadDouble(2, 2));
            Assert.Contains("\"炉2\"", rs.MakeJson());

            // A failing statement returns -1 instead of throwing and leaves a message in
            // LAST_ERROR; QueryJson on the same failure gives a record set with no rows.
            Assert.Equal(-1, VDBApi.Execute("SELECT * FROM no_such_table"));
            Assert.NotEqual("", VDBApi.LAST_ERROR);
            Assert.False(VDBApi.QueryJson("SELECT * FROM no_such_table").HasRows);

            // The rolled-back delete leaves all 3 rows; the committed one removes only the lowest
            // id, leaving 2.
            using (VTransaction t = VDBApi.BeginTrans())
            {
                VDBApi.Execute("DELETE FROM tb_oven");
                t.Rollback();
            }
            Assert.Equal("3", VDBApi.Read("SELECT count(*) FROM tb_oven"));
            using (VTransaction t = VDBApi.BeginTrans())
            {
                VDBApi.Execute("DELETE FROM tb_oven ORDER BY id LIMIT 1");
                t.Commit();
            }
            Assert.Equal("2", VDBApi.Read("SELECT count(*) FROM tb_oven"));
        }

        [Fact]
        public void LoginAndPasswordChangeAgainstTbUser()
        {
            // tb_user is rebuilt with one user whose hash comes from VDBApi's private MakeMD5,
            // reached by reflection, over the password followed by the user name, so the stored
            // value matches what Login checks.
            VDBApi.Execute("DROP TABLE IF EXISTS tb_user");
            VDBApi.Execute("CREATE TABLE tb_user (user VARCHAR(20) PRIMARY KEY, pwd VARCHAR(40), roleId INT)");
            string hash = (string)typeof(VDBApi).GetMethod("MakeMD5", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "pw1" + "op'1" });
            // The quote in the user name must survive Login's and ModifyPwd's lookups; roleId 2 is
            // what a matching Login returns.
            Sql("INSERT INTO tb_user VALUES (@p0, @p1, 2)", "op'1", hash);
            // Login gives the roleId as text on a match, and null for a wrong password or for the
            // injection-shaped name, which must match no row.
            Assert.Equal("2", VDBApi.Login("op'1", "pw1"));
            Assert.Null(VDBApi.Login("op'1", "bad"));
            Assert.Null(VDBApi.Login("x' or '1'='1", "pw1"));
            // ModifyPwd returns the rows changed: 0 when the old password is wrong, 1 when it
            // matches; afterwards only the new password logs in.
            Assert.Equal(0, VDBApi.ModifyPwd("op'1", "bad", "pw2"));
            Assert.Equal(1, VDBApi.ModifyPwd("op'1", "pw1", "pw2"));
            Assert.Null(VDBApi.Login("op'1", "pw1"));
            Assert.Equal("2", VDBApi.Login("op'1", "pw2"));
        }

        [Fact]
        public void SqlMakerBuildsEscapedInsertAndUpdate()
        {
            Table(0);
            // PrimaryField names the key column that MakeSqlUpdate pairs with PrimaryValue.
            VSqlMaker m = new VSqlMaker { TableName = "tb_oven", PrimaryField = "id" };
            // A quote and a backslash must both survive escaping for the exact read-back to match.
            m.SetField("name", "O'Neil\\炉");
            m.SetField("temp", 150);
            // A bool goes into the INT column enabled, and a null rate reads back as an empty
            // string at field 4.
            m.SetField("enabled", true);
            m.SetField("rate", null);
            Assert.Equal(1, VDBApi.Execute(m.MakeSqlInsert()));
            VJsonRecordSet rs = VDBApi.QueryJson("SELECT * FROM tb_oven");
            Assert.Equal("O'Neil\\炉", rs.ReadText(0, 1));
            Assert.Equal(150, rs.ReadInt32(0, 2));
            Assert.Equal("", rs.ReadText(0, 4));
            // SELECT * orders the fields id, name, temp, enabled, rate; the new id becomes
            // PrimaryValue and the second SetField for temp replaces 150, so the update writes 160
            // to that row.
            m.PrimaryValue = rs.ReadText(0, 0);
            m.SetField("temp", "160");
            Assert.Equal(1, VDBApi.Execute(m.MakeSqlUpdate()));
            Assert.Equal("160", VDBApi.Read("SELECT temp FROM tb_oven"));
        }

        [Fact]
        public void RecordDialogAddsEditsAndBrowses()
        {
            // With one row already there, the added record gets id 2 and is the last by id when
            // the edit and browse dialogs load it.
            Table(1);
            OvenRecordDialog add = new OvenRecordDialog();
            add.SetTblName("tb_oven", "id");
            // The inputs are filled through Value, as text even for the check box, and the
            // dialog's own btnOK saves them and closes with OK.
            DialogResult r = Ui.Modal<OvenRecordDialog, DialogResult>(() => add.ShowAdd(), d =>
            {
                d.dbiName.Value = "新炉";
                d.dbiTemp.Value = "175";
                d.dbiOn.Value = "1";
                Ui.Field<Button>(d, "btnOK").PerformClick();
            });
            Assert.Equal(DialogResult.OK, r);
            // concat returns both stored values in one scalar: temp 175 and enabled 1.
            Assert.Equal("175|1", Sql("SELECT concat(temp, '|', enabled) FROM tb_oven WHERE name = @p0", "新炉"));

            // rs holds the newly added row, and the same record set goes to both the edit dialog
            // and the browse dialog.
            VJsonRecordSet rs = VDBApi.QueryJson("SELECT * FROM tb_oven ORDER BY id DESC LIMIT 1");
            OvenRecordDialog edit = new OvenRecordDialog();
            edit.SetTblName("tb_oven", "id");
            // With true the record opens for editing: the inputs show the stored values, the check
            // box is ticked from enabled 1, and OK writes the changed temp back.
            Ui.Modal<OvenRecordDialog, DialogResult>(() => edit.ShowRecord(rs, true), d =>
            {
                Assert.Equal("175", d.dbiTemp.Value);
                Assert.True(((CheckBox)d.dbiOn.DBControl).Checked);
                d.dbiTemp.Value = "180";
                Ui.Field<Button>(d, "btnOK").PerformClick();
            });
            Assert.Equal("180", Sql("SELECT temp FROM tb_oven WHERE name = @p0", "新炉"));

            OvenRecordDialog browse = new OvenRecordDialog();
            browse.SetTblName("tb_oven", "id");
            // With false the record is only browsed: the Integer box is read-only, the check box
            // is disabled, and OK saves nothing, so temp stays 180.
            Ui.Modal<OvenRecordDialog, DialogResult>(() => browse.ShowRecord(rs, false), d =>
            {
                Assert.True(((TextBox)d.dbiTemp.DBControl).ReadOnly);
                Assert.False(d.dbiOn.DBControl.Enabled);
                d.dbiTemp.Value = "999";
                Ui.Field<Button>(d, "btnOK").PerformClick();
            });
            Assert.Equal("180", Sql("SELECT temp FROM tb_oven WHERE name = @p0", "新炉"));
        }

        [Fact]
        public void DbInputTypesAndComboFromSql()
        {
            Table(2);
            Ui.Run(() =>
            {
                // Each text-like type hands back the same text it was given.
                foreach (DBInputType t in new[] { DBInputType.Text, DBInputType.TextM, DBInputType.Integer, DBInputType.Float })
                {
                    DBInput i = new DBInput { DBInputType = t };
                    i.Value = "12";
                    Assert.Equal("12", i.Value);
                }
                DBInput cb = new DBInput { DBInputType = DBInputType.ComboBox };
                // One item per row of the query, and the first is selected, so Value is 炉1 with 2
                // items.
                cb.InitComboBox("SELECT name FROM tb_oven ORDER BY id");
                Assert.Equal("炉1", cb.Value);
                Assert.Equal(2, ((ComboBox)cb.DBControl).Items.Count);
                DBInput chk = new DBInput { DBInputType = DBInputType.CheckBox };
                // The check box takes and gives "1" for checked.
                chk.Value = "1";
                Assert.Equal("1", chk.Value);
            });
        }

        [Fact]
        public void PageManagerPagesRefreshesAndDeletes()
        {
            // 45 rows at 40 per page make 2 pages, and the second page holds 5 rows.
            Table(45);
            MyDataGridView dgv = null;
            ToolStrip page = null, main = null;
            // The key column id comes first in FieldStatement, so GetRecord later finds it at
            // field 0.
            VPageMan pm = new VPageMan("tb_oven", "id") { FieldStatement = "id, name, temp ", FromStatement = " FROM tb_oven ", OrderByStatement = " ORDER BY id" };
            Ui.Run(() =>
            {
                dgv = new MyDataGridView { SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
                foreach (string c in new[] { "id", "name", "temp" }) dgv.Columns.Add(c, c);
                page = new ToolStrip();
                // Init is handed strips whose items carry these names, and the test drives paging
                // and deletion through the same names.
                foreach (string b in new[] { "btnFirstPage", "btnPrevPage", "btnNextPage", "btnLastPage", "btnSkip" }) page.Items.Add(new ToolStripButton(b) { Name = b });
                page.Items.Add(new ToolStripTextBox { Name = "tbPageIndex" });
                page.Items.Add(new ToolStripLabel { Name = "tslInfo" });
                main = new ToolStrip();
                foreach (string b in new[] { "btnDel", "btnRefresh" }) main.Items.Add(new ToolStripButton(b) { Name = b });
                // The grid sits on a live form before Init and RefreshQuery fill it.
                Ui.Host.Controls.Add(dgv);
                pm.Init(dgv, page, main);
                pm.RefreshQuery();
            });
            Func<string, object> cell = c => Ui.Run(() => dgv.Rows[0].Cells[0].Value);
            Assert.Equal(40, Ui.Run(() => dgv.RowCount));
            // The info label reports 45 records, 2 pages, and page 1 as the current page.
            Assert.Equal("共 45 条记录,  共 2 页, 当前第 1 页", Ui.Run(() => page.Items["tslInfo"].Text));
            Ui.Run(() => page.Items["btnNextPage"].PerformClick());
            Assert.Equal(5, Ui.Run(() => dgv.RowCount));
            Assert.Equal("41", cell("id"));
            // Next on the last page goes back to page 1, whose first id is 1.
            Ui.Run(() => page.Items["btnNextPage"].PerformClick());
            Assert.Equal("1", cell("id"));

            // The WHERE clause keeps temps 141-145, which are ids 41-45, so the result is one page
            // of 5 rows.
            Ui.Run(() => pm.DoQurey(" WHERE temp > 140 "));
            Assert.Equal(5, Ui.Run(() => dgv.RowCount));
            // The second row holds id 42, and GetRecord returns the selected row as a record set.
            Ui.Run(() => { dgv.ClearSelection(); dgv.Rows[1].Selected = true; });
            Assert.Equal("42", pm.GetRecord().ReadText(0, 0));
            // Deleting first asks for confirmation and then reports the removal; after that the
            // grid is down to 4 rows and id 42 is gone from the table.
            Func<object> del = Ui.Start(() => { main.Items["btnDel"].PerformClick(); });
            Assert.Contains("确认您要删除", Ui.AnswerBox(0));
            Assert.Contains("记录已经删除", Ui.CloseBox());
            del();
            Assert.Equal(4, Ui.Run(() => dgv.RowCount));
            Assert.Null(Sql("SELECT id FROM tb_oven WHERE id = @p0", 42));
        }

        [Fact]
        public void CustomQueryBuildsSavesLoadsAndDeletesConditions()
        {
            // the build made the empty QUERY folder beside the exe
            string saved = Path.Combine(VPath.GetAppPath(), "QUERY", "tb_oven.热炉.json");
            // Removes any file left from before, so the save below starts with no stored query of
            // that name.
            File.Delete(saved);
            // AddField returns the dialog, so calls chain; each pairs the caption shown in the
            // field list with its column.
            dlgQueryCustom q = Ui.Run(() => new dlgQueryCustom { TableName = "tb_oven" }.AddField("名称", "name").AddField("温度", "temp"));
            Func<DialogResult> shown = Ui.Start(() => q.ShowDialog());
            Ui.Open<dlgQueryCustom>();
            Ui.Run(() =>
            {
                DBInput fld = Ui.Field<DBInput>(q, "dbiField"), opt = Ui.Field<DBInput>(q, "dbiOpt"), val = Ui.Field<DBInput>(q, "dbiValue");
                // Fields and operators are picked by caption; the first pair becomes temp > '120'
                // and the second a like match on name.
                fld.Value = "温度"; opt.Value = "大于"; val.Value = "120";
                Ui.Field<ToolStripButton>(q, "btnAdd").PerformClick();
                fld.Value = "名称"; opt.Value = "包含"; val.Value = "炉'2";
                Ui.Field<ToolStripButton>(q, "btnAdd").PerformClick();
            });
            // Saving asks for a name through an InputBox and reports success; the name 热炉 ends up
            // in the file name tb_oven.热炉.json.
            Func<object> save = Ui.Start(() => { Ui.Field<ToolStripButton>(q, "btnSave").PerformClick(); });
            InputBox box = Ui.Open<InputBox>();
            Ui.Run(() => { Ui.Field<TextBox>(box, "tbValue").Text = "热炉"; Ui.Field<Button>(box, "btnOK").PerformClick(); });
            Assert.Contains("保存查询成功", Ui.CloseBox());
            save();
            Ui.Click(q, "btnOK");
            Assert.Equal(DialogResult.OK, shown());
            // Conditions are joined with and, values are quoted as text, the quote in 炉'2 is
            // doubled, and the contains operator wraps the value in % for like.
            Assert.Equal("WHERE temp > '120' and name like '%炉''2%'", q.WhereStatement);
            Table(3);
            // Over 3 rows (temps 101-103), raising the bound to 102 and matching just 炉 leaves
            // only id 3, which shows the built clause runs as valid SQL.
            Assert.Equal("1", VDBApi.Read("SELECT count(*) FROM tb_oven " + q.WhereStatement.Replace("'120'", "'102'").Replace("炉''2", "炉")));

            // a new dialog lists the saved query; choosing it loads its conditions, 删除查询 removes it
            q = Ui.Run(() => new dlgQueryCustom { TableName = "tb_oven" });
            shown = Ui.Start(() => q.ShowDialog());
            Ui.Open<dlgQueryCustom>();
            // cbHistory lists saved queries by name, and choosing 热炉 loads its two conditions into
            // dgvMain.
            ToolStripComboBox history = Ui.Field<ToolStripComboBox>(q, "cbHistory");
            Ui.Run(() => history.SelectedIndex = history.Items.IndexOf("热炉"));
            Assert.Equal(2, Ui.Run(() => Ui.Field<MyDataGridView>(q, "dgvMain").GetDataCount()));
            // btnDelHistory deletes the chosen query's file, reports it, and drops the name from
            // the list.
            Func<object> del = Ui.Start(() => Ui.Field<ToolStripButton>(q, "btnDelHistory").PerformClick());
            Assert.Contains("删除查询成功", Ui.CloseBox());
            del();
            Assert.False(File.Exists(saved));
            Assert.DoesNotContain("热炉", Ui.Run(() => history.Items.Cast<string>().ToArray()));
            // The dialog is closed directly, and shown() then waits for ShowDialog to return, so
            // no dialog is left open.
            Ui.Run(() => q.Close());
            shown();
        }
    }
}
