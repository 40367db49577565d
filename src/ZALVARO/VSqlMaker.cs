/*
 * Collects field-name and value strings for one table and renders them as MySQL INSERT or UPDATE
 * text. Values are stored as strings and quoted after MySqlHelper.EscapeString, and null becomes
 * SQL null. Table and field names go in as given. The primary field, "id" by default, is the WHERE
 * column for updates.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MySql.Data.MySqlClient;

namespace ZALVARO {
	/// <summary>
	///创建mysql表插入更新语句
	/// </summary>
	public class VSqlMaker {
		string m_table_name;
		string m_keyField = "id";
		string m_keyValue;
		bool m_bAutoIncrease = false;
		Dictionary<string, string> m_dictFld = new Dictionary<string,string>();

		public string PrimaryField {
			get { return m_keyField; }
			set { m_keyField = value; }
		}

		public bool IsAutoIncrease {
			get { return m_bAutoIncrease; }
			set { m_bAutoIncrease = value; }
		}

		public string TableName {
			get { return m_table_name; }
			set { m_table_name = value; }
		}

		public string PrimaryValue {
			get { return m_keyValue; }
			set { m_keyValue = value; }
		}

		/// <summary>
		/// Only this overload tracks the key. A name that matches the primary field, ignoring case,
		/// also sets PrimaryValue, so a bound key control moves the WHERE target. Dictionary keys
		/// themselves compare case-sensitively.
		/// </summary>
		public void SetField(string fldName, string value) {
			m_dictFld[fldName] = value;
			if (fldName.Equals(m_keyField, StringComparison.CurrentCultureIgnoreCase))
				m_keyValue = value;
		}

		public void SetField(string fldName, int value) {
			m_dictFld[fldName] = Convert.ToString(value);
		}

		public void SetField(string fldName, bool value) {
			m_dictFld[fldName] = value ? "1" : "0";
		}

		public void SetField(string fldName, double value) {
			m_dictFld[fldName] = Convert.ToString(value);
		}

		static string Escape(string value) {
			return value == null ? null : MySqlHelper.EscapeString(value);
		}

		/// <summary>
		/// Both lists follow the dictionary's enumeration order. At least one field must be set,
		/// because the trailing comma is removed without a check. Example: name="Tom" and note=null
		/// give (name,note) VALUES ('Tom',null).
		/// </summary>
		public string MakeSqlInsert() {
			StringBuilder sbFld = new StringBuilder();
			StringBuilder sbVal = new StringBuilder();

			foreach (KeyValuePair<string, string> fld in m_dictFld) {
				sbFld.AppendFormat("{0},", fld.Key);
				if (fld.Value == null) {
					sbVal.Append("null,");
					continue;
				}
				sbVal.AppendFormat("'{0}',", Escape(fld.Value));
			}
			sbFld.Remove(sbFld.Length - 1, 1);
			sbVal.Remove(sbVal.Length - 1, 1);

			return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", m_table_name, sbFld.ToString(), sbVal.ToString());
		}

		public string MakeSqlUpdate() {
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, string> fld in m_dictFld) {
				if (fld.Value == null) {
					sb.AppendFormat("{0}=null,", fld.Key);
					continue;
				}
				sb.AppendFormat("{0}='{1}',", fld.Key, Escape(fld.Value));
			}
			sb.Remove(sb.Length - 1, 1);

			// A null PrimaryValue formats as empty text, giving WHERE id=''.
			return string.Format("UPDATE {0} SET {1} WHERE {2}='{3}'", m_table_name, sb.ToString(), m_keyField, Escape(m_keyValue));
		}
	}
}
