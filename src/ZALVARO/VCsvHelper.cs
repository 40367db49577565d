/*
 * Converts tabular data to and from comma-separated text. The grid and table writers build all of
 * their output in a StringBuilder, passing each cell through EnCSV so that commas, quotes and line
 * breaks survive. They then replace the file in one call, while the params overload appends a
 * single line instead. LoadCSV goes the other way: it reads the whole file and calls ReadOne again
 * and again with a shared position, treating a "\n" result as a row end. The result is a list of
 * rows, each a list of strings. Write errors are shown in a message box or logged rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Text;

namespace ZALVARO
{
	public class VCsvHelper
	{
        /// <summary>
        /// Writes the table with a header row, replacing any existing file.
        /// </summary>
        public static void WriteCSV(string filename, DataTable tbl)
        {
            WriteCSV(filename, tbl, true);
        }
        /// <summary>
        /// Appends ts and then each value with a comma before it, and no line end; ts 5 with {1,-2}
        /// gives "5,1,-2".
        /// </summary>
        public static void AppendCsv(StringBuilder sb, int ts, short[] arr)
        {
            sb.Append(ts);
            foreach (short v in arr)
            {
                sb.Append(",");
                sb.Append(v);
            }
        }
        /// <summary>
        /// Appends one line to the file, joining the values with commas as Convert.ToString renders
        /// them, without EnCSV quoting; errors go to VLog instead of a dialog.
        /// </summary>
        public static void WriteCSV(string filename, params object[] values)
        {
            StringBuilder sb = new StringBuilder (1024);
            int n = 0;
            foreach (object s in values)
            {
                // Only the first value skips the separator, so three values give "a,b,c".
                if (n++ == 0)
                    sb.Append(Convert.ToString(s));
                else
                {
                    sb.Append(",");
                    sb.Append(Convert.ToString(s));
                }
            }
            sb.AppendLine();
            try
            {
                File.AppendAllText(filename, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                VLog.AddError(ex.Message);
            }
        }
        /// <summary>
        /// Exports the grid without a header row.
        /// </summary>
        public static void WriteCSV(string filename, DataGridView dgv)
        {
            WriteCSV(filename, dgv, false);
        }
        public static void WriteCSV(string filename, DataGridView dgv, bool bIncHead)
        {
            // With AllowUserToAddRows off, Rows.Count leaves out the trailing new-row placeholder,
            // so only real rows are exported; the setting is restored before any cell is read.
            bool bBak = dgv.AllowUserToAddRows;
            dgv.AllowUserToAddRows = false;
            // The 1 MiB capacity is only a starting size, since the builder grows as needed.
            StringBuilder sb = new StringBuilder(1048576);
            int n_col = dgv.Columns.Count;
            int n_row = dgv.Rows.Count;
            dgv.AllowUserToAddRows = bBak;
            if (bIncHead)
            {
                for (int i = 0; i < n_col; i++)
                {
                    sb.Append(EnCSV(dgv.Columns[i].HeaderText));
                    if (i + 1 < n_col)
                        sb.Append(",");
                }
                sb.AppendLine();
            }

            for (int i = 0; i < n_row; i++)
            {
                DataGridViewRow row = dgv.Rows[i];
                for (int j = 0; j < n_col; j++)
                {
                    // Convert.ToString turns a null cell value into an empty string, so EnCSV
                    // always gets a non-null text.
                    sb.Append(EnCSV(Convert.ToString(row.Cells[j].Value)));
                    if (j + 1 < n_col)
                        sb.Append(",");
                }
                sb.AppendLine();
            }
            try
            {
                // Errors are shown to the user, and nothing is thrown to the caller.
                File.WriteAllText(filename, sb.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        public static void WriteCSV(string filename, DataTable tbl, bool bIncHead)
        {
            StringBuilder sb = new StringBuilder(1048576);
            int n_col = tbl.Columns.Count;
            int n_row = tbl.Rows.Count;
            if (bIncHead)
            {
                for (int i = 0; i < n_col; i++)
                {
                    sb.Append(EnCSV(tbl.Columns[i].ToString()));
                    if (i + 1 < n_col)
                        sb.Append(",");
                }
                sb.AppendLine();
            }

            for (int i = 0; i < n_row; i++)
            {
                DataRow row = tbl.Rows[i];
                for (int j = 0; j < n_col; j++)
                {
                    // A DBNull cell becomes an empty field through its ToString.
                    sb.Append(EnCSV(row[j].ToString()));
                    if (j + 1 < n_col)
                        sb.Append(",");
                }
                sb.AppendLine();
            }
            try
            {
                File.WriteAllText(filename, sb.ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Doubles every quote, then wraps the text in quotes if it holds a quote, comma, CR or LF;
        /// a"b becomes "a""b", x,y becomes "x,y", and plain text comes back unchanged. The text
        /// must not be null.
        /// </summary>
        static string EnCSV(string text)
        {
            if (text.IndexOf("\"") >= 0)
            {
                text = text.Replace("\"", "\"\"");
            }
            if (text.IndexOfAny(new char[] { '"', ',', '\r', '\n' }) >= 0)
            {
                text = "\"" + text + "\"";
            }
            return text;
        }
        /// <summary>
        /// Reads one token at pos and moves pos past it. The token is either a row end, given as
        /// "\n" for CRLF, LF or a lone CR, or one field. It returns false only when pos is outside
        /// the text. For a,"b""c" followed by CRLF, successive calls give a (pos 2), b"c (pos 8),
        /// "\n" (pos 10), then false.
        /// </summary>
        static bool ReadOne(string text, out string item, ref int pos)
        {
            item = "";
            if (pos < 0 || pos >= text.Length)
                return false;
            if (text[pos] == '\r' && pos + 1 < text.Length && text[pos + 1] == '\n')
            {
                item = "\n";
                pos += 2;
                return true;
            }
            if (text[pos] == '\n')
            {
                item = "\n";
                pos++;
                return true;
            }
            if (text[pos] == '\r')
            {
                item = "\n";
                pos++;
                return true;
            }
            int i;
            if (text[pos] != '"')
            {
                // An unquoted field runs to the next comma or line break; a comma is consumed, but
                // a line break is left for the next call.
                i = text.IndexOfAny(new char[] { ',', '\r', '\n' }, pos);
                if (i < 0)
                {
                    item = text.Substring(pos);
                    pos = text.Length;
                    return true;
                }
                item = text.Substring(pos, i - pos);
                if (text[i] == ',')
                    pos = i + 1;
                else
                    pos = i;
                return true;
            }
            StringBuilder sb = new StringBuilder();
            for (i = pos + 1; i < text.Length; i++)
            {
                if (text[i] != '"')
                {
                    // Inside quotes, commas and line breaks are kept as field text.
                    sb.Append(text[i]);
                    continue;
                }
                // A doubled quote stands for one quote inside the field.
                if (i + 1 < text.Length && text[i + 1] == '"')
                {
                    sb.Append('"');
                    i++;
                    continue;
                }
                // The closing quote: a comma after it is skipped, while a line break is left so
                // that the next call returns it as a row end.
                item = sb.ToString();
                pos = (i + 1 < text.Length && text[i + 1] == ',') ? i + 2 : i + 1;
                return true;
            }
            // With no closing quote, everything after the opening quote up to the end of the text
            // becomes the field.
            item = sb.ToString();
            pos = text.Length;
            return true;
        }
        /// <summary>
        /// Reading errors are not caught here, unlike in the writers. An empty file gives an empty
        /// list, each empty line gives an empty row, and rows are not padded to equal length.
        /// </summary>
        public static List<object> LoadCSV(string filename)
        {
            // Doubled quotes are collapsed by ReadOne inside quoted fields only.
            string text = File.ReadAllText(filename);
            List<object> table = new List<object>();
            List<object> row = new List<object>();
            int pos = 0;
            string node;
            while (ReadOne(text, out node, ref pos))
            {
                if (node.Equals("\n"))
                {
                    table.Add(row);
                    row = new List<object>();
                }
                else
                {
                    row.Add(node);
                    // A comma right before a row end or the end of the text opens one more, empty field.
                    if (text[pos - 1] == ',' && (pos == text.Length || text[pos] == '\r' || text[pos] == '\n'))
                        row.Add("");
                }
            }
            // A last row with no line break after it is still kept if it has any fields.
            if (row.Count > 0)
                table.Add(row);
            return table;
        }
	}
}
