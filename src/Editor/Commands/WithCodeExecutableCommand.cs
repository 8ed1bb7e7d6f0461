/*
 * Base for editor commands that run, debug or profile the active code, plus the disposable
 * contexts that carry one such run from start to finish. UpdateState enables the command only
 * while editing runnable code with no preview open and no group execution in progress. A context
 * clears the terminal and dismisses notifications when created, stages the code and stores it if
 * dirty. RestoreCodeAsync then restores packages off the UI thread, and RunCodeTask, DebugCodeTask
 * or ProfileCodeTask builds a context with editor output streams and hands it to the code. The
 * Trigger methods bracket restore and execution so the editor state changes around them; the
 * state-code subclasses send those triggers with a specific code state and send run telemetry on
 * dispose.
 */
using Rhino.Runtime.Code.Storage;
using System;
using System.Linq;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Text;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Panels.Consoles;

namespace RhinoCodeEditor.Editor.Commands
{
  abstract class WithCodeExecutableCommand : WithEditorReadyCommand
  {
    protected WithCodeExecutableCommand()
    { }

    /// <summary>
    /// Idle and busy states give false. While editing, the code's own CanRun is combined with the
    /// project entry's CanExecute when the code belongs to the active project, so CanRun true with
    /// CanExecute false leaves the command disabled.
    /// </summary>
    public override void UpdateState(RCE rce)
    {
      var activeState = rce.ActiveState;

      switch (activeState.CurrentState)
      {
        case EditorState.Initializing:
        case EditorState.Idling:
          Enabled = false;
          break;

        case EditorState.EditingCode:
          var canRun = false;
          var codeState = rce.ActiveState.ActiveCode;
          if (codeState != null)
          {
            var code = codeState.Code;
            canRun = code.CanRun;

            // Null when there is no active project or the code is not part of it, and then CanRun
            // alone decides.
            var projectCode = rce.ActiveState.ActiveProject?.Project.Find(code.Id);
            if (projectCode != null)
              canRun &= projectCode.CanExecute;
          }
          // An open preview blocks running even when the code itself can run.
          Enabled = canRun && !activeState.HasPreview;
          break;

        case EditorState.RestoringCode:
        case EditorState.PlayingCode:
        case EditorState.PlayingForeverCode:
        case EditorState.DebuggingCode:
        case EditorState.ProfilingCode:
          Enabled = false;
          break;
      }

      // Applied after the switch, so a group execution disables the command in every state,
      // including states the switch does not list, which otherwise keep their previous Enabled
      // value.
      Enabled &= !rce.ActiveState.IsGroupExecuting;
    }

    /// <summary>
    /// Returns true only for a non-async request; being virtual, subclasses may widen this to
    /// accept async runs.
    /// </summary>
    protected virtual bool IsAsyncEnabled(bool async)
    {
      return !async;
    }

    /// <summary>
    /// Holds the editor, its terminal and the state to enter during execution. Construction clears
    /// the terminal view and dismisses any pending notification before the run begins.
    /// </summary>
    protected abstract class ExecuteContext : IDisposable
    {
      protected readonly TerminalTray m_terminal;
      protected readonly EditorState m_toState;
      protected readonly RCE m_rce;

      protected ExecuteContext(RCE rce, EditorState toState)
      {
        // Checked before rce.Console and rce.ActiveState are touched below.
        if (rce == null)
          throw new ArgumentNullException(nameof(rce));

        m_rce = rce;
        m_terminal = rce.Console.Terminal;
        m_toState = toState;

        m_terminal.ClearView();
        m_rce.ActiveState.DismissNotification();
      }

      /// <summary>
      /// Standard dispose pattern: subclasses release their own state in Dispose(bool), and
      /// finalization is suppressed because disposal already ran.
      /// </summary>
      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      { }
    }

    /// <summary>
    /// Context for a plain execution of a Code, used directly or as the base for the state-code,
    /// debug and profile variants.
    /// </summary>
    protected class ExecuteCodeContext : ExecuteContext
    {
      protected readonly string m_taxonId;
      protected object m_undoHandle;

      /// <summary>
      /// A normal run uses the Execute build kind and moves the editor into PlayingCode.
      /// </summary>
      public static ExecuteCodeContext CreateContext(RCE rce, Code code)
      {
        return new ExecuteCodeContext(rce, code, BuildKind.Execute, EditorState.PlayingCode);
      }

      /// <summary>
      /// True only when the code text's exec specs ask for async; an unspecified setting reads as
      /// false.
      /// </summary>
      public bool IsAsync { get; }

      public Code Code { get; }

