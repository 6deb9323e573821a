/*
 * Gives each test a freshly built and shown main form, plus a WinForms timer that every 50 ms
 * records the text of any open message box and closes it with Answer. Helpers reach the form's
 * private controls and timers by reflection and raise their protected OnClick and OnTick, so a
 * test acts as a user would. Dispose closes every port still listed as opened, then stray block
 * lists and the form, and fails the test if any box text was not taken with TakeBoxes. Tests run
 * one at a time because they share the stub's static readers and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HFReaderDemo.Tests
{
    // Drives the real main form against the ReaderA stand-in and the tags of its tags.txt.
    public abstract class FormTest : IDisposable
    {
        protected const string T1 = "8A6B1C2D3E4F04E0", T2 = "11223344556607E0", T3 = "A1B2C3D4E5F608E0";
        protected const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        protected readonly frmHFReaderDemo F = new frmHFReaderDemo();
        // The text of each message box the form showed; each is answered with Answer so none blocks.
        protected readonly List<string> Boxes = new List<string>();
        protected DialogResult Answer = DialogResult.Cancel;
        private readonly Timer boxWatch = new Timer { Interval = 50 };

        protected FormTest()
        {
            // A modal box runs its own message loop, which still fires this WinForms timer, so the
            // box is found and answered while the form's code waits inside it.
            boxWatch.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(o => o.GetType().Name == "MessageBoxForm").ToArray())
                {
                    Boxes.Add((string)box.GetType().GetField("msgbox_text", Hidden).GetValue(box));
                    // Setting DialogResult on a modal form closes it and makes its ShowDialog
                    // return that value.
                    box.DialogResult = Answer;
                }
            };
            boxWatch.Start();
            F.Show();
        }

        protected T C<T>(string name) where T : class
        {
            return (T)typeof(frmHFReaderDemo).GetField(name, Hidden).GetValue(F);
        }

        protected Control C(string name) { return C<Control>(name); }
        protected string Text(string name) { return C(name).Text; }
        protected void Set(string name, string text) { C(name).Text = text; }
        protected void Pick(string name, int index) { C<ComboBox>(name).SelectedIndex = index; }
        protected void Pick(string name, string item) { C<ComboBox>(name).SelectedItem = item; }
        protected void Check(string name) { ((RadioButton)C(name)).Checked = true; }
        protected string Log { get { return C<StatusBar>("StatusBar1").Panels[0].Text; } }
        protected string Panel(int i) { return C<StatusBar>("StatusBar1").Panels[i].Text; }
        protected bool Enabled(string name) { return C(name).Enabled; }

        protected static object Raise(object target, string method, params object[] args)
        {
            // The runtime types of args choose the overload, so no argument may be null;
            // Raise(button, "OnClick", EventArgs.Empty) finds OnClick(EventArgs).
            return target.GetType().GetMethod(method, Hidden, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
        }

        protected object Call(string method, params object[] args) { return Raise(F, method, args); }
        /// <summary>
        /// Control.OnClick raises the Click handlers directly, so this fires even on a disabled or
        /// hidden control.
        /// </summary>
        protected void Click(string name) { Raise(C(name), "OnClick", EventArgs.Empty); }
        protected void Tick(string timer) { Raise(C<Timer>(timer), "OnTick", EventArgs.Empty); }
        protected void Page(string page) { C<TabControl>("tabControl1").SelectedTab = C<TabPage>(page); }

        protected string[] Items(string name)
        {
            Control c = C(name);
            IEnumerable<object> items = c is ListBox ? ((ListBox)c).Items.Cast<object>() : ((ComboBox)c).Items.Cast<object>();
            return items.Select(i => i.ToString()).ToArray();
        }

        protected void Open(int port)
        {
            Pick("cbComPortList", port);
            Click("btnOpenComPort");
        }

        // The rows, "block data" each, of the block list a multiple block read opened; closes it.
        protected string[] SubFormRows()
        {
            // Single fails the test when no block list, or more than one, is open.
            frmMultipleBlockDataList sub = Application.OpenForms.OfType<frmMultipleBlockDataList>().Single();
            sub.Close();
            return sub.ListView1.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text).ToArray();
        }

        protected void TakeBoxes(params string[] expected)
        {
            Assert.Equal(expected, Boxes);
            Boxes.Clear();
        }

        public void Dispose()
        {
            ComboBox open = C<ComboBox>("cbAlreadyOpenedPortList");
            // At most nine rounds, one per simulated port, and each closes whatever is first in
            // the opened list.
            for (int i = 0; i < 9 && open.Items.Count > 0; i++)
            {
                open.SelectedIndex = 0;
                Click("btnCloseComPort");
            }
            foreach (Form sub in Application.OpenForms.OfType<frmMultipleBlockDataList>().ToArray())
                sub.Close();
            boxWatch.Stop();
            F.Close();
            Assert.Empty(Boxes);
        }
    }
}
