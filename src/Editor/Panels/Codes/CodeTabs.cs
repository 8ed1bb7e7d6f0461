using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Panels.Codes.Menus;

namespace RhinoCodeEditor.Editor.Panels.Codes
{
  /// <summary>
  /// One tab per open code, in the editor's order, with the active code selected; an unsaved code
  /// is marked with a star. Selecting a tab activates its code, its close button closes it, dragging
  /// it reorders the codes and a right click opens the code menu on it. A preview shows as an extra
  /// tab at the end.
  /// </summary>
  internal sealed class CodeTabs : TabTray, IStatedControl, IOptionsControl
  {
    private sealed class CodeTab : Tab
    {
      public CodeTab(Guid codeId, string title, string iconId) : base(title, iconId) => CodeId = codeId;

      public Guid CodeId { get; }
    }

    private readonly RCE _rce;
    private readonly CodeContextMenu _menu;
    private CodeTab _previewTab;
    private bool _updating;

    public CodeTabs(RCE rce) : base(true, true)
    {
      _rce = rce;
      _menu = new CodeContextMenu(rce);
      DockLocation = Rhino.UI.Internal.TabPanels.ControlBarDockLocation.Top;
    }

    StateScope IStatedControl.StateScope => StateScope.ActiveCodeChange | StateScope.OpenCodesChanged |
      StateScope.CodeStorageChange | StateScope.CodeTextChange | StateScope.PreviewChanged | StateScope.CurrentStateChange;

    void IStatedControl.UpdateState(RCE rce) => Rebuild(rce);

    OptionsScope IOptionsControl.OptionsScope => OptionsScope.LayoutOptions;

    void IOptionsControl.UpdateOptions(RCE rce) => Rebuild(rce);

    /// <summary>
    /// Shows a tab for a previewed code, or removes it.
    /// </summary>
    public void Preview(ICode? code)
    {
      _previewTab = code is null ? null : new CodeTab(code.Id, code.Title, "editor.previewCode");
      Rebuild(_rce);
    }

    public void Refresh() => Invalidate();

    private void Rebuild(RCE rce)
    {
      var state = rce.ActiveState;
      if (state is null)
        return;

      _updating = true;
      try
      {
        Clear();
        foreach (var stateCode in state.Codes)
        {
          var code = stateCode.Code;
          var title = code.StoredStatus < StorageStatus.Saved && code.HasStorage ? code.Title + " *" : code.Title;
          var tab = new CodeTab(code.Id, title, "editor.code");
          Add(tab);
          if (state.ActiveCode?.Code.Id == code.Id)
            SelectedItem = tab;
        }

        if (_previewTab is not null)
          Add(_previewTab);

        // Compact tabs hide the strip while a single code is open.
        Visible = !(rce.ActiveOptions.CompactTabs && Items.Count() <= 1);
      }
      finally
      {
        _updating = false;
      }
      Invalidate();
    }

    protected override void OnSelectedItemChanged()
    {
      base.OnSelectedItemChanged();
      if (_updating || SelectedItem is not CodeTab tab || ReferenceEquals(tab, _previewTab))
        return;
      if (_rce.ActiveState.ActiveCode?.Code.Id != tab.CodeId)
        _rce.ActiveCommands.Find<CodeActivateCommand>().Execute(new CodeIdArgs(tab.CodeId));
    }

    protected override void OnItemClosing(Rhino.UI.Internal.TabPanels.Controls.BaseTabControlItem item)
    {
      base.OnItemClosing(item);
      if (ReferenceEquals(item, _previewTab))
        _rce.ActiveCommands.Find<ClosePreviewCommand>().Execute();
      else if (item is CodeTab tab)
        _rce.ActiveCommands.Find<CodeCloseCommand>().Execute(new CodeIdArgs(tab.CodeId));
    }

    protected override void OnItemMoved(Rhino.UI.Internal.TabPanels.Controls.BaseTabControlItem item, int oldIndex, int newIndex)
    {
      base.OnItemMoved(item, oldIndex, newIndex);
      // The preview is the last tab: a code dropped on it goes last.
      if (item is CodeTab tab)
        _rce.ActiveCommands.Find<CodeReorderCommand>().Execute(
          new CodeReorderCommand.CodeReorderArgs(tab.CodeId, oldIndex, Math.Min(newIndex, _rce.ActiveState.Codes.Count() - 1)));
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      // A right click first selects the tab under the cursor, so the menu acts on its code rather
      // than on the earlier active one.
      if (e.Buttons.HasFlag(MouseButtons.Alternate) && ItemAt(e.Location) is CodeTab tab && !ReferenceEquals(tab, _previewTab))
      {
        SelectedItem = tab;
        _menu.Show(this);
      }
    }
  }
}
