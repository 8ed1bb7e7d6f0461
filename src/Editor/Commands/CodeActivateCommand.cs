/*
 * Command that makes the script with a given code id the active one. Execute(args) wraps the plain
 * Execute call in an ArgsProvider scope that holds the arguments, and ExecuteWith reads them
 * through the explicit interface property.
 */
using RhinoCodeEditor.Attributes;
using Eto.Forms;
namespace RhinoCodeEditor.Editor.Commands
{
	[CommandId("editor.activateCode", Keys.None, true, false)]
	sealed class CodeActivateCommand : WithCodeCommand, ICommandWithArgs<CodeIdArgs>
	{
		#region Methods

		public override StateScope StateScope { get; protected set; }

		public override Task ExecuteWith(RCE rce)
		{
			// Without arguments the command does nothing; it never falls back to the current
			// script.
			if (((ICommandWithArgs<CodeIdArgs>)this).Arguments is CodeIdArgs args)
			{
				rce.ActiveState.ActivateCode(args.TargetCodeId);
			}

			return Task.CompletedTask;
		}

		#endregion

		#region ICommandWithArgs

		CodeIdArgs? ICommandWithArgs<CodeIdArgs>.Arguments { get; set; }

		public void Execute(CodeIdArgs args)
		{
			using var _ = new ArgsProvider<CodeIdArgs>(this, args);
			Execute();
		}

		#endregion
	}
}
