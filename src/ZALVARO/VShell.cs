/*
 * VShell runs external programs with the application's startup folder as the working directory,
 * and blocks the calling thread until they exit. Errors while starting are written to the console
 * and are not thrown, so callers cannot tell whether a program ran. The Hide variants set
 * CreateNoWindow to false and the Show variants set it to true. It also declares three Kernel32
 * calls for use elsewhere.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZALVARO
{
    public class VShell
    {
        /// <summary>
        /// No CharSet is given, so strings are passed as ANSI, and DeleteFile binds to DeleteFileA.
        /// </summary>
        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int WinExec(string name, int uCmdShow);
        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DeleteFile(string name);
        /// <summary>
        /// Sleep blocks the calling thread for the given number of milliseconds.
        /// </summary>
        [DllImport("Kernel32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void Sleep(int ms);

        /// <summary>
        /// WaitForExit has no timeout, so if the started program never ends, the caller waits
        /// forever. On the UI thread, that freezes the window.
        /// </summary>
        public static void syncHideExec(string cmd)
        {
            Process proc = null;
            try
            {

                string targetDir = string.Format(Application.StartupPath);
                proc = new Process();
                // Relative paths that the started program uses resolve against the startup folder,
                // not the caller's current folder.
                proc.StartInfo.WorkingDirectory = targetDir;
                proc.StartInfo.FileName = cmd;
                proc.StartInfo.CreateNoWindow = false;
                proc.Start();
                proc.WaitForExit();
                //工作目录,需要执行的命令
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// This is the same as the one-argument form, but it passes arg as the command line.
        /// </summary>
        public static void syncHideExec(string cmd, string arg)
        {
            Process proc = null;
            try
            {

                string targetDir = string.Format(Application.StartupPath);
                proc = new Process();
                proc.StartInfo.WorkingDirectory = targetDir;
                proc.StartInfo.FileName = cmd;
                proc.StartInfo.Arguments = arg;
                proc.StartInfo.CreateNoWindow = false;
                proc.Start();
                proc.WaitForExit();
                //工作目录,需要执行的命令
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// This differs from syncHideExec only in setting CreateNoWindow to true.
        /// </summary>
        public static void syncShowExec(string cmd)
        {
            Process proc = null;
            try
            {

                string targetDir = string.Format(Application.StartupPath);
                proc = new Process();
                proc.StartInfo.WorkingDirectory = targetDir;
                proc.StartInfo.FileName = cmd;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
                //工作目录,需要执行的命令
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// This is the same as the one-argument syncShowExec, with arg passed as the command line.
        /// </summary>
        public static void syncShowExec(string cmd, string arg)
        {
            Process proc = null;
            try
            {

                string targetDir = string.Format(Application.StartupPath);
                proc = new Process();
                proc.StartInfo.WorkingDirectory = targetDir;
                proc.StartInfo.FileName = cmd;
                proc.StartInfo.Arguments = arg;
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
                //工作目录,需要执行的命令
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace.ToString());
            }
        }
    }
}
