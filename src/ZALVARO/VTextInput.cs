/*
 * A user control with a tip label on the left, a text box filling the middle and a unit label on
 * the right. Its three properties read and write the Text of those controls.
 */
using System.Windows.Forms;

namespace ZALVARO
{
    public partial class VTextInput : UserControl
    {
        public VTextInput()
        {
            InitializeComponent();
        }

        public string TextTip
        {
            get { return this.LabelTip.Text; }
            set { this.LabelTip.Text = value; }
        }

        public string TextUnit
        {
            get { return this.LabelUnit.Text; }
            set { this.LabelUnit.Text = value; }
        }

        public string TextValue
        {
            get { return this.TextBox.Text; }
            set { this.TextBox.Text = value; }
        }
    }
}
