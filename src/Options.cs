/*
 * A fixed-size settings dialog with no logic of its own. Its checkboxes and text boxes are public
 * so that the caller can fill them before showing it and read them back after OK. It saves nothing
 * itself. OK and Cancel only close it with their result, through DialogResult, AcceptButton and
 * CancelButton.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OT;

namespace OutlookTemplates
{
    public class Options : Form
    {
        public AddinModule master;
        public CheckBox cUseTS;
        public TextBox tTSS;
        public CheckBox cUseAD;
        public CheckBox cUseDC;
        public TextBox tADS;
        public CheckBox cOffline;
        private Button btnOK;
        private Button btnCancel;

        public Options()
        {
            this.cUseTS = new CheckBox();
            this.tTSS = new TextBox();
            this.cUseAD = new CheckBox();
            this.cUseDC = new CheckBox();
            this.tADS = new TextBox();
            this.cOffline = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            // 
            // cUseTS, tTSS
            // 
            this.cUseTS.Text = "Use Template Server";
            this.cUseTS.SetBounds(12, 12, 180, 20);
            this.tTSS.SetBounds(200, 12, 150, 20);
            // 
            // cUseAD, cUseDC, tADS
            // 
            this.cUseAD.Text = "Use Active Directory";
            this.cUseAD.SetBounds(12, 42, 180, 20);
            this.cUseDC.Text = "Domain controller";
            // The domain-controller box sits indented under Active Directory and shares its row
            // with tADS, the address box; JobTests checks that Active Directory on with this box
            // off stores "*" as the AD address.
            this.cUseDC.SetBounds(30, 68, 162, 20);
            this.tADS.SetBounds(200, 68, 150, 20);
            // 
            // cOffline
            // 
            this.cOffline.Text = "Offline mode";
            this.cOffline.SetBounds(12, 98, 180, 20);
            // 
            // btnOK, btnCancel
            // 
            this.btnOK.Text = "OK";
            // A button's DialogResult closes a modal form with that value when clicked; the tests
            // set DialogResult on the form itself to the same effect.
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.SetBounds(194, 130, 75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.SetBounds(275, 130, 75, 23);
            // 
            // Options
            // 
            this.Text = "Options";
            this.ClientSize = new Size(362, 165);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.Controls.AddRange(new Control[] { this.cUseTS, this.tTSS, this.cUseAD, this.cUseDC, this.tADS, this.cOffline, this.btnOK, this.btnCancel });
        }
    }
}
