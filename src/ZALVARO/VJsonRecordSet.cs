/*
 * Read-only view over the JSON object built by VDBApi.QueryJson: counts and names come from its
 * HasRows, RowCount, FieldCount and Fields keys, and cells from Rows indexed by row, then column.
 * MakeJson turns the whole object back into text.
 */
using System;

namespace ZALVARO
{
    public class VJsonRecordSet
    {
        private VJsonElement m_rs;
        /// <summary>
        /// Throws when rs is null, so every member can index m_rs without a check.
        /// </summary>
        public VJsonRecordSet(VJsonElement rs)
        {
            m_rs = rs;
            if (m_rs == null)
            {
                throw new Exception("rs must not be null!");
            }
        }
        public bool HasRows
        {
            get
            {
                return m_rs["HasRows"].asBoolean();
            }
        }
        public int RowCount
        {
            get
            {
                return m_rs["RowCount"].asInt32();
            }
        }
        public int FieldCount
        {
            get
            {
                return m_rs["FieldCount"].asInt32();
            }
        }
        public string GetFieldName(int nFld)
        {
            return m_rs["Fields"][nFld].asString();
        }
        public string ReadText(int nRow, int nCol)
        {
            return m_rs["Rows"][nRow][nCol].ReadText();
        }
        public bool ReadBoolean(int nRow, int nCol)
        {
            return m_rs["Rows"][nRow][nCol].asBoolean();
        }
        public int ReadInt32(int nRow, int nCol)
        {
            return m_rs["Rows"][nRow][nCol].asInt32();
        }
        public double ReadDouble(int nRow, int nCol)
        {
            return m_rs["Rows"][nRow][nCol].asDouble();
        }
        /// <summary>
        /// Returns null for a row outside 0..RowCount-1; otherwise it returns every cell as text,
        /// one per field.
        /// </summary>
        public string[] ReadRow(int nRow)
        {
            int rowCount = RowCount;
            if (nRow >= 0 && nRow < rowCount)
            {
                int nFld = FieldCount;
                VJsonElement row_jsn = m_rs["Rows"][nRow];
                string[] ss = new string[nFld];
                for (int i = 0; i < nFld; i++)
                {
                    ss[i] = row_jsn[i].ReadText();
                }
                return ss;
            }
            return null;
        }
        /// <summary>
        /// Linear search with case-sensitive ordinal Equals that returns -1 when no field matches,
        /// so ID does not find a column named id.
        /// </summary>
        public int GetFieldIndex(string colName)
        {
            int n = FieldCount;
            for (int i = 0; i < n; i++)
            {
                if (GetFieldName(i).Equals(colName))
                {
                    return i;
                }
            }
            return -1;
        }
        public string MakeJson()
        {
            return m_rs.ToString();
        }
    }
}
