/*
 * Cycles the debugger's pause-on-exception policy from Default to PauseOnAny to NoPause and back
 * to Default, and gives the command its own toolbar button. The active editor state holds the real
 * policy. UpdateState copies it into CurrentPolicy, whose change notification reaches the bound
 * PolicyCycleButton so the button can redraw its icon and tooltip. The command's Title and
 * Description name the next step in the cycle, while the button tooltip states the current policy
 * and what a click will do.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Themes;

using Rhino.UI;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Editor.Commands;

#region snippet_regions

//[arkwright start "scriptEditor.Commands.TogglePauseOnExceptionPolicy"]
[CommandId("editor.togglePauseOnExceptionPolicy")]
//[arkwright end]

#endregion

internal sealed class TogglePauseOnExceptionPolicyCommand : WithEditorReadyCommand
{
  /// <summary>
  /// Toolbar button that shows one of three icon pairs, normal and hover, chosen by the current
  /// policy.
  /// </summary>
  private sealed class PolicyCycleButton : CommandButton
  {
    private Icon? _pauseOnAny;
    private Icon? _pauseOnAnyHover;
    private Icon? _pauseOnUnh;
    private Icon? _pauseOnUnhHover;
    private Icon? _pauseOnNone;
    private Icon? _pauseOnNoneHover;

    /// <summary>
    /// Every assignment, even of the same value, refreshes the tooltip and the image.
    /// </summary>
    public DebugPauseOnExceptionPolicy CurrentPolicy
    {
      get => _current;
      set
      {
        _current = value;
        UpdateTooltip();
        UpdateImage();
      }
    }

    private DebugPauseOnExceptionPolicy _current = _default;

    public PolicyCycleButton(TogglePauseOnExceptionPolicyCommand command)
      : base(command, true)
    {
      // Binds this property to the command's CurrentPolicy, whose setter raises PropertyChanged.
      this.Bind(
        b => b.CurrentPolicy,
        command,
        c => c.CurrentPolicy);

      // Sets the tooltip for the initial Default policy before any policy update arrives.
      UpdateTooltip();
    }

    /// <summary>
    /// Loads a default and a hover icon for each policy from the active theme at compact size. A
    /// failed lookup keeps the field's earlier icon, which is null until a lookup succeeds.
    /// </summary>
    public override void UpdateTheme()
    {
      var theme = ThemeRegistry.ActiveTheme;
      if (theme.TryGetIcon(
        "editor.togglePauseOnExceptionPolicy.pauseOnAny",
        out var icon,
        iconStyle: IconStyle.Default,
        iconSize: IconSize.Compact))
      {
        _pauseOnAny = icon;
      }
      if (theme.TryGetIcon(
        "editor.togglePauseOnExceptionPolicy.pauseOnAny",
        out icon,
        iconStyle: IconStyle.Hover,
        iconSize: IconSize.Compact))
      {
        _pauseOnAnyHover = icon;
      }

      if (theme.TryGetIcon(
        "editor.togglePauseOnExceptionPolicy.pauseOnUnhandled",
        out icon,
        iconStyle: IconStyle.Default,
        iconSize: IconSize.Compact))
      {
        _pauseOnUnh = icon;
      }
      if (theme.TryGetIcon(
        "editor.togglePauseOnExceptionPolicy.pauseOnUnhandled",
        out icon,
        iconStyle: IconStyle.Hover,
        iconSize: IconSize.Compact))
      {
        _pauseOnUnhHover = icon;
      }

      if (theme.TryGetIcon(
        "editor.togglePauseOnExceptionPolicy.pauseOnNone",
        out icon,
        iconStyle: IconStyle.Default,
        iconSize: IconSize.Compact))
      {
        _pauseOnNone = icon;
      }
      if (theme.TryGetIcon(
        "editor.togglePauseOnExceptionPolicy.pauseOnNone",
        out icon,
        iconStyle: IconStyle.Hover,
        iconSize: IconSize.Compact))
      {
        _pauseOnNoneHover = icon;
      }
      
      base.UpdateTheme();
    }

    /// <summary>
    /// Does not call the base, so the only binding here keeps the button's Enabled in step with the
    /// command's Enabled.
    /// </summary>
    protected override void CreateBindings(RhinoCodeEditor.Commands.BaseCommand command)
    {
      this.Bind(
        b => b.Enabled,
        command,
        c => c.Enabled);
    }

    /// <summary>
    /// When enabled, picks the hover or normal icon for the policy. When disabled, every policy
    /// shows the icon set's Disabled icon. A policy outside these three leaves Image as it was.
    /// </summary>
    protected override void UpdateImage()
    {
      switch (_current)
      {
        case DebugPauseOnExceptionPolicy.PauseOnAny:
          Image = Enabled
            ? (m_isHover ? _pauseOnAnyHover : _pauseOnAny)
            : m_iconSet.GetIcon(IconStyle.Disabled);
          break;

        case DebugPauseOnExceptionPolicy.Default:
          // default is pause on unh
          Image = Enabled
            ? (m_isHover ? _pauseOnUnhHover : _pauseOnUnh)
            : m_iconSet.GetIcon(IconStyle.Disabled);
          break;

        case DebugPauseOnExceptionPolicy.NoPause:
          Image = Enabled
            ? (m_isHover ? _pauseOnNoneHover : _pauseOnNone)
            : m_iconSet.GetIcon(IconStyle.Disabled);
          break;
      }
    }

    /// <summary>
    /// Each tooltip pairs the current policy with the effect of a click, matching the cycle in
    /// ExecuteWith. For example, under PauseOnAny a click moves to NoPause, hence "skip
    /// exceptions".
    /// </summary>
    private void UpdateTooltip()
    {
      switch (_current)
      {
        case DebugPauseOnExceptionPolicy.PauseOnAny:
          ToolTip = Localization.LocalizeString("Pausing on Any exception, handled or not.", 739) +
            Environment.NewLine +
            Localization.LocalizeString("Click to skip exceptions", 740);
          break;

        case DebugPauseOnExceptionPolicy.Default:
          ToolTip = Localization.LocalizeString("Pausing on Unhandled exceptions (default).", 741) +
            Environment.NewLine +
            Localization.LocalizeString("Click to pause on any exception", 742);
          break;

        case DebugPauseOnExceptionPolicy.NoPause:
          ToolTip = Localization.LocalizeString("Not pausing on any exceptions.", 743) +
            Environment.NewLine +
            Localization.LocalizeString("Click to pause on unhandled exceptions. Handled exceptions are ignored (default)", 744);
          break;
      }
    }
  }

  /// <summary>
  /// Starting value for both the command's field and the button's field, so the two agree before
  /// the first update.
  /// </summary>
  private static readonly DebugPauseOnExceptionPolicy _default
    = DebugPauseOnExceptionPolicy.Default;

  /// <summary>
  /// Raises PropertyChanged on every set, and that notification drives the bound button.
  /// </summary>
  public DebugPauseOnExceptionPolicy CurrentPolicy
  {
    get => _current;
    set
    {
      _current = value;
      this.OnPropertyChanged(nameof(CurrentPolicy));
    }
  }

  private DebugPauseOnExceptionPolicy _current = _default;

  public override StateScope StateScope { get; protected set; } =
    StateScope.AnyEditor | StateScope.CodeDebuggerChange;

  public TogglePauseOnExceptionPolicyCommand()
  {
    Title = Localization.LocalizeString("Toggle Pause-On-Exception Policy", 737);
    Description = Localization.LocalizeString("Toggle handling pause on exceptions in debugger", 738);
  }

  public override CommandButton CreateButton(bool compact = false)
  {
    return new PolicyCycleButton(this);
  }

  /// <summary>
  /// Reads the policy from the editor state rather than CurrentPolicy, so a click advances from the
  /// live value. A value outside the three cases changes nothing.
  /// </summary>
  public override Task ExecuteWith(RCE rce)
  {
    switch (rce.ActiveState.PauseOnExceptionPolicy)
    {
      case DebugPauseOnExceptionPolicy.Default:
        rce.ActiveState.SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy.PauseOnAny);
        break;
      case DebugPauseOnExceptionPolicy.PauseOnAny:
        rce.ActiveState.SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy.NoPause);
        break;
      case DebugPauseOnExceptionPolicy.NoPause:
        rce.ActiveState.SetPauseOnExceptionPolicy(DebugPauseOnExceptionPolicy.Default);
        break;
    }

    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    var state = rce.ActiveState;

    // Enabled only while editing or debugging code, with a script present, no preview and no group
    // run in progress.
    if (state.CurrentState is EditorState.EditingCode or EditorState.DebuggingCode)
    {
      Enabled = !state.HasPreview && !state.IsGroupExecuting &&
                state.HasCode;
    }
    else
    {
      Enabled = false;
    }

    // The early return leaves CurrentPolicy and the title untouched when the policy has not moved.
    // Because of this, the title keeps the constructor text until the state first differs from
    // Default.
    if (CurrentPolicy == rce.ActiveState.PauseOnExceptionPolicy)
    {
      return;
    }
    CurrentPolicy = rce.ActiveState.PauseOnExceptionPolicy;
    UpdateCommand();
  }

  /// <summary>
  /// Titles name the next policy in the cycle: under Default the command offers pausing on any
  /// exception, under PauseOnAny it offers no pausing, and under NoPause it offers the default.
  /// </summary>
  private void UpdateCommand()
  {
    switch (_current)
    {
      case DebugPauseOnExceptionPolicy.PauseOnAny:
        Title = Localization.LocalizeString("Do Not Pause on Exceptions", 745);
        Description = Localization.LocalizeString("Debugger will not pause on any exceptions", 746);
        break;

      case DebugPauseOnExceptionPolicy.Default:
        Title = Localization.LocalizeString("Pause on Any Exception (Handled or not)", 747);
        Description = Localization.LocalizeString("Debugger will pause on any exception, handled or not", 748);
        break;

      case DebugPauseOnExceptionPolicy.NoPause:
        Title = Localization.LocalizeString("Pause on Unhandled Exceptions (Default)", 749);
        Description = Localization.LocalizeString("Debugger will pause unhandled exceptions. Handled exceptions are ignored (default)", 750);
        break;
    }
  }
}
