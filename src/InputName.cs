/*
 * A fixed-size modal prompt for one line of text: Ask sets the caption, the prompt and a starting
 * value, shows the form as a dialog and hands back what the text box holds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OutlookTemplates
{
    public class InputName : Form
    {
        private Label lPrompt;
        private TextBox tName;
        private Button btnOK;
        private Button btnCancel;

        public InputName()
        {
            this.lPrompt = new Label();
            this.tName = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.lPrompt.SetBounds(12, 12, 276, 20);
            this.tName.SetBounds(12, 36, 276, 20);
            this.btnOK.Text = "OK";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.SetBounds(132, 66, 75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.SetBounds(213, 66, 75, 23);
            this.ClientSize = new Size(300, 100);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // Enter and Escape press OK and Cancel, and each button's DialogResult ends ShowDialog
            // with that value, so no click handlers are needed.
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.Controls.AddRange(new Control[] { this.lPrompt, this.tName, this.btnOK, this.btnCancel });
        }

        // the name typed, or "" on Cancel
        public string Ask(string caption, string prompt, string value)
        {
            this.Text = caption;
            lPrompt.Text = prompt;
            tName.Text = value;
            // An empty name confirmed with OK also gives "", so a caller cannot tell it from
            // Cancel.
            return ShowDialog() == DialogResult.OK ? tName.Text : "";
        }
    }
}
