using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using OT;
using OutlookTemplates;
using Xunit;

namespace Tests
{
    public class JobTests
    {
        /// <summary>
        /// A one-paragraph RTF in which only "bold" is bold, so the tests can tell formatted text
        /// from plain text.
        /// </summary>
        const string Rtf = @"{\rtf1\ansi Hello \b bold\b0\par}";

        static bool IsBold(RichTextBox rb, string word)
        {
            // Selects the word's first occurrence and reads its font; for a missing word IndexOf
            // gives -1, and Select throws.
            rb.Select(rb.Text.IndexOf(word), word.Length);
            return rb.SelectionFont.Bold;
        }

        [Fact]
        public void LoadFillsTheBarFromTheProfileAndHidesUnsetServers()
        {
            using (Inspector o = new Inspector(template: "Hi", rtf: Rtf))
            {
                Assert.Equal(new object[] { "Hi" }, o.Combo.Items.Cast<object>());
                Assert.Equal(new object[] { "Hi" }, o.Addin.fEdit.cbSelect.Items.Cast<object>());
                Assert.False(o.Item("TS").Available);
                Assert.False(o.Item("AD").Available);
            }
        }

        [Fact]
        public void InsertPutsTheChosenTemplateWithItsFormattingAtTheCursor()
        {
            using (Inspector o = new Inspector(template: "Hi", rtf: Rtf))
            {
                o.Body.Text = "Dear team, ";
                // The caret goes at the end, so the inserted text must follow the existing text.
                o.Body.Select(o.Body.TextLength, 0);
                o.Choose("Hi");
                o.Click("Insert");
                Assert.StartsWith("Dear team, Hello bold", o.Body.Text);
                Assert.True(IsBold(o.Body, "bold"));
                Assert.False(IsBold(o.Body, "Hello"));
            }
        }

        [Fact]
        public void NewOpensAnEmptyEditorAndSaveStoresTheTemplate()
        {
            using (Inspector o = new Inspector(template: "Hi", rtf: Rtf))
            {
                // Selecting Hi first shows that New clears a template already loaded in the
                // editor.
                o.Addin.fEdit.cbSelect.SelectedItem = "Hi";
                o.Click("New");
                Assert.True(o.Addin.fEdit.Visible);
                Assert.Equal("", o.Addin.fEdit.tName.Text);
                Assert.Equal("", o.Addin.fEdit.rbContent.Text);

                o.Addin.fEdit.tName.Text = "Sig";
                o.Addin.fEdit.rbContent.Rtf = Rtf;
                o.Save();
                Assert.Contains("Sig", o.Combo.Items.Cast<object>());
                Assert.Contains(@"\b bold", File.ReadAllText(o.TemplateFile("Sig")));
                // btnSave_Click gives a new template a space as its hot key.
                Assert.Equal(' ', ((AddinModule.Tpt)o.Addin.htTemplates["Sig"]).HotKey);
            }
        }

        [Fact]
        public void AddTurnsTheSelectionIntoATemplateAfterAskingItsName()
        {
            using (Inspector o = new Inspector())
            {
                o.Body.Rtf = Rtf;
                o.Body.SelectAll();
                // The answer is armed before the click, because the click does not return until
                // the dialog closes; Cancel must leave the editor hidden.
                Inspector.Answer<InputName>(f => f.DialogResult = DialogResult.Cancel);
                o.Click("Add");
                Assert.False(o.Addin.fEdit.Visible);

                o.Body.SelectAll();
                // The one TextBox in InputName is its name field.
                Inspector.Answer<InputName>(f => { f.Controls.OfType<TextBox>().Single().Text = "Added"; f.DialogResult = DialogResult.OK; });
                o.Click("Add");
                Assert.True(o.Addin.fEdit.Visible);
                Assert.Equal("Added", o.Addin.fEdit.tName.Text);
                // Bold here shows that the selection reached the editor as RTF, not as plain text.
                Assert.True(IsBold(o.Addin.fEdit.rbContent, "bold"));
                o.Save();
                Assert.Equal(new object[] { "Added" }, o.Combo.Items.Cast<object>());
                Assert.True(File.Exists(o.TemplateFile("Added")));
            }
        }