      public ContextIdentity ContextIdentity { get; }

      /// <summary>
      /// Identity reported with restore and execute errors; the constructor sets it to
      /// ContextIdentity.Empty.
      /// </summary>
      public ContextIdentity ErrorContextIdentity { get; }

      protected ExecuteCodeContext(RCE rce, Code code, BuildKind buildKind, EditorState toState)
      : base(rce, toState)
      {
        // Kept for the telemetry message sent on dispose by ExecuteStateCodeContext.
        m_taxonId = code.Language.Id.Taxon.Id;
        
        code.Stage();

        // With SaveonExecute on, only code whose stored status is Dirty is written, so clean code
        // is not stored again.
        if (rce.LaunchOptions.SaveonExecute)
        {
          if (StorageStatus.Dirty == code.StoredStatus)
            code.Store();
        }

        IsAsync = code.Text.GetExecSpecs().GetAsyncOrDefault(false);
        Code = code;
        // The identity name joins the editor context name and the build kind, e.g. a context name
        // "Editor" with BuildKind.Debug gives "Editor (Debug)".
        ContextIdentity = new ContextIdentity(string.Format("{0} ({1})", rce.LaunchOptions.EditorContextName, buildKind));
        ErrorContextIdentity = ContextIdentity.Empty;
      }

      /// <summary>
      /// Restores packages only when the code reports NotRestored and otherwise returns true at
      /// once. A failed restore is reported through TriggerEndRestoreError and gives false.
      /// endRestore decides whether the finally block fires TriggerEndRestore.
      /// </summary>
      public async System.Threading.Tasks.Task<bool> RestoreCodeAsync(bool endRestore)
      {
        if (Code.RestoredStatus == Code.RestoreStatus.NotRestored)
        {
          using var timer = new Eto.Forms.UITimer { Interval = 0.5 };
          try
          {
            // setup a timer to show progress in case it does not complete quickly
            var reporter = m_rce.Status.CreateProgressReporter(false);
            // The handler signals the start of restoring and begins the reporter, then stops the
            // timer so this happens only once per restore.
            timer.Elapsed += (s, e) =>
            {
              TriggerBeginRestore();
              reporter.Begin();

              if (timer?.IsDisposed == true)
                return;

              timer.Stop();
            };
            timer.Start();

            // RestorePackages runs on a thread-pool thread, which leaves the UI thread free to
            // fire the timer and show progress while packages restore.
            await System.Threading.Tasks.Task.Run(() =>
            {
              Code.RestorePackages(reporter);
            });
          }
          catch (Exception ex)
          {
            // Any exception from the restore, not only restore-specific ones, is reported and
            // turns the result into false.
            TriggerEndRestoreError(ErrorContextIdentity, ex);
            return false;
          }
          finally
          {
            if (endRestore)
              TriggerEndRestore();
            // Stopping here keeps a late tick from signalling a restore start after the restore
            // has ended; the using declaration disposes the timer afterward.
            timer.Stop();
          }
        }

        return true;
      }

      /// <summary>
      /// Passes false, so the code runs through Code.Run instead of Code.RunAsync.
      /// </summary>
      public void RunCode()
      {
        RunCodeTask(false);
      }

      public System.Threading.Tasks.Task RunCodeAsync()
      {
        return RunCodeTask(true);
      }

      /// <summary>
      /// Brackets the run with begin and end execute triggers. Both streams are created per run and
      /// disposed when the method leaves. Only ExecuteException is caught; it fires the end trigger
      /// through TriggerEndExecuteError, and other exceptions propagate to the caller.
      /// </summary>
      protected async System.Threading.Tasks.Task RunCodeTask(bool forceAsync)
      {
        try
        {
          TriggerBeginExecute();

          // SaveCode and RestorePackages are off in the context below because the constructor
          // already stores dirty code and RestoreCodeAsync handles packages.
          var kind = m_rce.ActiveOptions.GetStreamKind(BuildKind.Execute);
          using var outStream = CodeEditorStream.CreateStandardOutput(kind, m_rce);
          using var errStream = CodeEditorStream.CreateStandardError(kind, m_rce);

          // create context of execution
          var context = new RunContext(ContextIdentity, false, false)
          {
            SaveCode                = false,
            RestorePackages         = false,
            RecordDocumentUndo      = m_rce.ActiveOptions.RecordUndoOnExecute,
            ResetStreamsPolicy      = ResetStreamPolicy.Inherit,
            OutputStream            = outStream,
            ErrorStream             = errStream
          };

          // have the project servers update the compile context with anything they need
          UpdateFromProjectServers(context);

          if (forceAsync) // just in case the execution async setting is external to the code content
            await Code.RunAsync(context);
          else
            Code.Run(context);

          // Reached only when the run did not throw; the error path fires the same trigger through
          // TriggerEndExecuteError.
          TriggerEndExecute();
        }
        catch (ExecuteException ex)
        {
          TriggerEndExecuteError(ErrorContextIdentity, ex);
        }
      }

