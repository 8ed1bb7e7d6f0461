/*
 * Lays out the build section of a project form. One row holds the build target selector; another
 * holds the build path box with Browse and Open buttons. Each child control is built against the
 * project that the base container holds, and UpdateProject pushes each child's value back into
 * that project. Browse asks the local storage site for a path and writes it into the path box,
 * while Open passes through to the path box.
 */
#region Usings

using System;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Themes;
using static Rhino.UI.Localization;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents a project build info control
/// </summary>
sealed class ProjectBuildInfoBox : ProjectContainer
{
  #region Controls

  public ProjectBuildTargetSelector BuildTargets { get; }
  public ProjectPublishTargetSelector PublishTargets { get; }

  public ProjectPathBox BuildPath { get; }
  private readonly Button _pathSelectButton = new() { Text = LocalizeString("Browse", 641), Style = "dialogs.button" };
  private readonly Button _pathOpenButton = new() { Text = LocalizeString("Open", 449), Style = "dialogs.button" };

  #endregion

  #region Constructor

  public ProjectBuildInfoBox(RCE rce, IProject project) : base(rce, project)
  {
    Style = "dialogs.tableContent";

    // The base constructor has already run and stored the project in m_project, which each child
    // receives.
    BuildTargets = new(rce, m_project);
    PublishTargets = new(rce, m_project);
    BuildPath = new(rce, m_project);

    // Build target selector
    Rows.Add(new TableLayout()
    {
      Style = "dialogs.tableLayout",
      Rows =
      {
        new TableRow
        {
          Cells =
          {
            // Name label
            new Label
            {
              Text = LocalizeString("Build Target", 447),
              Style = "publishDialog.leftLabel",
            },
            // Name box
            new TableCell() { ScaleWidth = true, Control = BuildTargets },
          }
        },
      }
    });

    // Build path selector
    Rows.Add(new TableLayout()
    {
      Style = "dialogs.tableLayout",
      Rows =
      {
        new TableRow
        {
          Cells =
          {
            // Name label
            new Label
            {
              Text = LocalizeString("Build Path", 450),
              Style = "publishDialog.leftLabel",
            },
            // Name box
            new TableCell() { ScaleWidth = true, Control = BuildPath },
            // Buttons
            _pathSelectButton,
            _pathOpenButton
          }
        },
      }
    });

    _pathSelectButton.Click += OnSelectPath;
    _pathOpenButton.Click += OnOpenPath;
  }

  #endregion

  #region Methods

  /// <summary>
  /// Forwards to the two target selectors and the path box so that their current values land in the
  /// project.
  /// </summary>
  public void UpdateProject()
  {
    BuildTargets.UpdateProject();
    PublishTargets.UpdateProject();
    BuildPath.UpdateProject();
  }

  #endregion

  #region Path select

  private void OnSelectPath(object sender, EventArgs e)
  {
    // Returns quietly when no local storage site is available, leaving the path unchanged.
    if (RhinoCode.StorageSites.LocalSite<Control>() is not { } localSite) return;
    // The using declaration disposes the opened context when the handler exits, including on the
    // early return below.
    using var context = localSite.Open<Control>(this, ThemeRegistry.StorageSiteTheme);
    // When no path comes back, the box keeps its current path.
    if (context.GetPath(LocalizeString("Select Build Path", 451)) is not { } path) return;

    BuildPath.Path = path;
  }
  private void OnOpenPath(object sender, EventArgs e) => BuildPath.OpenPath();

  #endregion
}
