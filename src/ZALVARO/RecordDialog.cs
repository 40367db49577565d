/*
 * Binds DBInput controls on the form to one table row and turns their values into an INSERT or
 * UPDATE through SqlMaker, which VDBApi then runs. NewDialog picks the concrete dialog by table
 * name. ShowAdd or ShowRecord then sets the mode and record set before the form is shown. OnLoaded
 * copies row 0 into the controls, and btnOK_Click gathers the values back. Inputs are found by
 * walking nested containers, so they may sit inside panels.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace ZALVARO {
	public partial class RecordDialog : dlgBase {
		/// <summary>
		/// Lives as long as the dialog. Every gather writes into the same dictionary, so a field
		/// set earlier stays there until it is overwritten.
		/// </summary>
		public VSqlMaker SqlMaker = new VSqlMaker();

		protected VJsonRecordSet m_rs;
		protected DataOptType m_opt;

		public RecordDialog() {
			InitializeComponent();
		}

		public void SetTblName(string tblName, string primaryField) {
			SqlMaker.TableName = tblName; SqlMaker.PrimaryField = primaryField;
		}

		/// <summary>
		/// Scans the entry assembly's types for a public field strTblName, read as static. The
		/// first type whose value equals tblName, ignoring case, is built with its parameterless
		/// constructor and cast to RecordDialog, so that type must provide both. Returns null when
		/// no type matches.
		/// </summary>
		public static RecordDialog NewDialog(string tblName, string primaryField) {
			Assembly asmMy = Assembly.GetEntryAssembly();
			foreach (Type t in asmMy.GetTypes()) {
				FieldInfo fiTblName = t.GetField("strTblName");
				if (fiTblName != null) {
					string tblNameF = fiTblName.GetValue(null).ToString();
					if (tblNameF.Equals(tblName, StringComparison.CurrentCultureIgnoreCase)) {
						ConstructorInfo constructor = t.GetConstructor(Type.EmptyTypes);
						RecordDialog obj = (RecordDialog)constructor.Invoke(null);
						obj.SetTblName(tblName, primaryField);
						return obj;
					}
				}
			}

			return null;
		}

		public DialogResult ShowAdd() {
			m_opt = DataOptType.Add;
			return ShowDialog();
		}

		public DialogResult ShowRecord(VJsonRecordSet rs, bool bEditable) {
			if (rs == null) {throw new Exception("rs is null");}
			m_rs = rs;
			// In Browse mode OK only closes the dialog, and the inputs are made read-only.
			m_opt = bEditable ? DataOptType.Edit : DataOptType.Browse;
			return ShowDialog();
		}

		private void dlgRecord_Load(object sender, EventArgs e) {

		}

		/// <summary>
		/// Gathers first so SqlMaker already holds every bound field. It then takes the key from
		/// row 0 and throws if the record set lacks the key column. Inputs become editable only in
		/// Edit mode.
		/// </summary>
		protected void OnLoaded() {
			GatherControls(Controls);
			if (m_rs != null && m_rs.HasRows) {
				int ix = m_rs.GetFieldIndex(SqlMaker.PrimaryField);
				if (ix < 0) {throw new Exception("can't find primary field in data reader");}
				SqlMaker.PrimaryValue = m_rs.ReadText(0, ix);
				UpdateControls(m_rs, Controls, m_opt == DataOptType.Edit);
				if (DataShown != null) {
					DataShown(this, EventArgs.Empty);
				}
			}
		}

		protected event EventHandler BeforeSubmit;
		protected event EventHandler DataShown;

		private void btnOK_Click(object sender, EventArgs e) {
			if (m_opt == DataOptType.Add) {
				GatherControls(Controls);
				// Runs after gathering, so a handler's SqlMaker.SetField overrides the values read
				// from the controls.
				if (BeforeSubmit != null) { BeforeSubmit(this, EventArgs.Empty); }
				string sql = SqlMaker.MakeSqlInsert();
				// Any positive result from Execute counts as success. Otherwise the dialog stays
				// open and shows VDBApi.LAST_ERROR.
				if (VDBApi.Execute(sql) > 0) {
					DialogResult = System.Windows.Forms.DialogResult.OK;
					this.Close();
				} else {
					MessageBox.Show(this, "尝试添加数据失败!\r\n" + VDBApi.LAST_ERROR, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			} else if (m_opt == DataOptType.Edit) {
				// Runs before gathering in this branch, so control values overwrite any bound
				// field a handler set. Only fields that are not bound to a control keep a
				// handler's value.
				if (BeforeSubmit != null) { BeforeSubmit(this, EventArgs.Empty); }
				GatherControls(Controls);
				string sql = SqlMaker.MakeSqlUpdate();
				if (VDBApi.Execute(sql) > 0) {
					DialogResult = System.Windows.Forms.DialogResult.OK;
					this.Close();
				} else {
					MessageBox.Show(this, "尝试修改数据失败!\r\n" + VDBApi.LAST_ERROR, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			} else {
				DialogResult = System.Windows.Forms.DialogResult.OK;
				this.Close();
			}
		}

		private void btnCancel_Click(object sender, EventArgs e) {
			Close();
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		/// <summary>
		/// Recurses only into controls that are not DBInput, so children of a DBInput are never
		/// visited. Inputs with a blank DBField are skipped.
		/// </summary>
		void GatherControls(System.Windows.Forms.Control.ControlCollection ctrls) {
			foreach (System.Windows.Forms.Control ctrl in ctrls) {
				if (ctrl is DBInput) {
					DBInput dbe = ctrl as DBInput; string field = dbe.DBField;
					if (field != null && field.Trim().Length > 0) {
						SqlMaker.SetField(field, dbe.Value);
					}
				} else {
					if (ctrl.Controls != null && ctrl.Controls.Count > 0) {
						GatherControls(ctrl.Controls);
					}
				}
			}
		}

		/// <summary>
		/// Clears the value and sets editability only on bound inputs. UpdateControls, by contrast,
		/// sets editability on every DBInput.
		/// </summary>
		void ResetControls(System.Windows.Forms.Control.ControlCollection ctrls, bool bEditable) {
			foreach (System.Windows.Forms.Control ctrl in ctrls) {
				if (ctrl is DBInput) {
					DBInput dbe = ctrl as DBInput; string field = dbe.DBField;
					if (field != null && field.Trim().Length > 0) {
						dbe.Value = null;
						dbe.SetEditable(bEditable);
					}
				} else {
					if (ctrl.Controls != null && ctrl.Controls.Count > 0) {
						ResetControls(ctrl.Controls, bEditable);
					}
				}
			}
		}

		void UpdateControls(VJsonRecordSet rs, System.Windows.Forms.Control.ControlCollection ctrls, bool bEditable) {
			if (rs == null) return;
			foreach (System.Windows.Forms.Control ctrl in ctrls) {
				if (ctrl is DBInput) {
					DBInput dbe = ctrl as DBInput;
					dbe.SetEditable(bEditable);
					string field = dbe.DBField;
					if (field != null && field.Trim().Length > 0) {
						// A field the record set lacks leaves the control's current value
						// unchanged.
						int ix = rs.GetFieldIndex(field);
						if (ix >= 0) {
							dbe.Value = rs.ReadText(0, ix);
						}
					}
				} else {
					if (ctrl.Controls != null && ctrl.Controls.Count > 0) {
						UpdateControls(rs, ctrl.Controls, bEditable);
					}
				}
			}
		}
	}
}
