/*
 * An Outlook add-in that adds an inspector command bar for inserting, adding, editing and deleting
 * rich-text templates in mail edited with Word. Templates live in the synchronized htTemplates
 * table. Each is mirrored as a file in the per-user settings folder and kept in step with a
 * template server over TCP by a background thread, which parses the server's commands. An optional
 * directory lookup fills saUsrDat, whose values replace bracketed field names such as
 * "(first-name)" when a template is inserted. RTF moves between Word ranges and strings through
 * the clipboard on short STA threads, and the clipboard's previous RTF is saved and restored
 * around each transfer.
 */
using System;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using System.ComponentModel;
using System.Drawing;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Threading;
using System.DirectoryServices;
using System.Net.Sockets;
using System.Net;
using OutlookTemplates;

namespace OT
{
    /// <summary>
    /// Exposed to COM under the ProgId and Guid below, which the register functions hand to the
    /// framework. The constructor only builds the controls; the rest of the setup happens in
    /// AddinModule_AddinInitialize.
    /// </summary>
    [ProgId("OT.AddinModule")]
    [Guid("7E61DE2E-D3F8-4E48-9B87-334088B8D364")]
    public class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        /// <summary>
        /// TCP port that the server thread connects to on sTSHost.
        /// </summary>
        public const int iOTPort = 1000;

        /// <summary>
        /// Carries data between a calling thread and an STA clipboard worker. The worker sets
        /// waiter when it is done; Rtf holds the text to place on the clipboard or the text read
        /// back from it; backup holds the clipboard's earlier RTF so it can be put back afterwards.
        /// </summary>
        public class ClipPack
        {
            public ManualResetEvent waiter;
            public string Rtf;
            public string backup;
        }

        /// <summary>
        /// Tooltip prefixes, combined with the status strings below by TSEnable and ADEnable.
        /// </summary>
        const string sTSC = "Template Server status: ";
        const string sADC = "Last Active Directory status: ";

        const string sSVR = "Connection established";
        const string sCCC = "Not responding";
        const string sOFL = "Offline mode";

        /// <summary>
        /// Appended to a profile path; the trailing backslash lets encoded template file names and
        /// cache file names be appended directly.
        /// </summary>
        const string sSettingsSuffix = "\\Application Data\\OutlookTemplates\\";

        private ADXOlInspectorCommandBar barOT;
        public ADXCommandBarComboBox cmbTpt;
        private ADXCommandBarButton btnInsert;
        private ADXCommandBarButton btnNew;
        private ADXCommandBarButton btnAdd;
        private ADXCommandBarButton btnDelete;
        private ADXCommandBarButton btnEdit;
        private ADXCommandBarButton btnOptions;
        private ADXCommandBarButton btnTS;
        private ADXCommandBarButton btnAD;
        private IContainer components;

        object oMissing = Missing.Value;

        /// <summary>
        /// Filled once by Initialization from environment variables and used for every settings and
        /// template path.
        /// </summary>
        public static string sUserProfile;
        public static string sAllUsersProfile;
        public static string sDomain;
        public static string sUserName;
        public static string sAllUsersSettings;
        public static string sUserSettings;

        /// <summary>
        /// An empty sTSHost means no template server. For sADHost, empty means no directory lookup,
        /// "*" means the domain controller is found automatically, and any other text names the
        /// server to use.
        /// </summary>
        public string sTSHost;
        public string sADHost;

        /// <summary>
        /// Parallel to saUsrFldName and saUsrDat: index i of each array refers to the same
        /// attribute. Both name arrays hold 28 entries, so attribute "givenname" at index 0 fills
        /// the placeholder "(first-name)".
        /// </summary>
        public string[] saUsrFld = { "givenname", "initials", "sn", "displayname", "samaccountname", 
                 "co", "c", "countrycode", "st", "l", "postalcode", "postofficebox", "streetaddress", 
                 "company", "department", "title", "userprincipalname", "employeeid", 
                 "telephonenumber", "facsimiletelephonenumber", 
                 "homephone", "mobile", "ipphone", "mail", "wwwhomepage", "info", "description", 
                 "physicaldeliveryofficename"};
        public string[] saUsrFldName = {"first-name", "initials", "last-name", "full-name", "login-name", 
                 "country", "country-id", "country-code", "state", "city", "postal-code", "p.o.-box","street-addr", 
                 "company", "department", "title", "principal", "employee id", "tel", "fax", 
                 "home-phone", "mobile", "ip-phone", "e-mail", "home-page", "information", "description", 
                 "office-name"};

        /// <summary>
        /// Keyed by template name with Tpt values; the keys match the decoded names of the .tpt
        /// files in sUserSettings.
        /// </summary>
        public Hashtable htTemplates = Hashtable.Synchronized(new Hashtable(2048, .5f));     // the Template Server's thread changes it too
        /// <summary>
        /// Shared editor form. InsertTemplate looks up template names through the order of its
        /// cbSelect items, and its EnumTemplates refreshes the list after every change.
        /// </summary>
        public fEditTemplate fEdit = null;

        public bool bWorkOffline = false;

        /// <summary>
        /// Contents holds the template's RTF as bytes in Encoding.Default; HotKey is stored as the
        /// first byte of the local file.
        /// </summary>
        public class Tpt
        {
            public string Name;
            public byte[] Contents;
            public char HotKey;
        }

        /// <summary>
        /// Reference box that lets the worker thread in thADGetData hand a string back to
        /// ADGetData.
        /// </summary>
        private class pstring
        {
            public string s;
        }

