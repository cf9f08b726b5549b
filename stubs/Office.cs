// Stand-in for Outlook's and Word's interop assemblies (Microsoft.Office.Interop.Outlook and .Word), which no
// registry here serves: only the members the add-in calls. The mail being written is a RichTextBox, and
// Range.Copy and Range.Paste go through the real clipboard as RTF, as Word's do.
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlEditorType { olEditorWord = 4 }

    public class _Application
    {
        readonly Inspector inspector;
        public _Application(RichTextBox body) { inspector = new Inspector(body); }
        public Inspector ActiveInspector() { return inspector; }
    }

    public class Inspector
    {
        readonly Word.Document document;
        public Inspector(RichTextBox body) { document = new Word.Document(body); }
        public bool IsWordMail() { return true; }
        public OlEditorType EditorType { get { return OlEditorType.olEditorWord; } }
        public object WordEditor { get { return document; } }
    }
}

namespace Microsoft.Office.Interop.Word
{
    public class Document
    {
        public Document(RichTextBox body) { Application = new Application(body); }
        public Application Application { get; private set; }
    }

    public class Application
    {
        public Application(RichTextBox body) { Selection = new Selection(this, body); }
        public Selection Selection { get; private set; }
    }

    public class Selection
    {
        readonly Application app;
        readonly RichTextBox body;
        public Selection(Application app, RichTextBox body) { this.app = app; this.body = body; }
        public Range Range { get { return new Range(app, body, body.SelectionStart, body.SelectionLength); } }
    }

    public class Range
    {
        readonly RichTextBox body;
        readonly int start;
        int length;
        public Range(Application app, RichTextBox body, int start, int length)
        {
            Application = app; this.body = body; this.start = start; this.length = length;
        }
        public Application Application { get; private set; }

        // Setting the text replaces the range, which then covers the new text.
        public string Text { set { body.Select(start, length); body.SelectedText = value; length = value.Length; } }
        public void Copy() { body.Select(start, length); Clipboard.SetData(DataFormats.Rtf, body.SelectedRtf); }
        public void Paste()
        {
            body.Select(start, length);
            body.SelectedRtf = (string)Clipboard.GetData(DataFormats.Rtf);
        }
    }
}
