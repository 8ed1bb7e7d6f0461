/*
 * Help and diagnostics commands for the editor menu. Several open fixed web pages through
 * RCE.OpenUrl and keep the availability their base class gives. Others act on editor state. They
 * show the help tray with older libraries, or switch a markdown document between editing and
 * preview. Others collect generated assemblies, platform reference assemblies or installed Python
 * packages into text that is both logged and opened in the editor's log view. The last two reset a
 * Python runtime deployment, catch failures and ask the user to restart. Commands that depend on a
 * language or tray override UpdateState to add that condition to the base's enabled value.
 */
using RhinoCodeEditor.Dialogs;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Panels;
using RhinoCodeEditor.Extensions;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Opens the acknowledgments web page; there is no UpdateState override, so availability comes from
/// WithEnabledCommand.
/// </summary>
[CommandId( "editor.openAcknowledgments", Keys.None )]
sealed class OpenAcknowledgmentsCommand: WithEnabledCommand
{
    public OpenAcknowledgmentsCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Acknowledgments...", 622 );
        Description = Rhino.UI.Localization.LocalizeString( "Open acknowledgments page in browser", 623 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        RCE.OpenUrl( @"https://www.vendor.example/acknowledgments/#script-editor" );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Opens the help topics page through RCE.OpenUrl; the call is synchronous, so a completed task is
/// returned.
/// </summary>
[CommandId( "editor.openHelpTopics", Keys.None )]
sealed class OpenHelpTopicsCommand: WithEnabledCommand
{
    public OpenHelpTopicsCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Help Topics...", 204 );
        Description = Rhino.UI.Localization.LocalizeString( "Open help topics page in browser", 205 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        RCE.OpenUrl( @"https://developer.vendor.example/api/RhinoScriptSyntax/" );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Opens a fixed guide page; like the other link commands it reads no editor state.
/// </summary>
[CommandId( "editor.openRhinoPythonBasics", Keys.None )]
sealed class OpenRhinoPythonBasicsCommand: WithEnabledCommand
{
    public OpenRhinoPythonBasicsCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Rhino.Python Fundamentals...", 206 );
        Description = Rhino.UI.Localization.LocalizeString( "Open Rhino.Python online guide in browser", 207 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        RCE.OpenUrl( @"https://developer.vendor.example/api/RhinoScriptSyntax/" );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Opens the scripting discussion forum page.
/// </summary>
[CommandId( "editor.openScriptingForum", Keys.None )]
sealed class OpenRhinoPythonDiscourseCommand: WithEnabledCommand
{
    public OpenRhinoPythonDiscourseCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Scripting Discussion on Discourse...", 208 );
        Description = Rhino.UI.Localization.LocalizeString( "Open scripting discussion forum in browser", 209 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        RCE.OpenUrl( @"https://forum.vendor.example/c/scripting/11" );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Opens the online Python guide page.
/// </summary>
[CommandId( "editor.openRhinoPythonGuide", Keys.None )]
sealed class OpenRhinoPythonGuideCommand: WithEnabledCommand
{
    public OpenRhinoPythonGuideCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Rhino.Python Online...", 210 );
        Description = Rhino.UI.Localization.LocalizeString( "Open Rhino.Python online guide in browser", 211 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        RCE.OpenUrl( @"https://developer.vendor.example/guides/rhinopython/" );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Opens the online Python samples page.
/// </summary>
[CommandId( "editor.openRhinoPythonSamples", Keys.None )]
sealed class OpenRhinoPythonSamplesCommand: WithEnabledCommand
{
    public OpenRhinoPythonSamplesCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Rhino.Python Samples...", 212 );
        Description = Rhino.UI.Localization.LocalizeString( "Open Rhino.Python online samples in browser", 213 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        RCE.OpenUrl( @"https://developer.vendor.example/samples/#rhinopython" );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Opens the online scripting guides page.
/// </summary>
[CommandId( "editor.openScriptingGuides", Keys.None )]
sealed class OpenScriptingGuidesCommand: WithEnabledCommand
{
    public OpenScriptingGuidesCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Scripting Guide...", 531 );
        Description = Rhino.UI.Localization.LocalizeString( "Open online scripting guides in browser", 624 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        RCE.OpenUrl( @"https://developer.vendor.example/guides/scripting/" );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Shows the help tray with libraries from the previous major Rhino version.
/// </summary>
[CommandId( "editor.toggleLegacyHelpTray", Keys.None, highlight: true )]
sealed class ToggleLegacyHelpTrayCommand: WithInitCommand
{
    public ToggleLegacyHelpTrayCommand( )
    {
        // The version shown is one below the running major version: on major version 8 the title
        // reads "Show Rhino 7 Libraries in Help".
        Title = string.Format(
            format: Rhino.UI.Localization.LocalizeString( "Show Rhino {0} Libraries in Help", 57 ),
            arg0: RhinoApp.Version.Major - 1 );
        Description = Rhino.UI.Localization.LocalizeString( "Show older versions of Rhino and Grasshopper libraries in help panel", 593 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // The tray toggle is run with show: true, which asks for the tray to be shown rather than
        // flipped, before the legacy flag is set.
        rce.ActiveCommands.Find<ToggleHelpTrayCommand>( ).Execute( new EditorLayoutToggleArgs( show: true ) );
        rce.Browser.Help.ShowLegacyLibraries = true;
        // Focus moves to the search box last, after the tray is shown and its contents are
        // switched.
        rce.Browser.Help.FocusSearchBox( );
        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // Stays disabled whenever the browser cannot activate the help tray.
        Enabled = Enabled && rce.Browser.CanActivateTray( BrowsersTray.Help );
    }
}

/// <summary>
/// Switches a markdown document to its editing view. ShowMarkdownPreviewCommand highlights on the
/// opposite result of IsEditing.
/// </summary>
[CommandId( "editor.showMarkdownEditor", Keys.None, highlight: true )]
sealed class ShowMarkdownEditorCommand: WithCodeCommand
{
    public ShowMarkdownEditorCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Show Markdown Editor", 214 );
        Description = Rhino.UI.Localization.LocalizeString( "Show markdown editor", 215 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        rce.Codes.Editors.ShowEditContext( );
        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        var code = rce.ActiveState.ActiveCode?.Code;
        if( code is not null )
        {
            // Editing needs both a markdown language and writable text, so read-only markdown can
            // only be previewed.
            Enabled = Enabled &&
                LanguageSpec.Markdown.Matches( code.Language.Id ) &&
                !code.Text.IsReadOnly;
            // Highlighted only while enabled and while the active code is being edited.
            Highlighted = Enabled && rce.Codes.Editors.IsEditing( code );
        }
    }
}

[CommandId( "editor.showMarkdownPreview", Keys.None, highlight: true )]
sealed class ShowMarkdownPreviewCommand: WithCodeCommand
{
    public ShowMarkdownPreviewCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Show Markdown Preview", 216 );
        Description = Rhino.UI.Localization.LocalizeString( "Show markdown preview", 217 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        rce.Codes.Editors.ShowPreviewContext( );
        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        var code = rce.ActiveState.ActiveCode?.Code;
        if( code is not null )
        {
            // Only the language is checked here, so preview stays available for read-only markdown
            // too.
            Enabled = Enabled && LanguageSpec.Markdown.Matches( code.Language.Id );
            // The inverse of the editor command's check: highlighted while the code is not being
            // edited.
            Highlighted = Enabled && !rce.Codes.Editors.IsEditing( code );
        }
    }
}

/// <summary>
/// Lists the assemblies that script runtimes have generated, for Python 3 and C# only.
/// </summary>
[CommandId( "editor.listGeneratedAssemblies", Keys.None, highlight: true )]
sealed class ListGeneratedAssemblies: WithInitCommand
{
    public ListGeneratedAssemblies( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "List Generated Assemblies", 218 );
        Description = Rhino.UI.Localization.LocalizeString( "List assemblies generated by running scripts", 219 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        var builder = new System.Text.StringBuilder( );
        foreach( var spec in new[] { LanguageSpec.Python3, LanguageSpec.CSharp } )
        {
            // When QueryLatest returns null for a spec, that section is left out entirely.
            var lang = RhinoCode.Languages.QueryLatest( spec );
            if( lang is not null )
            {
                // Each section is a header line, then one FullName per assembly, then a blank
                // line.
                builder.AppendLine( $"> {lang.Id.GetTitle( )} Generated assemblies" );
                foreach( var assembly in lang.Runtime.GetGeneratedAssemblies( ) )
                    builder.AppendLine( assembly.FullName );

                builder.AppendLine( );
            }
        }

        var message = builder.ToString( );
        // The same text goes to the logger and is opened in the editor's log view.
        RhinoCode.Logger.Info( message );
        Logger.RCL.Open( rce, message );

        return Task.CompletedTask;
    }
}

/// <summary>
/// Lists the reference assembly paths that each registered platform supplies.
/// </summary>
[CommandId( "editor.listPlatformAssemblies", Keys.None, highlight: true )]
sealed class ListPlatformAssemblies: WithInitCommand
{
    public ListPlatformAssemblies( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "List Platform Assemblies", 712 );
        Description = Rhino.UI.Localization.LocalizeString( "List assemblies provided by each scripting platform", 713 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        var builder = new System.Text.StringBuilder( );
        foreach( var platform in RhinoCode.Platforms )
        {
            // A blank line comes before each platform header, so the text starts with an empty
            // line and sections stay apart.
            builder.AppendLine( );
            builder.AppendLine( $"> Platform reference assemblies ({platform.Id})" );
            foreach( var asm in platform.References )
                builder.AppendLine( asm.Path );
        }

        var message = builder.ToString( );
        RhinoCode.Logger.Info( message );
        Logger.RCL.Open( rce, message );

        return Task.CompletedTask;
    }
}

/// <summary>
/// Lists the installed packages of every environment of each editable Python language.
/// </summary>
[CommandId( "editor.listInstalledPythonPackages", Keys.None, highlight: true )]
sealed class ListPythonPackagesCommand: WithInitCommand
{
    public ListPythonPackagesCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "List Python Packages", 220 );
        Description = Rhino.UI.Localization.LocalizeString( "List installed python packages", 221 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        var builder = new System.Text.StringBuilder( );
        // Covers every editable language that matches the general Python spec, so more than one
        // Python can appear.
        foreach( var language in RCE.EditableLanguages.WherePasses( LanguageSpec.Python ) )
        {
            builder.AppendLine( $"========> Installed packages: \"{language.Id}\"" );
            // A language without an environs provider adds only its header line.
            var environs = language.Environs?.QueryEnvirons( ) ?? Enumerable.Empty<IEnviron>( );
            foreach( var environ in environs )
            {
                builder.AppendLine( $"=> Environ: \"{environ.Id}\"" );
                // Each environ is cast to IPackageEnviron to query its packages; each line reads
                // id==version, e.g. "pkg==1.0".
                foreach( var package in ( (IPackageEnviron)environ ).QueryPackages( ) )
                    builder.AppendLine( $"{package.Id}=={package.Version}" );
            }
        }

        var message = builder.ToString( );
        RhinoCode.Logger.Info( message );
        Logger.RCL.Open( rce, message );

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // Enabled only when at least one editable Python 3 language exists.
        Enabled = Enabled && RCE.EditableLanguages.WherePasses( LanguageSpec.Python3 ).Any( );
    }
}

[CommandId( "editor.openLanguageStatusPanel", Keys.None, highlight: true )]
sealed class OpenLanguageStatusPanelCommand: WithInitCommand
{
    public OpenLanguageStatusPanelCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Open Language Status Panel", 222 );
        Description = Rhino.UI.Localization.LocalizeString( "Open language status panel", 223 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // LanguageSpec.Any makes the status report cover every language rather than one.
        RhinoCodeEditor.Dialogs.LanguageStatusReporter.PromptStatus( rce, LanguageSpec.Any );
        return Task.CompletedTask;
    }
}

[CommandId( "editor.openRhinoCodeCache", Keys.None, highlight: true )]
sealed class OpenRhinoCodeCacheCommand: WithInitCommand
{
    public OpenRhinoCodeCacheCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Open Cache Directory", 224 );
        Description = Rhino.UI.Localization.LocalizeString( "Open cache/staging directory", 225 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // Opens the RhinoCode directory in the system file browser.
        RCE.OpenFileBrowser( RhinoCode.Directory );
        return Task.CompletedTask;
    }
}

/// <summary>
/// Resets the deployed Python 3 runtime.
/// </summary>
[CommandId( "editor.resetCPythonRuntime", Keys.None, highlight: true )]
sealed class ResetCPythonRuntimeCommand: WithLanguageRuntimeCommand
{
    public ResetCPythonRuntimeCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Reset Python 3 (CPython) Runtime", 536 );
        Description = Rhino.UI.Localization.LocalizeString( "Resets Python 3 runtime deployed under .rhinocode directory. This purges all installed python modules and creates a fresh runtime deployment. Requires restarting Rhino", 535 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // Targets the first editable Python 3 language; when there is none the command does
        // nothing.
        var target = RCE.EditableLanguages.WherePasses( LanguageSpec.Python3 ).FirstOrDefault( );
        if( target is not null )
        {
            try
            {
                // After a successful Reset the user gets a warning to restart Rhino, and the
                // success is logged first.
                target.Runtime.Reset( );
                RhinoCode.Logger.Info( $"Successfully reset {target} runtime" );
                rce.PromptWarningMessage( Rhino.UI.Localization.LocalizeString( "Successfully Reset Python 3. Restart Rhino!", 537 ) );
            }
            catch( Exception ex )
            {
                // A failure is logged with the full exception text and shown to the user as a
                // short error; the exception does not leave the command.
                RhinoCode.Logger.Error( $"Error resetting {target} runtime | {ex}" );
                rce.NotifyError( Rhino.UI.Localization.LocalizeString( "Error Resetting Python 3", 578 ) );
            }
        }

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // Same condition the execute step relies on: no editable Python 3 means the command is
        // off.
        Enabled = Enabled && RCE.EditableLanguages.WherePasses( LanguageSpec.Python3 ).Any( );
    }
}

/// <summary>
/// Same flow as the Python 3 reset, aimed at the IronPython 2 runtime.
/// </summary>
[CommandId( "editor.resetIronPythonRuntime", Keys.None, highlight: true )]
sealed class ResetIronPythonRuntimeCommand: WithLanguageRuntimeCommand
{
    public ResetIronPythonRuntimeCommand( )
    {
        Title = Rhino.UI.Localization.LocalizeString( "Reset IronPython Runtime", 534 );
        Description = Rhino.UI.Localization.LocalizeString( "Resets IronPython 2 runtime deployed under .rhinocode directory. This purges all installed python modules and creates a fresh runtime deployment. Requires restarting Rhino", 577 );
    }

    public override Task ExecuteWith( RCE rce )
    {
        // Uses the first editable IronPython 2 language and skips silently when none exists.
        var target = RCE.EditableLanguages.WherePasses( LanguageSpec.IronPython2 ).FirstOrDefault( );
        if( target is not null )
        {
            try
            {
                target.Runtime.Reset( );
                RhinoCode.Logger.Info( $"Successfully reset {target} runtime" );
                rce.PromptWarningMessage( Rhino.UI.Localization.LocalizeString( "Successfully Reset Python 2. Restart Rhino!", 583 ) );
            }
            catch( Exception ex )
            {
                RhinoCode.Logger.Error( $"Error resetting {target} runtime | {ex}" );
                rce.NotifyError( Rhino.UI.Localization.LocalizeString( "Error Resetting Python 2", 584 ) );
            }
        }

        return Task.CompletedTask;
    }

    public override void UpdateState( RCE rce )
    {
        base.UpdateState( rce );

        // Enabled only when an editable IronPython 2 language is present.
        Enabled = Enabled && RCE.EditableLanguages.WherePasses( LanguageSpec.IronPython2 ).Any( );
    }
}
