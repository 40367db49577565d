/*
 * Lets the user build a list of field/operator/value conditions in a virtual-mode grid, save and
 * reload named lists as JSON files, and on OK join them into an SQL WHERE clause. Callers add
 * fields with AddField and set TableName before the dialog loads. Load fills the combo boxes from
 * those lists and scans the QUERY folder for this table's saved queries. Grid rows hold display
 * texts, which are mapped to real column names and operators only when OK builds WhereStatement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
namespace ZALVARO
{
    public partial class dlgQueryCustom : dlgBase
    {
        /// <summary>
        /// Prefix of saved query files, named TableName.queryname.json in the QUERY folder under
        /// the application path.
        /// </summary>
        public string TableName = "";

        List<VNickDefine> m_lstFld = new List<VNickDefine>();
        List<VNickDefine> m_lstOpt = new List<VNickDefine>();

        /// <summary>
        /// Empty until OK is pressed, and stays empty if the grid has no rows.
        /// </summary>
        public string WhereStatement = "";

        public dlgQueryCustom()
        {
            InitializeComponent();
        }

        private void dlgQueryCustom_Load(object sender, EventArgs e)
        {
            m_lstOpt.Add(new VNickDefine("等于", "="));
            m_lstOpt.Add(new VNickDefine("不等于", "<>"));
            m_lstOpt.Add(new VNickDefine("包含", "like"));
            m_lstOpt.Add(new VNickDefine("大于", ">"));
            m_lstOpt.Add(new VNickDefine("小于", "<"));
            m_lstOpt.Add(new VNickDefine("大等于", ">="));
            m_lstOpt.Add(new VNickDefine("小等于", "<="));
            m_lstOpt.Add(new VNickDefine("等于空值", "is null"));
            m_lstOpt.Add(new VNickDefine("不等于空值", "is not null"));

            ComboBox cb = dbiOpt.DBControl as ComboBox;
            cb.Items.AddRange(m_lstOpt.ToArray());
            cb.SelectedIndex = 0;

            cb = dbiField.DBControl as ComboBox;
            // Fields added after Load do not appear, because the combo is filled from m_lstFld at
            // this point.
            cb.Items.AddRange(m_lstFld.ToArray());


            LoadHistoryFile();
        }

        private void LoadHistoryFile()
        {
            string path = VPath.GetAppPath() + "\\QUERY";
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] arr = di.GetFiles(TableName + ".*.json");
            foreach (FileInfo fi in arr)
            {
                // Strips the table prefix with its dot and the five-character .json suffix: with
                // TableName "T", "T.daily.json" (12 chars) gives Substring(2, 5) = "daily".
                string nm = fi.Name.Substring(TableName.Length + 1, fi.Name.Length - 5 - TableName.Length - 1);
                cbHistory.Items.Add(nm);
            }
        }
        /// <summary>
        /// Returns the dialog so several calls can be chained before it is shown.
        /// </summary>
        public dlgQueryCustom AddField(string fldTip, string fldName)
        {
            m_lstFld.Add(new VNickDefine(fldTip, fldName));
            return this;
        }
        private string FindByNick(List<VNickDefine> lst,string nick)
        {
            // Matches on each item's ToString text and takes the first match. With no match it
            // returns null, which OK then appends as empty text.
            VNickDefine ret = lst.Find((VNickDefine s) =>
            {
                return s.ToString().Equals(nick);
            });
            if (ret == null)
            {
                return null;
            }
            return ret.RealName;
        }
        private string EscapeValue(object value)
        {
            string s = Convert.ToString(value);
            // Doubles each backslash and each single quote so the value can sit inside a quoted
            // literal, e.g. a'b\c becomes a''b\\c.
            return s.Replace("\\", "\\\\").Replace("'", "''");
        }
        // 添加
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (dbiField.Value.Trim().Length == 0)
            {
                MessageBox.Show(this, "请选择查询条件需要的字段!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // The grid stores the input texts as they are; btnOK later looks them up by their
            // shown text.
            object[] data = new string[] { dbiField.Value, dbiOpt.Value, dbiValue.Value };
            // Rejects a row equal in all three columns to one already listed.
            if (dgvMain.IsExist(data))
            {
                MessageBox.Show(this, "相同的查询条件在列表中已经存在!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            dgvMain.AddRow(data);
            dgvMain.RefreshData();

            // 重置
            dbiField.Value = null;
            dbiValue.Value = "";
        }
        // 删除
        private void btnDel_Click(object sender, EventArgs e)
        {
            if (dgvMain.SelectedRows.Count <= 0)
            {
                MessageBox.Show(this, "请选择要删除的查询条件!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            int index = dgvMain.SelectedRows[0].Index;
            dgvMain.RemoveRow(index);
            dgvMain.RefreshData();
        }
        // 当前选中发送变化
        private void dgvMain_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvMain.SelectedRows.Count <= 0)
            {
                return;
            }
            // Copies the selected row into the three inputs so it can be changed and written back
            // with the edit button.
            object[] row = dgvMain[dgvMain.SelectedRows[0].Index];
            dbiField.Value = row[0].ToString();
            dbiOpt.Value = row[1].ToString();
            dbiValue.Value = row[2].ToString();
        }

        // 编辑
        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (dgvMain.SelectedRows.Count <= 0)
            {
                return;
            }
            // Overwrites the selected row's three cells with the inputs. Unlike add, no
            // empty-field or duplicate check is made.
            object[] row = dgvMain[dgvMain.SelectedRows[0].Index];
            row[0] = dbiField.Value;
            row[1] = dbiOpt.Value;
            row[2] = dbiValue.Value;
            dgvMain.RefreshData();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string qname="";
            if (InputBox.ShowInput("输入查询名称", "查询名", ref qname) != DialogResult.OK)
            {
                
                return;
            }
            string path = VPath.GetAppPath() + "\\QUERY\\"+TableName+"."+qname+".json";
            if (File.Exists(path))
            {
                if (MessageBox.Show("该查询已经存在, 是否重写该查询？", "提示", MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    return;
                }
            }

            SaveQuery(path);
            MessageBox.Show("保存查询成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        /// <summary>
        /// Writes {"items":[{"fld","opt","val"},...]} with every grid row in order;
        /// cbHistory_SelectedIndexChanged reads the same keys back.
        /// </summary>
        private void SaveQuery(string filename)
        {
            VJsonElement obj = new VJsonElement();
            VJsonElement arr = new VJsonElement();
            int count = dgvMain.GetDataCount();
            for (int i = 0; i < count; i++)
            {
                object[] row = dgvMain[i];
                VJsonElement item = new VJsonElement();
                item.Add("fld", row[0].ToString());
                item.Add("opt", row[1].ToString());
                item.Add("val", row[2].ToString());
                arr.Add(item);
            }
            obj.Add("items", arr);

            File.WriteAllText(filename, obj.ToString());
        }

        private void cbHistory_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Removing the chosen name (删除查询) leaves nothing chosen: there is no file to read.
            if (cbHistory.SelectedIndex < 0) return;
            string qname = cbHistory.Text;
            string path = VPath.GetAppPath() + "\\QUERY\\" + TableName + "." + qname + ".json";
            string text = File.ReadAllText(path);
            VJsonElement obj = VJson.Decode(text);
            // The grid is cleared only after the file is read and decoded, so an exception there
            // leaves the current conditions in place.
            dgvMain.CleanRow();

            VJsonElement arr = obj["items"];
            // A file without an items key loads as an empty list.
            if (arr != null)
            {
                int count = arr.Length;
                for (int i = 0; i < count; i++)
                {
                    VJsonElement item = arr[i];

                    dgvMain.AddRow(new string[]{
                        item["fld"].asString(),
                        item["opt"].asString(),
                        item["val"].asString()
                    });


                }

            }

            dgvMain.RefreshData();
        }

        private void btnDelHistory_Click(object sender, EventArgs e)
        {
            if (cbHistory.SelectedIndex < 0)
            {
                MessageBox.Show("请选择要删除的历史查询", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                string qname = cbHistory.Text;
                // The path is built before RemoveAt, while Text still holds the chosen name.
                string path = VPath.GetAppPath() + "\\QUERY\\" + TableName + "." + qname + ".json";
                cbHistory.Items.RemoveAt(cbHistory.SelectedIndex);
                // The entry leaves the list even if deleting the file then fails; the error is
                // only shown.
                File.Delete(path);
                MessageBox.Show("删除查询成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("操作出错\r\n" + ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            StringBuilder builder = new StringBuilder(1024);

            int count = dgvMain.GetDataCount();
            for (int i = 0; i < count; i++)
            {
                object[] row = dgvMain[i];
                if (i > 0)
                {
                    builder.Append(" and ");
                }


                // Each condition becomes real name, operator and, unless it is a null test, a
                // quoted value, joined by and. Example: a field with text 名称 and real name "name",
                // and rows (名称, 等于, a'b) and (名称, 等于空值, ""), give WHERE name = 'a''b' and name is
                // null .
                builder.Append(FindByNick(m_lstFld, row[0].ToString()) + " ");
                builder.Append(FindByNick(m_lstOpt, row[1].ToString())+" ");

                // row[1] holds the operator's shown text, so the null tests and the like case are
                // chosen by that text.
                if (row[1].Equals("等于空值"))
                {
                    builder.Append("");
                }
                else if (row[1].Equals("不等于空值"))
                {
                    builder.Append("");
                }
                else if (row[1].Equals("包含"))
                {
                    // Contains wraps the value in % wildcards on both sides.
                    builder.Append("'%"+EscapeValue(row[2])+"%'");
                }
                else
                {
                    builder.Append("'"+ EscapeValue(row[2]) +"'");
                }

            }
            this.WhereStatement = builder.ToString();
            if (this.WhereStatement.Length>0)
            {
                this.WhereStatement = "WHERE " + this.WhereStatement;
            }

            // Setting DialogResult lets the caller read WhereStatement once ShowDialog returns OK.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }
    }

}
