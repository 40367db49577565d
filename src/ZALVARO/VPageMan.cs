/*
 * Drives a paged record list over one table. It builds SELECT statements from the public statement
 * fragments, counts matching rows, and fills a MyDataGridView one page of 40 rows at a time. Init
 * wires the toolbar buttons, dispatched by Name, to paging, add, edit, delete and refresh actions;
 * it must run before any query, because every path uses the grid. Viewing, editing and deleting
 * re-read the selected record by its primary key. After a successful add, edit or delete, the
 * count and first page are reloaded.
 */
using System;
using System.Windows.Forms;
using MySql.Data.MySqlClient;

namespace ZALVARO
{
    public class VPageMan
    {
        public string TableName
        {
            get { return m_tblName; }
        }
        public string PrimaryField
        {
            get { return m_primaryField; }
        }

        /// <summary>
        /// The fragments are concatenated with no separator, so each carries its own keywords and
        /// spacing. GetRecord also reuses FromStatement, appends its own WHERE and ignores
        /// WhereStatement.
        /// </summary>
        public string FieldStatement = "* ";
        public string FromStatement = "";
        public string WhereStatement = "";
        public string OrderByStatement ="";

        private string m_primaryField = "id";
        private string m_tblName = "";

        public VPageMan(string tblName, string primaryField)
        {
            m_primaryField = primaryField;
            m_tblName = tblName;
        }

        /// <summary>
        /// Every ToolStripButton in either strip is routed to tsi_Click. The info label and
        /// page-number box are picked up from the page strip by the names tslInfo and tbPageIndex,
        /// and stay null if absent.
        /// </summary>
        public void Init(MyDataGridView dgv, ToolStrip tsPage, ToolStrip tsMain)
        {
            dgvMain = dgv;
            dgvMain.CellDoubleClick +=new DataGridViewCellEventHandler(dgvMain_CellDoubleClick);

            foreach (var o in tsPage.Items)
            {
                if (o is ToolStripButton)
                {
                    (o as ToolStripButton).Click += new EventHandler(tsi_Click);
                }
                else if (((ToolStripItem)o).Name.Equals("tslInfo"))
                {
                    tslInfo = o as ToolStripLabel;
                }
                else if (((ToolStripItem)o).Name.Equals("tbPageIndex"))
                {
                    tbPageIndex = o as ToolStripTextBox;
                }
            }
            foreach (var o in tsMain.Items)
            {
                if (o is ToolStripButton)
                {
                    (o as ToolStripButton).Click += new EventHandler(tsi_Click);
                }
            }
        }

        void dgvMain_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Negative indexes mean a header was clicked, which opens nothing.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                VJsonRecordSet rs = GetRecord();
                if (rs == null)
                {
                    return;
                }

