/*
 * Subclasses the generic editor command prompt, fixing its command type to BaseCommand.
 */
using Rhino.UI;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class EditorCommandPrompt : EditorCommandPrompt<BaseCommand>
    {
        public EditorCommandPrompt(RCE rce) : base(rce) {}
    }
}
