/*
 * Saves the active project to a storage site the user picks. If there is no active project, or the
 * site picker returns nothing, the command does nothing. The save itself is delegated to the
 * inherited save-as helper.
 */
using System.Threading.Tasks;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
    [CommandId("editor.projectSaveAs", Eto.Forms.Keys.None, true, true)]
    internal sealed class ProjectSaveAsCommand : WithProjectCommand
    {
        /// <summary>
        /// <inheritdoc cref="ProjectSaveAsCommand"/>
        /// </summary>
        public ProjectSaveAsCommand() : base()
        {
            Title = Localization.LocalizeString("Save Project As", 440);
            Description = Localization.LocalizeString("Save current project as", 441);
        }

        /// <inheritdoc cref="CommandWithoutArgs.ExecuteWith(RCE)"/>
        public override async Task ExecuteWith(RCE rce)
        {
            // The project is checked before the picker is awaited. Because && short-circuits, no
            // picker is shown when there is no active project.
            if (rce.ActiveState.ActiveProject?.Project is IProject project
                && await rce.SelectStorageSiteWhereCanOpenAsync<Eto.Forms.Form>() is IStorageSite storageSite)
            {
                // Only reached when both the project and a storage site were obtained.
                SaveProjectAs(rce, storageSite, project);
            }
        }
    }
}
