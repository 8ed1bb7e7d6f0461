/*
 * Row for a diagnostics tree grid. It keeps its icon in slot 0 and its text in slot 1 of the row's
 * Values array, and holds the diagnostic it was built from. The text joins the message, the id
 * and, when the diagnostic has a reference, its position. SetIcon then picks one of three icons by
 * severity.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    class DiagnosticsTrayItem : TreeGridItem
    {
        public Image Image
        {
            get => Values[0] as Image;
            set => Values[0] = value;
        }

        public string Title
        {
            get => Values[1] as string;
            set => Values[1] = value;
        }

        public Diagnostic Diagnostic { get; }

        public DiagnosticsTrayItem(Diagnostic diag)
        {
            // Both slots must exist before the Title setter writes slot 1; Image stays null until
            // SetIcon runs.
            Values = new object[2];

            if (diag.HasReference)
            {
                Title = string.Format("{0} ({1}) {2}", diag.Message, diag.Id, diag.Reference.Position);
            }
            else
            {
                Title = diag.Message + " (" + diag.Id + ")";
            }

            Diagnostic = diag;
        }

        public void SetIcon(Icon error, Icon warning, Icon info)
        {
            // Any severity other than these three leaves Image unchanged.
            switch (Diagnostic.Severity)
            {
                case DiagnosticSeverity.Error: Image = error;
                    break;

                case DiagnosticSeverity.Warning: Image = warning;
                    break;

                case DiagnosticSeverity.Info: Image = info;
                    break;
            }
        }
    }
}
