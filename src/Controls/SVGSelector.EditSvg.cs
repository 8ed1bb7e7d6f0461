using Eto.Forms;

using Rhino.Runtime.Code.Display;
using Rhino.UI.Internal.TabPanels.Controls;

using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Controls;

public partial class SVGSelector
{
  /// <summary>
  /// Asks for an SVG file for one appearance and shows it on that selector. Cancelling keeps the
  /// current image.
  /// </summary>
  private Svg EditSvg(Svg current, Appearance appearance, PreviewSplitButton selector)
  {
    using var dialog = new OpenFileDialog { Title = "Select Icon" };
    dialog.Filters.Add(new FileFilter("SVG Image (*.svg)", ".svg"));

    if (dialog.ShowDialog(this) != DialogResult.Ok || string.IsNullOrEmpty(dialog.FileName))
      return current ?? Svg.Empty;

    var svg = new Svg(File.ReadAllText(dialog.FileName));
    selector.Image = svg.ToEtoBitmap(_size, appearance);
    OnSelectionChanged(appearance);
    return svg;
  }
}
