/*
 * A test fixture that loads the add-in through Example.Program.Open into a visible window. First
 * it writes the settings files into a fresh temporary folder and points the profile variables at
 * it. Its helpers find bar items by caption, click them and pump the message loop, so that
 * handlers and posted calls run before a test asserts. Dispose closes the window, which unloads
 * the add-in, and then deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OT;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]   // Mono's WinForms is not for parallel tests

namespace Tests
{
    // The add-in loaded as the example loads it, in a profile folder of its own.
    sealed class Inspector : IDisposable
    {
        readonly string profile = Path.Combine(Path.GetTempPath(), "ot-test-" + Guid.NewGuid().ToString("N"));
        public readonly string Settings;
        public readonly AddinModule Addin = new AddinModule();
        public readonly Form Window;
        public readonly RichTextBox Body;
        public readonly ToolStrip Bar;

        /// <summary>
        /// An empty ts or ad is written as that server's address, which the tests expect to leave
        /// the server unused; a template is written as one file holding a space followed by the
        /// RTF.
        /// </summary>
        public Inspector(string ts = "", string ad = "", string template = null, string rtf = null)
        {
            Settings = Path.Combine(profile, "Application Data", "OutlookTemplates");
            Directory.CreateDirectory(Settings);
            File.WriteAllText(Path.Combine(Settings, "OT TS IP.txt"), ts);
            File.WriteAllText(Path.Combine(Settings, "OT AD IP.txt"), ad);
            if (template != null) File.WriteAllText(TemplateFile(template), " " + rtf);
            foreach (string v in new[] { "USERPROFILE", "ALLUSERSPROFILE", "CommonProgramFiles" }) Environment.SetEnvironmentVariable(v, profile);

            Window = Example.Program.Open(Addin);
            Body = Window.Controls.OfType<RichTextBox>().Single();
            Bar = Window.Controls.OfType<ToolStrip>().Single();
            Window.Show();
            Pump();
        }

        public string TemplateFile(string name)
        {
            // Each character becomes its code in uppercase hex, two digits or more, so "Hi" maps
            // to 4869.tpt.
            return Path.Combine(Settings, string.Concat(name.Select(ch => ((int)ch).ToString("X2"))) + ".tpt");
        }

        public ToolStripItem Item(string caption) { return Bar.Items.Cast<ToolStripItem>().Single(i => i.Text == caption); }
        public ToolStripComboBox Combo { get { return Bar.Items.OfType<ToolStripComboBox>().Single(); } }
        public void Click(string caption) { Item(caption).PerformClick(); Pump(); }
        public void Choose(string template) { Combo.SelectedItem = template; }
        public void Save() { Addin.fEdit.Controls.OfType<Button>().Single(b => b.Text == "Save").PerformClick(); Pump(); }

        /// <summary>
        /// Runs DoEvents for a fixed time, so that BeginInvoke calls and timers run in tests that
        /// have no Application.Run.
        /// </summary>
        public static void Pump(int ms = 150)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(10); }
        }

        public static bool WaitFor(Func<bool> done, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!done()) { if (DateTime.Now > end) return false; Pump(50); }
            return true;
        }

        // answers the next modal dialog of type T from the window's own message loop
        public static void Answer<T>(Action<T> answer) where T : Form
        {
            // A WinForms timer ticks on the UI thread, so it fires inside the modal loop that the
            // click's ShowDialog starts, and it can answer the dialog there.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                T f = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (f == null) return;
                timer.Stop();
                answer(f);
            };
            timer.Start();
        }

        public void Dispose()
        {
            Window.Close();
            // fEditTemplate turns a user close into Hide, so it is disposed here explicitly.
            Addin.fEdit.Dispose();
            Window.Dispose();
            Pump();
            Directory.Delete(profile, true);
        }
    }
}
