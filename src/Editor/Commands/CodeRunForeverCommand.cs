/*
 * A deactivated command for interactive runs whose execution is an already-completed task, so
 * invoking it has no effect; only its title, description and refresh scope are set.
 */
using System.Threading.Tasks;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [DeactivatedCommand]
    [CommandId("editor.runCodeForever", forceId: true, namespacePrefix: true)]
    sealed class CodeRunForeverCommand : WithCodeExecutableCommand
    {
        public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor | StateScope.CodeTextChange;

        public CodeRunForeverCommand()
        {
            Title = Localization.LocalizeString("Run (Interactive)", 304);
            Description = Localization.LocalizeString("Run active script interactively", 305);
        }

        /// <inheritdoc/>
        public override Task ExecuteWith(RCE rce) => Task.CompletedTask;
    }
}
