/*
 * Fills a drop-down with the project's build targets, keyed by title. The targets are loaded
 * asynchronously from the constructor, after which the project's saved target, or the nearest
 * match, is restored. UpdateProject writes the selection back only when one resolves, and
 * Initialized marks that loading has finished, whether it succeeded or failed.
 */
#region Usings

using System;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Projects;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents a project build target selector control
/// </summary>
sealed class ProjectBuildTargetSelector : ProjectDropDown
{
  #region Properties

  private ProjectBuildTarget[] _targets;
  public bool Initialized { get; private set; } = false;
  public ProjectBuildTarget SelectedTarget
  {
    // Looks targets up by title, so with duplicate titles the first match wins; returns null until
    // loading completes.
    get => _targets?.FirstOrDefault(bt => bt.Title == SelectedKey);
    set => SelectedKey = value.Title;
  }

  #endregion

  #region Constructor

  /// <summary>
  /// The returned task is not awaited, so the constructor returns while targets are still loading.
  /// </summary>
  public ProjectBuildTargetSelector(RCE rce, IProject project) : base(rce, project) => InitTargets(project);

  #endregion

  #region Update

  public override void UpdateProject()
  {
    // After a failed or empty load, nothing resolves, and the project's saved target is left
    // untouched.
    if (SelectedTarget is not null)
      m_project.Settings.BuildTarget = SelectedTarget;
  }
  protected override void Validate() { }

  #endregion

  #region Init

  private async Task InitTargets(IProject project)
  {
    Enabled = false;
    Items.Add("...");
    SelectedIndex = 0;

    try
    {
      _targets = await Task.Run(() => project.BuildTargets.ToArray());
      Items.Clear();
      foreach (var target in _targets)
        Items.Add(target.Title, target.Title);

      Initialized = true;
      Enabled = Items.Any();

      if (project.Settings.BuildTarget is { } savedTarget)
      {
        if (_targets.Contains(savedTarget))
        {
          SelectedTarget = savedTarget;
          return;
        }

        // Fallback when the exact saved target is gone: match the same host name and major
        // version, so a saved 8.1 picks an available 8.4. If nothing matches, the first item is
        // selected.
        if (_targets.FirstOrDefault(t => t.Host.Name == savedTarget.Host.Name && t.Host.Version.Major == savedTarget.Host.Version.Major) is { } sameMajorTarget)
        {
          SelectedTarget = sameMajorTarget;
          return;
        }

        SelectedIndex = 0;
      }
      else SelectedIndex = 0;
    }
    catch (Exception e)
    {
      Rhino.Runtime.Code.RhinoCode.Logger.Error($"Failed querying build targets from project {project} | {e}");
      Result = Rhino.Runtime.Code.Result.Fail
      (
        Rhino.UI.Localization.LocalizeString("Failed getting latest Rhino releases", 365),
        e
      );
      Initialized = true;
      OnEdited();
    }
  }

  #endregion
}
