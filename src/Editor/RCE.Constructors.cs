using System.IO;
using System.Text.Json;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Editor
{
  sealed partial class RCE
  {
    static RCE()
    {
      RCEVersion = typeof(RCE).Assembly.GetName().Version;
      s_pauseCtxId = Guid.NewGuid();

      // The editor's configs live in the runtime's root folder.
      Directory.CreateDirectory(RhinoCode.Directory);
      s_configFile = Path.Combine(RhinoCode.Directory, "editor.json");
      s_jsonOptions = new JsonSerializerOptions { WriteIndented = true };
      s_sharedWorkspaces = new HashSet<Workspace>();
    }

    /// <summary>
    /// Builds the editor window: its commands, panels and workspace. Controls made while it is
    /// built are bound to the editor's commands, options, state and style.
    /// </summary>
    public RCE(Window owner, CodeEditorLaunchOptions options, LanguageRegistry.ILanguageLoadReporter reporter)
      : base(owner)
    {
      LaunchOptions = options ?? new CodeEditorLaunchOptions();
      Actions = new EditorActionStack();
      _initialized = new TaskCompletionSource<bool>();

      Title = string.IsNullOrEmpty(LaunchOptions.Title) ? "Code Editor" : LaunchOptions.Title;
      Resizable = true;

      EnsureConfigs();
      Styles.Add<BindableWidget>(null, InitBindings);

      InitActions();
      InitCommands();
      InitLayout();
      InitLayoutEvents();
      InitWorkspace();
      // The controls bind to the editor when the window loads, so the workspace's first changes
      // (its restored codes, active code, folders) are announced then.
      LoadComplete += OnFirstLoadComplete;
      SetClientSize();
      SetLocation();

      ThemeRegistry.ActiveThemeChanged += OnActiveThemeChanged;
      if (!LaunchOptions.Embedded)
      {
        foreach (IPlatform platform in RhinoCode.Platforms)
        {
          platform.Errored += OnPlatformErrored;
          platform.Unloaded += OnPlatformShutdown;
        }
      }

      EnableBindings = true;
      _initialized.SetResult(true);
    }

    private void OnFirstLoadComplete(object sender, EventArgs e)
    {
      LoadComplete -= OnFirstLoadComplete;
      if (_stateBinding is null)
        UpdateBindings();
    }
  }
}
