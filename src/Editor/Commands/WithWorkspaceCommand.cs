/*
 * Narrows workspace commands further: the active workspace id must resolve to a workspace, and
 * that workspace must be titled. When RCE.GetWorkspace finds nothing, the command is disabled
 * whatever the base decided.
 */
namespace RhinoCodeEditor.Editor.Commands
{
    internal abstract class WithWorkspaceCommand : WithWorkspaceAllowedCommand
    {
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            var workspace = RCE.GetWorkspace(rce.ActiveWorkspaceId);
            if (workspace is not null)
            {
                Enabled = Enabled && workspace.IsTitled;
                return;
            }

            Enabled = false;
        }
    }
}
