/*
 * Lets a component ask the host application to display a form.
 */
using System.Windows.Forms;

namespace ZALVARO
{
    public interface IApplication
    {
        void ShowForm(Form frm);
    }

}