                RecordDialog dlg = RecordDialog.NewDialog(TableName, PrimaryField);
                if( dlg != null)
                {
                    // Passes false where ShowEdit passes true, and ignores the dialog result, so
                    // no refresh follows.
                    dlg.ShowRecord(rs, false);
                }
            }
        }

        private void ShowAdd()
        {
            RecordDialog dlg = RecordDialog.NewDialog(TableName, PrimaryField);
            if (dlg.ShowAdd() != DialogResult.OK)
            {
                return;
            }

            // Refresh
            RefreshQuery();
        }

        private void ShowEdit()
        {
            VJsonRecordSet rs = GetRecord();
            if (rs == null)
            {
                MessageBox.Show("请选择要修改的记录!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            RecordDialog dlg = RecordDialog.NewDialog(TableName, PrimaryField);
            if (dlg.ShowRecord(rs, true) != DialogResult.OK)
            {
                return;
            }

            // Refresh
            RefreshQuery();
        }

        private void onDel()
        {
            VJsonRecordSet rs = GetRecord();
            if (rs == null || !rs.HasRows)
            {
                MessageBox.Show("请选择要删除的记录!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (MessageBox.Show("删除后数据无法恢复，确认您要删除选择的记录吗？", "询问", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // The key is read from row 0 of the freshly fetched record and escaped before being
            // quoted into the DELETE.
            int nKeyField = rs.GetFieldIndex(PrimaryField);
            string strKeyValue = rs.ReadText(0, nKeyField);
            string strSql = "DELETE FROM " + TableName + " WHERE " + PrimaryField + " = '" + EscapeValue(strKeyValue) + "'";
            VDBApi.Execute(strSql);
            MessageBox.Show("记录已经删除!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            RefreshQuery();
        }

        private void onRefresh()
        {
            RefreshQuery();
        }

        private void tsi_Click(object sender, EventArgs e)
        {
            // Buttons are told apart only by Name; a button whose name is not listed does nothing.
            ToolStripButton tsi = sender as ToolStripButton;
            if (tsi.Name.Equals("btnPrevPage"))
            {
                onPrevPage();
            }
            else if (tsi.Name.Equals("btnNextPage"))
            {
                onNextPage();
            }
            else if (tsi.Name.Equals("btnLastPage"))
            {
                onLastPage();
            }
            else if (tsi.Name.Equals("btnFirstPage"))
            {
                onFirstPage();
            }
            else if (tsi.Name.Equals("btnSkip"))
            {
                onSkip();
            }
            else if (tsi.Name.Equals("btnAdd"))
            {
                ShowAdd();
            }
            else if (tsi.Name.Equals("btnEdit"))
            {
                ShowEdit();
            }
            else if (tsi.Name.Equals("btnDel"))
            {
                onDel();
            }
            else if (tsi.Name.Equals("btnRefresh"))
            {
                onRefresh();
            }
        }

        public void DoQurey(string where)
        {
            this.WhereStatement = where;
            RefreshQuery();
        }

        //This function should be always called on new query
        public void RefreshQuery()
        {
            // The total count sets the page count by ceiling division: 85 rows at 40 per page
            // gives (85 + 39) / 40 = 3 pages. The view always restarts at the first page.
            string sqlGetCount = "SELECT count(*) " + FromStatement + WhereStatement;
            string sCount = VDBApi.Read(sqlGetCount);
            m_nRecordCount = int.Parse(sCount);

            m_nPageCount = (m_nRecordCount + m_nPageSize - 1)/m_nPageSize;
            m_nPageIndex = 0;
            showPage();
        }

        public VJsonRecordSet GetRecord()
        {
            // Returns null when nothing is selected, which callers treat as no record.
            if (dgvMain.SelectedRows.Count <= 0)
            {
                return null;
            }
            int nIndex = dgvMain.SelectedRows[0].Index;
            // The tag is the row's first column as stored by showPage, so the lookup relies on
            // column 0 holding the primary key value.
            string rowTag = dgvMain.GetRowTag(nIndex);
            string strSql = "SELECT " + FieldStatement + FromStatement + " WHERE " + PrimaryField + " = '" + EscapeValue(rowTag) + "'";
            return VDBApi.QueryJson(strSql);
        }

        private static string EscapeValue(string value)
        {
            // Escapes special characters such as quotes for use inside a MySQL string literal;
            // null stays null.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        private void showPage()
        {
            // Out-of-range indexes wrap: stepping back from the first page goes to the last, and
            // stepping past the last goes to the first.
            if( m_nPageIndex < 0)
            {
                m_nPageIndex = m_nPageCount - 1;
            }
            if( m_nPageIndex >= m_nPageCount)
            {
                m_nPageIndex = 0;
            }
            
            // With 85 rows on page index 2, the offset is 80 and nQuery is 85 - 80 = 5, giving
            // LIMIT 80, 5. Full pages ask for 40.
            int nPreIndex = m_nPageSize * m_nPageIndex;
            int nQuery = m_nRecordCount - nPreIndex > m_nPageSize ? m_nPageSize : m_nRecordCount - nPreIndex;

            string strSql = "SELECT " + FieldStatement + FromStatement + WhereStatement + OrderByStatement + " LIMIT " + nPreIndex + ", " + nQuery;
            
            VJsonRecordSet rs = VDBApi.QueryJson(strSql);

            // The grid is cleared before refilling. Each row's first column becomes its tag for
            // later lookups.
            dgvMain.CleanRow();
            for (int i = 0; i < rs.RowCount; i++)
            {
                string[] arrField = rs.ReadRow(i);
                dgvMain.AddRow(arrField, rs.ReadText(i, 0));
            }
            dgvMain.RefreshData();
            if (tslInfo != null)
            {
                // The page number is shown 1-based.
                tslInfo.Text = "共 " + m_nRecordCount + " 条记录,  共 " + m_nPageCount + " 页, 当前第 " + (m_nPageIndex + 1) + " 页";
            }
        }

        private void onPrevPage()
        {
            m_nPageIndex--;
            showPage();
        }

        private void onNextPage()
        {
            m_nPageIndex++;
            showPage();
        }

        private void onFirstPage()
        {
            m_nPageIndex = 0;
            showPage();
        }

        private void onLastPage()
        {
            m_nPageIndex = m_nPageCount - 1;
            showPage();
        }

        private void onSkip()
        {
            // The typed number is 1-based. Text that does not parse is ignored, and an
            // out-of-range number wraps through showPage.
            int n;
            if (Int32.TryParse(tbPageIndex.Text, out n))
            {
                m_nPageIndex = n - 1;
                showPage();
            }
        }

        private MyDataGridView dgvMain;
        private ToolStripLabel tslInfo;
        private ToolStripTextBox tbPageIndex;

        /// <summary>
        /// Rows per page; also the divisor in RefreshQuery's page count.
        /// </summary>
        private int m_nPageSize = 40;
        private int m_nRecordCount;
        private int m_nPageCount;
        private int m_nPageIndex;
    }
}
