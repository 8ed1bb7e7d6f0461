// Stand-in for the host's code runtime (Rhino.Runtime.Code.Editing): the editor's option layers.
// A null value is "not set"; a ^ b and a | b give b's set values over a's, a & b keeps the
// values both agree on.
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editing;

/// <summary>
/// Editor feature switches.
/// </summary>
public partial class EditorOptions : IEquatable<EditorOptions>
{
    public EditorOptions()
    {
    }

    public EditorOptions(EditorOptions other)
    {
        if (other is null)
            return;
        Completion = other.Completion;
        Diagnostics = other.Diagnostics;
        Formatting = other.Formatting;
        Hover = other.Hover;
        IndentationGuides = other.IndentationGuides;
        LineNumbers = other.LineNumbers;
        MiniMap = other.MiniMap;
        WhiteSpaceIndent = other.WhiteSpaceIndent;
        WhiteSpaces = other.WhiteSpaces;
        CompleteOptions = other.CompleteOptions;
        DiagnoseOptions = other.DiagnoseOptions;
    }

    /// <summary>
    /// Nothing set (a new instance each time, as options are mutable).
    /// </summary>
    public static EditorOptions Empty => new();

    public bool? Completion { get; set; }
    public bool? Diagnostics { get; set; }
    public bool? Formatting { get; set; }
    public bool? Hover { get; set; }
    public bool? IndentationGuides { get; set; }
    public bool? LineNumbers { get; set; }
    public bool? MiniMap { get; set; }
    public bool? WhiteSpaceIndent { get; set; }
    public bool? WhiteSpaces { get; set; }
    public CompleteOptions CompleteOptions { get; set; } = new();
    public DiagnoseOptions DiagnoseOptions { get; set; } = new();

    public static EditorOptions operator ^(EditorOptions a, EditorOptions b) => Over(a, b);

    public static EditorOptions operator |(EditorOptions a, EditorOptions b) => Over(a, b);

    public static EditorOptions operator &(EditorOptions a, EditorOptions b)
    {
        if (a is null || b is null)
            return a ?? b;
        return new EditorOptions
        {
            Completion = Layers.Both(a.Completion, b.Completion),
            Diagnostics = Layers.Both(a.Diagnostics, b.Diagnostics),
            Formatting = Layers.Both(a.Formatting, b.Formatting),
            Hover = Layers.Both(a.Hover, b.Hover),
            IndentationGuides = Layers.Both(a.IndentationGuides, b.IndentationGuides),
            LineNumbers = Layers.Both(a.LineNumbers, b.LineNumbers),
            MiniMap = Layers.Both(a.MiniMap, b.MiniMap),
            WhiteSpaceIndent = Layers.Both(a.WhiteSpaceIndent, b.WhiteSpaceIndent),
            WhiteSpaces = Layers.Both(a.WhiteSpaces, b.WhiteSpaces),
            CompleteOptions = Equals(a.CompleteOptions, b.CompleteOptions) ? a.CompleteOptions : new CompleteOptions(),
            DiagnoseOptions = Equals(a.DiagnoseOptions, b.DiagnoseOptions) ? a.DiagnoseOptions : new DiagnoseOptions(),
        };
    }

    private static EditorOptions Over(EditorOptions a, EditorOptions b)
    {
        if (a is null || b is null)
            return a ?? b;
        return new EditorOptions
        {
            Completion = b.Completion ?? a.Completion,
            Diagnostics = b.Diagnostics ?? a.Diagnostics,
            Formatting = b.Formatting ?? a.Formatting,
            Hover = b.Hover ?? a.Hover,
            IndentationGuides = b.IndentationGuides ?? a.IndentationGuides,
            LineNumbers = b.LineNumbers ?? a.LineNumbers,
            MiniMap = b.MiniMap ?? a.MiniMap,
            WhiteSpaceIndent = b.WhiteSpaceIndent ?? a.WhiteSpaceIndent,
            WhiteSpaces = b.WhiteSpaces ?? a.WhiteSpaces,
            CompleteOptions = a.CompleteOptions is null || b.CompleteOptions is null ? b.CompleteOptions ?? a.CompleteOptions : a.CompleteOptions ^ b.CompleteOptions,
            DiagnoseOptions = a.DiagnoseOptions is null || b.DiagnoseOptions is null ? b.DiagnoseOptions ?? a.DiagnoseOptions : a.DiagnoseOptions ^ b.DiagnoseOptions,
        };
    }

