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

        public static Func<object> Start(Action a)
        {
            return Start<object>(() => { a(); return null; });
        }

        public static T Run<T>(Func<T> f)
        {
            return Start(f)();
        }

        public static void Run(Action a)
        {
            Start(a)();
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

        /// <summary>
        /// Waits for a message box (or another dialog of the runtime), returns its text and
        /// closes it.
        /// </summary>
        public static string CloseBox()
        {
            return AnswerBox(-1);
        }

        /// <summary>
        /// As CloseBox, but presses the box's button of that index (0 is Yes/OK), -1 closes it.
        /// </summary>
        public static string AnswerBox(int button)
        {
            Form box = OpenRuntime("MessageBoxForm");
            return Run(() =>
            {
                string text = Field<string>(box, "msgbox_text") + " " + box.Text;
                if (button < 0) box.Close(); else Field<Button[]>(box, "buttons")[button].PerformClick();
                return text;
            });
        }

        /// <summary>
        /// Types a file name into the open/save dialog of the runtime and confirms it.
        /// </summary>
        public static void ChooseFile(string path)
        {
            Form dlg = OpenRuntime("DialogForm");
            Run(() =>
            {
                object owner = Field<object>(dlg, "owner");
                Field<ComboBox>(owner, "fileNameComboBox").Text = path;
                Field<Button>(owner, "openSaveButton").PerformClick();
            });
        }

        /// <summary>
        /// Waits for the visible form of the runtime's own (internal) type of that name.
        /// </summary>
        static Form OpenRuntime(string typeName)
        {
            Form f = null;
            Assert.True(Wait(() => (f = Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.GetType().Name == typeName))) != null, 20000), "no " + typeName);
            return f;
        }

        public static C Field<C>(object o, string name)
        {
            for (Type t = o.GetType(); ; t = t.BaseType)
            {
                System.Reflection.FieldInfo f = t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (f != null) return (C)f.GetValue(o);
            }
        }

        public static void Click(object o, string name)
        {
            Run(() =>
            {
                object c = Field<object>(o, name);
                if (c is Button) ((Button)c).PerformClick(); else ((ToolStripItem)c).PerformClick();
            });
        }
    }
}
