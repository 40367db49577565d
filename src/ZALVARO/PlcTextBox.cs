/*
 * Provides a text box that tracks its own focus through its Enter and Leave events and carries a
 * NumberStyle, which holds number format, range, role and PLC address settings that round-trip
 * through a compact dash-separated string. FromString parses that string into the properties, and
 * ToString writes it back, leaving out any field still at its default. NumberStyleConverter uses
 * both so the designer can accept typed text for a NumberStyle or build one from edited
 * sub-properties. Setting Address also parses it through VHmiApi.ParsePlcAddress and caches the
 * numeric address that GetPlcAddress returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace ZALVARO
{
    public class PlcTextBox : TextBox
    {
        /// <summary>
        /// Created up front so the property grid always has an object to expand; the setter stores
        /// whatever reference it is given, without copying or checking it.
        /// </summary>
        private NumberStyle m_nd = new NumberStyle();

        [Category("Plc")]
        public NumberStyle PlcNumberStyle
        {
            get { return m_nd; }
            set { m_nd = value; }
        }
        
        private bool m_bReadOnly;
        /// <summary>
        /// Hidden from the property grid and kept apart from TextBox.ReadOnly; once the constructor
        /// has copied ReadOnly, this class does not keep the two in step.
        /// </summary>
        [Browsable(false)]
        [Category("Plc")]
        public bool PlcReadOnly
        {
            get { return m_bReadOnly; }
            set { m_bReadOnly = value; }
        }
        /// <summary>
        /// 是否马上显示
        /// </summary>
        private bool m_bShowSoon = false;
        /// <summary>
        /// Because DefaultValue matches the field initializer, the designer writes this property
        /// out only when it is true.
        /// </summary>
        [DefaultValue(false)]
        [Category("Plc")]
        public bool PlcShowSoon
        {
            get { return this.m_bShowSoon; }
            set { this.m_bShowSoon = value; }
        }

        public PlcTextBox()
        {
            InitializeComponent();
            // Read once at construction, so PlcReadOnly starts with whatever ReadOnly holds at
            // that moment, and later changes to either property do not reach the other.
            m_bReadOnly = this.ReadOnly;
        }

        /// <summary>
        /// Subscribes to Enter and Leave so that the focus flag below follows the control;
        /// ResumeLayout(false) ends the suspension without forcing a layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Leave += new System.EventHandler(PlcTextBox_Leave);
            this.Enter += new System.EventHandler(PlcTextBox_Enter);
            this.ResumeLayout(false);
        }

        private bool m_bFocused;
        /// <summary>
        /// Returns the flag kept by the Enter and Leave handlers instead of the base control's
        /// check for input focus, and hides the property from the grid.
        /// </summary>
        [Browsable(false)]
        public override bool Focused
        {
            get
            {
                return this.m_bFocused;
            }
        }

        private void PlcTextBox_Enter(object sender,EventArgs e)
        {
            // Set on Enter and cleared on Leave, so Focused reports true between the two events.
            m_bFocused = true;
        }

        private void PlcTextBox_Leave(object sender, EventArgs e)
        {
            m_bFocused = false;
        }
    }

    /// <summary>
    /// The converter attribute lets the designer show a NumberStyle as an expandable entry and also
    /// accept a typed string for it.
    /// </summary>
    [TypeConverter(typeof(NumberStyleConverter))]
    public class NumberStyle
    {
        /// <summary>
        /// Each starting value here is one that ToString skips, so a fresh NumberStyle serializes
        /// to just its address, which is the empty string.
        /// </summary>
        public NumberStyle()
        {
            m_nDecimals = 0;
            m_nMin = int.MinValue;
            m_nMax = int.MaxValue;
            m_isDWord = true;
            m_nt = VNumberType.Decimal;
            // Assigned to the field directly, so the Address setter's parse does not run and the
            // cached numeric address stays 0.
            m_address = "";
            m_role = VRoleLevel.roleUser;
        }

        /// <summary>
        /// 将格式转字符化解析。
        /// </summary>
        public void FromString(string text)
        {
            // Fields are set on this instance as each item is read and nothing is reset first, so
            // fields not named in the text keep their values, and items before a failing one stay
            // applied.
            NumberStyle nd = this;
            int addr = 0;
            bool isDW = false;
            try
            {
                // A '-' before a digit is the sign of a MIN or MAX value, not a separator.
                String[] items = System.Text.RegularExpressions.Regex.Split(text, "-(?![0-9])");
                // For example X-F2-TF-MIN-50-MAX100 splits into X, F2, TF, MIN-50 and MAX100, and
                // each piece is then matched by its leading letters.
                foreach (String item in items)
                {
                    // A leading or doubled dash produces an empty piece, which is skipped.
                    if (item.Length == 0) continue;
                    // Upper-casing makes the keys case-insensitive, and it also means Address is
                    // stored in upper case.
                    string str = item.ToUpper();
                    // Only a two-character item counts as a type, T plus one letter; any letter
                    // other than D, H, F, C or U gives Unknown.
                    if (str[0] == 'T' && str.Length == 2)
                    {
                        if (str[1] == 'D')
                        {
                            nd.NumberType = VNumberType.Decimal;
                        }
                        else if (str[1] == 'H')
                        {
                            nd.NumberType = VNumberType.Hex;
                        }
                        else if (str[1] == 'F')
                        {
                            nd.NumberType = VNumberType.Float;
                        }
                        else if (str[1] == 'C')
                        {
                            nd.NumberType = VNumberType.Char;
                        }
                        else if (str[1] == 'U')
                        {
                            nd.NumberType = VNumberType.Unsigned;
                        }
                        else
                        {
                            nd.NumberType = VNumberType.Unknown;
                        }
                    }
                    else if (str[0] == 'F')
                    {
                        // F2 sets two decimals; a bare F or non-digits make int.Parse throw, and
                        // the catch below wraps that error.
                        nd.Decimals = int.Parse(str.Substring(1));
                    }
                    else if (3 < str.Length && (str.Substring(0, 3).Equals("MIN")))
                    {
                        nd.MinValue = int.Parse(str.Substring(3));
                    }
                    else if (3 < str.Length && (str.Substring(0, 3).Equals("MAX")))
                    {
                        nd.MaxValue = int.Parse(str.Substring(3));
                    }
                    else if (str[0] == 'B')
                    {
                        // Only B32 keeps double-word mode; any other number, such as B16, clears
                        // IsDWord.
                        nd.IsDWord = (int.Parse(str.Substring(1)) == 32);
                    }
                    else if (str[0] == 'R')
                    {
                        // A second letter U gives user, S gives system and any other letter gives
                        // admin, which ToString writes as A, so RA round-trips; a lone R throws on
                        // str[1] and ends up in the catch.
                        nd.RoleLevel = (str[1] == 'U') ? VRoleLevel.roleUser : (str[1] == 'S') ? VRoleLevel.roleSys : VRoleLevel.roleAdmin;
                    }
                    else if (VHmiApi.ParsePlcAddress(str, out addr, out isDW) )
                    {
                        nd.Address = str;
                    }
                    else{
                        throw new Exception("解析HDM字符串出错:" + str);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is rethrown as a new Exception whose message adds a prefix to the
                // inner message; the original exception is not attached as InnerException.
                throw new Exception("无效地址 :" + e.Message);
            }
        }
        
        /// <summary>
        /// Appends each non-default field to the address in the fixed order F, B, T, R, MIN, MAX;
        /// for example Decimals 2 and MaxValue 100 give the address followed by -F2-MAX100, which
        /// FromString reads back.
        /// </summary>
        public override string ToString()
        {
            string str = Address;
            if (m_nDecimals != 0)
                str += "-F" + m_nDecimals;
            if (m_isDWord == false)
                str += "-B16";
            // Hex, Float and Char write H, F and C, and any other non-decimal type writes U, in
            // the TX form that FromString reads.
            if (m_nt != VNumberType.Decimal)
                str += "-T" + ((m_nt == VNumberType.Decimal) ? "D" : (m_nt == VNumberType.Hex) ? "H" : (m_nt == VNumberType.Float) ? "F" : (m_nt == VNumberType.Char) ? "C" : "U");
            // Admin writes A, and any other non-user level writes S.
            if (m_role != VRoleLevel.roleUser)
                str += "-R" + ((m_role == VRoleLevel.roleUser) ? "U" : (m_role == VRoleLevel.roleAdmin) ? "A" : "S");
            // A negative limit keeps its minus sign, as in -MIN-50, and FromString's split does
            // not treat a dash before a digit as a separator.
            if (m_nMin != int.MinValue)
                str += "-MIN" + m_nMin;
            if (m_nMax != int.MaxValue)
                str += "-MAX" + m_nMax;
            return str;
        }

        /// <summary>
        /// Each DefaultValue below equals the constructor's starting value, so the designer treats
        /// untouched fields as defaults and a reset returns them to those values.
        /// </summary>
        int m_nDecimals;
        [DefaultValue(0)]
        public int Decimals
        {
            get{return m_nDecimals;}
            set{m_nDecimals = value;}
        }

        VNumberType m_nt;
        [DefaultValue(VNumberType.Decimal)]
        public VNumberType NumberType
        {
            get{return m_nt;}
            set{m_nt = value;}
        }

        private int m_nMax;
        [DefaultValue(int.MaxValue)]
        public int MaxValue
        {
            get { return m_nMax; }
            set { m_nMax = value; }
        }

        private int m_nMin;
        [DefaultValue(int.MinValue)]
        public int MinValue
        {
            get { return m_nMin; }
            set { m_nMin = value; }
        }

        private bool m_isDWord;
        [DefaultValue(true)]
        public bool IsDWord
        {
            get { return m_isDWord; }
            set { m_isDWord = value; }
        }

        private VRoleLevel m_role;
        [DefaultValue(VRoleLevel.roleUser)]
        public VRoleLevel RoleLevel
        {
            get { return m_role; }
            set { m_role = value; }
        }

        private string m_address;
        [DefaultValue("")]
        public string Address
        {
            get { return m_address; }
            set{ 
                m_address = value;
                bool isDW = false;
                // Every assignment refreshes m_nAddr; the parser's boolean result is ignored, so
                // for text it rejects the cache holds whatever the parser put in its out
                // parameter.
                VHmiApi.ParsePlcAddress(m_address, out m_nAddr, out isDW);
            }
        }

        private int m_nAddr;
        /// <summary>
        /// Returns the number cached by the last assignment through the Address property, or 0 if
        /// there has been none.
        /// </summary>
        public int GetPlcAddress()
        {
            return m_nAddr;
        }
    }

    /// <summary>
    /// Lets the property grid edit a NumberStyle either as one typed string or through its expanded
    /// sub-properties.
    /// </summary>
    class NumberStyleConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Any exception from FromString propagates to the caller, so text that does not parse
            // yields no object.
            string s = value as string;
            if (s != null)
            {
                NumberStyle nd = new NumberStyle();
                nd.FromString(s);
                return nd;
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Builds a new object and sets each public property from the dictionary entry of the same
        /// name; the Address setter runs here too, so the cached numeric address is recomputed.
        /// </summary>
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            NumberStyle tp = new NumberStyle();
            Type t = typeof(NumberStyle);
            System.Reflection.PropertyInfo[] pis = t.GetProperties();
            foreach (System.Reflection.PropertyInfo pi in pis)
            {
                pi.SetValue(tp, propertyValues[pi.Name], null);
            }
            return tp;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Returns NumberStyle's own properties, filtered by the grid's attributes, as the
            // children of the expanded entry.
            PropertyDescriptorCollection pc = TypeDescriptor.GetProperties(typeof(NumberStyle), attributes);
            return pc;
        }

        /// <summary>
        /// Returning true makes the grid call GetProperties above and show the expand control.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
