/*
 * Single-instance entry point: it exits quietly when another instance holds the named mutex or the
 * lock file, and otherwise sets the log title and runs the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace sytarix.garletor.gather.app
{
    static class Program
    {
        private const string MUTEX_NAME = "sytarix.garletor.gather.app";
        static System.Threading.Mutex mutex;
        static bool createdNew;
        static System.IO.FileStream lockFile;
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            mutex = new System.Threading.Mutex(true, MUTEX_NAME, out createdNew);
            // Mono keeps a named mutex inside one process; a lock on a file beside the exe is seen
            // by every process.
            lockFile = new System.IO.FileStream(Application.ExecutablePath + ".lock", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
            // Locking one byte throws IOException while another process holds it. The stream stays
            // in a static field, so the lock lasts as long as the process.
            try { lockFile.Lock(0, 1); } catch (System.IO.IOException) { createdNew = false; }
            if (createdNew == false)
            {
                System.Environment.Exit(0);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ZALVARO.VLog.LOG_TITLE = "gather";
            ZALVARO.VLog.AddLog("sytarix.garletor.gather.app start");
            Application.Run(new ZALVARO.dlgMain());
        }
    }
}
