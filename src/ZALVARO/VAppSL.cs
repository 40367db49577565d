/*
 * Lazily creates one shared IApplication whose ShowForm shows a MainFormSL modally, with
 * VUiUpdater bound to that form's handle.
 */
using System;
using System.Windows.Forms;

using SDL2.Dependency.Common;


namespace ZALVARO
{
    public class VAppSL : IApplication
    {
        static IApplication s_this = null;
        protected VAppSL()
        {
        }
        public static IApplication getInstance()
        {
            if (s_this == null)
            {
                s_this = new VAppSL();
            }
            return s_this;
        }
        public void ShowForm(Form parent)
        {
            MainFormSL f = new MainFormSL();
            // Reading Handle creates the window handle, so the updater gets a real handle before
            // the dialog opens.
            VUiUpdater.InitUpdater(f.Handle);


            // Exceptions from the dialog are swallowed so the updater teardown and the disposal
            // below still run.
            try
            {
                f.ShowDialog(parent);
            }
            catch (Exception)
            {
            }

            VUiUpdater.UninitUpdater();
            f.Dispose();
        }
    }
}
