/*
 * Saves the active project after the user picks a storage site. It follows the same
 * project-then-picker guard as save-as, but calls the inherited save helper instead. The command
 * re-evaluates when any editor or project storage changes. It stays enabled only while the
 * project's last stored status is below in-memory storage.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectSave", Eto.Forms.Keys.None, true, true)]
    internal sealed class ProjectSaveCommand : WithProjectCommand
    {
        /// <inheritdoc cref="CodeCommand.StateScope"/>
        public override StateScope StateScope { get; protected set; }
            = StateScope.AnyEditor | StateScope.ProjectStorageChange;

        /// <summary>
        /// <inheritdoc cref="ProjectSaveCommand"/>
        /// </summary>
        public ProjectSaveCommand() : base()
        {
            Title = Localization.LocalizeString("Save Project", 96);
            Description = Localization.LocalizeString("Save current project", 442);
        }

        /// <inheritdoc cref="CommandWithoutArgs.ExecuteWith(RCE)"/>
        public override async Task ExecuteWith(RCE rce)
        {
            if (rce.ActiveState.ActiveProject?.Project is IProject project
                && await rce.SelectStorageSiteWhereCanOpenAsync<Eto.Forms.Form>() is IStorageSite storageSite)
            {
                // The dialog result gates the save, so a cancelled picker leaves the project
                // untouched.
                SaveProject(rce, storageSite, project);
            }
        }

        /// <inheritdoc cref="Command.UpdateState(RCE)"/>
        public override void UpdateState(RCE rce)
        {
            base.UpdateState(rce);

            // This compares positions in the enum: StoredInMemory and any later status disable
            // saving. When there is no active project, the base enablement is left as it is.
            if (rce.ActiveState.ActiveProject is IStateProject project)
                Enabled &= project.LastStoredStatus < StorageStatus.StoredInMemory;
        }
    }
}
