/*
 * A command marked deactivated: it has an ID, labels and a state scope for interactive async runs,
 * but executing it completes immediately without doing anything.
 */
using System.Threading.Tasks;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [DeactivatedCommand]
    [CommandId("editor.runCodeForeverAsync", forceId: true, namespacePrefix: true)]
    sealed class CodeRunForeverAsyncCommand : WithCodeExecutableCommand
    {
        public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeTextChange;

        public CodeRunForeverAsyncCommand()
        {
            Title = Localization.LocalizeString("Run (Interactive - Async)", 302);
            Description = Localization.LocalizeString("Run active script interactively and asynchronously", 303);
        }

        /// <inheritdoc/>
        public override Task ExecuteWith(RCE rce) => Task.CompletedTask;
    }
}
