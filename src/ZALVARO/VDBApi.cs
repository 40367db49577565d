/*
 * Runs SQL over one static MySQL connection shared by every caller: Init sets its connection
 * string and each command opens it if it is closed. Execute and ExecuteQuery retry a failed
 * command once and leave the final error in LAST_ERROR. ExecuteQuery keeps its reader in a static
 * field; Query hands that reader out live, and QueryJson reads it to the end and closes it. Every
 * command and BeginTrans first closes that stored reader, so a reader from Query works only until
 * the next call here. Login and ModifyPwd match users by a salted MD5 of password plus user name.
 */
using System;
using System.Text;
using MySql.Data.MySqlClient;
using System.Security.Cryptography;

namespace ZALVARO
{
    public class VDBApi
    {
        private static MySqlConnection m_conn = new MySqlConnection();
        /// <summary>
        /// At most one reader is open on m_conn; each command closes the previous one first, as a
        /// MySQL connection allows only one open reader.
        /// </summary>
        private static MySqlDataReader m_reader = null;

        public static string LAST_ERROR = "";

        public static void Init(string connectionString)
        {
            m_conn.ConnectionString = connectionString;
        }

        public static void Uninit()
        {
            m_conn.Close();
        }

        /// <summary>
        /// Salts, hashes with MD5 and returns 32 uppercase hex digits; stored pwd values must be
        /// made the same way, so changing the salt strings or the byte order breaks every saved
        /// password.
        /// </summary>
        private static string MakeMD5(string pwd)
        {
            string s1;
            byte[] bs1;

            s1 = "SALT_PREFIX" + pwd + "SALT_SUFFIX";
            bs1 = Encoding.UTF8.GetBytes(s1);

            MD5 md5 = MD5.Create();

            bs1 = md5.ComputeHash(bs1, 0, bs1.Length);

            // Hex output order puts the odd-indexed hash bytes first, then the even ones, so bytes
            // b0..b15 print as b1 b3 ... b15 b0 b2 ... b14.
            int[] ii = { 1, 3, 5, 7, 9, 11, 13, 15, 0, 2, 4, 6, 8, 10, 12, 14 };
            StringBuilder sb = new StringBuilder(128);
            for (int i = 0; i < 16; i++)
            {
                sb.Append(string.Format("{0:X2}", bs1[ii[i]]));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Hashes password then user name, so pwd x and usr bob hash xbob; returns the matching
        /// row's roleId as text, or null when no row matches or the query fails.
        /// </summary>
        public static string Login(string usr, string pwd)
        {
            string s1 = MakeMD5(pwd+usr);

            VDataReader reader = VDBApi.Query("select roleId from tb_user where user = '" + MySqlHelper.EscapeString(usr ?? "") + "' and pwd = '" + s1 + "'");

            if (!reader.HasRows)
            {
                return null;
            }

            reader.Read();
            return reader.ReadText(0);
        }

        /// <summary>
        /// Returns rows changed: 0 when the old password does not match, -1 when the update fails
        /// twice.
        /// </summary>
        public static int ModifyPwd(string usr, string pwd, string pwdNew)
        {
            string s1 = MakeMD5(pwd+usr);
            string s2 = MakeMD5(pwdNew+usr);

            int n = VDBApi.Execute("update tb_user set pwd = '"+s2+"' where user = '" + MySqlHelper.EscapeString(usr ?? "") +"' and pwd = '"+s1+"'");

            return n;
        }

        /// <summary>
        /// The stored reader is closed because a transaction cannot begin while a reader is open on
        /// the connection.
        /// </summary>
        public static VTransaction BeginTrans()
        {
            if (m_conn.State == System.Data.ConnectionState.Closed)
            {
                m_conn.Open();
            }

            if (m_reader != null)
            {
                m_reader.Close();
                m_reader = null;
            }

            return new VTransaction(m_conn.BeginTransaction());
        }
        /// <summary>
        /// A first failure is dropped and the same SQL runs again; only a second failure is logged
        /// with its SQL, kept in LAST_ERROR and returned as -1. Opening the connection is outside
        /// the try blocks, so an open failure reaches the caller.
        /// </summary>
        public static int Execute(string sql)
        {
            if (m_conn.State == System.Data.ConnectionState.Closed)
            {
                m_conn.Open();
            }
            if (m_reader != null)
            {
                m_reader.Close();
                m_reader = null;
            }
            try
            {
                LAST_ERROR = "";
                MySqlCommand command = m_conn.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }

            try
            {
                LAST_ERROR = "";
                MySqlCommand command = m_conn.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                VLog.AddLog("[ERROR]" + e.Message + "[SQL]" + sql);
                LAST_ERROR = e.Message;
            }
            return -1;
        }
        /// <summary>
        /// Returns true with the reader in m_reader, or false when opening fails (logged,
        /// LAST_ERROR untouched) or when both tries fail.
        /// </summary>
        public static bool ExecuteQuery(string sql)
        {
            try
            {
                if (m_reader != null)
                {
                    m_reader.Close();
                    m_reader = null;
                }

                if (m_conn.State == System.Data.ConnectionState.Closed)
                {
                    m_conn.Open();
                }
            }
            catch (Exception e)
            {
                VLog.AddError(e.Message);
                return false;
            }
            MySqlCommand command = m_conn.CreateCommand();
            command.CommandText = sql;

            try
            {
                LAST_ERROR = "";
                m_reader = command.ExecuteReader();
                return true;
            }
            catch (Exception)
            {
            }

            try
            {
                LAST_ERROR = "";

                // Reopened in case the first failure left the connection closed.
                if (m_conn.State == System.Data.ConnectionState.Closed)
                {
                    m_conn.Open();
                }

                command = m_conn.CreateCommand();
                command.CommandText = sql;

                m_reader = command.ExecuteReader();
                return true;
            }
            catch (Exception e)
            {
                VLog.AddLog("[ERROR]" + e.Message + "[SQL]" + sql);
                LAST_ERROR = e.Message;
            }
            return false;
        }
        /// <summary>
        /// A failed query yields only RowCount 0, HasRows false and Error; otherwise the object
        /// holds HasRows, FieldCount, Fields with column names, Rows with one array per row, and
        /// RowCount.
        /// </summary>
        public static VJsonRecordSet QueryJson(string sql)
        {
            ExecuteQuery(sql);

            VJsonElement vjeRes = new VJsonElement();

            if (m_reader == null)
            {
                vjeRes.Add("RowCount", 0);
                vjeRes.Add("HasRows", false);
                vjeRes.Add("Error", LAST_ERROR);

                return new VJsonRecordSet(vjeRes);
            }
            vjeRes.Add("HasRows", m_reader.HasRows);
            vjeRes.Add("FieldCount", m_reader.FieldCount);

            VJsonElement vjeFlds = new VJsonElement();

            for (int i = 0; i < m_reader.FieldCount; i++)
            {
                vjeFlds.Add(m_reader.GetName(i));
            }
            vjeRes.Add("Fields", vjeFlds);

            int rowCount = 0;
            VJsonElement vjeRows = new VJsonElement();
            while (m_reader.Read())
            {
                VJsonElement vjeCols = new VJsonElement();

                for (int j = 0; j < m_reader.FieldCount; j++)
                {
                    // Only bool, int and double keep their type; anything else, such as a long,
                    // decimal or date, is stored as Convert.ToString text, so a long 5 becomes the
                    // string 5.
                    object o = m_reader.GetValue(j);
                    if (o == null || o is DBNull)
                    {
                        vjeCols.Add(null);
                    }
                    else if (o is bool)
                    {
                        vjeCols.Add(Convert.ToBoolean(o));
                    }
                    else if (o is Int32)
                    {
                        vjeCols.Add(Convert.ToInt32(o));
                    }
                    else if (o is double)
                    {
                        vjeCols.Add(Convert.ToDouble(o));
                    }
                    else
                    {
                        vjeCols.Add(Convert.ToString(o));
                    }
                }
                vjeRows.Add(vjeCols);

                rowCount++;
            }

            vjeRes.Add("Rows", vjeRows);

            vjeRes.Add("RowCount", rowCount);

            m_reader.Close();
            m_reader = null;

            return new VJsonRecordSet(vjeRes);
        }
        public static VDataReader Query(string sql)
        {
            ExecuteQuery(sql);
            return new VDataReader(m_reader);
        }
        /// <summary>
        /// First column of the first row as text, or null when there is no row; a NULL cell gives
        /// an empty string.
        /// </summary>
        public static string Read(string sql)
        {
            VDataReader reader = VDBApi.Query(sql);
            if (reader != null)
            {
                if (reader.Read())
                {
                    return reader.ReadText(0);
                }
            }
            return null;
        }

        public static MySqlConnection Connection
        {
            get
            {
                return m_conn;
            }
        }
    }
}
