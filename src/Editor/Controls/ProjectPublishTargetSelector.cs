/*
 * Drop-down of the publish targets a project offers, loaded on a worker task when the control is
 * built. While loading it shows a disabled "..." entry. Once loading finishes it lists the targets
 * by title and selects the project's saved target or the first entry. The selection reaches the
 * project's settings only through UpdateProject.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Controls;

sealed class ProjectPublishTargetSelector : ProjectDropDown
{
    private ProjectPublishTarget[] _targets = Array.Empty<ProjectPublishTarget>();

    public bool Initialized { get; private set; }

    public ProjectPublishTarget? SelectedTarget
    {
        // Targets are matched by title, so two targets sharing a title resolve to the first; the
        // setter needs a non-null target.
        get => _targets.FirstOrDefault(pt => pt.Title == SelectedKey);
        set { SelectedKey = value!.Title; }
    }

    public ProjectPublishTargetSelector(RCE rce, IProject project) : base(rce, project)
    {
        // The returned task is not awaited, so the constructor returns while targets are still
        // loading.
        InitTargets(project);
    }

    public override void UpdateProject()
    {
        if (SelectedTarget is not null)
        {
            m_project.Settings.PublishTarget = SelectedTarget;
        }
    }

    protected override void Validate()
    {
        // Nothing to do
    }

    private async Task InitTargets(IProject project)
    {
        Enabled = false;
        Items.Add("...");
        SelectedIndex = 0;
        try
        {
            _targets = await Task.Run(() => project.PublishTargets.ToArray());

            Items.Clear();
            foreach (var pt in _targets)
            {
                Items.Add(pt.Title, pt.Title);
            }
            // Initialized becomes true on both success and failure, so it signals that loading
            // finished, not that it succeeded.
            Initialized = true;
            Enabled = Items.Any();

            if (project.Settings.PublishTarget is not null)
            {
                SelectedTarget = project.Settings.PublishTarget;
            }
            else
            {
                SelectedIndex = 0;
            }
        }
        catch (Exception ex)
        {
            RhinoCode.Logger.Error($"Failed querying publish targets from project {project} | {ex}");
            Result = Result.Fail("Failed getting publish targets".Localize(), ex);
            Initialized = true;
            OnEdited();
        }
    }
}