    public bool Equals(EditorOptions other) =>
        other is not null
        && Completion == other.Completion && Diagnostics == other.Diagnostics && Formatting == other.Formatting
        && Hover == other.Hover && IndentationGuides == other.IndentationGuides && LineNumbers == other.LineNumbers
        && MiniMap == other.MiniMap && WhiteSpaceIndent == other.WhiteSpaceIndent && WhiteSpaces == other.WhiteSpaces
        && Equals(CompleteOptions, other.CompleteOptions) && Equals(DiagnoseOptions, other.DiagnoseOptions);

    public override bool Equals(object obj) => obj is EditorOptions other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        hash.Add(Completion);
        hash.Add(Diagnostics);
        hash.Add(Formatting);
        hash.Add(Hover);
        hash.Add(IndentationGuides);
        hash.Add(LineNumbers);
        hash.Add(MiniMap);
        hash.Add(WhiteSpaceIndent);
        hash.Add(WhiteSpaces);
        hash.Add(CompleteOptions);
        hash.Add(DiagnoseOptions);
        return hash.ToHashCode();
    }

    public static bool operator ==(EditorOptions a, EditorOptions b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(EditorOptions a, EditorOptions b) => !(a == b);
}

/// <summary>
/// The editor's look: appearance, font and error colors.
/// </summary>
public partial class EditorTheme : IEquatable<EditorTheme>
{
    public EditorTheme()
    {
    }

    public EditorTheme(EditorTheme other)
    {
        if (other is null)
            return;
        Appearance = other.Appearance;
        Font = other.Font;
        ErrorMarker = other.ErrorMarker;
        ErrorLine = other.ErrorLine;
    }

    /// <summary>
    /// Nothing set (a new instance each time, as themes are mutable).
    /// </summary>
    public static EditorTheme Empty => new();

    public Appearance? Appearance { get; set; }
    public Font? Font { get; set; }
    public Color? ErrorMarker { get; set; }
    public Color? ErrorLine { get; set; }

    public static EditorTheme operator ^(EditorTheme a, EditorTheme b) => Over(a, b);

    public static EditorTheme operator |(EditorTheme a, EditorTheme b) => Over(a, b);

    public static EditorTheme operator &(EditorTheme a, EditorTheme b)
    {
        if (a is null || b is null)
            return a ?? b;
        return new EditorTheme
        {
            Appearance = Layers.Both(a.Appearance, b.Appearance),
            Font = Layers.Both(a.Font, b.Font),
            ErrorMarker = Layers.Both(a.ErrorMarker, b.ErrorMarker),
            ErrorLine = Layers.Both(a.ErrorLine, b.ErrorLine),
        };
    }

    private static EditorTheme Over(EditorTheme a, EditorTheme b)
    {
        if (a is null || b is null)
            return a ?? b;
        return new EditorTheme
        {
            Appearance = b.Appearance ?? a.Appearance,
            Font = b.Font ?? a.Font,
            ErrorMarker = b.ErrorMarker ?? a.ErrorMarker,
            ErrorLine = b.ErrorLine ?? a.ErrorLine,
        };
    }

    public bool Equals(EditorTheme other) =>
        other is not null && Appearance == other.Appearance && Nullable.Equals(Font, other.Font)
        && Nullable.Equals(ErrorMarker, other.ErrorMarker) && Nullable.Equals(ErrorLine, other.ErrorLine);

    public override bool Equals(object obj) => obj is EditorTheme other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(Appearance, Font, ErrorMarker, ErrorLine);
    public static bool operator ==(EditorTheme a, EditorTheme b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(EditorTheme a, EditorTheme b) => !(a == b);
}

internal static class Layers
{
    public static T? Both<T>(T? a, T? b) where T : struct => Nullable.Equals(a, b) ? a : null;

}
