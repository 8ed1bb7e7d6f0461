/*
 * Fills the editor while no code is open. It shows buttons to create or open code and, while
 * languages load, a status list of the languages that are not ready. State updates decide whether
 * that list is shown. Dropping a project URI opens it as a project; any other drop opens it as
 * code.
 */
using Eto.Forms;
using RhinoCodeEditor.Editor.Controls;
using System;
using System.Linq;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Panels
{
  internal class WelcomePanel : BaseRCEPanel, IStatedControl
  {
    private readonly Panel _utilityPanel;
    private readonly LanguageStatusPanel _languageStatusPanel;
    private readonly RCE _rce;

    private bool _showingLangStatusPanel;
    private bool _firstShow;

    /// <summary>
    /// Shown while no code is open: the commands that open one, and the status of the languages
    /// while they load. Files dropped on it are opened.
    /// </summary>
    public WelcomePanel(RCE rce)
    {
      _rce = rce;
      _firstShow = true;
      // Lists only languages that are not ready yet.
      _languageStatusPanel = new LanguageStatusPanel(Rhino.Runtime.Code.Languages.LanguageSpec.Any, LanguageStatusPanelFilter.NotReady);
      // Hidden until InitLanguageStatusPanel finds something to show.
      _utilityPanel = new Panel { Visible = false };

      var commands = rce.ActiveCommands;
      var actions = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        Spacing = Theme.LayoutSpacing,
        Items =
        {
          commands.Find<CodeNewCommand>().CreateButton(),
          commands.Find<CodeOpenCommand>().CreateButton(),
        },
      };

      AllowDrop = true;
      Content = new TableLayout
      {
        Padding = Theme.LayoutPadding,
        Spacing = new Eto.Drawing.Size(Theme.LayoutSpacing, Theme.LayoutSpacing),
        Rows =
        {
          new TableRow(new TableCell(actions)),
          new TableRow(new TableCell(_utilityPanel)),
          null,
        },
      };
    }

    StateScope IStatedControl.StateScope => StateScope.AnyState;

    void IStatedControl.UpdateState(RCE rce)
    {
      switch (rce.ActiveState.CurrentState)
      {
        case EditorState.Initializing:
          // While initializing, the status list is shown if any language is not ready, and the
          // panel is hidden if none is.
          if (!_showingLangStatusPanel && !InitLanguageStatusPanel())
            ClearUtilityPanel();
          break;
        case EditorState.Idling:
          // Once idle, the list stays only if some language has an error, so load failures remain
          // visible.
          if (!_languageStatusPanel.Any(ls => ls.HasError))
            ClearUtilityPanel();
          break;
      }
    }

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);
      _languageStatusPanel.UpdateTheme();
    }

    protected override async void OnShown(EventArgs e)
    {
      base.OnShown(e);

      // Queries run on the first show. The flag is cleared only after they complete.
      if (_firstShow)
      {
        await _languageStatusPanel.RunQueriesAsync();
        _firstShow = false;
      }
    }

    private bool InitLanguageStatusPanel()
    {
      _languageStatusPanel.Refresh();

      // Nothing is shown and false is returned when every language is ready.
      if (_languageStatusPanel.Any())
      {
        _utilityPanel.Content = _languageStatusPanel;
        _utilityPanel.Visible = true;

        _showingLangStatusPanel = true;
        return true;
      }

      return false;
    }

    private void ClearUtilityPanel()
    {
      _showingLangStatusPanel = false;
      _utilityPanel.Visible = false;
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);

      // Drag feedback follows the same project-or-code choice as the drop.
      if (ProjectOpenCommand.IsProjectUri(e))
        ProjectOpenCommand.UpdateFromDragArgs(_rce, e);
      else
        CodeOpenTargetCodeCommand.UpdateFromDragArgs(_rce, e);
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);

      if (ProjectOpenCommand.IsProjectUri(e))
        ProjectOpenCommand.OpenFromDragArgs(_rce, e);
      else
        CodeOpenTargetCodeCommand.OpenFromDragArgs(_rce, e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _languageStatusPanel.Dispose();
        // Detaches the layout before the base disposes the panel.
        Content = null;
      }

      base.Dispose(disposing);
    }
  }
}
