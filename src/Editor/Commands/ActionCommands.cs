/*
 * Editor commands for undo, redo and two execution toggles. Undo and redo come in two kinds: one
 * works on the editor-wide action history in rce.Actions, the other passes the active code's Id so
 * only that script's history is used. Each UpdateState first runs the base update. It then peeks
 * at the next undo or redo entry to build a title that names the action, and disables the command
 * when that history is empty. The toggles flip a flag in rce.ActiveOptions and mirror it into
 * Highlighted, but stay disabled when the matching launch option is off.
 */
using System.Threading.Tasks;
using Eto.Forms;

using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Redoes the most recent action in the editor-wide history, whichever script is active.
/// </summary>
[CommandId( "editor.redoLastAction", Keys.None, true, false )]
sealed class RedoLastActionCommand: WithInitCommand
{
    public RedoLastActionCommand( )
    {
        Title = s_title;
        Description = Rhino.UI.Localization.LocalizeString( "Redo last editor action", 667 );
    }

    /// <summary>
    /// The call is not awaited, so a completed task is returned right after RedoLast.
    /// </summary>
    public override Task ExecuteWith( RCE rce )
    {
        rce.Actions.RedoLast( rce );

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // The peeked entry is compared to ActionIdentity.None to tell whether the redo history is
        // empty.
        var action = rce.Actions.PeekRedo( );
        if( action != ActionIdentity.None )
        {
            // For an action named Move the title becomes the localized form of "Redo Move".
            Title = string.Format( s_titleEx, action.Name );
            // Keeps the enabled value that base.UpdateState computed, so having something to redo
            // never turns on a command the base left off.
            Enabled = Enabled;
        }
        else
        {
            // With nothing to redo, the title names the editor's launch title instead: a launch
            // title X gives "Redo (X)". The command is forced off.
            Title = s_title + " (" + rce.LaunchOptions.Title + ")";
            Enabled = false;
        }
    }

    static readonly string s_title = Rhino.UI.Localization.LocalizeString( "Redo", 665 );
    static readonly string s_titleEx = Rhino.UI.Localization.LocalizeString( "Redo {0}", 666 );
}

/// <summary>
/// Per-script redo that works only on the history of the active code, identified by its Id.
/// </summary>
[CommandId( "editor.redoLastCodeAction", Keys.None, true, false )]
sealed class RedoLastCodeActionCommand: WithInitCommand
{
    public RedoLastCodeActionCommand( )
    {
        Title = s_title;
        Description = Rhino.UI.Localization.LocalizeString( "Redo last action", 672 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // Null when there is no active code or it has no Code; then nothing is redone.
        var code = rce.ActiveState.ActiveCode?.Code;
        if( code is not null )
            rce.Actions.RedoLast( rce, code.Id );

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // When no code is active this block is skipped, so Title and Description keep their last
        // values and Enabled stays as the base set it.
        var code = rce.ActiveState.ActiveCode?.Code;
        if( code is not null )
        {
            var action = rce.Actions.PeekRedo( code.Id );
            if( action != ActionIdentity.None )
            {
                // Takes two placeholders, the action name then the script title: action Paste in
                // script a.py gives "Redo Paste (a.py)".
                Title = string.Format( s_titleEx, action.Name, code.Title );
                Description = string.Format( s_descEx, code.Title );
                Enabled = Enabled;
            }
            else
            {
                // Restores the plain texts so a title built for another script does not linger.
                Title = s_title;
                Description = s_desc;
                Enabled = false;
            }
        }
    }

    static readonly string s_title = Rhino.UI.Localization.LocalizeString( "Redo", 668 );
    static readonly string s_desc = Rhino.UI.Localization.LocalizeString( "Redo last action", 669 );
    static readonly string s_titleEx = Rhino.UI.Localization.LocalizeString( "Redo {0} ({1})", 670 );
    static readonly string s_descEx = Rhino.UI.Localization.LocalizeString( "Redo last action for script ({0})", 671 );
}

[CommandId( "editor.toggleMinimizeOnExec", Keys.None, highlight: true )]
sealed class ToggleMinimizeOnExecuteCommand: WithEditorReadyCommand
{
    /// <summary>
    /// Ties the command to the editor options scope; UpdateOptions below keeps its highlight in
    /// step with those options.
    /// </summary>
    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditorOptions;

    public ToggleMinimizeOnExecuteCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Toggle Minimize Editor on Execute", 700 );
        Description = Rhino.UI.Localization.LocalizeString( "Enable or disable minimizing editor when running script to allow interaction with main user interface", 701 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // Flips the per-editor option, then refreshes Highlighted at once so the checked state
        // matches without waiting for another options pass.
        rce.ActiveOptions.MinimizeOnExecute = !rce.ActiveOptions.MinimizeOnExecute;
        UpdateOptions( rce );

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // disable and unregister with options scope if default option is disabled
        Enabled = Enabled && rce.LaunchOptions.MinimizeOnExecute;
        if( !rce.LaunchOptions.MinimizeOnExecute )
            StateScope = StateScope.None; // unregister with options scope
    }

    public override void UpdateOptions( RCE rce )
    {
        // Highlighted serves as the check mark and is true while minimizing on execute is on.
        Highlighted = rce.ActiveOptions.MinimizeOnExecute;
    }
}

/// <summary>
/// Follows the same pattern as the minimize toggle, applied to recording undo when a script runs.
/// </summary>
[CommandId( "editor.toggleRecordUndoOnExec", Keys.None, highlight: true )]
sealed class ToggleRecordUndoOnExecuteCommand: WithEditorReadyCommand
{
    public override OptionsScope OptionsScope { get; protected set; } = OptionsScope.EditorOptions;

    public ToggleRecordUndoOnExecuteCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Toggle Record Undo on Execute", 702 );
        Description = Rhino.UI.Localization.LocalizeString( "Enable or disable recording undo operation so changes made to document can be undone later.", 703 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // Flips the flag and refreshes the check mark in the same step, as in the minimize toggle.
        rce.ActiveOptions.RecordUndoOnExecute = !rce.ActiveOptions.RecordUndoOnExecute;
        UpdateOptions( rce );

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // disable and unregister with options scope if default option is disabled
        Enabled = Enabled && rce.LaunchOptions.RecordUndoOnExecute;
        if( !rce.LaunchOptions.RecordUndoOnExecute )
            StateScope = StateScope.None; // unregister with options scope
    }

    public override void UpdateOptions( RCE rce )
    {
        Highlighted = rce.ActiveOptions.RecordUndoOnExecute;
    }
}

/// <summary>
/// Undo counterpart of RedoLastActionCommand, working on the editor-wide history.
/// </summary>
[CommandId( "editor.undoLastAction", Keys.None, true, false )]
sealed class UndoLastActionCommand: WithInitCommand
{
    public UndoLastActionCommand( )
    {
        Title = s_title;
        Description = Rhino.UI.Localization.LocalizeString( "Undo last editor action", 675 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        rce.Actions.UndoLast( rce );

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // An empty undo history yields ActionIdentity.None, which disables the command below.
        var action = rce.Actions.PeekUndo( );
        if( action != ActionIdentity.None )
        {
            Title = string.Format( s_titleEx, action.Name );
            Enabled = Enabled;
        }
        else
        {
            Title = s_title + " (" + rce.LaunchOptions.Title + ")";
            Enabled = false;
        }
    }

    static readonly string s_title = Rhino.UI.Localization.LocalizeString( "Undo", 673 );
    static readonly string s_titleEx = Rhino.UI.Localization.LocalizeString( "Undo {0}", 674 );
}

/// <summary>
/// Undo counterpart of RedoLastCodeActionCommand, limited to the active code's history.
/// </summary>
[CommandId( "editor.undoLastCodeAction", Keys.None, true, false )]
sealed class UndoLastCodeActionCommand: WithInitCommand
{
    public UndoLastCodeActionCommand( )
    {
        Title = s_title;
        Description = Rhino.UI.Localization.LocalizeString( "Undo last action", 680 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // With no active code the command does nothing and still completes.
        var code = rce.ActiveState.ActiveCode?.Code;
        if( code is not null )
            rce.Actions.UndoLast( rce, code.Id );

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        var code = rce.ActiveState.ActiveCode?.Code;
        if( code is not null )
        {
            // Peeks the history filtered by code.Id, so actions from other scripts do not count.
            var action = rce.Actions.PeekUndo( code.Id );
            if( action != ActionIdentity.None )
            {
                Title = string.Format( s_titleEx, action.Name, code.Title );
                Description = string.Format( s_descEx, code.Title );
                Enabled = Enabled;
            }
            else
            {
                Title = s_title;
                Description = s_desc;
                Enabled = false;
            }
        }
    }

    /// <summary>
    /// Each localized string is resolved once, when the class is first used, and kept in static
    /// fields.
    /// </summary>
    static readonly string s_title = Rhino.UI.Localization.LocalizeString( "Undo", 676 );
    static readonly string s_desc = Rhino.UI.Localization.LocalizeString( "Undo last action", 677 );
    static readonly string s_titleEx = Rhino.UI.Localization.LocalizeString( "Undo {0} ({1})", 678 );
    static readonly string s_descEx = Rhino.UI.Localization.LocalizeString( "Undo last action for script ({0})", 679 );
}
