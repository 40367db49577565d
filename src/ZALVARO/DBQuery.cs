/*
 * Hosts a left-docked check box beside a text box; the layout comes entirely from
 * InitializeComponent.
 */
using System.Windows.Forms;

namespace ZALVARO
{
    public partial class DBQuery : UserControl
    {
        public DBQuery()
        {
            InitializeComponent();
        }
    }
}