        [Fact]
        public void EditShowsTheChosenTemplateAndSavingUnderANewNameRenamesIt()
        {
            using (Inspector o = new Inspector(template: "Hi", rtf: Rtf))
            {
                o.Choose("Hi");
                o.Click("Edit");
                Assert.Equal("Hi", o.Addin.fEdit.tName.Text);
                Assert.Contains("Hello bold", o.Addin.fEdit.rbContent.Text);

                // Changing the name while Hi is selected makes btnSave_Click rename the template
                // rather than add one.
                o.Addin.fEdit.tName.Text = "Hello";
                o.Addin.fEdit.rbContent.Text = "changed";
                o.Save();
                Assert.Equal(new object[] { "Hello" }, o.Combo.Items.Cast<object>());
                Assert.False(File.Exists(o.TemplateFile("Hi")));
                Assert.Contains("changed", File.ReadAllText(o.TemplateFile("Hello")));
            }
        }

        [Fact]
        public void DeleteRemovesTheChosenTemplateFromTheListAndTheDisk()
        {
            using (Inspector o = new Inspector(template: "Hi", rtf: Rtf))
            {
                o.Choose("Hi");
                o.Click("Delete");
                Assert.Empty(o.Combo.Items);
                Assert.Empty(o.Addin.htTemplates);
                Assert.False(File.Exists(o.TemplateFile("Hi")));
            }
        }

        [Fact]
        public void OptionsSavesTheSettingsAndShowsTheirButtons()
        {
            using (Inspector o = new Inspector())
            {
                Inspector.Answer<Options>(f =>
                {
                    // Template Server on with Offline mode on: the address is saved, but no
                    // connection thread starts.
                    f.cUseTS.Checked = true; f.tTSS.Text = "127.0.0.1"; f.cOffline.Checked = true;
                    f.cUseAD.Checked = true; f.cUseDC.Checked = false;
                    f.DialogResult = DialogResult.OK;
                });
                o.Click("Options");
                Assert.Equal("127.0.0.1", File.ReadAllText(Path.Combine(o.Settings, "OT TS IP.txt")));
                Assert.Equal("*", File.ReadAllText(Path.Combine(o.Settings, "OT AD IP.txt")));
                Assert.True(o.Addin.bWorkOffline);
                Assert.Null(o.Addin.thrOTSvr);                 // offline: not connecting
                Assert.True(o.Item("TS").Available);

                // After Cancel the stored host must stay, so the dialog's values are applied only
                // on OK.
                Inspector.Answer<Options>(f => { f.cUseTS.Checked = false; f.DialogResult = DialogResult.Cancel; });
                o.Click("Options");
                Assert.Equal("127.0.0.1", o.Addin.sTSHost);
            }
        }

        [Fact]
        public void UnloadDisconnectsFromTheTemplateServer()
        {
            Inspector o = new Inspector(ts: "127.0.0.1");
            // The thread is captured before Dispose; unloading must end it within five seconds and
            // clear the socket.
            Thread connection = o.Addin.thrOTSvr;
            Assert.NotNull(connection);
            o.Dispose();
            Assert.True(connection.Join(5000));
            Assert.Null(o.Addin.socOTSvr);
        }

