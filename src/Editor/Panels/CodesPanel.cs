using System;

using Eto.Drawing;
using Eto.Forms;

using Rhino.UI.Controls;

using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Editor.Panels.Codes;

namespace RhinoCodeEditor.Editor.Panels
{
  /// <summary>
  /// The Codes Panel is directly added to the RCE EditorPanel, there is a
  /// <see cref="CodeEditors"/> instance which is a content panel. This
  /// is so there is a semblance of a splitter layout and ability to
  /// host docking objects in the future.
  /// </summary>
  internal class CodesPanel :
    BaseRCEPanel,
    IStatedControl
  {
    private readonly RCE _rce;

    public CodeTabs Tabs { get; }

    public CodeEditors Editors { get; }

    /// <summary>
    /// The tabs of the open codes over the editor of the active one. Files dropped on it are
    /// opened.
    /// </summary>
    public CodesPanel(RCE rce)
    {
      _rce = rce;
      Tabs = new CodeTabs(rce);
      Editors = new CodeEditors(rce);

      AllowDrop = true;
      Content = new TableLayout
      {
        Rows =
        {
          Tabs,
          new TableRow(new TableCell(Editors, true)) { ScaleHeight = true },
        },
      };
    }

    #region Editor State
    StateScope IStatedControl.StateScope { get; } = StateScope.AnyState;
    void IStatedControl.UpdateState(RCE rce)
    {
      var state  = rce.ActiveState;
      var change = state.CurrentChange;

      // The preview is touched only when it changed. In compact tab mode it is cleared instead of
      // shown.
      void setPreview()
      {
        if (change.PreviewChanged)
        {
          if (state.HasPreview && !rce.ActiveOptions.CompactTabs)
          {
            Tabs.Preview(state.PreviewCode);
            Editors.Preview(state.PreviewCode);
          }
          else
          {
            clearPreview();
          }
        }
      }
      void clearPreview()
      {
        Tabs.Preview(null);
        Editors.Preview(null);
      }

      // Previews appear only in the Idle and Restored states. Every other state clears them.
      switch (state.CurrentState)
      {
        case EditorState.Idling:
        case EditorState.Restored:
          setPreview();
          break;
        default:
          clearPreview();
          break;
      }
    }
    #endregion

    #region Drag Events

    protected override void OnDragEnter(DragEventArgs e)
    {
      base.OnDragEnter(e);

      // Project URIs go to the project command and everything else goes to the code command. Enter
      // and drop use the same test, so the drag feedback matches what the drop does.
      if (ProjectOpenCommand.IsProjectUri(e))
        ProjectOpenCommand.UpdateFromDragArgs(_rce, e);
      else
        CodeOpenTargetCodeCommand.UpdateFromDragArgs(_rce, e);
    }

    protected override void OnDragDrop(DragEventArgs e)
    {
      base.OnDragDrop(e);

      // Same routing as in OnDragEnter.
      if (ProjectOpenCommand.IsProjectUri(e))
        ProjectOpenCommand.OpenFromDragArgs(_rce, e);
      else
        CodeOpenTargetCodeCommand.OpenFromDragArgs(_rce, e);
    }
    #endregion

    #region Resize Events

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);

      // Tabs and editors are laid out again once the panel is shown, and again after each resize.
      Tabs.Refresh();
      Editors.Refresh();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      Tabs.Refresh();
      Editors.Refresh();
    }
    #endregion
  }
}
