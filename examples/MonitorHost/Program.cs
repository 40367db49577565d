/*
 * Enables visual styles and shows the singleton's main form modally, without an owner.
 */
using System;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        ZALVARO.VAppSL.getInstance().ShowForm(null);
    }
}
