/*
 * Defines the abstract contract every theme meets, made of shared layout sizes, icon lookups and
 * colors, plus a static registry of registered themes. The registry tracks one active theme. It
 * raises ActiveThemeChanged when that theme is switched, or when the active theme raises its own
 * Changed event. Themes are identified only by Id: equality and hashing use it, so the registry
 * treats two instances with the same Id as one theme. Light or dark appearance comes from the
 * host's dark-mode flag, not from the theme.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Color = Eto.Drawing.Color;

namespace RhinoCodeEditor.Themes
{
  public abstract class Theme
  {
    #region Public properties

    /// <summary>
    /// For example, the minimum window size is 450 by 400 on Mac and 450 by 350 on other systems.
    /// </summary>
    public static Size WindowMinimumSize => RhinoCode.TargetOS == TargetOS.Mac ? new Size(450, 400) : new Size(450, 350);
    /// <summary>
    /// The grab bar is 2 pixels wide on Mac and 4 elsewhere.
    /// </summary>
    public static int SplitterGrabBarWidth => RhinoCode.TargetOS == TargetOS.Mac ? 2 : 4;
    /// <summary>
    /// These layout values are static, so every theme shares them.
    /// </summary>
    public static int LayoutPadding { get; } = 5;
    public static int LayoutSpacing { get; } = 5;
    public static int HeaderHeight { get; } = 30;
    public static int TrayHeight { get; } = 25;
    public static int ItemHeight { get; } = 25;
    public static int ItemGroupHeight { get; } = 20;
    public static int DashboardHeight { get; } = 38;
    public static int DashboardCompactHeight { get; } = 30;
    public static int MinBrowserWidth { get; } = 250;
    public static int MinCodeEditorWidth { get; } = 200;
    public static int MinCodeEditorHeight { get; } = 50;
    public static int MinConsoleHeight { get; } = 200;
    public static int MinBrowserPanelWidth { get; } = 200;
    public static Padding ConsoleTrayPadding { get; } = new(5);
    public string Id { get; }
    public string Title { get; }
    /// <summary>
    /// These read the registry, so every theme reports the host's current mode, checked again on
    /// each read, whatever its own colors are.
    /// </summary>
    public Appearance Appearance => ThemeRegistry.Appearance;
    public bool IsLight => ThemeRegistry.IsLight;
    public bool IsDark => ThemeRegistry.IsDark;

    #endregion

    #region Public methods

    /// <summary>
    /// Without a render size, the string and severity overloads default to IconSize.Default and the
    /// others to IconSize.Compact. Leaving out iconSize therefore gives different sizes depending
    /// on the overload.
    /// </summary>
    public abstract bool TryGetIcon(string id, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(Uri uri, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);
    public abstract bool TryGetIcon(LanguageSpec langSpec, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);
    public abstract bool TryGetIcon(ILibrary library, ILibraryPath path, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);
    public abstract bool TryGetIcon(IProject project, ProjectPath path, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);
    public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryPath path, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);
    public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryEntry entry, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact);
    public abstract bool TryGetIcon(DiagnosticSeverity severity, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    
    /// <summary>
    /// Every overload that takes a render size defaults to IconSize.Default.
    /// </summary>
    public abstract bool TryGetIcon(string id, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(Uri uri, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(LanguageSpec langSpec, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(ILibrary library, ILibraryPath path, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(IProject project, ProjectPath path, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryPath path, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(EditorLibrary library, EditorLibraryEntry entry, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);
    public abstract bool TryGetIcon(DiagnosticSeverity severity, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default);

    /// <summary>
    /// There is no string overload, because a string id is already an icon id for TryGetIcon.
    /// </summary>
    public abstract string GetIconId(Uri uri);
    public abstract string GetIconId(LanguageSpec langSpec);
    public abstract string GetIconId(ILibrary library, ILibraryPath path);
    public abstract string GetIconId(IProject project, ProjectPath path);
    public abstract string GetIconId(EditorLibrary library, EditorLibraryPath path);
    public abstract string GetIconId(EditorLibrary library, EditorLibraryEntry entry);
    public abstract string GetIconId(DiagnosticSeverity severity);

    public abstract Size GetIconSize(IconSize iconSize);

    #endregion

    #region Public events

    /// <summary>
    /// Raised through OnThemeChanged. ThemeRegistry subscribes when the theme is first registered.
    /// </summary>
    public event ThemeChanged Changed;

    #endregion

    #region Protected methods

    /// <summary>
    /// Id and Title are fixed here. Id also decides equality and the hash code, so it cannot change
    /// after registration.
    /// </summary>
    public Theme(string id, string title)
    {
      Id = id;
      Title = title;
    }

    /// <summary>
    /// Subclasses call this to announce a change. The registry passes it on only if this theme is
    /// the active one.
    /// </summary>
    protected virtual void OnThemeChanged() => Changed?.Invoke(this);

    #endregion

    #region Public colors

    /// <summary>
    /// Each concrete theme supplies every color. The base class has no defaults.
    /// </summary>
    public abstract Color FieldColor { get; }
    public abstract Color TrayColor { get; }
    public abstract Color BorderColor { get; }
    public abstract Color PromptFieldColor { get; }
    public abstract Color PromptInputColor { get; }
    public abstract Color PromptInputGroupTextColor { get; }
    public abstract Color PromptInputGroupColor { get; }
    public abstract Color EntryFieldColor { get; }
    public abstract Color ActiveEntryFieldColor { get; }
    public abstract Color TabColor { get; }
    public abstract Color ActiveTabColor { get; }
    public abstract Color TextColor { get; }
    public abstract Color ActiveTextColor { get; }
    public abstract Color AccentTextColor { get; }
    public abstract Color AccentActiveTextColor { get; }
    public abstract Color TrayTextColor { get; }
    public abstract Color MessageTextColor { get; }
    public abstract Color MessageOkColor { get; }
    public abstract Color MessageErrorColor { get; }
    public abstract Color MessageWarningColor { get; }
    public abstract Color MessageInfoColor { get; }
    public abstract Color MessageRestoreColor { get; }
    public abstract Color MessagePlayColor { get; }
    public abstract Color MessageDebugColor { get; }
    public abstract Color MessageProfileColor { get; }
    public abstract Color TerminalBackgroundColor { get; }
    public abstract Color TerminalErrorColor { get; }
    public abstract Color EditorErrorMessage { get; }
    public abstract Color EditorErrorMarker { get; }
    public abstract Color EditorErrorLine { get; }
    public abstract Color PreviewTabColor { get; }
    public abstract Color PreviewTabBorderColor { get; }
    public abstract Color PreviewTabEditorBackgroundColor { get; }

    #endregion

    #region Equality

    /// <summary>
    /// Compares only Id, with ordinal string equality. Null gives false, and two distinct instances
    /// with the same Id are equal.
    /// </summary>
    public bool Equals(Theme other)
    {
      if (other == null)
        return false;
      return Id == other.Id;
    }

    public override bool Equals(object obj) => Equals(obj as Theme);
    /// <summary>
    /// The hash is taken from Id to match Equals, which the registry's HashSet relies on.
    /// </summary>
    public override int GetHashCode() => Id.GetHashCode();

    #endregion
  }

  /// <summary>
  /// Keeps every registered theme for the life of the process. Nothing here removes a theme.
  /// </summary>
  static class ThemeRegistry
  {
    #region Private fields

    private static readonly System.Collections.Generic.HashSet<Theme> s_themes = new();

    #endregion

    #region Public properties

    /// <summary>
    /// Worked out again on each read, so it follows the host when dark mode changes.
    /// </summary>
    public static Appearance Appearance => HostUtils.RunningInDarkMode ? Appearance.Dark : Appearance.Light;
    /// <summary>
    /// Each read returns a new object carrying the current Appearance.
    /// </summary>
    public static StorageSiteTheme StorageSiteTheme => new() { Appearance = Appearance };
    /// <summary>
    /// Null until the first activation succeeds.
    /// </summary>
    public static Theme ActiveTheme { get; private set; }
    public static System.Collections.Generic.IEnumerable<Theme> Themes => s_themes;
    public static bool IsLight => Appearance == Appearance.Light;
    public static bool IsDark => Appearance == Appearance.Dark;

    #endregion

    #region Public methods

    /// <summary>
    /// Returns true if the Id was already registered or the theme was added. Null throws
    /// ArgumentNullException.
    /// </summary>
    public static bool RegisterTheme(Theme theme, bool activate = true)
    {
      if (theme == null)
        throw new ArgumentNullException(nameof(theme));
      // For a duplicate Id the new instance is not stored and gets no second Changed subscription.
      // Activation then picks the theme already registered under that Id.
      if (s_themes.FirstOrDefault(t => t.Id == theme.Id) != null)
      {
        if (activate)
          Activate(theme.Id);

        return true;
      }

      // Activation runs before the subscription, so ActiveThemeChanged is raised once, by
      // Activate.
      if (s_themes.Add(theme))
      {
        if (activate)
          Activate(theme.Id);

        theme.Changed += OnThemeChanged;
        return true;
      }

      return false;
    }

    public static Theme OfIdentity(string id)
    {
      if (!string.IsNullOrEmpty(id))
      {
        var t = s_themes.FirstOrDefault(t => t.Id == id);
        if (t != null)
          return t;
      }
      // An unknown, null or empty id falls back to whichever theme the set enumerates first. With
      // no themes registered, First throws InvalidOperationException.
      return s_themes.First();
    }
    /// <summary>
    /// Returns false and leaves ActiveTheme unchanged for an unregistered id. It returns true
    /// without raising the event if that theme is already active.
    /// </summary>
    public static bool Activate(string id)
    {
      var t = s_themes.FirstOrDefault(t => t.Id == id);
      if (t != null)
      {
        var active = ActiveTheme;
        if (active != null && active.Id == id)
          return true;

        Activate(t);
        return true;
      }
      return false;
    }

    #endregion

    #region Private methods

    private static void OnThemeChanged(Theme theme)
    {
      var active = ActiveTheme;
      // Compares by Id, so changes from themes that are not active are ignored.
      if (active != null && active.Id == theme.Id)
        ActiveThemeChanged?.Invoke();
    }

    private static void Activate(Theme theme)
    {
      ActiveTheme = theme;
      // Raises the event with no checks. The public Activate overload is where the guard against
      // repeated activation lives.
      ActiveThemeChanged?.Invoke();
    }

    #endregion

    #region Public events

    /// <summary>
    /// Handlers get no arguments and read ActiveTheme for the new theme.
    /// </summary>
    public static event ThemeRegistryActiveThemeHandler ActiveThemeChanged;

    #endregion
  }
}
