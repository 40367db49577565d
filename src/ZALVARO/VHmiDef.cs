/*
 * Shared HMI types: button behaviours, a delegate for actions run against a control, and enums for
 * data operation modes and database input kinds.
 */
using System.Windows.Forms;


namespace ZALVARO
{
        /// <summary>
        /// VHmiApi handles Down1Up0 on mouse press and release, and the other three types on click.
        /// </summary>
        public enum ButtonType
        {
            Down1Up0,
            Swap,
            AllOff,
            AllOn
        };

        public delegate void ControlAction(Control ctrl, object[] args);

        public enum DataOptType
        {
            None,
            Add,
            Edit,
            Query,
            Browse
        };

        public enum DBInputType
        {
            Text,
            TextM,
            Integer,
            Float,
            ComboBox,
            CheckBox,
            DatePicker
        };
}
