// The start: does Outlook's part for the add-in and no more. It loads OT.AddinModule into the Outlook
// stand-in, shows an inspector window (the add-in's command bar over the mail being written), and unloads
// the add-in when the window closes.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // the Windows environment that the add-in reads, where this machine has none
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            foreach (string v in new string[] { "USERPROFILE", "ALLUSERSPROFILE", "CommonProgramFiles" })
                if (Environment.GetEnvironmentVariable(v) == null) Environment.SetEnvironmentVariable(v, home);
            if (Environment.GetEnvironmentVariable("UserDomain") == null) Environment.SetEnvironmentVariable("UserDomain", Environment.UserDomainName);
            if (Environment.GetEnvironmentVariable("USERNAME") == null) Environment.SetEnvironmentVariable("USERNAME", Environment.UserName);

            Application.Run(Open(new OT.AddinModule()));
        }

        // loads the add-in and gives it an inspector window; closing the window unloads it
        public static Form Open(OT.AddinModule addin)
        {
            Form inspector = new Form();
            inspector.Text = "Untitled - Message";
            inspector.SetBounds(40, 40, 640, 400);
            RichTextBox body = new RichTextBox();
            body.Dock = DockStyle.Fill;
            inspector.Controls.Add(body);
            foreach (Component c in addin.GetContainer().Components)
                if (c is ToolStrip) inspector.Controls.Add((ToolStrip)c);

            addin.OnConnection(new Outlook._Application(body));
            inspector.FormClosed += delegate { addin.OnDisconnection(); };
            return inspector;
        }
    }
}