        [Fact]
        public void RegisterIsHandedToTheFramework()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                AddinModule.AddinRegister(typeof(AddinModule));
                AddinModule.AddinUnregister(typeof(AddinModule));
            }
            finally { Console.SetOut(console); }
            // The framework's Report prints the ProgId and the class GUID, so this checks that
            // AddinRegister passes its own type on.
            Assert.Contains("register OT.AddinModule {7e61de2e-d3f8-4e48-9b87-334088b8d364}", output.ToString());
            Assert.Contains("unregister OT.AddinModule", output.ToString());
        }

        [Fact]
        public void TemplateServerSharesWhatOneAddinSavesWithTheOthers()
        {
            // Runs TemplateServer.exe from the test's output folder under mono, with the listen
            // address as its one argument.
            Func<string, Process> start = address => Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TemplateServer.exe") + "\" " + address) { UseShellExecute = false });
            Process server = start("127.0.0.1"), other = start("127.0.0.2");
            try
            {
                using (Inspector a = new Inspector(ts: "127.0.0.1"))
                using (Inspector b = new Inspector(ts: "127.0.0.1"))
                {
                    // Connecting happens on a background thread, so the test polls until both
                    // add-ins report connected.
                    Assert.True(Inspector.WaitFor(() => a.Addin.bIsTSConnected && b.Addin.bIsTSConnected));
                    Assert.Equal("Template Server status: Connection established", b.Item("TS").ToolTipText);
                    a.Click("New");
                    a.Addin.fEdit.tName.Text = "Shared";
                    a.Addin.fEdit.rbContent.Rtf = Rtf;
                    a.Save();
                    // a's Save goes out as ot_set, and the server relays it to the other clients
                    // as ot_get, so b's list picks it up.
                    Assert.True(Inspector.WaitFor(() => b.Combo.Items.Contains("Shared")));
                    Assert.Equal(((AddinModule.Tpt)a.Addin.htTemplates["Shared"]).Contents, ((AddinModule.Tpt)b.Addin.htTemplates["Shared"]).Contents);

                    Thread connection = b.Addin.thrOTSvr;
                    Inspector.Answer<Options>(f => { f.tTSS.Text = "127.0.0.2"; f.DialogResult = DialogResult.OK; });
                    b.Click("Options");                     // another server, with no templates
                    // Changing the address must end the old connection thread before the new
                    // server is used.
                    Assert.True(connection.Join(5000));
                    Assert.True(Inspector.WaitFor(() => b.Addin.bIsTSConnected && b.Combo.Items.Count == 0));

                    // Killing the first server must affect only a, which is still on it; b, now on
                    // the second server, stays connected.
                    server.Kill();
                    Assert.True(Inspector.WaitFor(() => a.Item("TS").ToolTipText == "Template Server status: Not responding"));
                    Assert.Equal("Template Server status: Connection established", b.Item("TS").ToolTipText);
                }
            }
            finally { foreach (Process p in new[] { server, other }) if (!p.HasExited) p.Kill(); }
        }

        [Fact]
        public void ActiveDirectoryFillsTheUsersFieldsIntoAnInsertedTemplate()
        {
            // The template holds field names in parentheses, which the insert is expected to
            // replace with the user's directory values.
            using (Inspector o = new Inspector(ad: "127.0.0.1", template: "Sig", rtf: @"{\rtf1\ansi (first-name) (last-name), (e-mail) / (description)\par}"))
            {
                Assert.Equal("Last Active Directory status: Connection established", o.Item("AD").ToolTipText);
                o.Choose("Sig");
                o.Click("Insert");
                Assert.StartsWith("Anna Müller, anna.mueller@example.test", o.Body.Text);
                // The looked-up values are cached in OT AD Cache.dat in the settings folder, one
                // per line, first name first.
                Assert.StartsWith("Anna\r\n", File.ReadAllText(Path.Combine(o.Settings, "OT AD Cache.dat")));

                Inspector.Answer<Options>(f => { f.tADS.Text = "127.0.0.1:1"; f.DialogResult = DialogResult.OK; });
                o.Click("Options");                         // AD gone: the cache serves, the two-line info included
                o.Body.Clear();
                o.Click("Insert");
                Assert.StartsWith("Anna Müller, anna.mueller@example.test / Sales team", o.Body.Text);
            }
        }

        [Fact]
        public void WithoutActiveDirectoryTheCacheFillsTheFields()
        {
            // A spare AddinModule supplies the field list, so the cache holds one line per field
            // of saUsrFld, in its order, each being "cached " plus the field name.
            string[] cached = new AddinModule().saUsrFld.Select(f => "cached " + f).ToArray();
            using (Inspector o = new Inspector(ad: "127.0.0.1:1", template: "Sig", rtf: @"{\rtf1\ansi (first-name) (tel)\par}"))
            {
                File.WriteAllText(Path.Combine(o.Settings, "OT AD Cache.dat"), string.Join("\r\n", cached));
                // Clicking AD after the cache is written makes the add-in try the directory again;
                // the test expects it to fail and the tooltip to say so.
                o.Click("AD");
                Assert.Equal("Last Active Directory status: Not responding", o.Item("AD").ToolTipText);
                o.Choose("Sig");
                o.Click("Insert");
                // The expected text shows that first-name is filled from givenname and tel from
                // telephonenumber.
                Assert.StartsWith("cached givenname cached telephonenumber", o.Body.Text);
            }
        }
    }
}