      protected virtual void TriggerBeginRestore()
      {
        m_rce.ActiveState.TriggerBeginRestore();
      }

      protected virtual void TriggerEndRestore()
      {
        m_rce.ActiveState.TriggerEndRestore();
      }

      protected virtual void TriggerBeginExecute()
      {
        m_rce.ActiveState.TriggerBeginExecute(m_toState);
      }

      protected virtual void TriggerEndExecute()
      {
        m_rce.ActiveState.TriggerEndExecute();
      }

      /// <summary>
      /// Ends the restore state first, then reports the exception against this code and the given
      /// identity.
      /// </summary>
      protected void TriggerEndRestoreError(ContextIdentity contextId, Exception restoreEx)
      {
        TriggerEndRestore();
        m_rce.NotifyRestoreError(Code, contextId, restoreEx);
      }

      /// <summary>
      /// Ends the execution state, then logs the full exception and notifies the editor for this
      /// code.
      /// </summary>
      protected void TriggerEndExecuteError(ContextIdentity contextId, ExecuteException execEx)
      {
        TriggerEndExecute();

        RhinoCode.Logger.Error($"Error executing code | {execEx}");
        m_rce.NotifyExecuteError(Code, contextId, execEx);
      }

      /// <summary>
      /// Code that belongs to the active project is prepared by that project's own server; any
      /// other code goes to the registered project servers, selected by language id.
      /// </summary>
      protected void UpdateFromProjectServers(RunContext context)
      {
        var activeProject = m_rce.ActiveState.ActiveProject;
        var project       = activeProject?.Project;
        if (project != null && project.ContainsCode(Code))
        {
          project.Server.TryPrepareContext(project, Code, context);
        }
        else
        {
          RhinoCode.ProjectServers.TryPrepareContext(Code.Language.Id, context);
        }
      }

      /// <summary>
      /// Drops the undo handle reference before the base class finishes disposal.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if (disposing)
        {
          m_undoHandle = null;
        }

        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Runs the code held by an IStateCode, so begin and end triggers carry that code state and
    /// disposal sends run telemetry.
    /// </summary>
    protected class ExecuteStateCodeContext : ExecuteCodeContext
    {
      protected readonly IStateCode m_stateCode;

      public static ExecuteStateCodeContext CreateContext(RCE rce, IStateCode stateCode)
      {
        return new ExecuteStateCodeContext(rce, stateCode, BuildKind.Execute, EditorState.PlayingCode);
      }

      protected ExecuteStateCodeContext(RCE rce, IStateCode stateCode, BuildKind buildKind, EditorState toState)
      : base(rce, stateCode.Code, buildKind, toState)
      {
        m_stateCode = stateCode;
      }

      /// <summary>
      /// Each trigger override forwards the same call with m_stateCode attached, so the editor
      /// updates that specific code state.
      /// </summary>
      protected override void TriggerBeginRestore()
      {
        m_rce.ActiveState.TriggerBeginRestore(m_stateCode);
      }

      protected override void TriggerEndRestore()
      {
        m_rce.ActiveState.TriggerEndRestore(m_stateCode);
      }

      protected override void TriggerBeginExecute()
      {
        m_rce.ActiveState.TriggerBeginExecute(m_toState, m_stateCode);
      }

      protected override void TriggerEndExecute()
      {
        m_rce.ActiveState.TriggerEndExecute(m_stateCode);
      }

