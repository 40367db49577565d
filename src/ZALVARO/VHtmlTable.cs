/*
 * Builds an HTML page holding one table from calls made in order. SetHead and the size setters set
 * the layout, and TR and TD append to one list of cells, where a cell of width 0 marks a row
 * break. MakeHtml walks that list once to write the rows and cells. The column count written to
 * the page is the widest row seen, measured as the sum of TD widths since the last TR. Clear
 * empties the cells and the column and row overrides, but keeps the heading and the default sizes.
 */
using System.Collections.Generic;
using System.Text;

namespace ZALVARO
{
    /// <summary>
    /// 用于生成简单的测试用例，结果记录文件
    /// </summary>
    public class VHtmlTable
    {
        public VHtmlTable()
        {
        }
        
        /// <summary>
        /// One entry of the cell list: w and h become colspan and rowspan, and an entry with w 0 is
        /// read by MakeHtml as a row break rather than a cell.
        /// </summary>
        public class HCell
        {
            public string text;
            public int w = 1;
            public int h = 1;
        }

        private string mHead;
        private int mCellWidth;
        private int mCellHeight;

        private Dictionary<int, int> mDictCellWidths = new Dictionary<int, int>();      // 重新指定col的宽度
        private Dictionary<int, int> mDictCellHeights = new Dictionary<int, int>();     // 重新指定行的高度

        private List<HCell> mCells = new List<HCell>();

        /// <summary>
        /// Largest sum of cell widths in any one row. Cells reaching down from earlier rows through
        /// rowspan are not added to the later row's sum.
        /// </summary>
        private int mMaxCol;
        private int mWriteRow;
        private int mWriteCol;


        /// <summary>
        /// 清除表格数据
        /// </summary>
        public VHtmlTable Clear()
        {
            mMaxCol = 0;
            mWriteRow = 0;
            mWriteCol = 0;

            mDictCellWidths = new Dictionary<int, int>();
            mDictCellHeights = new Dictionary<int, int>();
            mCells = new List<HCell>();

            return this;
        }

        /// <summary>
        /// 设置默认的单元格 宽度 高度
        /// </summary>
        public VHtmlTable SetCellWidth(int v)
        {
            mCellWidth = v;
            return this;
        }
        public VHtmlTable SetCellHeight(int v)
        {
            mCellHeight = v;
            return this;
        }

        /// <summary>
        /// 设置标题
        /// </summary>
        public VHtmlTable SetHead(string head)
        {
            mHead = head;
            return this;
        }

        /// <summary>
        /// 设置第index列的默认宽度
        /// </summary>
        public VHtmlTable SetColWidth(int index, int v)
        {
            if (mDictCellWidths.ContainsKey(index))
            {
                mDictCellWidths[index] = v;
            }
            else
            {
                mDictCellWidths.Add(index, v);
            }
            return this;
        }

        /// <summary>
        /// 设置第index行的默认高度
        /// </summary>
        public VHtmlTable SetRowHeight(int index, int v)
        {
            if (mDictCellHeights.ContainsKey(index))
            {
                mDictCellHeights[index] = v;
            }
            else
            {
                mDictCellHeights.Add(index, v);
            }
            return this;
        }

        /// <summary>
        /// 开启新一行
        /// </summary>
        public VHtmlTable TR()
        {
            HCell cel = new HCell();
            // Width 0 is the marker MakeHtml uses to close the current tr and open the next, and a
            // TD(0, h) call would be read the same way.
            cel.w = 0;

            mCells.Add(cel);

            mWriteRow++;
            mWriteCol = 0;

            return this;
        }

        /// <summary>
        /// 写入第mWriteRow的单元格
        /// </summary>
        public VHtmlTable TD(int w, int h, string text)
        {
            HCell cel = new HCell();
            cel.w = w;
            cel.h = h;
            cel.text = text;
            mCells.Add(cel);

            // Running width of the current row, reset by TR. For example, TD(2,1,..) then TD("x")
            // leaves it at 3 and raises mMaxCol to 3 if it was lower.
            mWriteCol += cel.w;

            if (mMaxCol < mWriteCol)
            {
                mMaxCol = mWriteCol;
            }
            return this;
        }


        public VHtmlTable TD(string text)
        {
            return TD(1, 1, text);
        }
        public VHtmlTable TD(int w, int h)
        {
            return TD(w, h, null);
        }

        /// <summary>
        /// 生成html内容
        /// </summary>
        public string MakeHtml(string title)
        {
            StringBuilder tp = new StringBuilder(1024 * 1024);
            tp.AppendLine("<!DOCTYPE html>");
            tp.AppendLine("<html lang='zh-CN'>");
            tp.AppendLine("<title>" + title + "</title>");
            tp.AppendLine("<head>");
            tp.AppendLine("<style type='text/css'>");
            tp.AppendLine("table {margin:auto;text-align:center;border-collapse:collapse;border:0px;}");
            tp.AppendLine("td {border:1px solid black;}");
            tp.AppendLine("tr {height:" + mCellHeight + "px;}");

            // Overrides equal to the default are skipped because the tr rule above already gives
            // that height. Keys are 0-based, so SetRowHeight(0, 40) emits
            // tr:nth-child(1){height:40px;}.
            foreach (KeyValuePair<int, int> pair in mDictCellHeights)
            {
                if (pair.Value != mCellHeight)
                {
                    tp.AppendLine("tr:nth-child(" + (pair.Key + 1) + "){height:" + pair.Value + "px;}");
                }
            }

            tp.AppendLine("</style>");
            tp.AppendLine("</head>");
            tp.AppendLine("<body>");
            tp.AppendLine("<table>");

            // 输出col
            for (int i = 0; i < mMaxCol; i++)
            {
                int w = mCellWidth;
                if (mDictCellWidths.ContainsKey(i))
                {
                    w = mDictCellWidths[i];
                }
                tp.AppendLine("<col style='width:" + w + "px'></col>");
            }
            // The first row is opened before any cell, so cells added before the first TR land in
            // it.
            tp.AppendLine("<tr>");

            string stitle = mHead;

            // 输出td
            foreach (HCell cel in mCells)
            {
                // The heading is written once, as a cell spanning every column, into the row that
                // is open when the first row marker is met. With no TR call it never appears, and
                // when TR is called first that row holds only the heading.
                if (cel.w == 0) // 新一行
                {
                    if (stitle != null)
                    {
                        tp.AppendLine("<td colspan='" + mMaxCol + "'>" + stitle + "</td>");
                        stitle = null;
                    }
                    tp.AppendLine("</tr>");
                    tp.AppendLine("<tr>");
                }
                else
                {
                    if (cel.w == 1 && cel.h == 1)
                    {
                        // Null text becomes an empty cell, and text is inserted as is, so markup
                        // in it reaches the page.
                        tp.AppendLine("<td>" + (cel.text == null ? "" : cel.text) + "</td>");
                    }
                    else
                    {
                        tp.AppendLine("<td colspan='" + cel.w + "' rowspan='" + cel.h + "'>" + (cel.text == null ? "" : cel.text) + "</td>");
                    }
                }
            }
            // Closes the last row, so a trailing TR leaves an empty tr here.
            tp.AppendLine("</tr>");
            tp.AppendLine("</table>");
            tp.AppendLine("</body>");
            tp.AppendLine("</html>");

            return tp.ToString();
        }
    }
}
