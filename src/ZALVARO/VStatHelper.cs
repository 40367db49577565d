/*
 * Turns a table of string cells into a grouped summary table. VMatrix holds the cells row-major
 * and can be filled in sequence with Add or read back row by row. VStatHelper.doStatistic walks
 * those rows and builds a tree keyed by the grouping columns, accumulating the chosen sum columns
 * at the leaves. It then rolls the sums up to every ancestor and writes the tree into a VHtmlTable
 * with spanning name cells and optional subtotal rows. getMatrix builds a VMatrix from a JSON
 * result set, and VStatMath offers standalone aggregates over string arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVARO
{
	/// <summary>
	/// Fixed-size grid: rows and columns are set at creation and never grow.
	/// </summary>
	class VMatrix
	{
		List<string[]> m_data;
		int m_rows;
		int m_cols;
		int m_wpos;
		protected VMatrix(int rows, int cols)
		{
			m_rows = rows;
			m_cols = cols;
			int i = 0;
			m_data = new List<string[]>();
			for (i = 0; i < rows; i++)
			{
				m_data.Add(new string[cols]);
			}
		}
		public static VMatrix CreateMatrix(int rows, int cols)
		{
			return new VMatrix(rows, cols);
		}
		public int Rows
		{
			get
			{
				return m_rows;
			}
		}
		public int Cols
		{
			get
			{
				return m_cols;
			}
		}
		public string this[int row, int col]
		{
			get
			{
				return m_data[row][col];
			}
			set
			{
				m_data[row][col] = value;
			}
		}
		public string[] ReadRow(int nRow)
		{
			string[] arr = new string[m_cols];
			for (int i = 0; i < m_cols; i++)
			{
				arr[i] = this[nRow, i];
			}
			return arr;
		}
		/// <summary>
		/// 从头开写
		/// </summary>
		/// <returns></returns>
		public VMatrix BeginWrite()
		{
			m_wpos = 0;
			return this;
		}
		/// <summary>
		/// Writes at the cursor in row-major order: with 4 columns, the sixth Add (m_wpos 5) fills
		/// row 1, column 1. Adding past Rows×Cols throws at the row index.
		/// </summary>
		public VMatrix Add(string s)
		{
			this[m_wpos / m_cols, m_wpos % m_cols] = s;
			m_wpos++;
			return this;
		}
		/// <summary>
		/// Copies every cell, including null ones that were never written, into a fresh table with
		/// one TR per matrix row.
		/// </summary>
		public VHtmlTable Export()
		{
			VHtmlTable tbl = new VHtmlTable();
			tbl.Clear().SetCellWidth(200).SetCellHeight(40);
			for (int r = 0; r < m_rows; r++)
			{
				tbl.TR();
				for (int c = 0; c < m_cols; c++)
				{
					tbl.TD(this[r, c]);
				}
			}
			return tbl;
		}
	}
		
	class VStatMath
	{
		/// <summary>
		/// Null and unparsable entries contribute nothing; an empty array sums to 0.
		/// </summary>
		public static double Sum(string[] arr)
		{
			double result = 0.0;
			double sum;
			foreach (string s in arr)
			{
				if (s == null)
					continue;
				sum = 0;
				if (double.TryParse(s, out sum))
				{
					result += sum;
				}
			}
			return result;
		}
		/// <summary>
		/// calculate the count of the specified element
		/// </summary>
		/// <param name="arr"></param>
		/// <param name="from"></param>
		/// <returns></returns>
		public static int MatchCount(string[] arr, int from)
		{
			int count = 1;
			string mat = arr[from];
			from++;
			for (; from < arr.Length; from++)
			{
				if (arr[from].Equals(mat))
					count++;
			}
			return count;
		}
		public static int Count(string[] arr)
		{
			return arr.Length;
		}
		/// <summary>
		/// Divides by the full length, so nulls and unparsable strings lower the average; an empty
		/// array gives 0/0, which is NaN.
		/// </summary>
		public static double Average(string[] arr)
		{
			return Sum(arr) / arr.Length;
		}
		/// <summary>
		/// Returns NaN when no entry parses; NaN also serves as the marker that nothing has been
		/// seen yet.
		/// </summary>
		public static double Min(string[] arr)
		{
			double ret = double.NaN;
			double sum;
			foreach (string s in arr)
			{
				if (s == null)
					continue;
				sum = 0;
				if (double.TryParse(s, out sum))
				{
					if (double.IsNaN(ret))
						ret = sum;
					else if (sum < ret)
						ret = sum;
				}
			}
			return ret;
		}
		public static double Max(string[] arr)
		{
			double ret = double.NaN;
			double sum;
			foreach (string s in arr)
			{
				if (s == null)
					continue;
				sum = 0;
				if (double.TryParse(s, out sum))
				{
					if (double.IsNaN(ret))
						ret = sum;
					else if (sum > ret)
						ret = sum;
				}
			}
			return ret;
		}
		/// <summary>
		/// remove the same elements
		/// </summary>
		/// <param name="arr"></param>
		/// <returns></returns>
		public static string[] Distinct(string[] arr)
		{
			Dictionary<string, int> dic = new Dictionary<string, int>();
			foreach (string s in arr)
			{
				if (!dic.ContainsKey(s))
					dic.Add(s, 0);
			}
			int i = 0;
            string[] nret = new string[dic.Keys.Count];
			foreach (string s in dic.Keys)
			{
				nret[i++] = s;
			}
			return nret;
		}
	}
	class VStatHelper
	{
		/// <summary>
		/// One group in the tree: the root, a distinct value at one grouping level, or a leaf
		/// holding the sums of all rows that share the same full key path.
		/// </summary>
		class VSNode
		{
			public string name = "";
			public VSNode parent;
			public Dictionary<string, VSNode> children;//sub categories
			public object[] arrValues;
			/// <summary>
			/// Number of table rows that this node's name cell must span; set by calcTotal.
			/// </summary>
			public int rows = 0;//count of this category rows

			public VSNode(VSNode nd, string text, int cols)
			{
				name = text;
				parent = nd;
				arrValues = new object[cols];
			}
		}

		VSNode m_root;
		int[] m_arrCol;
		int[] m_arrSumCol;
		char[] m_flags = { 'F', 'I' };//F-float,I-integer
		int m_cols = 0;//column count
		/// <summary>
		/// True when the next cell written must open a new TR; set again after each leaf row is
		/// completed.
		/// </summary>
		bool m_addTR = true;//is add tr tag?

		public VStatHelper()
		{
		}
		bool m_bAddTotalRow;
		/// <summary>
		/// 添加合计行
		/// </summary>
		public VStatHelper setAddTotalRow(bool bAdd)
		{
			m_bAddTotalRow = bAdd;
			return this;
		}
		/// <summary>
		/// arrCol lists the grouping column indexes from outermost to innermost. arrSumCol lists
		/// the columns to total, and flags gives 'I' or anything else (double) for each entry of
		/// arrSumCol. The tree is rebuilt on each call, but rows are appended to the table passed
		/// in. The order procRow, calcTotal, travNode matters, because the spans depend on the
		/// counted rows and the rolled-up totals.
		/// </summary>
		public VHtmlTable doStatistic(VMatrix mtx, int[] arrCol, int[] arrSumCol, char[] flags, VHtmlTable tbl)
		{
			m_arrCol = arrCol;
			m_arrSumCol = arrSumCol;
			m_flags = flags;
			m_cols = mtx.Cols;
			m_root = new VSNode(null, "root", m_arrSumCol.Length);
			
			for (int i = 0; i < mtx.Rows; i++)
			{
				string[] row = mtx.ReadRow(i);
				procRow(row);
			}

			calcTotal(m_root);
			travNode(m_root, tbl);
			return tbl;
		}
		/// <summary>
		/// Unparsable text becomes 0 of the chosen type, so it never stops a sum.
		/// </summary>
		private object readValue(string str, char flag)
		{
			double r = 0;
			int nr = 0;
			if (flag == 'I')
			{
				int.TryParse(str, out nr);
				return nr;
			}
			double.TryParse(str, out r);
			return r;
		}
		/// <summary>
		/// Rows with identical values in every grouping column fall into the same leaf and are
		/// summed there, so each leaf renders as one output row.
		/// </summary>
		private void procRow(string[] row)
		{
			int lev = m_arrCol.Length;
			VSNode nd = m_root;
			int i = 0;
			for (i = 0; i < lev; i++)
			{
				if (nd.children == null)
					nd.children = new Dictionary<string, VSNode>();
				string s = row[m_arrCol[i]];
				if (!nd.children.ContainsKey(s))
					nd.children.Add(s, new VSNode(nd, s, m_arrSumCol.Length));
				nd = nd.children[s];
			}
			//sum pool
			lev = m_arrSumCol.Length;
			for (i = 0; i < lev; i++)
			{
				object r = readValue(row[m_arrSumCol[i]], m_flags[i]);
				if (nd.arrValues[i] == null)
				{
					nd.arrValues[i] = r;
				}
				else
				{
					// Both operands share a type, because the same flag is used for column i in
					// every row.
					if (r is double)
					{
						nd.arrValues[i] = (double)nd.arrValues[i] + (double)r;
					}
					else
					{
						nd.arrValues[i] = (int)nd.arrValues[i] + (int)r;
					}
				}
			}
		}
		//计算总计
		private void calcTotal(VSNode nd)
		{
			// Post-order: each child is completed first, then its rows and sums are folded into
			// this node, so the root ends with the grand totals; a leaf counts as one row.
			if (nd.children == null)
			{
				nd.rows = 1;
				return;
			}
			// With the VTest data, PS has leaves ZZ and FN, so PS.rows is 2; the root gets 2+1
			// each for PS and DP and 1+1 for LG, a total of 8.
			foreach (VSNode ch in nd.children.Values)
			{
				calcTotal(ch);
				// A child with children of its own is followed by its subtotal row.
				nd.rows += ch.rows + (m_bAddTotalRow && ch.children != null ? 1 : 0);

				//calc row
				int lev = m_arrSumCol.Length;
				int i;
				for (i = 0; i < lev; i++)
				{
					if (nd.arrValues[i] == null)
					{
						nd.arrValues[i] = ch.arrValues[i];
					}
					else
					{
						if (ch.arrValues[i] is double)
						{
							nd.arrValues[i] = (double)nd.arrValues[i] + (double)ch.arrValues[i];
						}
						else if (ch.arrValues[i] is int)
						{
							nd.arrValues[i] = (int)nd.arrValues[i] + (int)ch.arrValues[i];
						}
					}
				}
			}
		}
		/// <summary>
		/// 获取一个节点的深度,即以根为起点,与根的距离
		/// </summary>
		/// <param name="nd"></param>
		/// <returns></returns>
		private int getDeepth(VSNode nd)
		{
			int count = 0;
			while (nd.parent != null)
			{
				count++;
				nd = nd.parent;
			}
			return count;
		}
		/// <summary>
		/// Pre-order writer: a node's name cell comes before its descendants' cells, and a leaf
		/// finishes the current row with its sum cells.
		/// </summary>
		private void travNode(VSNode nd, VHtmlTable tbl)
		{
			if (nd.parent != null)//ignore root
			{
				if (m_addTR)
				{
					tbl.TR();
					m_addTR = false;
				}
				if (m_bAddTotalRow && nd.children != null)
				{
					// With subtotals on, a group's cell spans one extra row so that it also covers
					// that group's 合计 row; PS in VTest spans 3.
					tbl.TD(1, nd.rows+1, nd.name);
				}
				else
				{
					tbl.TD(1, nd.rows, nd.name);
				}
				

				if (nd.children == null)
				{//add remainder array
					foreach (object t in nd.arrValues)
					{
						if (t == null)
						{
							tbl.TD("");
						}
						else if (t is double)
						{
							tbl.TD(string.Format("{0:F2}", (double)t));
						}
						else
						{
							tbl.TD(string.Format("{0:D}", (int)t));
						}
					}
					m_addTR = true;
				}
			}
			if (nd.children != null)
			{
				foreach (VSNode ch in nd.children.Values)
				{
					travNode(ch, tbl);
				}

				// The subtotal row is written after all the children; the root's subtotal row is
				// the grand total.
				if (m_bAddTotalRow)
				{
					tbl.TR();
					// The label spans the grouping columns not taken by ancestor name cells: a
					// node at depth 1 under two grouping levels gives 1, and the root gives 2.
					tbl.TD(m_arrCol.Length - getDeepth(nd), 1, "合计");
					foreach (object t in nd.arrValues)
					{
						if (t == null)
						{
							tbl.TD("");
						}
						else if (t is double)
						{
							tbl.TD(string.Format("{0:F2}", (double)t));
						}
						else
						{
							tbl.TD(string.Format("{0:D}", (int)t));
						}
					}
				}
			}
		}
		/// <summary>
		/// Picks the arrCol columns of each JSON row in order. With bAddCount, a constant "1"
		/// column is appended, so summing that column yields row counts. A result without rows
		/// gives a zero-row matrix.
		/// </summary>
		public VMatrix getMatrix(VJsonElement rs, int[] arrCol, bool bAddCount)
		{
			if (!rs["HasRows"].asBoolean())
			{
				return VMatrix.CreateMatrix(0, bAddCount ? 1 : 0);
			}
			int rows = rs["RowCount"].asInt32();
			VJsonElement jeRows = rs["Rows"];
			VMatrix mtx = VMatrix.CreateMatrix(rows, arrCol.Length + (bAddCount ? 1 : 0));
			for (int i = 0; i < rows; i++)
			{
				VJsonElement ji = jeRows[i];
				foreach (int col in arrCol)
				{
					mtx.Add(ji[col].asString());
				}
				if (bAddCount)
					mtx.Add("1");
			}
			return mtx;
		}
	}
}