      protected override void Dispose(bool disposing)
      {
        // send telemetry message for code host domain
        if (disposing)
        {
          // The platform spec falls back to PlatformSpec.Any. The first platform passing it
          // receives a "run" event with the language taxon id, and a missing platform or telemetry
          // sink is skipped.
          var platformSpec = m_stateCode.Code.Text.GetExecSpecs().GetPlatformSpecOrDefault(PlatformSpec.Any);
          if (platformSpec != null)
          {
            var platform = RhinoCode.Platforms.WherePasses(platformSpec).FirstOrDefault();
            platform?.Telemetry?.Send("run", m_taxonId);
          }
        }

        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Debug variant: Debug build kind and DebuggingCode state. Construction throws when the code
    /// has no debug controls.
    /// </summary>
    protected class DebugStateCodeContext : ExecuteStateCodeContext
    {
      public static DebugStateCodeContext CreateContext(RCE rce, IStateCode stateCode)
      {
        return new DebugStateCodeContext(rce, stateCode);
      }

      private DebugStateCodeContext(RCE rce, IStateCode stateCode)
      : base(rce, stateCode, BuildKind.Debug, EditorState.DebuggingCode)
      {
        if (!m_stateCode.Code.HasDebugControls)
          throw new Exception("Code does not have debug controls");
      }

      public void DebugCode()
      {
        DebugCodeTask(false);
      }

      public System.Threading.Tasks.Task DebugCodeAsync()
      {
        return DebugCodeTask(true);
      }

      /// <summary>
      /// Unlike RunCodeTask, no begin or end execute trigger fires here. A DebugStopException from
      /// a manual stop is logged as info and not reported as an error, and every path logs that
      /// debugging ended.
      /// </summary>
      protected async System.Threading.Tasks.Task DebugCodeTask(bool forceAsync)
      {
        try
        {
          using var outStream = CodeEditorStream.CreateStandardOutput(BuildKind.Debug, m_rce);
          using var errStream = CodeEditorStream.CreateStandardError(BuildKind.Debug, m_rce);

          // create context of execution
          var context = new DebugContext(ContextIdentity, false, false)
          {
            SaveCode                = false,
            RestorePackages         = false,
            RecordDocumentUndo      = m_rce.ActiveOptions.RecordUndoOnExecute,
            ResetStreamsPolicy      = ResetStreamPolicy.Inherit,
            OutputStream            = outStream,
            ErrorStream             = errStream
          };

          // have the project servers update the compile context with anything they need
          UpdateFromProjectServers(context);

          if (forceAsync) // just in case the execution async setting is external to the code content
            await m_stateCode.Code.DebugAsync(context);
          else
            m_stateCode.Code.Debug(context);
        }
        catch (DebugStopException)
        {
          RhinoCode.Logger.Info("Debugging stopped manually");
        }
        catch (ExecuteException ex)
        {
          RhinoCode.Logger.Error($"Error debugging code | {ex}");
          m_rce.NotifyExecuteError(m_stateCode.Code, ErrorContextIdentity, ex);
        }
        finally
        {
          RhinoCode.Logger.Info("Debugging ended");
        }
      }
    }

    /// <summary>
    /// Profile variant: Profile build kind and ProfilingCode state. Construction throws when the
    /// code has no profiler.
    /// </summary>
    protected class ProfileStateCodeContext : ExecuteStateCodeContext
    {
      public static ProfileStateCodeContext CreateContext(RCE rce, IStateCode stateCode)
      {
        return new ProfileStateCodeContext(rce, stateCode);
      }

      private ProfileStateCodeContext(RCE rce, IStateCode stateCode)
      : base(rce, stateCode, BuildKind.Profile, EditorState.ProfilingCode)
      {
        if (!m_stateCode.Code.HasProfiler)
          throw new Exception("Code does not have profiler");
      }

      public void ProfileCode()
      {
        ProfileCodeTask(false);
      }

      public System.Threading.Tasks.Task ProfileCodeAsync()
      {
        return ProfileCodeTask(true);
      }

      /// <summary>
      /// Same shape as DebugCodeTask, but with a ProfileContext and Profile streams; only
      /// ExecuteException is logged and reported, and there is no manual-stop case.
      /// </summary>
      protected async System.Threading.Tasks.Task ProfileCodeTask(bool forceAsync)
      {
        try
        {
          using var outStream = CodeEditorStream.CreateStandardOutput(BuildKind.Profile, m_rce);
          using var errStream = CodeEditorStream.CreateStandardError(BuildKind.Profile, m_rce);

          // create context of execution
          var context = new ProfileContext(ContextIdentity, false, false)
          {
            SaveCode                = false,
            RestorePackages         = false,
            RecordDocumentUndo      = m_rce.ActiveOptions.RecordUndoOnExecute,
            ResetStreamsPolicy      = ResetStreamPolicy.Inherit,
            OutputStream            = outStream,
            ErrorStream             = errStream
          };

          // have the project servers update the compile context with anything they need
          UpdateFromProjectServers(context);

          if (forceAsync) // just in case the execution async setting is external to the code content
            await m_stateCode.Code.ProfileAsync(context);
          else
            m_stateCode.Code.Profile(context);
        }
        catch (ExecuteException ex)
        {
          RhinoCode.Logger.Error($"Error profiling code | {ex}");
          m_rce.NotifyExecuteError(m_stateCode.Code, ErrorContextIdentity, ex);
        }
      }
    }
  }
}
