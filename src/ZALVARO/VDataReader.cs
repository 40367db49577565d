/*
 * Thin wrapper over a MySqlDataReader from VDBApi.Query that turns NULL cells into an empty string
 * or 0. HasRows, Read, ReadText and ReadInt32 accept a null reader and return false, an empty
 * string or 0, while ReadRow and GetFieldIndex need a live reader. The reader works only until the
 * next VDBApi call closes it.
 */
using System;
using MySql.Data.MySqlClient;

namespace ZALVARO
{
    public class VDataReader
    {
        private MySqlDataReader m_reader;
        public VDataReader(MySqlDataReader reader)
        {
            m_reader = reader;
        }
        ~VDataReader()
        {
        }
        public bool HasRows
        {
            get
            {
                if (m_reader == null)
                {
                    return false;
                }
                return m_reader.HasRows;
            }
        }

        public bool Read()
        {
            if (m_reader == null)
            {
                return false;
            }
            return m_reader.Read();
        }

        public string[] ReadRow()
        {
            int nFld = m_reader.FieldCount;
            string[] ss = new string[nFld];

            for (int i = 0; i < nFld; i++)
            {
                ss[i] = ReadText(i);
            }
            return ss;
        }

        public int GetFieldIndex(string fldName)
        {
            return m_reader.GetOrdinal(fldName);
        }

        public string ReadText(int nFld)
        {
            if (m_reader == null)
            {
                return "";
            }
            object o = m_reader.GetValue(nFld);
            if (o == null || o is DBNull)
            {
                return "";
            }
            
            return o.ToString();
        }

        public int ReadInt32(int nFld)
        {
            if (m_reader == null)
            {
                return 0;
            }
            object o = m_reader.GetValue(nFld);
            if (o == null || o is DBNull)
            {
                return 0;
            }

            // Convert.ToInt32 parses strings and narrows wider numbers, so the text 12 gives 12,
            // while non-numeric text throws FormatException and values beyond int range throw
            // OverflowException.
            return Convert.ToInt32(o);
        }
    }
}
