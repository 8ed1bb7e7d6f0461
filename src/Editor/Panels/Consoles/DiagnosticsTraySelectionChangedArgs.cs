/*
 * Event data for a selection in a diagnostics tray: the tray that raised it, the selected row, and
 * that row's diagnostic read out when the event data is created.
 */
using System;
using Rhino.Runtime.Code.Diagnostics;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    sealed class DiagnosticsTraySelectionChangedArgs : EventArgs
    {
        public ConsoleTray TrayType { get; }

        public DiagnosticsTrayItem Item { get; }

        public Diagnostic Diagnostic { get; }

        public DiagnosticsTraySelectionChangedArgs(ConsoleTray tray, DiagnosticsTrayItem item)
        {
            TrayType = tray;
            Item = item;
            Diagnostic = item.Diagnostic;
        }
    }
}
