/*
 * A Button subclass that carries PLC bindings. It holds two address strings, one for watching
 * state and one for the action write. Each string is parsed into a numeric address every time it
 * is assigned, and the watch address also gives a coil flag. It also holds a role level and an
 * array of ButtonStyle entries. UpdateStyle takes a watched value and applies the background
 * colour and text of the styles whose Value matches it. ButtonStyle serializes as XML elements or
 * as comma-separated text, and ButtonStyleConverter builds a ButtonStyle from a designer property
 * dictionary by reflection.
 */
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System;

namespace ZALVARO
{
    /// <summary>
    /// 该模块用于功能命令设置，它有两种状态。
    /// </summary>
    public class PlcButton : Button
    {
        private ButtonType m_bt;
        /// <summary>
        /// Holds the last value given to UpdateStyle.
        /// </summary>
        private int m_valueWatch = 0;
        /// <summary>
        /// Style table searched by UpdateStyle; while it is null, the button's look never changes.
        /// </summary>
        private ButtonStyle[] m_styles = null;
        [Category("Plc"), DefaultValue(null)]
        public ButtonStyle[] PlcStyles
        {
            get { return m_styles; }
            set { m_styles = value; }
        }
        /// <summary>
        /// 用于监视当前控制的状态，比如开/关状态的单元地址
        /// </summary>
        private string m_strAddrWatch = "";
        /// <summary>
        /// 用于监视当前控制的状态，比如开/关状态的单元地址Get
        /// </summary>
        [Category("Plc"), DefaultValue("")]
        public string PlcAddressWatch
        {
            get { return m_strAddrWatch; }
            set
            {
                m_strAddrWatch = value;
                // Parsed on every assignment, including when a designer or loader sets the
                // property, so m_nAddrWatch and m_bCoil always follow the string; before any
                // assignment they stay 0 and true.
                VHmiApi.ParsePlcAddress(m_strAddrWatch, out m_nAddrWatch, out m_bCoil);
            }
        }
        int m_nAddrWatch = 0;
        bool m_bCoil = true;
        private string m_strAddrAction = "";
        /// <summary>
        /// 按钮执行动作时写入的单元地址
        /// </summary>
        [Category("Plc"), DefaultValue("")]
        public string PlcAddressAction
        {
            get { return m_strAddrAction; }
            set
            {
                m_strAddrAction = value;
                bool bTemp;
                // Only the numeric action address is kept; the coil flag parsed from it is
                // discarded.
                VHmiApi.ParsePlcAddress(m_strAddrAction, out m_nAddrAction, out bTemp);
            }
        }
        int m_nAddrAction = 0;
        /// <summary>
        /// 按钮的类型，是单一命令单元为D@0->D@1D->@0控制（Down1Up0）
        ///  还是两种状态的开关控制（Swap）
        /// </summary>
        [Category("Plc"), DefaultValue(ButtonType.Down1Up0)]
        public ButtonType PlcButtonType
        {
            get { return m_bt; }
            set { m_bt = value; }
        }
        private VRoleLevel m_role = VRoleLevel.roleUser;
        [Category("Plc"), DefaultValue(VRoleLevel.roleUser)]
        public VRoleLevel PlcRoleLevel
        {
            get { return m_role; }
            set { m_role = value; }
        }

