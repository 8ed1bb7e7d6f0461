/*
 * Holds the editor's commands for console trays, the terminal, the info and warning filters, watch
 * and variable panels, and debugger stepping. Each command runs its action in ExecuteWith against
 * the RCE instance it is given. UpdateState and UpdateOptions recompute its Enabled and
 * Highlighted flags, and each command declares which StateScope and OptionsScope it belongs to.
 * Tray toggles share ConsoleTrayToggleCommand, which decides whether the console is shown and
 * records the chosen tray in ActiveState.ActiveConsole. Continue and the step commands call the
 * "With" variants with the active code's LockedContexts when any are locked, and the plain call
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.UI;
using RhinoCodeEditor;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Base for commands that each own one ConsoleTray. Running one either switches the console to its
/// tray or shows or hides the console when its tray is already the active one. It can run plainly
/// or with EditorLayoutToggleArgs that fix the show/hide outcome.
/// </summary>
internal abstract class ConsoleTrayToggleCommand : BaseCommand, ICommandWithArgs<EditorLayoutToggleArgs>, ICommand
{
  /// <summary>
  /// Fixed at construction by the derived class; every comparison against the active tray uses it.
  /// </summary>
  public ConsoleTray Tray { get; }

  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.Any;

  public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor;

  public ConsoleTrayToggleCommand(ConsoleTray tray)
  {
    Tray = tray;
  }

  public override Task ExecuteWith(RCE rce)
  {
    // The default outcome is the inverse of the current console visibility; an explicit argument
    // below overrides it.
    var show = !rce.ActiveOptions.ShowConsole;
    // The cast is required because Arguments is implemented explicitly, so it cannot be reached
    // through this alone.
    var arg = ((ICommandWithArgs<EditorLayoutToggleArgs>)this).Arguments;
    if (arg.HasValue)
      show = arg.Value.Show;
    // Selecting a tray that is not the active one only ever opens the console, never hides it, and
    // ignores show. For example, with the console shown on Terminal and args Show=false, toggling
    // Diagnostics keeps the console visible and switches to Diagnostics. Only when this tray is
    // already active does show decide visibility.
    if (rce.Console.ActiveTray != Tray)
    {
      if (!rce.ActiveOptions.ShowConsole)
        rce.ActiveOptions.ShowConsole = true;
    }
    else
    {
      rce.ActiveOptions.ShowConsole = show;
    }

    // Runs even when the console is being hidden, so this tray stays the recorded active console.
    rce.ActiveState.ActiveConsole = Tray;

    return Task.CompletedTask;
  }

  public override void UpdateOptions(RCE rce)
  {
    // Lit only when this tray is the active one and the console is visible; a hidden console
    // unlights every tray.
    Highlighted = Tray == rce.Console.ActiveTray && rce.ActiveOptions.ShowConsole;
  }

  public override void UpdateState(RCE rce)
  {
    var state = rce.ActiveState;
    var change = state.CurrentChange;
    var currentState = state.CurrentState;
    // Tray toggles are unavailable until the editor finishes initializing.
    if (currentState is EditorState.Uninitialized or EditorState.Initializing)
    {
      Enabled = false;
    }
    else
    {
      // Requires code in the editor and no preview being shown.
      Enabled = !state.HasPreview && state.HasCode;
    }

    // When this change switched the active console, the tray recorded in state is compared;
    // otherwise the console's own ActiveTray is used.
    if (change.ActiveConsoleChanged)
    {
      Highlighted = Tray == state.ActiveConsole && rce.ActiveOptions.ShowConsole;
    }
    else
    {
      Highlighted = Tray == rce.Console.ActiveTray && rce.ActiveOptions.ShowConsole;
    }
  }

  /// <summary>
  /// Holds a value only while Execute(args) is running; a plain Execute leaves it empty, so
  /// ExecuteWith falls back to toggling.
  /// </summary>
  EditorLayoutToggleArgs? ICommandWithArgs<EditorLayoutToggleArgs>.Arguments { get; set; }

  /// <summary>
  /// The only place here where arguments are supplied. The ArgsProvider scope is disposed right
  /// after base.Execute returns, so the arguments cover just this one run.
  /// </summary>
  public void Execute(EditorLayoutToggleArgs args)
  {
    using(new ArgsProvider<EditorLayoutToggleArgs>(this, args))
    { base.Execute(); }
  }
}

[CommandId("editor.clearTerminal")]
internal sealed class TerminalClearCommand : WithCodeCommand
{
  /// <summary>
  /// Refreshes on editor state changes and when the active code changes.
  /// </summary>
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange;
    
  public TerminalClearCommand()
  {
    Title = Localization.LocalizeString("Clear Terminal", 136);
    Description = Localization.LocalizeString("Clears terminal contents", 137);
  }
    
  public override Task ExecuteWith(RCE rce)
  {
    // Resets the console's terminal instead of clearing a single buffer, so its contents are
    // emptied as a whole.
    rce.Console.ResetTerminal();
    return Task.CompletedTask;
  }
}

[CommandId("editor.copyTerminal")]
internal sealed class TerminalCopyContentsCommand : WithCodeCommand
{
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.ActiveCodeChange;
    
  public TerminalCopyContentsCommand()
  {
    Title = Localization.LocalizeString("Copy to Clipboard", 138);
    Description = Localization.LocalizeString("Copy terminal contents to clipboard", 139);
  }
    
  public override Task ExecuteWith(RCE rce)
  {
    rce.Console.Terminal.CopyContents();
    return Task.CompletedTask;
  }
}

[CommandId("editor.resetTerminalZoom")]
internal sealed class TerminalResetZoomCommand : WithCodeCommand
{
  /// <summary>
  /// Refreshes only on active-code changes, unlike the clear and copy commands, which also track
  /// state changes.
  /// </summary>
  public override StateScope StateScope { get; protected set; } = StateScope.ActiveCodeChange;
    
  public TerminalResetZoomCommand()
  {
    Title = Localization.LocalizeString("Reset Terminal Zoom", 598);
    Description = Localization.LocalizeString("Resets terminal text zoom back to default", 599);
  }
    
  public override Task ExecuteWith(RCE rce)
  {
    rce.Console.Terminal.ResetZoom();
    return Task.CompletedTask;
  }
}

[CommandId("editor.captureStdoutLineByLine")]
internal sealed class TerminalToggleCaptureLineByLineCommand : WithCodeCommand
{
  /// <summary>
  /// Tied to editor options, because the flag it flips lives in ActiveOptions.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditorOptions;

  public override StateScope StateScope { get; protected set; } =
      StateScope.AnyEditor | StateScope.CodeDebuggerBreakpointsChange;
    
  public TerminalToggleCaptureLineByLineCommand()
  {
    Title = Localization.LocalizeString("Capture Outputs Line By Line", 688);
    Description = Localization.LocalizeString("Enable or disable capturing output on every print statement. This is slower but good for reporting progress in script.", 699);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Flips the option, then calls UpdateOptions right away so the highlight follows without
    // waiting for an options notification.
    rce.ActiveOptions.CaptureOutputLineByLine = !rce.ActiveOptions.CaptureOutputLineByLine;
    UpdateOptions(rce);
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    // The base decides Enabled first; the check below only overrides it when the code has debug
    // controls.
    base.UpdateState(rce);
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is { HasDebugControls: true })
    {
      // Line-by-line capture cannot be switched while the active code has any breakpoint that
      // would break. For example, one enabled breakpoint disables the command, and none leaves it
      // enabled.
      Enabled = !code.DebugControls.Breakpoints.WhereBreaks(code).Any();
    }
  }

  public override void UpdateOptions(RCE rce)
  {
    Highlighted = rce.ActiveOptions.CaptureOutputLineByLine;
  }
}

[CommandId("editor.toggleConsole")]
internal sealed class ToggleConsoleCommand : BaseCommand
{
  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.LayoutOptions;

  public override StateScope StateScope { get; protected set; } = StateScope.AnyEditor;
    
  public ToggleConsoleCommand()
  {
    Title = Localization.LocalizeString("Toggle Console", 134);
    Description = Localization.LocalizeString("Toggle console tray", 126);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Flips visibility without touching which tray is active, unlike the tray commands.
    rce.ActiveOptions.ShowConsole = !rce.ActiveOptions.ShowConsole;
    return Task.CompletedTask;
  }
    
  public override void UpdateOptions(RCE rce)
  {
    Highlighted = rce.ActiveOptions.ShowConsole;
  }
    
  public override void UpdateState(RCE rce)
  {
    var currentState = rce.ActiveState.CurrentState;
    if (currentState is EditorState.Uninitialized or EditorState.Initializing)
    {
      Enabled = false;
    }
    else
    {
      // After initialization, enabled whenever code is open; preview state is not checked here.
      Enabled = rce.ActiveState.HasCode;
    }
  }
}

[CommandId("editor.toggleBreakpointsTray")]
internal sealed class ToggleDebuggerBreakpointsTrayCommand : ConsoleTrayToggleCommand
{
  /// <summary>
  /// Binds this command to the Breakpoints tray through the shared base.
  /// </summary>
  public ToggleDebuggerBreakpointsTrayCommand() : base(ConsoleTray.Breakpoints)
  {
    Title = Localization.LocalizeString("Toggle Breakpoints Tray", 127);
    Description = Localization.LocalizeString("Toggle breakpoints tray", 128);
  }
    
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // &= keeps any disabling from the base. The breakpoints tray is further limited to code whose
    // language reports it can trace; null active code fails the pattern, which disables it.
    Enabled &= rce.ActiveState.ActiveCode?.Code is { Language.Capabilities.CanTrace: true };
  }
}

[CommandId("editor.toggleCallStackTray")]
internal sealed class ToggleDebuggerCallStackTrayCommand : ConsoleDebugTrayToggleCommand
{
  /// <summary>
  /// Passes the CallStack tray to its base constructor.
  /// </summary>
  public ToggleDebuggerCallStackTrayCommand() : base(ConsoleTray.CallStack)
  {
    Title = Localization.LocalizeString("Toggle Call Stack Tray", 129);
    Description = Localization.LocalizeString("Toggle call stack tray", 130);
  }
}

[CommandId("editor.toggleVariablesTray")]
internal sealed class ToggleDebuggerVariablesTrayCommand : ConsoleDebugTrayToggleCommand
{
  /// <summary>
  /// Passes the Variables tray to its base constructor.
  /// </summary>
  public ToggleDebuggerVariablesTrayCommand() : base(ConsoleTray.Variables)
  {
    Title = Localization.LocalizeString("Toggle Variables Tray", 131);
    Description = Localization.LocalizeString("Toggle variables tray", 132);
  }
}

[CommandId("editor.toggleVariableWatchTray")]
internal sealed class ToggleDebuggerVariableWatchTrayCommand : ConsoleDebugTrayToggleCommand
{
  /// <summary>
  /// Passes the Watch tray to its base constructor.
  /// </summary>
  public ToggleDebuggerVariableWatchTrayCommand() : base(ConsoleTray.Watch)
  {
    Title = Localization.LocalizeString("Toggle Watch Tray", 133);
    Description = Localization.LocalizeString("Toggle watch tray", 135);
  }
}

[CommandId("editor.toggleDiagnosticsTray", Keys.D1)]
internal sealed class ToggleDiagnosticsTrayCommand : ConsoleTrayToggleCommand
{
  /// <summary>
  /// Binds this command to the Diagnostics tray; its displayed title calls it the problems tray.
  /// </summary>
  public ToggleDiagnosticsTrayCommand() : base(ConsoleTray.Diagnostics)
  {
    Title = Localization.LocalizeString("Toggle Problems Tray", 140);
    Description = Localization.LocalizeString("Toggle problems tray", 141);
  }
}

[CommandId("editor.toggleHelpCardTray")]
internal sealed class ToggleHelpCardTrayCommand : ConsoleTrayToggleCommand
{
  public ToggleHelpCardTrayCommand() : base(ConsoleTray.HelpCard)
  {
    Title = Localization.LocalizeString("Toggle Help Tray", 529);
    Description = Localization.LocalizeString("Toggle help tray that shows info on selected help item", 600);
  }
    
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // Enabled only when a help card is selected in the browser and the console's help card view
    // accepts that card.
    Enabled &= rce.Browser.Help.GetSelectedCard() is { } card && rce.Console.HelpCard.CanShowCard(card);
  }
}

[CommandId("editor.toggleInfos")]
internal sealed class ToggleInfosCommand : WithCodeCommand
{
  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;

  public ToggleInfosCommand()
  {
    Title = Localization.LocalizeString("Toggle Info Messages", 150);
    Description = Localization.LocalizeString("Toggle info messages", 151);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Builds a new EditorOptions from the shared one and replaces it whole rather than editing the
    // shared instance.
    var newOptions = new Rhino.Runtime.Code.Editing.EditorOptions(RCE.SharedOptions.EditorOptions);
    var flags = newOptions.DiagnoseOptions;
    // A DiagnoseOptions with only Infos set, to the inverse of the active editor's current Infos
    // value, which is then combined with the existing flags through the type's ^ operator.
    var toggledFlags = new Rhino.Runtime.Code.Languages.DiagnoseOptions
                       {
                         Infos = !rce.ActiveOptions.GetEditorOptions().DiagnoseOptions.Infos
                       };
    newOptions.DiagnoseOptions = flags ^ toggledFlags;
    RCE.SharedOptions.EditorOptions = newOptions;
    // The notification comes after the assignment so listeners read the new shared options.
    RCE.OnSharedOptionsChanged();
    // Sets the highlight directly after the change instead of waiting for an options refresh.
    SetHighlight(rce);
    return Task.CompletedTask;
  }

  public override void UpdateOptions(RCE rce)
  {
    base.UpdateOptions(rce);
    SetHighlight(rce);
  }

  private void SetHighlight(RCE rce)
  {
    // An unset Infos value reads as false, so the button is unlit until infos are explicitly
    // enabled.
    Highlighted = rce.ActiveOptions.GetEditorOptions().DiagnoseOptions.Infos.GetValueOrDefault();
  }
}

[CommandId("editor.toggleTerminalTray", Keys.Insert)]
internal sealed class ToggleTerminalTrayCommand : ConsoleTrayToggleCommand
{
  public ToggleTerminalTrayCommand() : base(ConsoleTray.Terminal)
  {
    Title = Localization.LocalizeString("Toggle Terminal Tray", 142);
    Description = Localization.LocalizeString("Toggle terminal tray", 143);
  }
    
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // Comparing with true treats missing active code the same as code that cannot run, and
    // disables the terminal toggle in both cases.
    Enabled &= rce.ActiveState.ActiveCode?.Code.CanRun == true;
  }
}

[CommandId("editor.toggleWarnings")]
internal sealed class ToggleWarningsCommand : WithCodeCommand
{
  public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditingOptions;

  public ToggleWarningsCommand()
  {
    Title = Localization.LocalizeString("Toggle Warnings Messages", 154);
    Description = Localization.LocalizeString("Toggle warnings messages", 155);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Mirrors the infos toggle but acts on the Warnings flag: it copies the shared options, builds
    // the flipped flag, combines and replaces them, then notifies.
    var newOptions = new Rhino.Runtime.Code.Editing.EditorOptions(RCE.SharedOptions.EditorOptions);
    var flags = newOptions.DiagnoseOptions;
    var toggledFlags = new Rhino.Runtime.Code.Languages.DiagnoseOptions
                       {
                         Warnings = !rce.ActiveOptions.GetEditorOptions().DiagnoseOptions.Warnings
                       };
    newOptions.DiagnoseOptions = flags ^ toggledFlags;
    RCE.SharedOptions.EditorOptions = newOptions;
    RCE.OnSharedOptionsChanged();
    SetHighlight(rce);
    return Task.CompletedTask;
  }

  public override void UpdateOptions(RCE rce)
  {
    base.UpdateOptions(rce);
    SetHighlight(rce);
  }

  private void SetHighlight(RCE rce)
  {
    // An unset Warnings value reads as false and leaves the button unlit.
    Highlighted = rce.ActiveOptions.GetEditorOptions().DiagnoseOptions.Warnings.GetValueOrDefault();
  }
}

[DeactivatedCommand]
[CommandId("editor.newFuncBreakpoint")]
internal sealed class AddFunctionBreakpointCommand : WithDebugCodeCommand
{
  public override Task ExecuteWith(RCE rce)
  {
    return Task.CompletedTask;
  }
}

[CommandId("editor.addWatchExpression")]
internal sealed class AddWatchExpressionCommand : BaseCommand
{
  /// <summary>
  /// Left at its default value; the empty UpdateOptions below means option changes never affect
  /// this command.
  /// </summary>
  public override OptionsScope OptionsScope { get; protected set; }

  public override void UpdateOptions(RCE rce)
  {
  }

  /// <summary>
  /// Refreshes only on editor state changes.
  /// </summary>
  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

  public AddWatchExpressionCommand()
  {
    Title       = Localization.LocalizeString("Add New Watch Expression", 729);
    Description = Localization.LocalizeString("Add new expression to Watch panel", 730);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Adds the expression to the Watch tray's debug view, whether or not that tray is showing.
    rce.Console.VariableWatch.DebugView.AddWatchExpression();
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {

    // After initialization this is always enabled, with or without code or an active debug
    // session.
    var currentState = rce.ActiveState.CurrentState;
    if (currentState is EditorState.Uninitialized or EditorState.Initializing)
    {
      Enabled = false;
    }
    else
    {
      Enabled = true;
    }
  }
}

[CommandId("editor.clearBreakpoints")]
internal sealed class ClearBreakpointsCommand : WithCodeCommand
{
  /// <summary>
  /// Also refreshes when breakpoints change, so the enabled state follows additions and removals.
  /// </summary>
  public override StateScope StateScope { get; protected set; } =
      StateScope.AnyEditor | StateScope.CodeDebuggerBreakpointsChange;
    
  public ClearBreakpointsCommand()
  {
    Title = Localization.LocalizeString("Remove All Breakpoints", 7);
    Description = Localization.LocalizeString("Remove all breakpoints", 8);
  }
    
  public override Task ExecuteWith(RCE rce)
  {
    // Null-conditional access covers missing state or missing code; in that case nothing happens.
    var code = rce.ActiveState?.ActiveCode?.Code;
    if (code is { HasDebugControls: true })
    {
      code.DebugControls.Breakpoints.RemoveBreakpoints(code);
    }
    return Task.CompletedTask;
  }
    
  public override void UpdateState(RCE rce)
  {
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is { })
    {
      // Enabled only when the code has debug controls and at least one breakpoint that breaks.
      // Null code disables it in the else branch.
      Enabled = code.HasDebugControls && code.DebugControls.Breakpoints.WhereBreaks(code).Any();
    }
    else
    {
      Enabled = false;
    }
  }
}

[CommandId("editor.clearWatchExpressions")]
internal sealed class ClearWatchExpressionsCommand : BaseCommand
{
  public override OptionsScope OptionsScope { get; protected set; }

  public override void UpdateOptions(RCE rce)
  {
  }

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

  public ClearWatchExpressionsCommand()
  {
    Title       = Localization.LocalizeString("Remove All Watch Expressions", 731);
    Description = Localization.LocalizeString("Remove watch expressions from Watch panel", 732);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Removes every expression from the Watch tray's debug view.
    rce.Console.VariableWatch.DebugView.RemoveExpressions();
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    var currentState = rce.ActiveState.CurrentState;
    if (currentState is EditorState.Uninitialized or EditorState.Initializing)
    {
      Enabled = false;
    }
    else
    {
      Enabled = true;
    }
  }
}

[CommandId("editor.collapseVariablesTray")]
internal sealed class CollapseVariablesTrayCommand : BaseCommand
{
  public override OptionsScope OptionsScope { get; protected set; }

  public override void UpdateOptions(RCE rce)
  {
  }

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

  public CollapseVariablesTrayCommand()
  {
    Title       = Localization.LocalizeString("Collapse Variables", 716);
    Description = Localization.LocalizeString("Collapse expanded variables", 717);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // false means collapse: every expanded node in the Variables view is folded.
    rce.Console.Variables.DebugView.ToggleExpanded(false);
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    var currentState = rce.ActiveState.CurrentState;
    if (currentState is EditorState.Uninitialized or EditorState.Initializing)
    {
      Enabled = false;
      return;
    }

    // While debugging, this stays enabled even with an empty view, since variables can appear at
    // the next stop. Otherwise it needs at least one item; for example, a Count of 0 after a run
    // disables it.
    if (currentState == EditorState.DebuggingCode)
    {
      Enabled = true;
      return;
    }
    Enabled = rce.Console.Variables.DebugView.Count > 0;
  }
}

[CommandId("editor.collapseWatchTray")]
internal sealed class CollapseWatchTrayCommand : BaseCommand
{
  public override OptionsScope OptionsScope { get; protected set; }

  public override void UpdateOptions(RCE rce)
  {
  }

  public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange;

  public CollapseWatchTrayCommand()
  {
    Title = Localization.LocalizeString("Collapse Variables (Watch)", 718);
    Description = Localization.LocalizeString("Collapse expanded watch variables or results", 719);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Same collapse as the Variables command, applied to the Watch tray's view.
    rce.Console.VariableWatch.DebugView.ToggleExpanded(false);
    return Task.CompletedTask;
  }

  public override void UpdateState(RCE rce)
  {
    var currentState = rce.ActiveState.CurrentState;
    if (currentState is EditorState.Uninitialized or EditorState.Initializing)
    {
      Enabled = false;
      return;
    } 

    if (currentState == EditorState.DebuggingCode)
    {
      Enabled = true;
      return;
    }
    // Outside debugging, enabled only when the watch view holds items.
    Enabled = rce.Console.VariableWatch.DebugView.Count > 0;
  }
}

[CommandId("editor.continue", Keys.F5, false)]
internal sealed class DebugContinueCommand : WithDebugCodeCommand
{
  public DebugContinueCommand()
  {
    Title = Localization.LocalizeString("Continue", 9);
    Description = Localization.LocalizeString("Continue debugging", 10);
  }

  public override Task ExecuteWith(RCE rce)
  {
    // Missing active code makes this a no-op that returns a completed task.
    var state = rce.ActiveState.ActiveCode;
    if (state != null)
    {
      var code = state.Code;
      if (code.HasDebugControls)
      {
        // When contexts are locked, resuming is restricted to them through ContinueWith; with none
        // locked, the plain Continue is used.
        if (state.LockedContexts.Count > 0)
        {
          code.DebugControls.ContinueWith(state.LockedContexts);
        }
        else
        {
          code.DebugControls.Continue();
        }
      }
    }
    return Task.CompletedTask;
  }
}

[CommandId("editor.disconnect")]
internal sealed class DebugDisconnectCommand : WithDebugCodeCommand
{
  public DebugDisconnectCommand()
  {
    Title = Localization.LocalizeString("Run To End", 684);
    Description = Localization.LocalizeString("Disconnect debugger and run until script ends", 685);
  }
  public override Task ExecuteWith(RCE rce)
  {
    var code = rce.ActiveState?.ActiveCode?.Code;
    if (code is { HasDebugControls: true })
    {
      // Detaches the debugger; per the command's title, the script then runs to its end.
      code.DebugControls.Disconnect();
    }
    return Task.CompletedTask;
  }
}

[CommandId("editor.stepInto", Keys.F11, false)]
internal sealed class DebugStepIntoCommand : WithDebugCodeCommand
{
  public DebugStepIntoCommand()
  {
    Title = Localization.LocalizeString("Step Into", 11);
    Description = Localization.LocalizeString("Step into function/method call", 12);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var state = rce.ActiveState.ActiveCode;
    if (state != null)
    {
      var code = state.Code;
      if (code.HasDebugControls)
      {
        // Same locked-context split as Continue: StepInWith for locked contexts, StepIn otherwise.
        if (state.LockedContexts.Count > 0)
        {
          code.DebugControls.StepInWith(state.LockedContexts);
        }
        else
        {
          code.DebugControls.StepIn();
        }
      }
    }
    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    // Reads the debugger frame from the current change rather than from the active code.
    var frame = rce.ActiveState.CurrentChange.Code.DebuggerFrame;
    if (frame != null)
    {
      // Stepping is disabled at a frame whose event is Returned. For example, the base enables the
      // command, the frame reports Returned, and Enabled ends as false. A null frame keeps the
      // base result.
      Enabled &= frame.Event != Rhino.Runtime.Code.Execution.ExecEvent.Returned;
    }
  }
}

[CommandId("editor.stepOut", Keys.F11 | Keys.Shift, false)]
internal sealed class DebugStepOutCommand : WithDebugCodeCommand
{
  public DebugStepOutCommand()
  {
    Title = Localization.LocalizeString("Step Out", 13);
    Description = Localization.LocalizeString("Step out of current scope", 14);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var state = rce.ActiveState.ActiveCode;
    if (state != null)
    {
      var code = state.Code;
      if (code.HasDebugControls)
      {
        // Same locked-context split: StepOutWith when contexts are locked, StepOut otherwise.
        if (state.LockedContexts.Count > 0)
        {
          code.DebugControls.StepOutWith(state.LockedContexts);
        }
        else
        {
          code.DebugControls.StepOut();
        }
      }
    }
    return Task.CompletedTask;
  }
  
  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    var frame = rce.ActiveState.CurrentChange.Code.DebuggerFrame;
    if (frame != null)
    {
      // The same Returned-frame rule as Step Into; the base result is only narrowed, never
      // widened.
      Enabled &= frame.Event != Rhino.Runtime.Code.Execution.ExecEvent.Returned;
    }
  }
}

[CommandId("editor.stepOver", Keys.F10, false)]
internal sealed class DebugStepOverCommand : WithDebugCodeCommand
{
  public DebugStepOverCommand()
  {
    Title = Localization.LocalizeString("Step Over", 15);
    Description = Localization.LocalizeString("Step over next instruction", 16);
  }

  public override Task ExecuteWith(RCE rce)
  {
    var state = rce.ActiveState.ActiveCode;
    if (state != null)
    {
      var code = state.Code;
      if (code.HasDebugControls)
      {
        // Same locked-context split: StepOverWith when contexts are locked, StepOver otherwise.
        if (state.LockedContexts.Count > 0)
        {
          code.DebugControls.StepOverWith(state.LockedContexts);
        }
        else
        {
          code.DebugControls.StepOver();
        }
      }
    }
    return Task.CompletedTask;
  }

  /// <inheritdoc />
  public override void UpdateState(RCE rce)
  {
    base.UpdateState(rce);
    var frame = rce.ActiveState.CurrentChange.Code.DebuggerFrame;
    if (frame != null)
    {
      // Step Over follows the same rule, so all three step commands turn off together at a
      // Returned frame.
      Enabled &= frame.Event != Rhino.Runtime.Code.Execution.ExecEvent.Returned;
    }
  }
}

[CommandId("editor.stop", Keys.Shift | Keys.F5, false)]
internal sealed class DebugStopCommand : WithDebugCodeCommand
{
  public DebugStopCommand()
  {
    Title = Localization.LocalizeString("Stop Debug", 17);
    Description = Localization.LocalizeString("Stop debugging", 18);
  }
  public override Task ExecuteWith(RCE rce)
  {
    var code = rce.ActiveState?.ActiveCode?.Code;
    if (code is { HasDebugControls: true })
    {
      // Stop is sent only when debug controls exist; otherwise the command does nothing.
      code.DebugControls.Stop();
    }
    return Task.CompletedTask;
  }
}

[CommandId("editor.resetDebuggerResults")]
internal sealed class ResetDebuggerResultsCommand : WithDebugResultsCommand
{
  public ResetDebuggerResultsCommand()
  {
    Title = Localization.LocalizeString("Reset Debugger", 19);
    Description = Localization.LocalizeString("Reset debugger panels", 20);
  }
  public override Task ExecuteWith(RCE rce)
  {
    var code = rce.ActiveState.ActiveCode?.Code;
    if (code is { HasDebugControls: true })
    {
      // Resets the active code's debug controls; code without debug controls is left untouched.
      code.DebugControls.Reset();
    }
    return Task.CompletedTask;
  }
}
