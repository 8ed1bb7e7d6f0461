// The host's theme, handed to the editor through CodeEditor.ActiveTheme. The host's art is not
// rebuilt: every icon is a blank image of the asked size.
using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Themes;

namespace Example;

/// <summary>
/// Every icon lookup reports success and hands back a new bitmap that nothing is drawn on. Each
/// colour is chosen from IsDark at the moment it is read, so AppearanceChanged only has to tell the
/// editors to read them again.
/// </summary>
public sealed class HostTheme : Theme
{
    /// <summary>
    /// Both defaults go straight to the base Theme, so a host that creates several of these must
    /// pass a distinct id itself.
    /// </summary>
    public HostTheme(string id = "host", string title = "Host") : base(id, title)
    {
    }

    /// <summary>
    /// The host calls this when its dark mode changed: the editors restyle from this theme.
    /// </summary>
    public void AppearanceChanged() => OnThemeChanged();

    /// <summary>
    /// Evaluated on every colour read rather than cached, so a change to IsDark shows on the next
    /// read without a new theme instance.
    /// </summary>
    private Color Pick(Color light, Color dark) => IsDark ? dark : light;

    /// <summary>
    /// Compact and Menu both give 16x16 and every other value, Default included, gives 24x24, so a
    /// request for IconSize.Default gets a 24-pixel icon.
    /// </summary>
    public override Size GetIconSize(IconSize iconSize) => iconSize switch
    {
        IconSize.Compact => new Size(16, 16),
        IconSize.Menu => new Size(16, 16),
        _ => new Size(24, 24),
    };

