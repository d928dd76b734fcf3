using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace ST10Programmer.Tests
{
    /// <summary>
    /// Each test gets Form1 as the program builds it, shown, in a working folder of its own that
    /// holds the sample Ux_Controller.H86. The port is the stand-in of stubs/.
    /// </summary>
    public abstract class FormTest : IDisposable
    {
        protected static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Ux_Controller.H86");
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "st10-" + Guid.NewGuid().ToString("N"));
        protected readonly Form1  Form;

        protected FormTest()
        {
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            File.Copy(Sample, "Ux_Controller.H86");
            Form = new Form1();
            Form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            Form.Dispose();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }

        protected T Get<T>(string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        protected static bool PortFinished
        {
            get { return (bool)typeof(Form1).GetField("_isPortFinished", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// Picks an entry as a user does, which raises SelectionChangeCommitted.
        /// </summary>
        protected static void Choose(ComboBox combo, int index)
        {
            combo.SelectedIndex = index;
            Raise(combo, "OnSelectionChangeCommitted");
        }

        protected static void Raise(Control control, string onEvent)
        {
            control.GetType().GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Pumps the UI until the condition holds, failing after the given time.
        /// </summary>
        protected static void Until(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while ( !condition() && DateTime.Now < end )
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition(), "timed out");
        }

        protected void UntilIdle()
        {
            BackgroundWorker worker = Get<BackgroundWorker>("portWorker");
            Until(() => !worker.IsBusy, 60);
            Application.DoEvents();
        }

        protected List<string> Log(string list)
        {
            List<string> lines = new List<string>();
            foreach ( ListViewItem item in Get<ListView>(list).Items )
            {
                lines.Add(item.Text);
            }
            return lines;
        }

        /// <summary>
        /// Runs the action, a click or a wait; a timer closes any message box that it opens. Tells
        /// whether one opened.
        /// </summary>
        protected bool ClosingBoxes(Action action)
        {
            bool opened = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 300;
            timer.Tick += (s, e) =>
            {
                foreach ( Form open in Application.OpenForms.Cast<Form>().ToList() )
                {
                    if ( open != Form )
                    {
                        opened = true;
                        open.Close();
                    }
                }
            };
            timer.Start();
            action();
            timer.Stop();
            timer.Dispose();
            return opened;
        }

        /// <summary>
        /// The sample's records: 16 bytes at 0000 (rewritten below 0x200, so they begin with
        /// start), 16 at 0200, and after the segment record 1000, 16 at 0020, which land at 0x10020.
        /// </summary>
        protected static void AssertFlashHoldsTheSample(string flashFile, byte[] start)
        {
            byte[] flash = File.ReadAllBytes(flashFile);

            Assert.Equal(0x10030, flash.Length);
            Assert.Equal(start, Slice(flash, 0, start.Length));
            Assert.Equal(Bytes(0x20, 16), Slice(flash, 0x200, 16));
            Assert.Equal(Bytes(0x30, 16), Slice(flash, 0x10020, 16));
        }

        static byte[] Bytes(int from, int count)
        {
            byte[] b = new byte[count];
            for ( int i = 0 ; i < count ; i++ )
            {
                b[i] = (byte)(from + i);
            }
            return b;
        }

        static byte[] Slice(byte[] b, int from, int count)
        {
            byte[] s = new byte[count];
            Array.Copy(b, from, s, 0, count);
            return s;
        }
    }
}
