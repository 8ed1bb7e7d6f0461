// Stand-in for the host's UI library (Rhino.UI): the host's SVG renderer is not rebuilt; an
// SVG becomes a blank bitmap of the asked size.
namespace Rhino.UI;

public static class ImageResources
{
    public static Eto.Drawing.Bitmap CreateEtoBitmap(string svgData, int width, int height, bool lightAppearance)
    {
        return new Eto.Drawing.Bitmap(Math.Max(1, width), Math.Max(1, height), Eto.Drawing.PixelFormat.Format32bppRgba);
    }
}
