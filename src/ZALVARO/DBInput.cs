/*
 * Hosts a label and one data-entry control side by side. The input control is created from
 * DBInputType as a TextBox, ComboBox, CheckBox or DateTimePicker, and is swapped when the type
 * changes. The current value is kept as a string in m_value: UpdateInputType pushes it into
 * whichever control exists, and Value reads it back, with a check box mapped to "1" or "0".
 * Relayout gives the label DBLabelWidth pixels at the left and stretches the input across the
 * rest; it runs after width or type changes and on each Layout event. When DBAllowNull is false,
 * leaving an editable text box blank shows a prompt.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ZALVARO
{
    public partial class DBInput : UserControl
    {
        public DBInput()
        {
            InitializeComponent();
        }

        [System.ComponentModel.Bindable(true),
        System.ComponentModel.Localizable(true),
        System.ComponentModel.DefaultValue(160)
        ]
        public int DBLabelWidth
        {
            get { return m_nLabelWidth; }
            // Setting the width re-runs layout at once, so the input control moves to start where
            // the label now ends.
            set { m_nLabelWidth = value; Relayout(); }
        }

        [System.ComponentModel.DefaultValue(DBInputType.Text),
        System.ComponentModel.Bindable(true),
        System.ComponentModel.Localizable(true),
        ]
        public DBInputType DBInputType
        {
            get { return m_inputType; }
            // Changing the type may replace the input control, so UpdateInputType must run before
            // Relayout sizes it.
            set { m_inputType = value; UpdateInputType(); Relayout(); }
        }

        [System.ComponentModel.Bindable(true),
        System.ComponentModel.Localizable(true),
        System.ComponentModel.DefaultValue("字段名称:")
        ]
        public string DBLabelText
        {
            get { return lblTip.Text; }
            set { lblTip.Text = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public Control DBControl
        {
            // Null until UpdateInputType first runs, which happens on the first DBInputType
            // assignment or on Load.
            get { return m_ctrlInput; }
        }
        
        
        [System.ComponentModel.DefaultValue("")]
        public string DBField
        {
            get { return m_field; }
            set { m_field = value; }
        }

        [System.ComponentModel.DefaultValue(true)]
        public bool DBAllowNull
        {
            get { return m_allowNull; }
            set { m_allowNull = value; }
        }

        /// <summary>
        /// Makes m_ctrlInput match m_inputType. Text, TextM, Integer and Float all share a TextBox,
        /// and an existing control of the right class is kept, so switching Text to Integer reuses
        /// the same box. A control being replaced is removed from Controls before the new one is
        /// created.
        /// </summary>
        void UpdateInputType()
        {
            if( m_ctrlInput == null)
            {
                if (m_inputType == DBInputType.TextM ||
                    m_inputType == DBInputType.Text ||
                    m_inputType == DBInputType.Integer ||
                    m_inputType == DBInputType.Float)
                {
                    m_ctrlInput = new TextBox();
                }
                else if (m_inputType == DBInputType.ComboBox)
                {
                    m_ctrlInput = new ComboBox();
                }
                else if (m_inputType == DBInputType.CheckBox)
                {
                    m_ctrlInput = new CheckBox();
                }
                else if (m_inputType == DBInputType.DatePicker)
                {
                   m_ctrlInput = new DateTimePicker();
                }
            }
            else
            {
                if (m_inputType == DBInputType.TextM ||
                    m_inputType == DBInputType.Text ||
                    m_inputType == DBInputType.Integer ||
                    m_inputType == DBInputType.Float)
                {
                    if( !( m_ctrlInput is TextBox))
                    {
                        Controls.Remove(m_ctrlInput);
                        m_ctrlInput = new TextBox();
                    }
                }
                else if (m_inputType == DBInputType.ComboBox)
                {
                    if ( !(m_ctrlInput is ComboBox))
                    {
                        Controls.Remove(m_ctrlInput);
                        m_ctrlInput = new ComboBox();
                    }
                }
                else if (m_inputType == DBInputType.CheckBox)
                {
                    if ( !(m_ctrlInput is CheckBox))
                    {
                        Controls.Remove(m_ctrlInput);
                        m_ctrlInput = new CheckBox();
                    }
                }
                else if (m_inputType == DBInputType.DatePicker)
                {
                    if( !(m_ctrlInput is DateTimePicker))
                    {
                        Controls.Remove(m_ctrlInput);
                        m_ctrlInput = new DateTimePicker();
                    }
                }
            }

            // Only a newly created control has no parent, so the Leave handler is attached once
            // per control rather than on every call.
            if (m_ctrlInput.Parent == null)
            {
                m_ctrlInput.Parent = this;

                m_ctrlInput.Leave += new EventHandler(m_ctrlInput_Leave);
            }

            // The cached string m_value is copied into the control, so a value set before the
            // control existed is not lost.
            if (m_inputType == DBInputType.TextM)
            {
                TextBox tb = m_ctrlInput as TextBox;
                tb.Multiline = true;
                tb.ScrollBars = ScrollBars.Vertical;
                tb.Text = m_value;
            }
            else if (m_inputType == DBInputType.Text ||
                    m_inputType == DBInputType.Integer ||
                    m_inputType == DBInputType.Float)
            {
                TextBox tb = m_ctrlInput as TextBox;
                tb.Multiline = false;
                tb.ScrollBars = ScrollBars.None;
                tb.Text = m_value;
            }
            else if (m_inputType == DBInputType.ComboBox)
            {
                ComboBox cb = m_ctrlInput as ComboBox;
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.Text = m_value;
            }
            else if (m_inputType == DBInputType.CheckBox)
            {
                CheckBox cb = m_ctrlInput as CheckBox;
                // Only the exact string "1" checks the box; "0", "" or "true" leave it unchecked.
                cb.Checked = m_value.Equals("1");
            }
            else if (m_inputType == DBInputType.DatePicker)
            {
                DateTimePicker dtp = m_ctrlInput as DateTimePicker;
                // The custom format fixes the display to four-digit year, month and day separated
                // by slashes, and the value string is assigned through Text.
                dtp.Format = DateTimePickerFormat.Custom;
                dtp.CustomFormat = "yyyy/MM/dd";
                dtp.Text = m_value;
            }
        }

        /// <summary>
        /// Runs when focus leaves the input. Only a TextBox that is not read-only is checked, so
        /// SetEditable(false) also turns the required-field prompt off.
        /// </summary>
        void m_ctrlInput_Leave(object sender, EventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox tb = sender as TextBox;
                // Reading Value also refreshes m_value from the control's text.
                string sValue = this.Value;
                if (!tb.ReadOnly)
                {
                    //Data Is Must Input?
                    if (!m_allowNull)
                    {
                        // Whitespace-only text counts as empty, so "   " also triggers the prompt.
                        if (sValue == null || sValue.Trim() == "")
                        {
                            MessageBox.Show("该字段不能为空，请重新输入!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // Focus is sent back to the empty field after the message closes.
                            m_ctrlInput.Focus();
                        }
                    }
                }
            }
        }

        //Relayout after change
        void Relayout()
        {
            // The label is fixed at height 21 in the top-left corner. With the default width of
            // 256 and DBLabelWidth 160, the input starts at x=160 and is 96 wide.
            lblTip.Location = new System.Drawing.Point(0, 0);
            lblTip.Height = 21;
            lblTip.Width = m_nLabelWidth;
            if (m_ctrlInput != null)
            {
                m_ctrlInput.Location = new System.Drawing.Point(lblTip.Width, 0);
                m_ctrlInput.Width = this.Width - lblTip.Width;
                // A multiline box fills the full control height; every other input matches the
                // label's 21 pixels.
                if (m_inputType == DBInputType.TextM)
                {
                    m_ctrlInput.Height = this.Height;
                }
                else
                {
                    m_ctrlInput.Height = lblTip.Height;
                }
            }
        }

        //The default event
        private void DBInput_Layout(object sender, LayoutEventArgs e)
        {
            Relayout();
        }

        //Init default display
        private void DBInput_Load(object sender, EventArgs e)
        {
            UpdateInputType();
            Relayout();
        }

        /// <summary>
        /// Fills the list from the first column of each row the query returns and selects the first
        /// item. Does nothing unless the current input is a ComboBox. Items are appended to any
        /// already in the list.
        /// </summary>
        public void InitComboBox(string sql)
        {
            ComboBox cb = m_ctrlInput as ComboBox;
            if( cb == null)
            {
                return;
            }

            VJsonRecordSet rs = VDBApi.QueryJson(sql);
            if( rs.HasRows)
            {
                int nRow = rs.RowCount;
                for (int i = 0; i < nRow; i++)
                {
                    string[] row = rs.ReadRow(i);
                    cb.Items.Add( row[0]);
                }
                // Only reached when rows exist, so index 0 is valid.
                cb.SelectedIndex = 0;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string Value
        {
            // Reads the live control state rather than the cached string and writes it back to
            // m_value. Returns null when no control exists yet.
            get
            {
                if (m_ctrlInput is CheckBox)
                {
                    m_value = ((CheckBox)m_ctrlInput).Checked ? "1" : "0";
                }
                else if (m_ctrlInput != null)
                {
                    m_value = m_ctrlInput.Text;
                }
                else
                {
                    m_value = null;
                }
                return m_value;
            }
            set
            {
                // The string is cached first, so a value set before Load is applied when
                // UpdateInputType later creates the control.
                m_value = value;
                if( m_ctrlInput is CheckBox)
                {
                    ((CheckBox)m_ctrlInput).Checked = m_value.Equals("1") ? true : false;
                }
                else if (m_ctrlInput != null)
                {
                    m_ctrlInput.Text = m_value;
                }
            }
        }

        /// <summary>
        /// TextBoxes become read-only, which also skips the Leave check; other controls are
        /// disabled instead.
        /// </summary>
        public void SetEditable( bool bEditable)
        {
            if(m_ctrlInput is TextBox)
            {
                ((TextBox)m_ctrlInput).ReadOnly = !bEditable;
            }
            else if(m_ctrlInput != null)
            {
                m_ctrlInput.Enabled = bEditable;
            }
        }

        /// <summary>
        /// Label width, type, field name and null flag start at the values named in their
        /// DefaultValue attributes. m_value starts empty, so the first check box test and text
        /// assignment see a non-null string.
        /// </summary>
        string m_value = "";
        string m_field = "";
        bool m_allowNull = true;
        int m_nLabelWidth = 160;

        Control m_ctrlInput = null;
        DBInputType m_inputType = DBInputType.Text;
    }
}
