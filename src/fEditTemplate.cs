/*
 * Edits the add-in's template table, master.htTemplates, in place. The drop-down picks a template,
 * and its RTF bytes fill the rich text box. Save writes the name and content back to the table,
 * passes them to master's Local methods and, while connected, sends them to the Template Server.
 * EnumTemplates rebuilds both this drop-down and the add-in's own combo box from the table's
 * sorted keys, and may be called from another thread. A close by the user only hides the form, so
 * one instance lasts the whole session.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using OT;

namespace OutlookTemplates
{
    public class fEditTemplate : Form
    {
        public AddinModule master;
        public ComboBox cbSelect;
        public TextBox tName;
        public RichTextBox rbContent;
        private Button btnBold;
        private Button btnSave;
        /// <summary>
        /// Set while EnumTemplates refills cbSelect, so the SelectedIndexChanged events raised by
        /// Clear and by the reselect do not reload the editor.
        /// </summary>
        private bool bEnumerating = false;

        public fEditTemplate()
        {
            this.cbSelect = new ComboBox();
            this.tName = new TextBox();
            this.btnBold = new Button();
            this.btnSave = new Button();
            this.rbContent = new RichTextBox();
            // 
            // cbSelect
            // 
            this.cbSelect.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSelect.SetBounds(8, 8, 170, 21);
            this.cbSelect.SelectedIndexChanged += new EventHandler(this.cbSelect_SelectedIndexChanged);
            // 
            // tName
            // 
            this.tName.SetBounds(186, 8, 170, 21);
            // 
            // btnBold
            // 
            this.btnBold.Text = "B";
            this.btnBold.Font = new Font(this.btnBold.Font, FontStyle.Bold);
            this.btnBold.SetBounds(364, 7, 25, 23);
            this.btnBold.Click += new EventHandler(this.btnBold_Click);
            // 
            // btnSave
            // 
            this.btnSave.Text = "Save";
            this.btnSave.SetBounds(397, 7, 75, 23);
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            // 
            // rbContent
            // 
            this.rbContent.SetBounds(8, 38, 464, 220);
            this.rbContent.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // 
            // fEditTemplate
            // 
            this.Text = "Edit template";
            this.ClientSize = new Size(480, 266);
            this.Controls.AddRange(new Control[] { this.cbSelect, this.tName, this.btnBold, this.btnSave, this.rbContent });
            this.FormClosing += new FormClosingEventHandler(this.fEditTemplate_FormClosing);
            // Without a handle, InvokeRequired reports false on any thread, so EnumTemplates would
            // run on the calling thread; creating the handle here makes the check work before the
            // form is first shown.
            this.CreateHandle();        // EnumTemplates is called from the Template Server's thread too
        }

        public void EnumTemplates()
        {
            // Posts itself to the form's UI thread and returns at once, so a caller on another
            // thread does not wait for the refill.
            if (InvokeRequired) { BeginInvoke(new MethodInvoker(EnumTemplates)); return; }

            ArrayList names = new ArrayList(master.htTemplates.Keys);
            names.Sort();
            object sel = cbSelect.SelectedItem;
            string tpt = master.cmbTpt.Text;

            bEnumerating = true;
            cbSelect.Items.Clear();
            cbSelect.Items.AddRange(names.ToArray());
            cbSelect.SelectedItem = sel;
            bEnumerating = false;
            // Events were suppressed during the refill, so the handler is run by hand to clear the
            // name box and the editor.
            if (sel != null && cbSelect.SelectedItem == null) cbSelect_SelectedIndexChanged(cbSelect, EventArgs.Empty);  // its template is gone

            master.cmbTpt.Items.Clear();
            master.cmbTpt.Items.AddRange(names.ToArray());
            // IndexOf gives -1 for a name that has gone, and the +1 turns that into 0, nothing
            // chosen; B in {A, B} gives 2.
            master.cmbTpt.ListIndex = names.IndexOf(tpt) + 1;
        }

        private void cbSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bEnumerating) return;
            string name = cbSelect.SelectedItem as string;
            AddinModule.Tpt tpt = name == null ? null : (AddinModule.Tpt)master.htTemplates[name];
            tName.Text = name == null ? "" : name;
            try
            {
                // Hashtable gives null for a missing key, which clears the editor. The bytes are
                // decoded with the default code page; if they are not valid RTF, the setter throws
                // and the catch shows a message, while tName keeps the new name.
                if (tpt == null) rbContent.Clear(); else rbContent.Rtf = Encoding.Default.GetString(tpt.Contents);
            }
            catch
            {
                MessageBox.Show("Invalid template format for template: " + name, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnBold_Click(object sender, EventArgs e)
        {
            Font f = rbContent.SelectionFont;
            // SelectionFont is null when the selection spans several fonts, and then nothing
            // changes; XOR flips bold and keeps the other styles.
            if (f != null) rbContent.SelectionFont = new Font(f, f.Style ^ FontStyle.Bold);
            rbContent.Select();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            string name = tName.Text;
            string old = cbSelect.SelectedItem as string;
            if (name == "") return;

            // The lookup goes by the selected name, so editing the name box renames that template;
            // with nothing selected, a name already in the table is updated in place.
            AddinModule.Tpt tpt = (AddinModule.Tpt)master.htTemplates[old == null ? name : old];
            if (tpt == null)
            {
                tpt = new AddinModule.Tpt();
                tpt.HotKey = ' ';
            }
            else if (old != null && old != name)
            {
                // The old key is dropped first, and then the local store and the server are told,
                // before the content is saved under the new key.
                master.htTemplates.Remove(old);
                master.LocalRenameTemplate(old, name);
                SvrSend("ot_ren \"" + old + "\" \"" + name + "\"", null);
            }
            tpt.Name = name;
            tpt.Contents = Encoding.Default.GetBytes(rbContent.Rtf);
            master.htTemplates[name] = tpt;
            master.LocalSetTemplateContents(name, tpt.Contents, tpt.HotKey);
            SvrSend("ot_set \"" + name + "\" \"" + tpt.HotKey + "\" ", tpt.Contents);

            EnumTemplates();
            cbSelect.SelectedItem = name;
        }

        // one command line to the Template Server; bin goes last as a binary field (31, length, bytes)
        private void SvrSend(string cmd, byte[] bin)
        {
            if (!master.bIsTSConnected) return;
            MemoryStream ms = new MemoryStream();
            byte[] b = Encoding.Default.GetBytes(cmd);
            ms.Write(b, 0, b.Length);
            if (bin != null)
            {
                // The length takes two bytes, low byte first, so 300 bytes gives 44 then 1; the
                // field counts at most 65535.
                ms.WriteByte(31); ms.WriteByte((byte)bin.Length); ms.WriteByte((byte)(bin.Length >> 8));
                ms.Write(bin, 0, bin.Length);
            }
            ms.WriteByte(13); ms.WriteByte(10);
            try { master.socOTSvr.Send(ms.ToArray()); }
            catch { }
        }

        private void fEditTemplate_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes for any other reason, such as Windows shutting down, go through.
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            Hide();
        }
    }
}
