/*
 * Runs one project item. The item is either the one named by a code id argument or the project
 * browser's current selection. Execute(args) puts the arguments in place around the parameterless
 * Execute, and ExecuteWith reads them back through the explicit interface property. Running is
 * handed to the shared run path of the code run command.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectRunItem", Eto.Forms.Keys.None, true, false)]
    internal sealed class ProjectRunItemCommand : WithProjectCommand, ICommandWithArgs<CodeIdArgs>
    {
        ///<inheritdoc cref="ICommandWithArgs{TArg}.Arguments"/>
        CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

        public void Execute(CodeIdArgs args)
        {
            // The provider is disposed as soon as Execute returns, so the arguments are tied to
            // this single run.
            using (_ = new ArgsProvider<CodeIdArgs>(this, args))
            {
                Execute();
            }
        }

        /// <summary>
        /// <inheritdoc cref="ProjectRunItemCommand"/>
        /// </summary>
        public ProjectRunItemCommand() : base()
        {
            Title = Localization.LocalizeString("Run Project Item", 714);
            Description = Localization.LocalizeString("Run selected project item", 715);
        }

        /// <inheritdoc cref="CommandWithoutArgs.ExecuteWith(RCE)"/>
        public override Task ExecuteWith(RCE rce)
        {
            if (!rce.ActiveState.HasProject)
                return Task.CompletedTask;

            ICode? code;
            // The arguments are read through the interface cast because the property is
            // implemented explicitly and is not visible on the class itself.
            var arg = ((ICommandWithArgs<CodeIdArgs>)this).Arguments;
            // An id argument takes priority over the selection, so a caller can run an item that
            // is not selected. An id that is not found ends the command quietly.
            if (arg.HasValue)
                code = rce.Browser.Project.Library!.FindCode(arg.Value.TargetCodeId);
            else
                code = rce.Browser.Project.SelectedCode;

            if (code is null)
                return Task.CompletedTask;

            return CodeRunCommand.RunCode(rce, code);
        }

        /// <inheritdoc cref="Command.UpdateState(RCE)"/>
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);
            // Enablement depends only on a selection existing, even though a call with arguments
            // does not use the selection.
            Enabled &= rce.Browser.Project.HasSelectedCode;
        }
    }
}
