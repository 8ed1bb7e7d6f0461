/*
 * Lets workspace commands take an optional target workspace. Execute(args) exposes the arguments
 * through the explicitly implemented Arguments property for the duration of base.Execute,
 * following the same pattern as the tray toggle commands.
 */
namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithWorkspaceArgsCommand : WithWorkspaceAllowedCommand, ICommandWithArgs<WithWorkspaceArgsCommand.WithWorkspaceArgs>
    {
        /// <summary>
        /// A default-constructed value of this struct has a null TargetWorkspace.
        /// </summary>
        public readonly struct WithWorkspaceArgs
        {
            public Workspace? TargetWorkspace { get; }
            public WithWorkspaceArgs(Workspace workspace) => TargetWorkspace = workspace;
        }

        WithWorkspaceArgs? ICommandWithArgs<WithWorkspaceArgs>.Arguments { get; set; }

        public void Execute(WithWorkspaceArgs args)
        {
            using (new ArgsProvider<WithWorkspaceArgs>(this, args))
                base.Execute();
        }
    }
}
