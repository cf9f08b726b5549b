// Stand-in for the Add-in Express framework (AddinExpress.MSO), which no registry serves: only the members
// that AddinModule uses. The command bar and its controls are WinForms ToolStrip items, so the host's window
// shows them; OnConnection and OnDisconnection are the host's side, where Office would load the add-in.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public enum ADXOfficeHostApp { ohaOutlook }
    public enum ADXMsoButtonState { adxMsoButtonUp, adxMsoButtonDown }

    public class ADXAddinModule : Component
    {
        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinFinalize;

        public virtual IContainer GetContainer() { return null; }
        public virtual void UninstallControls() { }

        public void OnConnection(object application)
        {
            HostApplication = application;
            if (AddinInitialize != null) AddinInitialize(this, EventArgs.Empty);
        }

        public void OnDisconnection()
        {
            if (AddinFinalize != null) AddinFinalize(this, EventArgs.Empty);
        }

        // There is no COM registry here: both only report what they would write.
        public static void ADXRegister(Type t) { Report("register", t); }
        public static void ADXUnregister(Type t) { Report("unregister", t); }

        static void Report(string what, Type t)
        {
            object[] p = t.GetCustomAttributes(typeof(ProgIdAttribute), false);
            Console.WriteLine("ADX: would " + what + " " + (p.Length > 0 ? ((ProgIdAttribute)p[0]).Value : t.FullName)
                + " {" + t.GUID + "} as an Outlook add-in (no COM registry on this machine)");
        }
    }

    public class ADXOlInspectorCommandBar : ToolStrip
    {
        public ADXOlInspectorCommandBar(IContainer container) { container.Add(this); }
        public string CommandBarName { get { return Text; } set { Text = value; } }
        public string CommandBarTag { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public bool UseForRibbon { get; set; }
        public new ToolStripItemCollection Controls { get { return Items; } }
    }

    public class ADXCommandBarButton : ToolStripButton
    {
        public ADXCommandBarButton(IContainer container) { container.Add(this); }
        public string Caption { get { return Text; } set { Text = value; } }
        public string ControlTag { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        public new event ADXClick_EventHandler Click;
        protected override void OnClick(EventArgs e) { base.OnClick(e); if (Click != null) Click(this); }

        // Office carries a change made on another thread over to its own; so does this.
        void OnUI(MethodInvoker change)
        {
            if (Owner != null && Owner.IsHandleCreated && Owner.InvokeRequired) Owner.BeginInvoke(change); else change();
        }
        public ADXMsoButtonState State
        {
            get { return Checked ? ADXMsoButtonState.adxMsoButtonDown : ADXMsoButtonState.adxMsoButtonUp; }
            set { OnUI(delegate { Checked = value == ADXMsoButtonState.adxMsoButtonDown; }); }
        }
        public string TooltipText { get { return ToolTipText; } set { OnUI(delegate { ToolTipText = value; }); } }
        public new bool Visible { get { return Available; } set { OnUI(delegate { Available = value; }); } }
    }

    public class ADXCommandBarComboBox : ToolStripComboBox
    {
        public ADXCommandBarComboBox(IContainer container) { container.Add(this); }
        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public bool Temporary { get; set; }
        public int UpdateCounter { get; set; }
        // 1-based as in Office; 0 when no item is chosen, and setting 0 clears the text.
        public int ListIndex
        {
            get { return SelectedIndex + 1; }
            set { SelectedIndex = value - 1; if (value == 0) Text = ""; }
        }
    }
}
