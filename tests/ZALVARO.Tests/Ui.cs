using System;
using System.Collections.Generic;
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

        static Queue<Action> s_work = new Queue<Action>();

        static Ui()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Form host = null;
            Thread t = new Thread(() =>
            {
                // no static field here: the type is still being initialised on the test thread
                host = new Form { ShowInTaskbar = false };
                host.Load += (o, e) => ready.Set();
                // Mono's Control.Invoke runs on the caller's thread, so work is handed over here
                System.Windows.Forms.Timer pump = new System.Windows.Forms.Timer { Interval = 10 };
                pump.Tick += (o, e) =>
                {
                    Action a = null;
                    lock (s_work) if (s_work.Count > 0) a = s_work.Dequeue();
                    if (a != null) a();
                };
                pump.Start();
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
            T ret = default(T);
            Exception err = null;
            ManualResetEvent done = new ManualResetEvent(false);
            lock (s_work) s_work.Enqueue(() =>
            {
                try { ret = f(); } catch (Exception e) { err = e; }
                done.Set();
            });
            done.WaitOne();
            if (err != null) throw new Exception(err.Message, err);
            return ret;
        }

        public static void Run(Action a)
        {
            Run<object>(() => { a(); return null; });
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
