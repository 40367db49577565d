using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALVARO.Tests
{
    /// <summary>
    /// One UI thread with a message loop for all tests, as the program has one.
    /// </summary>
    public static class Ui
    {
        static Form s_host;

        static Ui()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Form host = null;
            Thread t = new Thread(() =>
            {
                // no static field here: the type is still being initialised on the test thread
                host = new Form { ShowInTaskbar = false };
                host.Load += (o, e) => ready.Set();
                Application.Run(host);
            });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            ready.WaitOne();
            s_host = host;
        }

        public static Form Host { get { return s_host; } }

        public static T Run<T>(Func<T> f)
        {
            return (T)s_host.Invoke(f);
        }

        public static void Run(Action a)
        {
            s_host.Invoke(a);
        }

        /// <summary>
        /// Waits on the test thread until cond holds, letting the UI thread work meanwhile.
        /// </summary>
        public static bool Wait(Func<bool> cond, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (cond()) return true;
                Thread.Sleep(50);
            }
            return cond();
        }

        /// <summary>
        /// Runs a modal call on the UI thread; act works the open dialog of type T from inside
        /// its loop.
        /// </summary>
        public static R Modal<T, R>(Func<R> show, Action<T> act) where T : Form
        {
            System.Windows.Forms.Timer tmr = null;
            return Run(() =>
            {
                tmr = new System.Windows.Forms.Timer { Interval = 100 };
                tmr.Tick += (o, e) =>
                {
                    T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                    if (dlg == null) return;
                    tmr.Stop();
                    act(dlg);
                };
                tmr.Start();
                try { return show(); } finally { tmr.Dispose(); }
            });
        }

        public static C Find<C>(Control parent, string name) where C : Control
        {
            return (C)parent.Controls.Find(name, true).First();
        }

        public static C Field<C>(object o, string name)
        {
            return (C)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(o);
        }
    }
}