    /// <summary>
    /// Always returns true, so every lookup counts as found. Math.Max clamps each side to at least
    /// 1, so a render size of 0x0 or a negative width still yields a 1x1 bitmap.
    /// </summary>
    private bool Blank(Size size, out Icon icon)
    {
        icon = new Icon(1f, new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppRgba));
        return true;
    }

    /// <summary>
    /// These overloads take their size only from GetIconSize. The id, target and style are ignored.
    /// The string and severity overloads default to IconSize.Default (24x24), while the others
    /// default to IconSize.Compact (16x16), so omitting the size gives different results.
    /// </summary>
    public override bool TryGetIcon(string id, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(GetIconSize(iconSize), out icon);
    public override bool TryGetIcon(Uri uri, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact) => Blank(GetIconSize(iconSize), out icon);
    public override bool TryGetIcon(LanguageSpec langSpec, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact) => Blank(GetIconSize(iconSize), out icon);
    public override bool TryGetIcon(ILibrary library, ILibraryPath path, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact) => Blank(GetIconSize(iconSize), out icon);
    public override bool TryGetIcon(IProject project, ProjectPath path, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact) => Blank(GetIconSize(iconSize), out icon);
    public override bool TryGetIcon(EditorLibrary library, EditorLibraryPath path, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact) => Blank(GetIconSize(iconSize), out icon);
    public override bool TryGetIcon(EditorLibrary library, EditorLibraryEntry entry, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Compact) => Blank(GetIconSize(iconSize), out icon);
    public override bool TryGetIcon(DiagnosticSeverity severity, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(GetIconSize(iconSize), out icon);

    /// <summary>
    /// These overloads use renderSize as given and ignore both iconSize and iconStyle, so a 20x20
    /// render size gives a 20x20 bitmap whatever size kind is passed.
    /// </summary>
    public override bool TryGetIcon(string id, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);
    public override bool TryGetIcon(Uri uri, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);
    public override bool TryGetIcon(LanguageSpec langSpec, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);
    public override bool TryGetIcon(ILibrary library, ILibraryPath path, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);
    public override bool TryGetIcon(IProject project, ProjectPath path, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);
    public override bool TryGetIcon(EditorLibrary library, EditorLibraryPath path, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);
    public override bool TryGetIcon(EditorLibrary library, EditorLibraryEntry entry, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);
    public override bool TryGetIcon(DiagnosticSeverity severity, Size renderSize, out Icon icon, IconStyle iconStyle = IconStyle.Default, IconSize iconSize = IconSize.Default) => Blank(renderSize, out icon);

    /// <summary>
    /// Only a uri whose original text ends in a slash gets "folder". A null uri makes the
    /// comparison null == true, which is false, so it gets "file".
    /// </summary>
    public override string GetIconId(Uri uri) => uri?.OriginalString.EndsWith("/") == true ? "folder" : "file";
    /// <summary>
    /// A null spec or id interpolates as empty text, giving just "language.".
    /// </summary>
    public override string GetIconId(LanguageSpec langSpec) => $"language.{langSpec?.Id}";
    public override string GetIconId(ILibrary library, ILibraryPath path) => "folder";
    public override string GetIconId(IProject project, ProjectPath path) => "folder";
    public override string GetIconId(EditorLibrary library, EditorLibraryPath path) => "help.path";
    public override string GetIconId(EditorLibrary library, EditorLibraryEntry entry) => "help.entry";
    /// <summary>
    /// The enum member's name is lowercased, so a member named Warning would give
    /// "diagnostic.warning".
    /// </summary>
    public override string GetIconId(DiagnosticSeverity severity) => $"diagnostic.{severity.ToString().ToLowerInvariant()}";

    /// <summary>
    /// Each Pick call takes the light-mode colour first and the dark-mode colour second.
    /// </summary>
    public override Color FieldColor => Pick(Colors.White, Color.FromRgb(0x1e1e1e));
    public override Color TrayColor => Pick(Color.FromRgb(0xf0f0f0), Color.FromRgb(0x2d2d2d));
    public override Color BorderColor => Pick(Color.FromRgb(0xd0d0d0), Color.FromRgb(0x3c3c3c));
    public override Color PromptFieldColor => Pick(Colors.White, Color.FromRgb(0x252526));
    public override Color PromptInputColor => Pick(Color.FromRgb(0xf7f7f7), Color.FromRgb(0x333333));
    public override Color PromptInputGroupTextColor => Pick(Color.FromRgb(0x707070), Color.FromRgb(0xa0a0a0));
    public override Color PromptInputGroupColor => Pick(Color.FromRgb(0xe8e8e8), Color.FromRgb(0x383838));
    public override Color EntryFieldColor => Pick(Colors.White, Color.FromRgb(0x252526));
    public override Color ActiveEntryFieldColor => Pick(Color.FromRgb(0xe5f1fb), Color.FromRgb(0x094771));
    public override Color TabColor => Pick(Color.FromRgb(0xececec), Color.FromRgb(0x2d2d2d));
    public override Color ActiveTabColor => Pick(Colors.White, Color.FromRgb(0x1e1e1e));
    public override Color TextColor => Pick(Colors.Black, Color.FromRgb(0xd4d4d4));
    public override Color ActiveTextColor => Pick(Colors.Black, Colors.White);
    public override Color AccentTextColor => Pick(Color.FromRgb(0x0066cc), Color.FromRgb(0x3794ff));
    public override Color AccentActiveTextColor => Pick(Color.FromRgb(0x004c99), Color.FromRgb(0x75beff));
    public override Color TrayTextColor => Pick(Color.FromRgb(0x404040), Color.FromRgb(0xcccccc));
    public override Color MessageTextColor => Pick(Colors.Black, Colors.White);
    /// <summary>
    /// The message colours below are fixed and are the same in light and dark mode.
    /// </summary>
    public override Color MessageOkColor => Color.FromRgb(0x2e7d32);
    public override Color MessageErrorColor => Color.FromRgb(0xc62828);
    public override Color MessageWarningColor => Color.FromRgb(0xef6c00);
    public override Color MessageInfoColor => Color.FromRgb(0x1565c0);
    public override Color MessageRestoreColor => Color.FromRgb(0x6a1b9a);
    public override Color MessagePlayColor => Color.FromRgb(0x2e7d32);
    public override Color MessageDebugColor => Color.FromRgb(0xf9a825);
    public override Color MessageProfileColor => Color.FromRgb(0x00838f);
    /// <summary>
    /// Only the terminal background follows the mode. The terminal's error colour below stays
    /// fixed.
    /// </summary>
    public override Color TerminalBackgroundColor => Pick(Colors.White, Color.FromRgb(0x181818));
    public override Color TerminalErrorColor => Color.FromRgb(0xc62828);
    public override Color EditorErrorMessage => Color.FromRgb(0xc62828);
    public override Color EditorErrorMarker => Color.FromRgb(0xe53935);
    /// <summary>
    /// Eto takes red, green, blue, then alpha here. This uses the marker's red, green and blue with
    /// an alpha of 0x30 out of 255, so the line's text stays visible through the tint.
    /// </summary>
    public override Color EditorErrorLine => Color.FromArgb(0xe5, 0x39, 0x35, 0x30);
    public override Color PreviewTabColor => Pick(Color.FromRgb(0xfff8e1), Color.FromRgb(0x3a3420));
    /// <summary>
    /// The preview tab's border stays fixed while its fill and editor background switch with the
    /// mode.
    /// </summary>
    public override Color PreviewTabBorderColor => Color.FromRgb(0xffb300);
    public override Color PreviewTabEditorBackgroundColor => Pick(Color.FromRgb(0xfffdf5), Color.FromRgb(0x222018));
}
