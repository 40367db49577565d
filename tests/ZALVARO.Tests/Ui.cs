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

        /// <summary>
        /// Starts f on the UI thread (also from inside a modal loop) and returns at once.
        /// Mono's Control.Invoke runs on the caller's thread; BeginInvoke posts to the UI thread.
        /// </summary>
        public static Func<T> Start<T>(Func<T> f)
        {
            T ret = default(T);
            Exception err = null;
            ManualResetEvent done = new ManualResetEvent(false);
            s_host.BeginInvoke((Action)(() =>
            {
                try { ret = f(); } catch (Exception e) { err = e; }
                done.Set();
            }));
            return () =>
            {
                Assert.True(done.WaitOne(60000), "UI call did not end");
                if (err != null) throw new Exception(err.Message, err);
                return ret;
            };
        }

        public static T Run<T>(Func<T> f)
        {
            return Start(f)();
        }

        public static void Run(Action a)
        {
            Run<object>(() => { a(); return null; });
        }

        /// <summary>
        /// Waits for the visible form of type T, as a modal call opens it.
        /// </summary>
        public static T Open<T>() where T : Form
        {
            T f = null;
            Assert.True(Wait(() => (f = Run(() => Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible))) != null, 20000), typeof(T).Name + " did not open");
            return f;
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
        /// Runs a modal call on the UI thread; act works the open dialog of type T meanwhile.
        /// </summary>
        public static R Modal<T, R>(Func<R> show, Action<T> act) where T : Form
        {
            Func<R> result = Start(show);
            T dlg = Open<T>();
            Run(() => act(dlg));
            return result();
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
