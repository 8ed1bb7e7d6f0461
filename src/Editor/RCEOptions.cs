/*
 * Resolves editor options from layered sources and records what changed for listeners. Stored
 * values come from GetOptions, which merges RCE.DefaultOptions, RCE.SharedOptions and the
 * workspace options with the options types' ^ operator. Launch options captured in the constructor
 * sit above that as nullable per-property overrides. Toggles for editing features build up a
 * session-only EditorOptions overlay that is applied last. Setters write to the workspace or the
 * shared options, set a scope bit on the OptionsChange object and call Trigger or
 * TriggerWorkspace, while RCE's shared option and config events mark the whole scope.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using RhinoCodeEditor.Themes;
using RhinoCodeEditor.Extensions;



namespace RhinoCodeEditor.Editor
{
  internal sealed class RCEOptions : WorkspaceProperty<OptionsScope, IOptionsChange>, IOptions
  {
    public override IOptionsChange CurrentChange => _change;
    /// <summary>
    /// Setting clears the launch override first, so the workspace value shows from then on even if
    /// the write is skipped. Example: launched with ShowBrowser true while the workspace stores
    /// false, the getter returns true; setting false clears the override, finds the workspace
    /// already false and returns without raising a change, and the getter now returns false.
    /// </summary>
    public bool ShowBrowser
    {
      set
      {
        _showBrowserOverride = null;
        // Once the workspace is closed the override is still cleared, but nothing is written or
        // raised.
        if (m_workspaceClosed)
        return;
        if (value == Workspace.Options.ShowBrowser)
        return;
        Workspace.Options.ShowBrowser = value;
        _change.LayoutOptionsChanged = true;
        TriggerWorkspace();
      }
      // A null workspace value reads as false.
      get => _showBrowserOverride ?? (Workspace.Options.ShowBrowser ?? default);
    }
    /// <summary>
    /// Same flow as ShowBrowser, using the console flag.
    /// </summary>
    public bool ShowConsole
    {
      set
      {
        _showConsoleOverride = null;
        if (m_workspaceClosed)
        return;
        if (value == Workspace.Options.ShowConsole)
        return;
        Workspace.Options.ShowConsole = value;
        _change.LayoutOptionsChanged = true;
        TriggerWorkspace();
      }
      get => _showConsoleOverride ?? (Workspace.Options.ShowConsole ?? default);
    }
    /// <summary>
    /// Layout flags are written as a one-field LayoutOptions merged into the active layout, with no
    /// equality check, so every set raises a change. With nothing set, the dashboard shows and
    /// every compact flag is false.
    /// </summary>
    public bool ShowDashboard
    {
      set
      {
        _showDashboardOverride = null;
        OverrideLayout(new LayoutOptions() { ShowDashboard = value });
      }
      get => _showDashboardOverride ?? GetLayoutOptions().ShowDashboard ?? true;
    }
    public bool CompactDashboard
    {
      set
      {
        _compactDashboardOverride = null;
        OverrideLayout(new LayoutOptions() { CompactDashboard = value });
      }
      get => _compactDashboardOverride ?? GetLayoutOptions().CompactDashboard ?? false;
    }
    public bool CompactTabs
    {
      set
      {
        _compactTabsOverride = null;
        OverrideLayout(new LayoutOptions() { CompactTabs = value });
      }
      get => _compactTabsOverride ?? GetLayoutOptions().CompactTabs ?? false;
    }
    public bool CompactBrowser
    {
      set
      {
        _compactBrowserOverride = null;
        OverrideLayout(new LayoutOptions() { CompactBrowser = value });
      }
      get => _compactBrowserOverride ?? GetLayoutOptions().CompactBrowser ?? false;
    }
    public bool CompactConsole
    {
      set
      {
        _compactConsoleOverride = null;
        OverrideLayout(new LayoutOptions() { CompactConsole = value });
      }
      get => _compactConsoleOverride ?? GetLayoutOptions().CompactConsole ?? false;
    }
    /// <summary>
    /// Same flow as ShowBrowser, but flags an editor-options change instead of a layout change.
    /// </summary>
    public bool AutoOpenExternEditors
    {
      set
      {
        _autoOpenExtEditorsOverride = null;
        if (m_workspaceClosed)
        return;
        if (value == Workspace.Options.AutoOpenExternEditors)
        return;
        Workspace.Options.AutoOpenExternEditors = value;
        _change.EditorOptionsChanged = true;
        TriggerWorkspace();
      }
      get => _autoOpenExtEditorsOverride ?? (Workspace.Options.AutoOpenExternEditors ?? default);
    }
    /// <summary>
    /// Held only in this object, never written to the workspace or shared options. Each set raises
    /// a change even when the value is unchanged or the workspace is closed; with no value it reads
    /// true.
    /// </summary>
    public bool MinimizeOnExecute
    {
      set
      {
        _minimizeOnExec = value;
        _change.EditorOptionsChanged = true;
        TriggerWorkspace();
      }
      get => _minimizeOnExec ?? true;
    }
    /// <summary>
    /// Has no launch option, so it reads true until a setter stores a value.
    /// </summary>
    public bool RecordUndoOnExecute
    {
      set
      {
        _recordUndoOnExec = value;
        _change.EditorOptionsChanged = true;
        TriggerWorkspace();
      }
      get => _recordUndoOnExec ?? true;
    }
    public bool CaptureOutputLineByLine
    {
      set
      {
        _captureStdoutByLine = value;
        _change.EditorOptionsChanged = true;
        TriggerWorkspace();
      }
      get => _captureStdoutByLine ?? false;
    }
    /// <summary>
    /// Stored in RCE.SharedOptions, which every RCEOptions reads through GetOptions, rather than in
    /// the workspace; reads 20 when no layer sets it.
    /// </summary>
    public int MaxRecentFiles
    {
      set
      {
        if (m_workspaceClosed)
        return;
        RCE.SharedOptions.MaxRecentFiles = value;
        OnSharedOptionsChanged();
      }
      get=> GetOptions().MaxRecentFiles ?? 20;
    }


    /// <summary>
    /// Example: with CaptureOutputLineByLine true any requested kind becomes BuildKind.Lines;
    /// otherwise the requested kind is returned unchanged.
    /// </summary>
    public BuildKind GetStreamKind(BuildKind buildKind)
    { return CaptureOutputLineByLine ? BuildKind.Lines : buildKind; }

    private readonly bool _embedded;
    /// <summary>
    /// Launch-time filters; never changed after construction and always yielded before the
    /// workspace filters.
    /// </summary>
    private readonly IEnumerable<BrowserFilter> _filters = Enumerable.Empty<BrowserFilter>();

    /// <summary>
    /// Session-only overlay built by the Toggle methods and merged last in GetEditorOptions; never
    /// saved to the workspace or shared options.
    /// </summary>
    private EditorOptions _editorOptsOverrides = EditorOptions.Empty;
    private readonly OptionsChange _change = new();
    /// <summary>
    /// Launch-time overrides that win in the getters while non-null; each matching setter resets
    /// its field to null.
    /// </summary>
    private bool? _showBrowserOverride;
    private bool? _showConsoleOverride;
    private bool? _showDashboardOverride;
    private bool? _compactDashboardOverride;
    private bool? _compactTabsOverride;
    private bool? _compactBrowserOverride;
    private bool? _compactConsoleOverride;
    private bool? _autoOpenExtEditorsOverride;
    /// <summary>
    /// These hold the value itself: setters store into them instead of clearing them.
    /// </summary>
    private bool? _minimizeOnExec;
    private bool? _recordUndoOnExec;
    private bool? _captureStdoutByLine;

    /// <summary>
    /// A null launch option leaves its override empty, so the stored options apply.
    /// </summary>
    public RCEOptions(RCE rce, Workspace workspace) : base(workspace)
    {
      _embedded = rce.LaunchOptions.Embedded;

      _showBrowserOverride = rce.LaunchOptions.ShowBrowser;
      _showConsoleOverride = rce.LaunchOptions.ShowConsole;
      _autoOpenExtEditorsOverride = rce.LaunchOptions.AutoOpenExternEditors;
      _showDashboardOverride = rce.LaunchOptions.ShowDashboard;
      _compactDashboardOverride = rce.LaunchOptions.CompactDashboard;
      _compactTabsOverride = rce.LaunchOptions.CompactTabs;
      _compactBrowserOverride = rce.LaunchOptions.CompactBrowser;
      _compactConsoleOverride = rce.LaunchOptions.CompactTerminal;
      _minimizeOnExec = rce.LaunchOptions.MinimizeOnExecute;
      _captureStdoutByLine = rce.LaunchOptions.CaptureOutputLineByLine;

      _filters = rce.LaunchOptions.BrowserFilters ?? Enumerable.Empty<BrowserFilter>();

      // The layout bit is marked up front, so the first change reported includes layout.
      _change.LayoutOptionsChanged = true;
      // The events are declared on the RCE type, so these subscriptions keep this instance
      // reachable until Dispose removes them.
      RCE.EditorOptionsChanged += OnSharedOptionsChanged;
      RCE.EditorConfigsChanged += OnSharedConfigsChanged;
    }
    /// <summary>
    /// The setter replaces only the workspace list; launch filters stay and are still yielded
    /// first. The getter is an iterator, so the workspace list is read again on each enumeration.
    /// </summary>
    public IEnumerable<BrowserFilter> BrowserFilters
    {
      set
      {
        if (m_workspaceClosed)
        return;
        Workspace.Options.BrowserFilters = value;
        _change.EditorOptionsChanged = true;
        TriggerWorkspace();
      }
      get
      {
        foreach (var filter in _filters)
        yield return filter;

        var workspace = Workspace.Options.BrowserFilters;
        if (workspace is not null)
        foreach (var filter in workspace)
        yield return filter;
      }
    }
    public EditorOptions GetEditorOptions()
    { return GetOptions().EditorOptions ^ _editorOptsOverrides; }
    /// <summary>
    /// Language-specific editor options are merged between the general options and the session
    /// overlay.
    /// </summary>
    public EditorOptions GetEditorOptions(LanguageSpec langSpec)
    {
      var options = GetOptions();
      return
        options.EditorOptions ^
        options.GetLanguageOptions(langSpec).EditorOptions ^
        _editorOptsOverrides;
    }
    /// <summary>
    /// Appearance and error colours always come from the registry's active theme, replacing the
    /// stored values; the theme object from the options is modified before it is returned.
    /// </summary>
    public EditorTheme GetEditorTheme()
    {
      var theme = GetOptions().EditorTheme;
      var current = ThemeRegistry.ActiveTheme;
      theme.Appearance = current.Appearance;
      theme.ErrorMarker = current.EditorErrorMarker.ToDisplayColor();
      theme.ErrorLine = current.EditorErrorLine.ToDisplayColor();
      return theme;
    }
    public EmbeddedOptions GetEmbeddedOptions()
    { return GetOptions().EmbeddedOptions; }

    /// <summary>
    /// Returns early when the overlay already holds the requested state. Otherwise it merges a
    /// one-field EditorOptions into the overlay and raises an editing change through Trigger,
    /// leaving the workspace and shared options untouched. The other simple Toggle methods follow
    /// the same pattern.
    /// </summary>
    public void ToggleLineNumbers(bool state)
    {
      if (_editorOptsOverrides.LineNumbers == state)
      return;
      _editorOptsOverrides ^= new EditorOptions()
      {
        LineNumbers = state
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleWhiteSpaces(bool state)
    {
      if (_editorOptsOverrides.WhiteSpaces == state)
      return;
      _editorOptsOverrides ^= new EditorOptions()
      {
        WhiteSpaces = state
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleMiniMap(bool state)
    {
      if (_editorOptsOverrides.MiniMap == state)
      return;
      _editorOptsOverrides ^= new EditorOptions()
      {
        MiniMap = state
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleDiagnostics(bool state)
    {
      if (_editorOptsOverrides.Diagnostics == state)
      return;
      _editorOptsOverrides ^= new EditorOptions()
      {
        Diagnostics = state
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleFormatting(bool state)
    {
      if (_editorOptsOverrides.Formatting == state)
      return;
      _editorOptsOverrides ^= new EditorOptions()
      {
        Formatting = state
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleHover(bool state)
    {
      if (_editorOptsOverrides.Hover == state)
      return;
      _editorOptsOverrides ^= new EditorOptions()
      {
        Hover = state
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleCompletion(bool state)
    {
      if (_editorOptsOverrides.Completion == state)
      return;
      _editorOptsOverrides ^= new EditorOptions()
      {
        Completion = state
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    /// <summary>
    /// Completion settings are nested, so the current CompleteOptions are copied, the single field
    /// is merged into the copy, and the copy is merged into the overlay.
    /// </summary>
    public void ToggleWordBasedComplete(bool state)
    {
      if (_editorOptsOverrides.CompleteOptions.WordBased == state)
      return;

      var options = new CompleteOptions(
          _editorOptsOverrides.CompleteOptions);
      options ^= new CompleteOptions() { WordBased = state };
      _editorOptsOverrides ^= new EditorOptions()
      {
        CompleteOptions = options
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleNestedComplete(bool state)
    {
      if (_editorOptsOverrides.CompleteOptions.Nested == state)
      return;
      var options = new CompleteOptions(
          _editorOptsOverrides.CompleteOptions);
      options ^= new CompleteOptions() { Nested = state };
      _editorOptsOverrides ^= new EditorOptions()
      {
        CompleteOptions = options
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }
    public void ToggleSnippetsComplete(bool state)
    {
      if (_editorOptsOverrides.CompleteOptions.Snippets == state)
      return;

      var options = new CompleteOptions(
          _editorOptsOverrides.CompleteOptions);
      options ^= new CompleteOptions() { Snippets = state };
      _editorOptsOverrides ^= new EditorOptions()
      {
        CompleteOptions = options
      };
      _change.EditingOptionsChanged = true;
      Trigger();
    }

    /// <summary>
    /// Merge order is default, then shared, then workspace, using the options types' ^ operator.
    /// </summary>
    private Options GetOptions()
    { return RCE.DefaultOptions ^ RCE.SharedOptions ^ Workspace.Options; }
    /// <summary>
    /// Embedded editors read the layout nested under EmbeddedOptions, others the top-level layout,
    /// matching where OverrideLayout writes.
    /// </summary>
    private LayoutOptions GetLayoutOptions()
    {
      var options = GetOptions();
      return _embedded switch
      {
        true => options.EmbeddedOptions.EditorLayout,
        false => options.EditorLayout
      };
    }
    private void OverrideLayout(LayoutOptions options)
    {
      // The embedded layout lives in the shared options and is announced through RCE, so this path
      // does not check whether the workspace is closed.
      if (_embedded)
      {
        RCE.SharedOptions.EmbeddedOptions.EditorLayout ^= options;
        _change.LayoutOptionsChanged = true;
        RCE.OnSharedOptionsChanged();
        return;
      }

      // Non-embedded writes need an open workspace; the caller has already cleared its override
      // field.
      if (m_workspaceClosed)
      return;
      Workspace.Options.EditorLayout ^= options;
      _change.LayoutOptionsChanged = true;
      TriggerWorkspace();
    }

    /// <summary>
    /// Marks the whole scope, since any shared value may have changed; MaxRecentFiles also calls
    /// this directly.
    /// </summary>
    private void OnSharedOptionsChanged()
    {
      _change.OptionsChanged = true;
      Trigger();
    }
    private void OnSharedConfigsChanged()
    {
      _change.OptionsChanged = true;
      Trigger();
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Removes the static event subscriptions made in the constructor so this instance can be
        // released.
        RCE.EditorConfigsChanged -= OnSharedConfigsChanged;
        RCE.EditorOptionsChanged -= OnSharedOptionsChanged;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Each flag maps to one bit of Scope: assigning either true or false sets the bit, and the
    /// getter only tests for it.
    /// </summary>
    private sealed class OptionsChange : PropertyChange<OptionsScope>, IOptionsChange
    {
      public override OptionsScope Scope { get; protected set; }

      public bool OptionsChanged
      {
        get => Scope.HasFlag(OptionsScope.Any);
        set => Scope |= OptionsScope.Any;
      }
      public bool EditingOptionsChanged
      {
        get => Scope.HasFlag(OptionsScope.EditingOptions);
        set => Scope |= OptionsScope.EditingOptions;
      }
      public bool EditorOptionsChanged
      {
        get => Scope.HasFlag(OptionsScope.EditorOptions);
        set => Scope |= OptionsScope.EditorOptions;
      }
      public bool LayoutOptionsChanged
      {
        get => Scope.HasFlag(OptionsScope.LayoutOptions);
        set => Scope |= OptionsScope.LayoutOptions;
      }

      /// <summary>
      /// Starts with the Any scope.
      /// </summary>
      public OptionsChange() { Scope = OptionsScope.Any; }
    }
  }
}
