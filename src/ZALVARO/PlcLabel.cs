/*
 * Mirrors a watched PLC value on a WinForms label: assigning the watch address parses it into a
 * numeric address and coil flag, and UpdateStyle finds styles whose Value matches and has
 * VUiUpdater apply their color and text.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;


namespace ZALVARO
{
    public class PlcLabel : Label
    {
        string m_addrWatch = "";
        int m_valueWatch = 0;
        ButtonStyle[] m_styles = null;
        int m_nAddr = 0;
        bool m_bCoil = false;
        
        [DefaultValue(null)]
        public ButtonStyle[] PlcStyles
        {
            get { return m_styles; }
            set { m_styles = value; }
        }

        [DefaultValue("")]
        public string PlcAddressWatch
        {
            get { return m_addrWatch; }
            // Parsing runs on every assignment, so GetAddressWatch and IsCoilWatch return results
            // for the latest address.
            set { m_addrWatch = value; VHmiApi.ParsePlcAddress( m_addrWatch, out m_nAddr, out m_bCoil); }
        }

        public int GetAddressWatch()
        {
            return m_nAddr;
        }
        public bool IsCoilWatch()
        {
            return m_bCoil;
        }

        public void UpdateStyle(int value)
        {
            m_valueWatch = value;
            if ( m_styles == null)
                return;
            foreach (ButtonStyle style in m_styles)
            {
                if (style.Value == value)
                {
                    // An update is posted only if color or text would change; a style text of "@"
                    // keeps the current text and is skipped here.
                    if ( (BackColor != style.BackColor) ||
                        ((Text != style.Text) && (!style.Text.Equals("@")) ))
                    {
                        // The style is passed as an argument rather than captured.
                        VUiUpdater.AsyncAction(this, new object[] { style }, delegate (Control a, object[] args)
                        {
                            ButtonStyle s = args[0] as ButtonStyle;
                            a.BackColor = s.BackColor;
                            if (!s.Text.Equals("@"))
                                a.Text = s.Text;
                        });
                    }
                }
            }
        }
    }
}
