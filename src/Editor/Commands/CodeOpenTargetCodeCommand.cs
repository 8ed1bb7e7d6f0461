/*
 * Opens one specific script, taken from arguments set by the constructor, from arguments passed to
 * Execute, or from URIs dropped on the editor. Static helpers give drag feedback and open dropped
 * files; a drop whose text names a registered command is sent to that command. Open checks that
 * the script exists before adding it. The nested prompt item shows template titles with a relative
 * or absolute location.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Dialogs;
using RhinoCodeEditor.Themes;
using static Rhino.UI.Localization;

namespace RhinoCodeEditor.Editor.Commands
{
  sealed class CodeOpenTargetCodeCommand : WithEditorReadyCommand, ICommandWithArgs<CodeOpenArgs>
  {
    /// <summary>
    /// Holds the arguments this command opens; the constructor sets them, and Execute(CodeOpenArgs)
    /// supplies them for the length of one call.
    /// </summary>
    CodeOpenArgs? ICommandWithArgs<CodeOpenArgs>.Arguments { get; set; }
    public Uri Base { get; }

    static readonly CodeOpenDroppedArgs s_openDroppedArgs;

    /// <summary>
    /// Drag feedback is always a move effect. A description is set only where the platform supports
    /// one, and a drag whose text names a dropped-args command shows that command's title.
    /// </summary>
    public static void UpdateFromDragArgs(RCE rce, DragEventArgs e)
    {
      e.Effects = DragEffects.Move;
      if (!e.SupportsDropDescription)
        return;

      if (e.Data.Uris is null)
      {
        e.SetDropDescription("Unknown Language {0}");
        return;
      }

      if (e.Data.Text is string commandId)
      {
        if (rce.ActiveCommands.Find(commandId) is ICommandWithArgs<CodeOpenDroppedArgs> command)
        {
          e.SetDropDescription(command.Title);
          return;
        }
      }

      e.SetDropDescription("Open {0}");
    }

    public static void OpenFromDragArgs(RCE rce, DragEventArgs e)
    {
      // Each dropped URI is handled on its own: a dropped-args command named by the drag text runs
      // instead, otherwise the URI is opened as a storage entry with AddAfterActive off.
      if (e.Data.Uris is Uri[] uris)
      {
        foreach (Uri uri in uris)
        {
          if (e.Data.Text is string commandId)
          {
            if (rce.ActiveCommands.Find(commandId) is ICommandWithArgs<CodeOpenDroppedArgs> command)
            {
              command.Execute(s_openDroppedArgs);
              continue;
            }
          }
          Open(rce, new CodeOpenArgs(new StorageEntry(uri), false));
        }
      }
    }

    /// <summary>
    /// A missing script gives a not-found message before any open is attempted; errors while
    /// opening are logged and reported, not rethrown.
    /// </summary>
    public static void Open(RCE rce, CodeOpenArgs args)
    {
      ICode code = args.Code;
      if (!Rhino.Runtime.Code.RhinoCode.StorageSites.Exists(code))
      {
        rce.NotifyError(string.Format(LocalizeString("Can not find script at {0}", 269), code.Uri));
        return;
      }

      try
      {
        OpenItem(rce, code, new AddOptions { AddAfterActive = args.AddAfterActive });
      }
      catch (Exception e)
      {
        Rhino.Runtime.Code.RhinoCode.Logger.Error($"Error opening code | {e}");
        rce.NotifyError(LocalizeString("Error opening script", 270));
      }
    }

    public void Execute(CodeOpenArgs args)
    {
      using (new ArgsProvider<CodeOpenArgs>(this, args))
        base.Execute();
    }

    public CodeOpenTargetCodeCommand()
    {
    }

    /// <summary>
    /// Enabled is forced to true after the main constructor, overriding the language readiness
    /// value set there.
    /// </summary>
    public CodeOpenTargetCodeCommand(ICode icode) : this(null, icode)
    {
      Enabled = true;
    }

    public CodeOpenTargetCodeCommand(Uri baseUri, ICode icode)
    {
      Base = baseUri;
      // The title joins the script title and its URI; the icon tries the URI first and falls back
      // to the language spec when that gives an empty id.
      Title = $"{icode.Title} @ {icode.Uri}";
      Description = string.Format(LocalizeString("Open Script From {0}", 268), icode.Uri);
      IconId = ThemeRegistry.ActiveTheme.GetIconId(icode.Uri);
      if (string.IsNullOrEmpty(IconId))
        IconId = ThemeRegistry.ActiveTheme.GetIconId(icode.LanguageSpec);
      // Disabled only when a matching openable language exists and is not ready; with no match,
      // the command stays enabled.
      Enabled = RCE.OpenableLanguages.QueryLatest(icode, false)?.Status.IsReady ?? true;
      ((ICommandWithArgs<CodeOpenArgs>)this).Arguments = new CodeOpenArgs(icode);
    }

    public override CommandPromptItem CreatePromptItem() => new TargetCodePromptItem(this);

    public override Task ExecuteWith(RCE rce)
    {
      if (((ICommandWithArgs<CodeOpenArgs>)this).Arguments is { } args)
        Open(rce, args);
      return Task.CompletedTask;
    }

    sealed class TargetCodePromptItem : CommandPromptItem
    {
      readonly Label _filePathLabel;

      public TargetCodePromptItem(CodeOpenTargetCodeCommand command) : base(command)
      {
        _filePathLabel = new Label
        {
          TextColor = Eto.Drawing.SystemColors.DisabledText,
          TextAlignment = TextAlignment.Left,
        };

        // Only templates get a custom title and location label; other codes keep the base title
        // and an empty path label.
        var args = ((ICommandWithArgs<CodeOpenArgs>)command).Arguments;
        if (args.HasValue)
        {
          if (args.Value.Code is Template template)
          {
            m_titleLabel.Text = template.Title;
            if (template.Uri is Uri uri)
            {
              // With a base URI, the path is shown relative to it and hidden when it equals the
              // title. Without a base, file URIs show as local paths and others as absolute URIs.
              Uri? relativeUri = command.Base?.GetRelativeUri(uri);
              if (relativeUri is not null)
              {
                string value = relativeUri.ToString();
                if (value != template.Title)
                {
                  _filePathLabel.Text = $"({value})";
                }
              }
              else
              {
                string value = uri.IsFile ? uri.ToPath() : uri.AbsoluteUri;
                _filePathLabel.Text = $"({value})";
              }
            }
          }
        }

        // The layout places the path label as a third column after the icon and title.
        m_layout = new TableLayout
        {
          Rows = {
            new TableRow(
              m_imageContainer, m_titleLabel, _filePathLabel)
          },
          Spacing = new Eto.Drawing.Size(Theme.LayoutSpacing, 0),
          Padding = new Eto.Drawing.Padding(Theme.LayoutPadding, 5),
        };

        Content = m_layout;
      }
    }
  }
}
