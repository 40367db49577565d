/*
 * Shows controller settings in three grids and writes edits back. The grids are dgvPart for
 * per-part values, dgvOther for general items and dgvDiff for items that differ per module, and
 * all three are filled from mSetting on load and after a successful read. writePLC parses the grid
 * text back into the ConfItem and WQPart objects and sends values to the VPlcXinje in MB for each
 * module, logging each write. Save and load copy only cell text to and from a JSON file keyed by
 * module and address. MB and mSetting must be set before Load, and every handler walks mGenerals,
 * mDiffs and mModules in the order the loaders used to build the rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Windows.Forms;

namespace ZALVARO {
    public partial class dlgSettingPLC : dlgBase {
        public static Boolean USE_200 = true;
        #region init
        /// <summary>
        /// One controller per module, indexed by ci.mod and mod.mod; its Length also sets how many
        /// module columns dgvDiff gets.
        /// </summary>
        public VPlcXinje[] MB;
        /// <summary>
        /// Source of every grid's content and the objects that writePLC updates; btnRead_Click
        /// refreshes it from the controller.
        /// </summary>
        public VPlcSetting mSetting;
        public dlgSettingPLC() {
            InitializeComponent();
        }
        /// <summary>
        /// Each loader rebuilds its grid from mSetting, and btnRead_Click repeats the same three
        /// calls after a read.
        /// </summary>
        private void dlgSettingPLC_Load(object sender, EventArgs e) {
            loadGV();
            loadGen();
            loadDiff();
        }
        /// <summary>
        /// Builds one name column plus one column per module in MB. Each mDiffs list becomes one
        /// row, with item k placed in column k + 1. writePLC and the save/load handlers read column
        /// ci.mod + 1 instead, so the two agree only when each list runs in mod order starting at
        /// 0.
        /// </summary>
        private void loadDiff() {
            //分批设置
            DataTable dt2 = new DataTable();
            dt2.Columns.Add("参数名");
            for (Int32 i = 0; i < MB.Length; i++) {
                dt2.Columns.Add((i + 1) + "#模块");
            }
            foreach (List<ConfItem> list in mSetting.mDiffs.Values) {
                DataRow dr2 = dt2.NewRow();
                // The row name comes from the first item, so an empty list throws here.
                dr2[0] = list[0].param;
                Int32 col = 1;
                foreach (ConfItem item in list)
                    dr2[col++] = item.valuesToString();
                dt2.Rows.Add(dr2);
            }

            DataGridView gv2 = dgvDiff;
            gv2.DataSource = dt2;
            gv2.AllowUserToOrderColumns = false;
            gv2.AllowUserToDeleteRows = false;
            gv2.AllowUserToAddRows = false;

            gv2.Columns[0].ReadOnly = true;
            gv2.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            gv2.Columns[0].Width = 200;
            for (Int32 i = 0; i < MB.Length; i++) {
                gv2.Columns[i + 1].SortMode = DataGridViewColumnSortMode.NotSortable;
                gv2.Columns[i + 1].Width = 200;
            }
            gv2.CellValidating += dgvDiff_CellValidating;
            Type dgvType2 = gv2.GetType();
            // DoubleBuffered is protected on DataGridView, so it is switched on through
            // reflection.
            PropertyInfo pi2 = dgvType2.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            pi2.SetValue(gv2, true, null);
        }
        /// <summary>
        /// 加载通用设置列表
        /// </summary>
        private void loadGen() {
            // Rebuilds the unbound grid from scratch. Items with an HD address get a text cell,
            // and items with an HM address get a check box cell holding "1" or "0".
            DataGridView gv1 = dgvOther;
            gv1.Rows.Clear();
            gv1.Columns.Clear();
            gv1.Columns.Add("0", "参数名");
            gv1.Columns.Add("1", "值");
            Int32 row = 0;
            foreach (ConfItem ci in mSetting.mGenerals) {
                if (ci.addr.StartsWith("HD")) {
                    gv1.Rows.Add(new String[] { ci.param, ci.valuesToString() });
                }
                else if (ci.addr.StartsWith("HM")) {
                    String ov = ci.valuesToString();
                    DataGridViewCheckBoxCell crb = new DataGridViewCheckBoxCell();
                    crb.TrueValue = "1";
                    crb.FalseValue = "0";
                    // Only an exact "1" checks the box: "1" gives checked, while "0", "2" or ""
                    // give unchecked.
                    crb.Value = ov.Equals("1") ? "1" : "0";
                    gv1.Rows.Add(new String[] { ci.param, ov });
                    // Replaces the text cell just added with the check box; row must equal that
                    // new row's index.
                    gv1.Rows[row].Cells[1] = crb;
                }
                // row advances for every item, including items with neither prefix, which add no
                // row.
                row++;
            }
            gv1.AllowUserToOrderColumns = false;
            gv1.AllowUserToDeleteRows = false;
            gv1.AllowUserToAddRows = false;
            gv1.Columns[0].ReadOnly = true;
            gv1.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            gv1.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            gv1.Columns[0].Width = 300;
            gv1.Columns[1].Width = 500;
            gv1.CellValidating += dgvOther_CellValidating;
            Type dgvType = gv1.GetType();
            PropertyInfo pi = dgvType.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            pi.SetValue(gv1, true, null);
        }
        /// <summary>
        /// Creates one DataTable column per mPartColumns entry and one row per part, module by
        /// module. Raw integers are scaled by unit: with unit 10, 253 shows as "25.3", and with
        /// unit 100, 1234 shows as "12.34". A unit other than 1, 10 or 100 leaves the cell empty.
        /// </summary>
        private void loadGV() {
            Int32 i, j;
            DataTable dt = new DataTable();
            Int32 cc = mSetting.mPartColumns.Count;
            for (i = 0; i < cc; i++)
                dt.Columns.Add(mSetting.mPartColumns[i].text);

            foreach (VModule mc in mSetting.mModules) {
                foreach (WQPart wp in mc.parts) {
                    DataRow dr = dt.NewRow();
                    for (i = 0; i < cc; i++) {
                        ColDef cd = mSetting.mPartColumns[i];
                        if (cd.unit == 1) {
                            // wp.values is indexed by the same position as mPartColumns.
                            dr[i] = wp.values[i].ToString();
                        }
                        else if (cd.unit == 10) {
                            dr[i] = String.Format("{0:F1}", wp.values[i] * 1.0 / cd.unit);
                        }
                        else if (cd.unit == 100) {
                            dr[i] = String.Format("{0:F2}", wp.values[i] * 1.0 / cd.unit);
                        }
                    }
                    dt.Rows.Add(dr);
                }
            }

            dgvPart.DataSource = dt;
            dgvPart.RowHeadersWidth = 188;
            // Row headers are set after binding by repeating the same nested walk, so j follows
            // the DataTable row order and each header reads "module：part".
            j = 0;
            foreach (VModule mc in mSetting.mModules) {
                foreach (WQPart wp in mc.parts) {
                    dgvPart.Rows[j].HeaderCell.Value = wp.mod.name + "：" + wp.name;
                    j++;
                }
            }
            dgvPart.AllowUserToOrderColumns = false;
            dgvPart.AllowUserToDeleteRows = false;
            dgvPart.AllowUserToAddRows = false;
            for (i = 0; i < dgvPart.Columns.Count; i++) {
                dgvPart.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                // Grid columns come from the DataTable in mPartColumns order, so index i matches
                // the column definition.
                dgvPart.Columns[i].Width = mSetting.mPartColumns[i].width;
            }
            dgvPart.CellValidating += dgvSetting_CellValidating;
            Type dgvType = dgvPart.GetType();
            PropertyInfo pi = dgvType.GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
            pi.SetValue(dgvPart, true, null);
        }
        #endregion init

        #region validate
        /// <summary>
        /// Accepts the value column only if every comma-separated piece converts to a double:
        /// "1,2.5" passes and "1,a" cancels the edit. An empty text has no pieces and passes. Cells
        /// whose formatted value is not a string, such as the HM check boxes, are skipped.
        /// </summary>
        private void dgvOther_CellValidating(object sender, DataGridViewCellValidatingEventArgs e) {
            if (e.ColumnIndex == 0)
                return;
            if (e.FormattedValue as String == null)
                return;
            Double tsum = 0;
            try {
                String[] slist = e.FormattedValue.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String ss in slist)
                    tsum += Convert.ToDouble(ss);
            }
            catch (Exception) {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Column 0 must parse whole with TryParse, so an empty text fails there. Every column then
        /// goes through the comma-split check, where an empty text passes.
        /// </summary>
        private void dgvSetting_CellValidating(object sender, DataGridViewCellValidatingEventArgs e) {
            if (e.ColumnIndex == 0) {
                String ss = e.FormattedValue.ToString();
                Double d = 0;
                if (!Double.TryParse(ss, out d)) {
                    e.Cancel = true;
                }
            }
            Double tsum = 0;
            try {
                String[] slist = e.FormattedValue.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String ss in slist)
                    tsum += Convert.ToDouble(ss);
            }
            catch (Exception) {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Module columns must parse whole with TryParse and also pass the comma-split check, so an
        /// empty entry is rejected here, unlike in dgvOther.
        /// </summary>
        private void dgvDiff_CellValidating(object sender, DataGridViewCellValidatingEventArgs e) {
            if (e.ColumnIndex == 0)
                return;
            if (e.FormattedValue as String == null)
                return;
            if (e.ColumnIndex > 0) {
                String ss = e.FormattedValue.ToString();
                Double d = 0;
                if (!Double.TryParse(ss, out d)) {
                    e.Cancel = true;
                }
            }
            Double tsum = 0;
            try {
                String[] slist = e.FormattedValue.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String ss in slist)
                    tsum += Convert.ToDouble(ss);
            }
            catch (Exception) {
                e.Cancel = true;
            }
        }
        #endregion validate

        #region user_ctrl
        /// <summary>
        /// While true, writePLC sends every general and part value whether or not it changed; diff
        /// items never consult it. It stays true if writePLC throws, so the next write resends
        /// everything.
        /// </summary>
        private Boolean b_writeFirst = true;
        /// <summary>
        /// Runs three passes: general items go to every controller, diff items go to their own
        /// module's controller, and part cells go to the controller of their module. Exceptions are
        /// not caught here, so values already written stay written and btnWrite_Click reports the
        /// failure.
        /// </summary>
        private void writePLC() {
            String txt;

            Int32 row = 0;
            foreach (ConfItem ci in mSetting.mGenerals) {
                // Rows of dgvOther line up one-to-one with mGenerals because loadGen adds rows in
                // that same order. Items whose addr starts with neither HD nor HM still advance
                // row without adding one, so that alignment breaks.
                txt = dgvOther.Rows[row++].Cells[1].Value.ToString();
                if (ci.parseValues(txt) || b_writeFirst) {
                    foreach (VPlcXinje plc in MB) {
                        // The log records only the first entry of values, even for multi-value
                        // items.
                        VOptLog.AddLog(ci.addr, ci.param, ci.values[0].ToString());
                        ci.WritePLC(plc);
                    }
                }
            }

            // diffRow indexes dgvDiff rows in the same mDiffs order that loadDiff used to add
            // them.
            Int32 diffRow = 0;
            foreach (List<ConfItem> list in mSetting.mDiffs.Values) {
                DataTable dt2 = dgvDiff.DataSource as DataTable;
                DataRow dr2 = dt2.Rows[diffRow++];
                foreach (ConfItem ci in list) {
                    // The column is offset by one because column 0 holds the parameter name.
                    if (ci.parseValues(dr2[ci.mod + 1].ToString())) {
                        VOptLog.AddLog(ci.addr, ci.mod + "#." + ci.param, ci.values[0].ToString());
                        ci.WritePLC(MB[ci.mod]);
                    }
                }
            }
            Int32 i = 0;
            DataTable dt = dgvPart.DataSource as DataTable;
            foreach (VModule mod in mSetting.mModules) {
                VPlcXinje plc = MB[mod.mod];
                foreach (WQPart part in mod.parts) {
                    DataRow dr = dt.Rows[i++];
                    Int32 c = 0;
                    foreach (ColDef cd in mSetting.mPartColumns) {
                        Double dd = Convert.ToDouble(dr[c++]);
                        // The grid shows scaled values; multiplying by unit restores the raw
                        // integer kept by the controller. With unit 10, "25.3" becomes 253. It is
                        // rounded to the nearest, and WriteWord takes only the low 16 bits through
                        // the Int16 cast.
                        Int32 raw = (Int32)Math.Round(dd * cd.unit);
                        // Register address for this part and column: with addrF 100, step 10 and
                        // times 2, the address is HD120. The save and load handlers build their
                        // keys with the same formula.
                        Int32 addr = cd.addrF + part.times * cd.step;                        
                        // A cell is written only when its raw value differs from the cached
                        // part.values entry, or on the first write. The cache is updated after
                        // the write, so a write that throws leaves the value to be sent again.
                        if (raw != part.values[c - 1] || b_writeFirst) {
                            VOptLog.AddLog("HD" + addr, mod.mod + "#." + part.name + "." + cd.text, raw.ToString());
                            plc.WriteWord("HD" + addr, (Int16)raw);
                            part.values[c - 1] = raw;
                        }
                    }
                }
                // Set once per module after its parts, even when no part value changed.
                plc.WriteCoil("M53", true);
            }
            // The flag is cleared once every module has had its first write.
            b_writeFirst = false;

        }
        #endregion user_ctrl

        #region handler
        /// <summary>
        /// m_readOk is cleared first, so only ReadPLC setting it again counts as success. The read
        /// goes through VMonitor.PLC, not MB. On failure the grids keep their current contents.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e) {
            mSetting.m_readOk = false;
            mSetting.ReadPLC(VMonitor.PLC);
            if (!mSetting.m_readOk) {
                MessageBox.Show("读PLC配置失败，请检查PLC的网络连接。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            loadGV();
            loadGen();
            loadDiff();
        }
        /// <summary>
        /// Nothing is written unless every controller in MB reports connected, and that early
        /// return skips ResetAuthTime. After a write attempt, ResetAuthTime runs on both success
        /// and failure.
        /// </summary>
        private void btnWrite_Click(object sender, EventArgs e) {
            foreach (VPlcXinje p in MB) {
                if (!p.IsConnected) {
                    MessageBox.Show("设备未正常连接，请检查网络连接和相关设置!", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            try {
                writePLC();
                MessageBox.Show("写配置到PLC成功!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) {
                VLog.AddError(ex.Message);
                MessageBox.Show("写配置到PLC失败!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            VRole.ResetAuthTime();
        }
        /// <summary>
        /// Fills the column of the first selected cell with the entered text in every row. Values
        /// set this way skip CellValidating, so the text is first checked when writePLC converts
        /// it.
        /// </summary>
        private void btnUpdateCol_Click(object sender, EventArgs e) {
            Int32 colIdx = dgvPart.SelectedCells[0].ColumnIndex;
            String ss = "";
            if (InputBox.ShowInput("请输入对应的值：", "输入", ref ss) != DialogResult.OK)
                return;
            Int32 cc = dgvPart.Rows.Count;
            for (Int32 r = 0; r < cc; r++) {
                dgvPart.Rows[r].Cells[colIdx].Value = ss;
            }
        }
        #endregion

        private void dlgSettingPLC_FormClosed(object sender, FormClosedEventArgs e) {
        }

        /// <summary>
        /// Writes a JSON root with three objects, each holding cell text as displayed. "gen" is
        /// keyed by addr, "diff" by "mod{n}.{addr}" and "part" by "mod{n}.HD{address}". With module
        /// 1, addrF 100, step 10 and times 2, the part key is "mod1.HD120", and its value is the
        /// scaled text such as "25.3".
        /// </summary>
        private void btnSaveSln_Click(object sender, EventArgs e) {
            #region Dialog
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "json文件(*.json)|*.json";
            saveFileDialog.Title = "保存烘烤方案";            
            saveFileDialog.FileName = "烘烤方案.json";
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
                return;
            String fileName = saveFileDialog.FileName;
            #endregion
            try {
                VJsonElement gen = new VJsonElement();
                Int32 row = 0;
                foreach (ConfItem ci in mSetting.mGenerals) {
                    // The HM check box cells hold "1" or "0" as strings, so they save like text
                    // cells.
                    String txt = dgvOther.Rows[row++].Cells[1].Value.ToString();
                    gen.Add(ci.addr, txt);
                }

                VJsonElement diff = new VJsonElement();
                //分模块
                Int32 diffRow = 0;
                foreach (List<ConfItem> list in mSetting.mDiffs.Values) {
                    DataTable dt2 = dgvDiff.DataSource as DataTable;
                    DataRow dr2 = dt2.Rows[diffRow++];
                    foreach (ConfItem ci in list) {
                        String key2 = "mod" + ci.mod + "." + ci.addr;
                        diff.Add(key2, dr2[ci.mod + 1].ToString());
                    }
                }

                VJsonElement part = new VJsonElement();
                Int32 i = 0;
                DataTable dt = dgvPart.DataSource as DataTable;
                foreach (VModule mod in mSetting.mModules) {
                    foreach (WQPart wp in mod.parts) {
                        DataRow dr = dt.Rows[i++];
                        Int32 cc = mSetting.mPartColumns.Count;

                        for (int c = 0; c < cc; c++) {
                            ColDef cd=mSetting.mPartColumns[c];
                            Int32 addr = cd.addrF + wp.times * cd.step;
                            String txt = dr[c].ToString();
                            String key = "mod" + mod.mod + ".HD" + addr;                            
                            part.Add(key, txt);
                        }
                    }
                }

                VJsonElement root = new VJsonElement();
                root.Add("gen", gen);
                root.Add("diff", diff);
                root.Add("part", part);

                // WriteAllText replaces any existing file at that path.
                System.IO.File.WriteAllText(fileName, root.asString());
                MessageBox.Show("保存烘烤方案成功!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) {
                MessageBox.Show("保存烘烤方案失败!\r\n" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Fills the cells from a file written by btnSaveSln_Click and sends nothing to the
        /// controllers until the write button is pressed. If the file fails partway, cells already
        /// filled keep their new text and the error is shown.
        /// </summary>
        private void btnLoadSln_Click(object sender, EventArgs e) {
            #region Dialog
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "json文件(*.json)|*.json";
            openFileDialog.Title = "加载烘烤方案";            
            openFileDialog.FileName = "烘烤方案.json";
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            #endregion
            VRole.ResetAuthTime();
            try {
                VJsonElement root = VJson.Decode(System.IO.File.ReadAllText(openFileDialog.FileName));
                
                VJsonElement gen = root["gen"];
                Int32 row = 0;
                foreach (ConfItem ci in mSetting.mGenerals) {
                    // A check box cell accepts the loaded text directly because its TrueValue and
                    // FalseValue are the strings "1" and "0".
                    dgvOther.Rows[row++].Cells[1].Value = gen[ci.addr].asString();
                }

                VJsonElement diff = root["diff"];
                //分模块
                Int32 diffRow = 0;
                foreach (List<ConfItem> list in mSetting.mDiffs.Values) {
                    DataTable dt2 = dgvDiff.DataSource as DataTable;
                    DataRow dr2 = dt2.Rows[diffRow++];
                    foreach (ConfItem ci in list) {
                        String key2 = "mod" + ci.mod + "." + ci.addr;
                        dr2[ci.mod + 1] = diff[key2].asString();
                    }
                }

                VJsonElement part = root["part"];

                Int32 i = 0;
                DataTable dt = dgvPart.DataSource as DataTable;
                foreach (VModule mod in mSetting.mModules) {
                    foreach (WQPart wp in mod.parts) {
                        DataRow dr = dt.Rows[i++];
                        Int32 cc = mSetting.mPartColumns.Count;

                        for (int c = 0; c < cc; c++) {
                            ColDef cd = mSetting.mPartColumns[c];
                            Int32 addr = cd.addrF + wp.times * cd.step;
                            String key = "mod" + mod.mod + ".HD" + addr;
                            String txt = part[key].asString();
                            // DataTable columns added by name hold strings, so any text is
                            // accepted here and is only converted in writePLC.
                            dr[c] = txt;
                        }
                    }
                }
            }
            catch (Exception ex) {
                MessageBox.Show("加载烘烤方案失败!\r\n" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
