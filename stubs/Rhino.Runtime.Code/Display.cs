// Stand-in for the host's code runtime (Rhino.Runtime.Code.Display): appearance, images, colors,
// fonts and light/dark URIs as plain data.
using System.Text.Json.Serialization;

namespace Rhino.Runtime.Code.Display;

public enum Appearance
{
    Light,
    Dark,
}

public abstract class DisplayImage
{
}

public sealed class Svg : DisplayImage
{
    public Svg(string svgData) => SvgData = svgData ?? string.Empty;

    public static Svg Empty { get; } = new(string.Empty);

    public string SvgData { get; }

    public bool IsEmpty => SvgData.Length == 0;
}

/// <summary>
/// A bitmap as 32-bit pixel bytes, <see cref="Width"/> pixels a row.
/// </summary>
public sealed class Bitmap : DisplayImage
{
    public Bitmap(byte[] bytes, int width)
    {
        Bytes = bytes ?? Array.Empty<byte>();
        Width = width;
        Height = width > 0 ? Bytes.Length / 4 / width : 0;
    }

    public static Bitmap Empty { get; } = new(Array.Empty<byte>(), 0);

    public byte[] Bytes { get; }
    public int Width { get; }
    public int Height { get; }
}

/// <summary>
/// A light and a dark image.
/// </summary>
public sealed class ImageSet
{
    public ImageSet(DisplayImage light, DisplayImage dark)
    {
        Light = light;
        Dark = dark;
    }

    public static ImageSet Empty { get; } = new(Svg.Empty, Svg.Empty);

    public DisplayImage Light { get; }
    public DisplayImage Dark { get; }

    public ImageSet With(Appearance appearance, DisplayImage image) =>
        appearance == Appearance.Dark ? new ImageSet(Light, image) : new ImageSet(image, Dark);
}

public readonly struct Color
{
    [JsonConstructor]
    public Color(byte alpha, byte red, byte green, byte blue)
    {
        Alpha = alpha;
        Red = red;
        Green = green;
        Blue = blue;
    }

    public byte Alpha { get; }
    public byte Red { get; }
    public byte Green { get; }
    public byte Blue { get; }
}

public readonly struct Font
{
    public Font(string family, float size) : this(family, size, null)
    {
    }

    [JsonConstructor]
    public Font(string family, float size, string style)
    {
        Family = family;
        Size = size;
        Style = style;
    }

    public string Family { get; }
    public float Size { get; }
    public string Style { get; }
    public bool IsStyled => !string.IsNullOrEmpty(Style);
}

/// <summary>
/// A URI for each appearance (help pages for light and dark).
/// </summary>
public sealed class UriSet
{
    public UriSet(Uri light, Uri dark)
    {
        Light = light;
        Dark = dark;
    }

    public Uri Light { get; }
    public Uri Dark { get; }
    public bool HasUri => Light is not null || Dark is not null;

    /// <summary>
    /// The URI of the appearance, else the other one.
    /// </summary>
    public Uri GetUri(Appearance appearance) => appearance == Appearance.Dark ? Dark ?? Light : Light ?? Dark;
}
