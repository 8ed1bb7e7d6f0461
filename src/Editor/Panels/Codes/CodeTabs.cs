using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor.Panels.Codes
{
  /// <summary>
  /// One tab per open code, in the editor's order, with the active code selected; an unsaved code
  /// is marked with a star. Selecting a tab activates its code. A preview shows as an extra tab at
  /// the end.
  /// </summary>
  internal sealed class CodeTabs : TabTray, IStatedControl, IOptionsControl
  {
    private sealed class CodeTab : Tab
    {
      public CodeTab(Guid codeId, string title, string iconId) : base(title, iconId) => CodeId = codeId;

      public Guid CodeId { get; }
    }

    private readonly RCE _rce;
    private CodeTab _previewTab;
    private bool _updating;

    public CodeTabs(RCE rce)
    {
      _rce = rce;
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
  }
}