        public Thread thrOTSvr = null;
        public Socket socOTSvr = null;
        public bool bIsTSConnected = false;
        /// <summary>
        /// Nothing in this class sets it, so WaitOne acts as a five-second pause between connection
        /// attempts.
        /// </summary>
        public ManualResetEvent evtWaiter = new ManualResetEvent(false);
        /// <summary>
        /// Received bytes that do not yet end with CR LF, kept until the rest of the command
        /// arrives.
        /// </summary>
        public byte[] baFFragment = null;

        public AddinModule()
        {
            InitializeComponent();
            LicenseControl.Reg.RegStart("DAA12F5E-7EF5-41D7-AA83-C5D3B1196CF3", 1);
        }

        /// <summary>
        /// Every control is marked Temporary. btnTS has no Click handler, so it only shows the
        /// server status through its pressed state and tooltip.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.barOT = new AddinExpress.MSO.ADXOlInspectorCommandBar(this.components);
            this.cmbTpt = new AddinExpress.MSO.ADXCommandBarComboBox(this.components);
            this.btnInsert = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnNew = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAdd = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnDelete = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnEdit = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnOptions = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnTS = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAD = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            // 
            // barOT
            // 
            this.barOT.CommandBarName = "Outlook Templates";
            this.barOT.CommandBarTag = "da4c21a9-7016-460e-8bb7-dc34e2d5f265";
            this.barOT.Controls.Add(this.cmbTpt);
            this.barOT.Controls.Add(this.btnInsert);
            this.barOT.Controls.Add(this.btnNew);
            this.barOT.Controls.Add(this.btnAdd);
            this.barOT.Controls.Add(this.btnDelete);
            this.barOT.Controls.Add(this.btnEdit);
            this.barOT.Controls.Add(this.btnOptions);
            this.barOT.Controls.Add(this.btnTS);
            this.barOT.Controls.Add(this.btnAD);
            this.barOT.Temporary = true;
            this.barOT.UpdateCounter = 6;
            this.barOT.UseForRibbon = true;
            // 
            // cmbTpt
            // 
            this.cmbTpt.Caption = "cmbTpt";
            this.cmbTpt.ControlTag = "a8262541-d4f8-4f8e-9e05-e2921d100894";
            this.cmbTpt.Temporary = true;
            this.cmbTpt.UpdateCounter = 5;
            // 
            // btnInsert
            // 
            this.btnInsert.Caption = "Insert";
            this.btnInsert.ControlTag = "31d985ba-831c-4e88-8907-fbd479acecb3";
            this.btnInsert.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnInsert.Temporary = true;
            this.btnInsert.UpdateCounter = 6;
            this.btnInsert.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnInsert_Click);
            // 
            // btnNew
            // 
            this.btnNew.Caption = "New";
            this.btnNew.ControlTag = "91da3154-2e91-400e-b51c-62e0259782e5";
            this.btnNew.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnNew.Temporary = true;
            this.btnNew.UpdateCounter = 5;
            this.btnNew.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnNew_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Caption = "Add";
            this.btnAdd.ControlTag = "cf117f79-0c8b-48e6-a1f4-c51b459e1e27";
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnAdd.Temporary = true;
            this.btnAdd.UpdateCounter = 5;
            this.btnAdd.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Caption = "Delete";
            this.btnDelete.ControlTag = "9cbc5b43-ea69-4226-910a-9e2f523ab54d";
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnDelete.Temporary = true;
            this.btnDelete.UpdateCounter = 4;
            this.btnDelete.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnDelete_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Caption = "Edit";
            this.btnEdit.ControlTag = "e288e857-3b47-4222-bac0-3aedd159799e";
            this.btnEdit.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnEdit.Temporary = true;
            this.btnEdit.UpdateCounter = 4;
            this.btnEdit.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnEdit_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Caption = "Options";
            this.btnOptions.ControlTag = "488c8976-e86d-4240-a3a6-440068640d6d";
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnOptions.Temporary = true;
            this.btnOptions.UpdateCounter = 5;
            this.btnOptions.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnOpt_Click);
            // 
            // btnTS
            // 
            this.btnTS.Caption = "TS";
            this.btnTS.ControlTag = "3933ec8c-bdaa-4942-a3fb-f608b0f17f64";
            this.btnTS.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnTS.Temporary = true;
            this.btnTS.UpdateCounter = 2;
            // 
            // btnAD
            // 
            this.btnAD.Caption = "AD";
            this.btnAD.ControlTag = "d434fb56-1142-4322-bb74-1867317bb400";
            this.btnAD.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.btnAD.Temporary = true;
            this.btnAD.UpdateCounter = 4;
            this.btnAD.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.btnAD_Click);
            // 
            // AddinModule
            // 
            this.AddinName = "OT";
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
        }

        /// <summary>
        /// Creates the container lazily, so callers always get a non-null container.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null) components = new Container();
            return components;
        }

        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// Null when the host object is not an Outlook application, because of the "as" cast.
        /// </summary>
        public Outlook._Application OutlookApp
        {
            get { return HostApplication as Outlook._Application; }
        }

        /// <summary>
        /// Translates the Options dialog to and from the host strings. With AD checked and DC
        /// unchecked, sADHost becomes "*"; with DC checked and "dc1" typed, it becomes "dc1". The
        /// old values are kept so that only real changes trigger a lookup or a reconnect. SaveConf
        /// and Configure run even when the dialog is cancelled.
        /// </summary>
        public void btnOpt_Click(object sender)
        {
            string isADHost = sADHost;
            string isTSHost = sTSHost;

            OutlookTemplates.Options frm = new OutlookTemplates.Options();
            frm.master = this;
            frm.cUseTS.Checked = sTSHost != "";
            frm.tTSS.Text = sTSHost;
            // cUseAD is checked whenever an AD host is set; cUseDC is checked only when that host
            // is also not the automatic "*".
            frm.cUseDC.Checked = (frm.cUseAD.Checked = sADHost != "") && sADHost != "*";
            frm.cOffline.Checked = bWorkOffline;
            if (sADHost != "*") frm.tADS.Text = sADHost; else frm.tADS.Text = "";

            if (frm.ShowDialog() == DialogResult.OK)
            {
                bWorkOffline = frm.cOffline.Checked;

                if (frm.cUseTS.Checked) sTSHost = frm.tTSS.Text; else sTSHost = "";
                if (frm.cUseAD.Checked)
                {
                    if (frm.cUseDC.Checked) sADHost = frm.tADS.Text; else sADHost = "*";
                }
                else sADHost = "";

                // Directory data is refreshed only for a non-empty host that changed. A changed
                // server host drops the current connection, so the Configure call below finds a
                // null socket and reconnects.
                if (sADHost != "" && sADHost != isADHost) ADGetData();
                if (sTSHost != isTSHost) SvrDisconnect();         // Configure connects to the new host
            }

            SaveConf();
            Configure();
        }

        /// <summary>
        /// Clearing the selection makes the editor start a new template instead of showing the last
        /// one.
        /// </summary>
        public void btnNew_Click(object sender)
        {
            try
            {
                fEdit.cbSelect.SelectedItem = null;
                fEdit.Show();
                fEdit.tName.Select();
                fEdit.TopMost = true;
                fEdit.BringToFront();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Works only when the active inspector edits with Word. The selection range is taken
        /// before the name prompt and copied as RTF after it; an empty name cancels the add. If
        /// copying fails, the new template opens empty in the editor with the chosen name.
        /// </summary>
        public void btnAdd_Click(object sender)
        {
            try
            {
                Inspector inspector = OutlookApp.ActiveInspector();
                if (inspector.IsWordMail()
                && inspector.EditorType == Outlook.OlEditorType.olEditorWord)
                {
                    Microsoft.Office.Interop.Word.Document document;
                    document = (Microsoft.Office.Interop.Word.Document)inspector.WordEditor;

                    Range rngSelection = document.Application.Selection.Range;
                    string tn = new InputName().Ask("Add a template", "Please enter the name for new template", cmbTpt.Text);
                    if (tn != "")
                    {
                        String Rtf;
                        try
                        {
                            Rtf = Range2Rtf(rngSelection);
                        }
                        catch
                        {
                            Rtf = "";
                        }

                        fEdit.cbSelect.SelectedItem = null;
                        fEdit.tName.Text = tn;
                        fEdit.Show();
                        try
                        {
                            // Assigning invalid RTF throws here; the editor stays open with the
                            // name filled in.
                            fEdit.rbContent.Rtf = Rtf;
                        }
                        catch
                        {
                            MessageBox.Show("Invalid template format for template: (new) " + tn, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        fEdit.TopMost = true;
                        fEdit.BringToFront();
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes the template named by the combo text, then rebuilds the editor's list.
        /// </summary>
        public void btnDelete_Click(object sender)
        {
            DeleteTemplate(cmbTpt.Text);
            fEdit.EnumTemplates();
        }

        public void btnEdit_Click(object sender)
        {
            Inspector inspector = OutlookApp.ActiveInspector();
            if (inspector.IsWordMail()
            && inspector.EditorType == Outlook.OlEditorType.olEditorWord)
            {
                fEdit.Show();
                fEdit.TopMost = true;
                fEdit.BringToFront();
                // The command bar combo's ListIndex is 1-based with 0 meaning no selection, so
                // subtracting 1 gives the 0-based cbSelect index, or -1 when nothing is selected.
                // This relies on both lists having the same order.
                fEdit.cbSelect.SelectedIndex = cmbTpt.ListIndex - 1;
            }

        }

        public void btnInsert_Click(object sender)
        {
            // ListIndex 0 (no selection) becomes -1, which InsertTemplate ignores.
            InsertTemplate(cmbTpt.ListIndex - 1);
        }

        private void btnAD_Click(object sender)
        {
            ADGetData();
        }

        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            Finalization();
        }

        /// <summary>
        /// Must run before any template or settings file is touched, because it sets sUserSettings
        /// and creates that folder.
        /// </summary>
        private void Initialization()
        {
            string LocalSettings = System.Environment.GetEnvironmentVariable("CommonProgramFiles");
            if (!Directory.Exists(LocalSettings + "\\OutlookTemplates"))
                Directory.CreateDirectory(LocalSettings + "\\OutlookTemplates");

            //other common
            sUserProfile = System.Environment.GetEnvironmentVariable("USERPROFILE");
            sAllUsersProfile = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            sDomain = System.Environment.GetEnvironmentVariable("UserDomain");

            sAllUsersSettings = sAllUsersProfile + sSettingsSuffix;
            sUserSettings = sUserProfile + sSettingsSuffix;

            sUserName = System.Environment.GetEnvironmentVariable("USERNAME");

            if (!Directory.Exists(sUserSettings))
                Directory.CreateDirectory(sUserSettings);
        }

        private void Finalization()
        {
            SvrDisconnect();
        }

        /// <summary>
        /// Finds the template name through cbSelect.Items[i], decodes its bytes with
        /// Encoding.Default, and substitutes directory fields when an AD host is configured. The
        /// selection is first filled with the template's plain text, taken from a RichTextBox.
        /// Setting Text makes the Word range cover the inserted text, so the RTF pasted next
        /// replaces exactly that span. Errors are reported in a message box.
        /// </summary>
        public void InsertTemplate(int i)
        {
            Inspector inspector = OutlookApp.ActiveInspector();
            if (inspector.IsWordMail()
            && inspector.EditorType == Outlook.OlEditorType.olEditorWord)
            {
                Microsoft.Office.Interop.Word.Document document;
                document = (Microsoft.Office.Interop.Word.Document)inspector.WordEditor;
                Range rngSelection = document.Application.Selection.Range;

                if (i >= 0)
                {
                    try
                    {
                        string Rtf = Encoding.Default.GetString(((Tpt)htTemplates[fEdit.cbSelect.Items[i]]).Contents);
                        if (sADHost != "") Rtf = ProcessTemplate(Rtf);

                        RichTextBox rbT = new RichTextBox();
                        rbT.Rtf = Rtf;

                        Range txtRange = rngSelection.Application.Selection.Range;
                        txtRange.Text = rbT.Text;
                        Rtf2Range(Rtf, txtRange);
                    }
                    catch (System.Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
            }
        }

        /// <summary>
        /// Acts only on a known name. It removes the file, then the table entry, and then tells the
        /// server when a socket exists; for example, "Greeting" sends: ot_del "Greeting" followed
        /// by CR LF.
        /// </summary>
        public void DeleteTemplate(string tpt)
        {
            try
            {
                if (htTemplates.ContainsKey(tpt))
                {
                    try
                    {
                        LocalDeleteTemplate(tpt);
                        htTemplates.Remove(tpt);
                        if (socOTSvr != null) socOTSvr.Send(Encoding.Default.GetBytes("ot_del \"" + tpt + "\"\r\n"));
                    }
                    catch (System.Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
                }
            }
            catch (System.Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Returns two uppercase hex digits: 48 maps 0 to '0' and 55 maps 10 to 'A'. For example,
        /// 0x5C gives i = 5 and b = 12, so the result is "5C".
        /// </summary>
        private static string Hex(byte b)
        {
            int i;
            i = b >> 4; b -= (byte)(i << 4);
            return ((char)(i + (i >= 10 ? 55 : 48))).ToString() + ((char)(b + (b >= 10 ? 55 : 48))).ToString();
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filters as a backslash plus two
        /// lowercase hex digits, so "a*b" becomes "a\2ab". Other characters are copied unchanged.
        /// </summary>
        private static string LdapEscape(string v)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char ch in v)
            {
                if (ch == '\\' || ch == '*' || ch == '(' || ch == ')' || ch == '\0') sb.Append('\\' + Hex((byte)ch).ToLower());
                else sb.Append(ch);
            }
            return sb.ToString();
        }

        public bool IsAlphaNumeric(char c)
        {
            if (c>='0' && c<='9') return true;
            if (c>='a' && c<='z') return true;
            if (c>='A' && c<='Z') return true;
            return false;
        }
        /// <summary>
        /// Printable ASCII is copied, with RTF's \ { and } escaped, so "a{b" becomes "a\{b". CR
        /// becomes \par plus a line break and LF is dropped, so "x" CR LF "y" gives "x\par" CR LF
        /// "y". Any other character becomes \' followed by the hex of its low byte.
        /// </summary>
        public string Text2Rtf(string s)
        {
            StringBuilder sb = new StringBuilder();
            char c;
            for (int i = 0; i < s.Length; i++)
            {
                c = s[i];
                if (c >= '\x20' && c <= '\x7e')
                {
                    // increase speed for ASCII chr; RTF's own \ { } are escaped
                    if (c == '\\' || c == '{' || c == '}') sb.Append('\\');
                    sb.Append(c);
                }
                else
                    if (c == '\r') { sb.Append("\\par\r\n"); continue; }
                    else if (c == '\n') continue;
                    else sb.Append("\\'" + Hex((byte)c));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps bIsTSConnected, the button state and the tooltip in agreement. It is called from
        /// the server thread as well as from setup. When disconnected, the tooltip says offline or
        /// not responding depending on bWorkOffline.
        /// </summary>
        private void TSEnable(bool e)
        {
            if (e)
            {
                bIsTSConnected = true;
                btnTS.State = ADXMsoButtonState.adxMsoButtonDown;
                btnTS.TooltipText = sTSC + sSVR;
            }
            else
            {
                bIsTSConnected = false;
                btnTS.State = ADXMsoButtonState.adxMsoButtonUp;
                if (bWorkOffline) btnTS.TooltipText = sTSC + sOFL; else btnTS.TooltipText = sTSC + sCCC;
            }
            btnTS.Visible = false;
            btnTS.Visible = true;
        }
        /// <summary>
        /// Same pattern as TSEnable for the directory button. The down state means the last lookup
        /// reached the directory; the up state means cached or no data was used.
        /// </summary>
        private void ADEnable(bool e)
        {
            if (e)
            {
                btnAD.State = ADXMsoButtonState.adxMsoButtonDown;
                btnAD.TooltipText = sADC + sSVR;
            }
            else
            {
                btnAD.State = ADXMsoButtonState.adxMsoButtonUp;
                btnAD.TooltipText = sADC + sCCC;
            }
            btnAD.Visible = false;
            btnAD.Visible = true;
        }

        /// <summary>
        /// Runs on the STA thread started by RunSTAThread. It saves the current RTF into backup and
        /// then places cp.Rtf on the clipboard. Errors are swallowed, and waiter is set in finally
        /// so the blocked caller is released even when clipboard access throws.
        /// </summary>
        [STAThread]
        private static void thRtfCopy(object obj)
        {
            AddinModule.ClipPack cp = (AddinModule.ClipPack)obj;
            try
            {
                try
                {
                    cp.backup = (string)Clipboard.GetData(DataFormats.Rtf);
                    Clipboard.SetData(DataFormats.Rtf, cp.Rtf);
                }
                catch { }
            }
            finally
            {
                cp.waiter.Set();
            }
        }
        /// <summary>
        /// Puts the RTF saved in backup back on the clipboard; it releases the caller the same way
        /// as thRtfCopy.
        /// </summary>
        [STAThread]
        private static void thRestore(object obj)
        {
            AddinModule.ClipPack cp = (AddinModule.ClipPack)obj;
            try
            {
                try
                {
                    Clipboard.SetData(DataFormats.Rtf, cp.backup);
                }
                catch { }
            }
            finally
            {
                cp.waiter.Set();
            }
        }
        /// <summary>
        /// Only saves the clipboard's current RTF into backup, before Word copies onto the
        /// clipboard.
        /// </summary>
        [STAThread]
        private static void thBackup(object obj)
        {
            AddinModule.ClipPack cp = (AddinModule.ClipPack)obj;
            try
            {
                try
                {
                    cp.backup = (string)Clipboard.GetData(DataFormats.Rtf);
                }
                catch { }
            }
            finally
            {
                cp.waiter.Set();
            }
        }
        /// <summary>
        /// Reads the RTF that Word just copied into cp.Rtf, then restores the saved backup.
        /// </summary>
        [STAThread]
        private static void thRtfPaste(object obj)
        {
            AddinModule.ClipPack cp = (AddinModule.ClipPack)obj;
            try
            {
                try
                {
                    cp.Rtf = (string)Clipboard.GetData(DataFormats.Rtf);
                    Clipboard.SetData(DataFormats.Rtf, cp.backup);
                }
                catch { }
            }
            finally
            {
                cp.waiter.Set();
            }
        }

        /// <summary>
        /// The WinForms Clipboard class needs an STA thread, so each clipboard step runs on a new
        /// one. The event is reset before the start so that the previous step's signal is not taken
        /// as this one's, and the caller blocks until the worker signals.
        /// </summary>
        public static void RunSTAThread(ParameterizedThreadStart proc, ClipPack cp)
        {
            Thread t = new Thread(proc);
            t.TrySetApartmentState(ApartmentState.STA);
            cp.waiter.Reset();
            t.Start(cp);
            cp.waiter.WaitOne();
        }

        /// <summary>
        /// Three steps: save the clipboard and place the RTF on it, paste into the range, then
        /// restore. Paste errors are ignored so that the restore still runs.
        /// </summary>
        public static void Rtf2Range(string Rtf, Microsoft.Office.Interop.Word.Range range)
        {
            ClipPack cp = new ClipPack();
            cp.waiter = new ManualResetEvent(false);
            cp.Rtf = Rtf;

            RunSTAThread(new ParameterizedThreadStart(thRtfCopy), cp);
            try
            {
                range.Paste();
            }
            catch { }
            RunSTAThread(new ParameterizedThreadStart(thRestore), cp);
        }

        /// <summary>
        /// Saves the clipboard, lets Word copy the range, then reads the copied RTF and restores
        /// the saved content. GetData returns null when the clipboard holds no RTF.
        /// </summary>
        public static String Range2Rtf(Microsoft.Office.Interop.Word.Range range)
        {
            ClipPack cp = new ClipPack();
            cp.waiter = new ManualResetEvent(false);

            RunSTAThread(new ParameterizedThreadStart(thBackup), cp);

            range.Copy();

            RunSTAThread(new ParameterizedThreadStart(thRtfPaste), cp);

            return cp.Rtf;
        }
        
        /// <summary>
        /// The status buttons show only for configured hosts. Offline mode always drops the
        /// connection. The XOR below is true when the configured state and the socket state
        /// disagree: a host with no socket reconnects, and a socket with no host disconnects.
        /// </summary>
        public void Configure()
        {
            btnTS.Visible = sTSHost != "";
            btnAD.Visible = sADHost != "";

            if (bWorkOffline) { SvrDisconnect(); return; }            //disconnect in offline mode!

            if (sTSHost == "" ^ socOTSvr == null)                                // combination of connect & null socket => incorrect!!!
            {
                if (socOTSvr == null) SvrReconnect(); else SvrDisconnect();
            }
        }

        /// <summary>
        /// A missing or unreadable file leaves that host empty, which turns the feature off.
        /// </summary>
        private void LoadConf()
        {
            sTSHost = "";
            sADHost = "";
            try { sTSHost = File.ReadAllText(sUserSettings + @"\OT TS IP.txt"); } catch { }
            try { sADHost = File.ReadAllText(sUserSettings + @"\OT AD IP.txt"); } catch { }
            Configure();
            if (sTSHost == null) sTSHost = "";
            if (sADHost == null) sADHost = "";
        }

        /// <summary>
        /// Write errors are ignored, so settings may stay unsaved without notice.
        /// </summary>
        private void SaveConf()
        {
            try { File.WriteAllText(sUserSettings + @"\OT TS IP.txt", sTSHost); } catch { }
            try { File.WriteAllText(sUserSettings + @"\OT AD IP.txt", sADHost); } catch { }
        }

        /// <summary>
        /// Connection loop on its own thread. It connects, marks the status, clears the template
        /// table and asks for the full list with ot_enum. Each received chunk is copied to its
        /// exact length and passed to OTProcessCommands until Receive returns 0. It then closes and
        /// reconnects at once. A failed connect waits five seconds before the next try. The Abort
        /// from SvrDisconnect ends the loop through the catch blocks.
        /// </summary>
        public static void thOTSvrConnection(object obj)
        {
            try
            {
                AddinModule ad = (AddinModule)obj;
                byte[] arr = new byte[65536];
                while (true)
                {
                    try
                    {
                        ad.socOTSvr = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        ad.socOTSvr.Connect(ad.sTSHost, iOTPort);
                        ad.socOTSvr.ReceiveBufferSize = 65536;
                        ad.TSEnable(true);
                        try
                        {
                            try
                            {
                                ad.htTemplates.Clear();
                                ad.socOTSvr.Send(Encoding.Default.GetBytes("ot_enum\r\n"));
                                int i;
                                do
                                {
                                    i = ad.socOTSvr.Receive(arr, arr.Length, SocketFlags.None);
                                    if (i != 0)
                                    {
                                        byte[] arr2 = new byte[i];
                                        Array.Copy(arr, 0, arr2, 0, i);
                                        ad.OTProcessCommands(arr2);
                                    }
                                }
                                while (i != 0);
                            }
                            catch { }
                        }
                        finally
                        {
                            ad.socOTSvr.Close();
                            ad.TSEnable(false);
                        }
                    }
                    catch { ad.TSEnable(false); ad.evtWaiter.WaitOne(5000, true); }
                }
            }
            catch { }
        }

        /// <summary>
        /// Stops any earlier thread first, so that one connection thread runs at a time.
        /// </summary>
        public void SvrReconnect()
        {
            if (socOTSvr != null || thrOTSvr != null) SvrDisconnect();
            thrOTSvr = new Thread(new ParameterizedThreadStart(thOTSvrConnection));
            thrOTSvr.Start(this);
        }

        /// <summary>
        /// Clearing both fields lets Configure and SvrReconnect treat the module as disconnected.
        /// </summary>
        public void SvrDisconnect()
        {
            if (thrOTSvr != null) thrOTSvr.Abort();          // first, so that the thread stops as its socket closes
            if (socOTSvr != null) socOTSvr.Close();
            thrOTSvr = null;
            socOTSvr = null;
        }

        public struct bytearr
        {
            public byte[] b;
        }

        /// <summary>
        /// A chunk counts as complete only when it ends with CR LF; otherwise it is appended to
        /// baFFragment and kept. For example, a 64 KiB chunk ending mid-command is stored, and the
        /// next chunk ending in CR LF is joined to it before parsing. Commands are then read one
        /// after another with the shared index i until NextCmd returns false. An error in one
        /// command is shown in a message box, and parsing goes on with the next command.
        /// </summary>
        public void OTProcessCommands(byte[] arr)
        {
            if (arr.Length >= 2 && arr[arr.Length - 2] == 0x0D && arr[arr.Length - 1] == 0x0A)
            {
                if (baFFragment != null)
                {
                    byte[] whole = new byte[baFFragment.Length + arr.Length];
                    Array.Copy(baFFragment, 0, whole, 0, baFFragment.Length);
                    Array.Copy(arr, 0, whole, baFFragment.Length, arr.Length);
                    arr = whole;
                }
                baFFragment = null;
                int i = 0;
                do
                {
                    try
                    {
                        string cmd = SOLTAZOProtocol.GetStrPar(arr, ref i).ToLower();
                        switch (cmd)
                        {
                            case "ot_get":
                                string name = SOLTAZOProtocol.GetStrPar(arr, ref i);
                                // The hot key is the first character of its parameter; an empty
                                // parameter throws, and the catch below reports it.
                                char hot = SOLTAZOProtocol.GetStrPar(arr, ref i)[0];
                                byte[] contents = SOLTAZOProtocol.GetPar(arr, ref i);
                                Tpt tpt;
                                // ot_get both creates new templates and updates existing ones,
                                // then writes the local file so the local copy follows the server.
                                if (!htTemplates.ContainsKey(name))
                                    htTemplates[name] = tpt = new Tpt();
                                else
                                    tpt = (Tpt)htTemplates[name];
                                tpt.Name = name; tpt.Contents = contents; tpt.HotKey = hot;
                                LocalSetTemplateContents(tpt.Name, tpt.Contents, tpt.HotKey);
                                fEdit.EnumTemplates();
                                break;
                            case "ot_enum_end":
                                fEdit.EnumTemplates();
                                break;
                            case "ot_del":
                                name = SOLTAZOProtocol.GetStrPar(arr, ref i);
                                if (htTemplates.ContainsKey(name))
                                {
                                    htTemplates.Remove(name);
                                }
                                // The file is deleted even when the name is missing from the
                                // table.
                                LocalDeleteTemplate(name);
                                fEdit.EnumTemplates();
                                break;
                            case "ot_ren":
                                name = SOLTAZOProtocol.GetStrPar(arr, ref i);
                                string newname = SOLTAZOProtocol.GetStrPar(arr, ref i);
                                if (htTemplates.ContainsKey(name))
                                {
                                    tpt = (Tpt)htTemplates[name];
                                    // The entry is re-keyed under the new name; the file rename
                                    // below runs whether or not the name was in the table.
                                    htTemplates.Remove(tpt.Name);
                                    tpt.Name = newname;
                                    htTemplates.Add(newname, tpt);
                                }
                                LocalRenameTemplate(name, newname);
                                break;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                while (SOLTAZOProtocol.NextCmd(arr, ref i));
            }
            else 
            {
                if (baFFragment == null)
                {
                    baFFragment = arr;
                }
                else
                {
                    byte[] tmp = baFFragment;
                    baFFragment = new byte[tmp.Length + arr.Length];
                    Array.Copy(tmp, 0, baFFragment, 0, tmp.Length);
                    Array.Copy(arr, 0, baFFragment, tmp.Length, arr.Length);
                }
            }
        }

        /// <summary>
        /// Reverses EncodeTemplateName. Upper-casing accepts lowercase hex, and the last four
        /// characters are dropped as the extension. For example, "4869.TPT" gives bytes 0x48 and
        /// 0x69, which Encoding.Default turns back into "Hi".
        /// </summary>
        public string DecodeTemplateName(string fn)              // cut ".TPT" & decode the name
        {
            fn=fn.ToUpper();
                int ml = ((fn.Length - 4) >> 1);
                byte[] ba = new byte[ml];
                for (int i = 0, j = 0; i < ml; i++, j += 2)
                {
                    int h = (fn[j] >= 'A' ? fn[j] - 55 : fn[j] - 48);
                    int l = (fn[j + 1] >= 'A' ? fn[j + 1] - 55 : fn[j + 1] - 48);
                    ba[i] = (byte)(h * 16 + l);
                }
                return Encoding.Default.GetString(ba);
        }

        /// <summary>
        /// Each Encoding.Default byte becomes two uppercase hex digits followed by ".tpt", so "Hi"
        /// becomes "4869.tpt". Names with characters that file names cannot hold still map to valid
        /// file names.
        /// </summary>
        public string EncodeTemplateName(string nm)
        {
            byte[] tnbytes = Encoding.Default.GetBytes(nm);
            int l = tnbytes.Length;
            byte[] ba = new byte[(l << 1) + 4];
            Array.Copy(Encoding.Default.GetBytes(".tpt"), 0, ba, (l << 1), 4);
            for (int i = 0, j = 0; i < l; i++, j += 2)
            {
                byte b = tnbytes[i];
                int h = b >> 4;
                int lw = b & 15;
                ba[j] = (byte)(h >= 10 ? h + 55 : h + 48);
                ba[j + 1] = (byte)(lw >= 10 ? lw + 55 : lw + 48);
            }
            return Encoding.Default.GetString(ba);
        }
        /// <summary>
        /// Lists the *.tpt files in sUserSettings and decodes each file name back to a template
        /// name.
        /// </summary>
        public string[] LocalGetTemplateNames()
        {
            DirectoryInfo di = new DirectoryInfo(sUserSettings);
            FileInfo[] Files = di.GetFiles("*.tpt");
            string[] Names = new string[Files.Length];
            int i = 0;
            foreach (FileInfo fi in Files) Names[i++] = DecodeTemplateName(fi.Name);
            return Names;
        }

        /// <summary>
        /// The file layout is one hot-key byte followed by the contents. A missing file gives
        /// HotKey '\0' and null contents.
        /// </summary>
        public byte[] LocalGetTemplateContents(string Name, out char HotKey)      //get template from LOCAL profile
        {
            string filename = sUserSettings + EncodeTemplateName(Name);

            if (File.Exists(filename))
            {
                using (FileStream f = File.OpenRead(filename))
                {
                    HotKey = (char)f.ReadByte();
                    byte[] Contents = new byte[f.Length - 1];
                    f.Read(Contents, 0, (int)f.Length - 1);
                    f.Close();
                    return Contents;
                }
            }
            else
            {
                HotKey = '\0';
                return null;
            }
        }
        /// <summary>
        /// File.Create overwrites an existing file, so saving a template again replaces it
        /// completely.
        /// </summary>
        public void LocalSetTemplateContents(string Name, byte[] Contents, char HotKey)   // set LOCAL template
        {
            string filename = sUserSettings + EncodeTemplateName(Name);
            FileStream f = File.Create(filename);
            f.WriteByte((byte)HotKey);
            f.Write(Contents, 0, Contents.Length);
            f.Flush();
            f.Close();
        }

        public void LocalDeleteTemplate(string Name)
        {
            string filename = sUserSettings + EncodeTemplateName(Name);
            if (File.Exists(filename)) File.Delete(filename);
        }
        public void LocalRenameTemplate(string Name, string NewName)
        {
            string filename = sUserSettings + EncodeTemplateName(Name);
            string nnamef = sUserSettings + EncodeTemplateName(NewName);
            // The target file is deleted first because File.Move throws when the destination
            // exists.
            if (File.Exists(nnamef)) File.Delete(nnamef);
            if (File.Exists(filename)) File.Move(filename, nnamef);
        }

        /// <summary>
        /// Holds one value per saUsrFld entry at the same index, filled from the directory or from
        /// the cache file.
        /// </summary>
        public string[] saUsrDat = null;      // 0 LOCAL, 1 TS, 2 AD

        /// <summary>
        /// A worker thread asks rootDSE for the domain controller's host name, with a two-second
        /// limit. The name is resolved to an address, with the first label of the name as a
        /// fallback; for example, "srv.a.b" is retried as "srv". The current user is then looked up
        /// by SamAccountName. On success the values are cached to a file and the button goes down;
        /// on failure the cache is loaded instead and the button goes up.
        /// </summary>
        public void ADGetData()
        {
            pstring DCN = new pstring();
            DCN.s = "";

            Thread th1 = new Thread(new ParameterizedThreadStart(thADGetData));
            EventWaitHandle e1 = new AutoResetEvent(false);
            th1.Start(new object[] { e1, DCN });
            e1.WaitOne(2000, true);
            try { th1.Abort(); }
            catch { }

            bool bADRead = false;
            string DC = DCN.s;

            if (DC != "") try { DC = Dns.GetHostEntry(DC).AddressList[0].ToString(); }
                      catch
                      {
                          try
                          {
                              DC = DC.Split(new char[] { '.' })[0];
                              DC = Dns.GetHostEntry(DC).AddressList[0].ToString();
                          }
                          catch { }
                      }
            // With "*" and a controller found, the found address is kept. With "*" and none found,
            // the user's domain is used. Any other setting uses the given host.
            if (DC == "" || sADHost != "*")
            {
                if (sADHost != "*") DC = sADHost; else       //the given domain controller
                {
                    DC = sDomain;
                }
            }

            try
            {
                saUsrDat = new string[saUsrFld.Length];
                int i = 0;

                DirectoryEntry de = new DirectoryEntry("LDAP://" + DC);
                DirectorySearcher ds = new DirectorySearcher(de);
                ds.Filter = "(&(objectClass=user)(SamAccountName=" + LdapEscape(Environment.UserName) + "))";
                ds.SearchScope = SearchScope.Subtree;
                SearchResultCollection srcusr = ds.FindAll();
                if (srcusr.Count == 0) throw new InvalidOperationException("No such user");
                SearchResult srusr = srcusr[0];
                DirectoryEntry deusr = srusr.GetDirectoryEntry();
                foreach (string fld in saUsrFld)
                {
                    // Missing attributes become empty strings, which keeps the indexes aligned
                    // with saUsrFldName.
                    if (deusr.Properties.Contains(fld))
                        saUsrDat[i] = srusr.Properties[fld][0].ToString().TrimEnd(new char[] { '\r', '\n' });
                    else saUsrDat[i] = String.Empty;
                    i++;
                }
                deusr.Dispose(); srcusr.Dispose(); ds.Dispose(); de.Dispose();
                ADEnable(true);
                bADRead = true;
            }
            catch { }
            try
            {
                if (!bADRead)
                {
                    string[] sp = { "\r\n" };
                    // Each value was written with its own CR LF, so splitting leaves one trailing
                    // empty entry after the 28 values; ProcessTemplate reads only the first 28.
                    saUsrDat = File.ReadAllText(sUserSettings + "OT AD Cache.dat", Encoding.Default).Split(sp, StringSplitOptions.None);
                    ADEnable(false);
                    bADRead = true;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string s in saUsrDat)
                        sb = sb.Append(s.Replace("\r\n", "\r") + "\r\n");      // a value's own line ends stay in its line; Text2Rtf reads \r alone as one
                    File.WriteAllText(sUserSettings + "OT AD Cache.dat", sb.ToString(), Encoding.Default);
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the found host name, or "" on failure, into the shared pstring. The event is set
        /// in finally so that ADGetData stops waiting early.
        /// </summary>
        public void thADGetData(object obj)
        {
            object[] args = (object[])obj;
            EventWaitHandle evtTerminate = (EventWaitHandle)args[0];

            pstring DNS = (pstring)args[1];
            string host = DNS.s;

            try
            {
                try
                {
                    using (DirectoryEntry r = new DirectoryEntry("LDAP://" + sDomain + "/rootDSE"))
                        host = r.Properties["dnsHostName"][0].ToString();
                }
                catch
                {
                    host = "";
                }
            }
            catch { }
            finally
            {
                DNS.s = host;
                evtTerminate.Set();
            }
        }

        public string ProcessTemplate(string s)
        {
            // Removes the nine characters of the final \par, CR LF, brace, CR LF and puts back
            // only the closing brace with its line breaks, so the inserted text gains no extra
            // paragraph at its end.
            if (s.EndsWith(@"\par" + "\r\n}" + "\r\n")) s = s.Remove(s.Length - 9) + "\r\n}\r\n";     // trim last par (EVIL, but required!)

            try             // protect against any problem; if error occurs, system will return unmodified template
            {
                // Placeholders are keyed with their brackets, for example "(city)", mapped to the
                // RTF-escaped value. When saUsrDat is null, Text2Rtf throws here and the template
                // comes back without substitutions.
                Hashtable ht = new Hashtable(100, .3f);
                for (int i = 0; i < saUsrFldName.Length; i++) ht.Add('(' + saUsrFldName[i] + ')', Text2Rtf(saUsrDat[i]));

                StringBuilder sb = new StringBuilder();
                int p = 0;
                char c = ' ';
                while (p < s.Length)
                {
                    while (p < s.Length && s[p] != '(') sb.Append(c = s[p++]);          //copy to next bracket
                    // In RTF, a letter or digit right before the inserted text could merge with a
                    // control word such as \b0. The space ends it; it is added after any
                    // alphanumeric character, whether or not a field follows.
                    if (IsAlphaNumeric(c)) sb.Append(' ');                              //header mod to protect 'ampersand'

                    StringBuilder fld = new StringBuilder();
                    while (p < s.Length && s[p] != ')')
                    {
                        // A second "(" before ")" means the earlier text was no field; that text
                        // is copied out, and collection restarts at the new bracket.
                        if (s[p] == '(')    // start on new field request
                        {
                            sb.Append(fld.ToString()); fld = new StringBuilder();
                        }
                        fld.Append(s[p]);
                        p++;
                    }

                    if (p < s.Length) { fld.Append(')'); p++; }    //found closing bracket?

                    string fs = fld.ToString();                     //build field name - but strip RTF codes FIRST!
                    StringBuilder f = new StringBuilder();
                    bool rt = false;
                    // Drops every span from '<' through '>' before the lookup, so
                    // "(first<x>-name)" matches "(first-name)". Unknown fields are copied as they
                    // were collected, spans included.
                    for (int i = 0; i < fs.Length; i++)
                        if (rt)
                        {
                            if (fs[i] == '>') rt = false;
                        }
                        else
                            if (fs[i] == '<') rt = true; //skip running trough
                            else f.Append(fs[i]);
                    string fn = f.ToString();

                    if (ht.ContainsKey(fn)) sb.Append((string)ht[fn]);      // known - parse
                    else sb.Append(fs);                                     // unknown - copy
                }
                return sb.ToString();
            }
            catch (System.Exception) { return s; }        //return unmodified
        }

        /// <summary>
        /// Order matters here. Initialization sets the paths used to read the local templates.
        /// fEdit must exist before LoadConf, because Configure may start the server thread, which
        /// calls fEdit.EnumTemplates. Local templates fill the table first; a connected server
        /// clears it and refills it.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            Initialization();
            fEdit = new fEditTemplate();
            fEdit.master = this;
            TSEnable(false);
            ADEnable(false);

            foreach (string n in LocalGetTemplateNames())
            {
                Tpt tpt = new Tpt();
                tpt.Name = n; tpt.Contents = LocalGetTemplateContents(n, out tpt.HotKey);
                htTemplates.Add(n, tpt);
            }
            fEdit.EnumTemplates();
            LoadConf();
            if (sADHost != "") ADGetData();
        }
    }
}
