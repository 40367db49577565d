/*
 * Virtual-mode grid whose rows live in a private list guarded by a lock on that list, so other
 * threads can change rows while the UI thread reads cells. Cells are served from the list through
 * CellValueNeeded. The grid's RowCount changes only in RefreshData, so added rows stay hidden
 * until it is called. A parallel list keeps an optional string tag per row at the same index.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZALVARO
{
    /// <summary>
    /// 虚拟模式表格: 行数据保存在自身列表中, 可由工作线程填充, 在界面线程调用 RefreshData 后显示。
    /// </summary>
    public class MyDataGridView : DataGridView
    {
        /// <summary>
        /// m_rows and m_tags must keep the same length and order; every change to either takes the
        /// m_rows lock and touches both.
        /// </summary>
        private List<object[]> m_rows = new List<object[]>();
        private List<string> m_tags = new List<string>();

        public MyDataGridView()
        {
            VirtualMode = true;
            AllowUserToAddRows = false;
            CellValueNeeded += new DataGridViewCellValueEventHandler(MyDataGridView_CellValueNeeded);
        }

        private void MyDataGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            lock (m_rows)
            {
                // Rows removed since the last RefreshData, or rows shorter than the column count,
                // leave the cell empty instead of throwing.
                if (e.RowIndex < m_rows.Count && e.ColumnIndex < m_rows[e.RowIndex].Length)
                {
                    e.Value = m_rows[e.RowIndex][e.ColumnIndex];
                }
            }
        }

        public void AddRow(params object[] row)
        {
            AddRow(row, null);
        }

        public void AddRow(string[] row, string tag)
        {
            AddRow((object[])row, tag);
        }

        private void AddRow(object[] row, string tag)
        {
            lock (m_rows)
            {
                m_rows.Add(row);
                m_tags.Add(tag);
            }
        }

        public string GetRowTag(int index)
        {
            lock (m_rows)
            {
                return m_tags[index];
            }
        }

        public void Insert(int index, object[] row)
        {
            lock (m_rows)
            {
                m_rows.Insert(index, row);
                // An inserted row gets a null tag so the tag list stays aligned.
                m_tags.Insert(index, null);
            }
        }

        public void RemoveRow(int index)
        {
            lock (m_rows)
            {
                m_rows.RemoveAt(index);
                m_tags.RemoveAt(index);
            }
        }

        public void CleanRow()
        {
            lock (m_rows)
            {
                m_rows.Clear();
                m_tags.Clear();
            }
        }

        public int GetDataCount()
        {
            lock (m_rows)
            {
                return m_rows.Count;
            }
        }

        /// <summary>
        /// This is a linear scan; rows match when their lengths are equal and each pair of elements
        /// is Equal, so a boxed 1 matches another boxed 1 but not "1".
        /// </summary>
        public bool IsExist(object[] row)
        {
            lock (m_rows)
            {
                foreach (object[] r in m_rows)
                {
                    bool same = r.Length == row.Length;
                    for (int i = 0; same && i < r.Length; i++)
                    {
                        same = Equals(r[i], row[i]);
                    }
                    if (same)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The stored array itself is returned; only the lookup is locked, not later changes
        /// through it.
        /// </summary>
        public object[] this[int index]
        {
            get
            {
                lock (m_rows)
                {
                    return m_rows[index];
                }
            }
        }

        /// <summary>
        /// 在界面线程调用: 按数据行数重设表格并重绘。
        /// </summary>
        public void RefreshData()
        {
            lock (m_rows)
            {
                if (RowCount != m_rows.Count)
                {
                    RowCount = m_rows.Count;
                }
            }
            Invalidate();
        }
    }
}