        /// <summary>
        /// 依据当前读取到的状态，显示相应的风格
        /// </summary>
        /// <param name="value"></param>
        public void UpdateStyle(int value)
        {
            // The value is recorded before the null check, so it is kept even when there are no
            // styles.
            m_valueWatch = value;
            if (m_styles == null) return;
            // Every style whose Value equals the input is applied, not just the first match.
            foreach (ButtonStyle s in m_styles)
            {
                if (s.Value == value)
                {
                    // Queues an update only when the background differs, or when the text differs
                    // and the style's Text is not the "@" marker, which means keep the current
                    // text; a matching style whose colour and text already show causes no call.
                    if (this.BackColor != s.BackColor ||
                        (!this.Text.Equals(s.Text) && !s.Text.Equals("@")))
                    {
                        // The style is handed to the delegate through args, and the delegate
                        // applies it to the control that VUiUpdater passes back.
                        VUiUpdater.AsyncAction(this, new object[] { s }, delegate(Control a, object[] args)
                        {
                            ButtonStyle bs = args[0] as ButtonStyle;
                            a.BackColor = bs.BackColor;
                            if (!bs.Text.Equals("@"))
                            {
                                a.Text = bs.Text;
                            }
                        });

                    }
                }
            }
        }
        /// <summary>
        /// 在VRoleManager中设置按钮状态时提取D地址
        /// </summary>
        /// <returns></returns>
        public int GetAddressWatch()
        {
            return m_nAddrWatch;
        }
        /// <summary>
        /// 在VRoleManager中设置按钮状态时提取是否为M地址
        /// </summary>
        /// <returns></returns>
        public bool IsCoilWatch()
        {
            return m_bCoil;
        }
        /// <summary>
        ///  在VRoleManager中设置按钮状态时提取动作SD地址（Down1Up0有效）
        /// </summary>
        /// <returns></returns>
        public int GetAddressAction()
        {
            return m_nAddrAction;
        }
    }
    [XmlRoot]
    public class ButtonStyle
    {
        /// <summary>
        /// Defaults are text "@" (keep the button's own text), a transparent background and a black
        /// foreground.
        /// </summary>
        private string m_text = "@";
        private int m_value;
        [XmlElement]
        public int Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
            }
        }
        System.Drawing.Color m_clrBK = Color.Transparent;
        [XmlElement]
        public System.Drawing.Color BackColor
        {
            get { return m_clrBK; }
            set { m_clrBK = value; }
        }
        System.Drawing.Color m_clrFore = Color.Black;
        [XmlElement]
        public System.Drawing.Color ForeColor
        {
            get { return m_clrFore; }
            set { m_clrFore = value; }
        }
        [XmlElement]
        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>
        /// Reads the comma form that ToString writes: text, value, background, foreground. With
        /// three fields the foreground keeps its current value, and with fewer nothing changes. A
        /// non-integer value field makes int.Parse throw after the text has already been set.
        /// </summary>
        public void FromString(string text)
        {
            string[] ss = text.Split(',');
            if (ss.Length >= 4)
            {
                m_text = ss[0];
                m_value = int.Parse(ss[1]);
                m_clrBK = ColorTranslator.FromHtml(ss[2]);
                m_clrFore = ColorTranslator.FromHtml(ss[3]);
            }
            else if(ss.Length >= 3)
            {
                m_text = ss[0];
                m_value = int.Parse(ss[1]);
                m_clrBK = ColorTranslator.FromHtml(ss[2]);
            }            
        }
        /// <summary>
        /// Colours are written with ColorTranslator.ToHtml so that FromString can read them back
        /// with FromHtml.
        /// </summary>
        public override string ToString()
        {
            string str = m_text + "," + m_value + "," + ColorTranslator.ToHtml(m_clrBK) + ","
                + ColorTranslator.ToHtml(m_clrFore);
            return str;
        }
    }
    
    class ButtonStyleConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Sets each public ButtonStyle property from the dictionary entry with the same name.
        /// </summary>
        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            //创建一个属性 instance
            ButtonStyle bs = new ButtonStyle();

            //取得所有的属性
            System.Reflection.PropertyInfo[] ps = typeof(ButtonStyle).GetProperties();

            //把值返还给属性
            foreach (System.Reflection.PropertyInfo pty in ps)
            {
                pty.SetValue(bs, propertyValues[pty.Name], null);
            }

            //返回这个属性
            return bs;
        }
        //取得一个类的属性列表
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Lists the properties of the ButtonStyle type, filtered by the given attributes,
            // whatever instance is passed in.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(ButtonStyle), attributes);
           
            return pdc;
        }

        /// <summary>
        /// Returning true lets property grids expand a ButtonStyle into its sub-properties.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
