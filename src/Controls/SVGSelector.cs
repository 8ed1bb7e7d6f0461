/*
 * Lets the user pick light and dark SVG icons through two preview split buttons. Each button has
 * Edit and Remove items in its context menu. The current pair is kept in Svgs, and every edit or
 * removal replaces it with the result of With for one appearance. A click on a button or on its
 * Edit item sends that appearance's current Svg and button to EditSvg. Remove stores Svg.Empty in
 * that slot and shows an empty Svg's preview at the selector's size.
 */
using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Display;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels.Controls;

using RhinoCodeEditor.Extensions;

using System;

namespace RhinoCodeEditor.Controls;

public partial class SVGSelector : BasePanel
{
  #region Private Fields

  private readonly PreviewSplitButton _lightIconSelector;
  private readonly PreviewSplitButton _darkIconSelector;
  private readonly Size _size;
  private readonly bool _sizeSpecific;

  #endregion

  #region Public Properties
  public ImageSet Svgs { get; private set; } = ImageSet.Empty;

  #endregion

  #region Public Events

  public event SVGSelectorEventHandler SelectionChanged;

  #endregion

  #region Constructors

  /// <summary>
  /// Defaults to a 24 by 24 preview size.
  /// </summary>
  public SVGSelector(ImageSet images)
    : this(images, 24, 24)
  {
  }

  public SVGSelector(ImageSet images, int width, int height, bool specificSize = false)
  {
    _size = new Size(width, height);
    _sizeSpecific = specificSize;
    _lightIconSelector = new PreviewSplitButton(width);
    _darkIconSelector = new PreviewSplitButton(height, true);

    Content = new StackLayout
    {
      Spacing = 5,
      Orientation = Orientation.Horizontal,
      VerticalContentAlignment = VerticalAlignment.Top,
      HorizontalContentAlignment = HorizontalAlignment.Center,
      Items =
      {
        null,
        _lightIconSelector,
        _darkIconSelector,
      }
    };

    // Each menu item uses its own localization id, even where the light and dark items share the
    // same English text.
    var editLight = new ButtonMenuItem { Text = Localization.LocalizeString("Edit Icon", 95) };
    var editDark = new ButtonMenuItem { Text = Localization.LocalizeString("Edit Icon", 97) };

    var removeLight = new ButtonMenuItem { Text = Localization.LocalizeString("Remove Icon", 377) };
    var removeDark = new ButtonMenuItem { Text = Localization.LocalizeString("Remove Icon", 378) };

    var lightContext = new ContextMenu();
    lightContext.Items.Add(editLight);
    lightContext.Items.Add(removeLight);
    _lightIconSelector.RegisterContextMenu(lightContext);

    var darkContext = new ContextMenu();
    darkContext.Items.Add(editDark);
    darkContext.Items.Add(removeDark);
    _darkIconSelector.RegisterContextMenu(darkContext);

    // Anything in the image set that is not an Svg, null included, becomes Svg.Empty. The previews
    // and Svgs therefore always start from two Svg values.
    var lightSvg = images.Light is Svg svgLight ? svgLight : Svg.Empty;
    var darkSvg = images.Dark is Svg svgDark ? svgDark : Svg.Empty;

    _lightIconSelector.Image = lightSvg.ToEtoBitmap(_size);
    // The dark preview is rendered with Appearance.Dark; the light one uses ToEtoBitmap's default
    // appearance.
    _darkIconSelector.Image = darkSvg.ToEtoBitmap(_size, Appearance.Dark);
    Svgs = new ImageSet(lightSvg, darkSvg);

    // Each appearance has one handler shared by its button and its Edit item, so both paths edit
    // the same way.
    _lightIconSelector.Click += OnLightClick;
    _darkIconSelector.Click += OnDarkClick;
    editLight.Click += OnLightClick;
    editDark.Click += OnDarkClick;
    removeLight.Click += OnRemoveLight;
    removeDark.Click += OnRemoveDark;
  }

  #endregion

  #region Protected Methods

  protected virtual void OnSelectionChanged(Appearance appearance)
  {
    SelectionChanged?.Invoke(this, appearance);
  }

  #endregion

  #region Private Methods

  private void OnLightClick(object? sender, EventArgs e)
  {
    var svg = EditSvg(Svgs.Light as Svg, Appearance.Light, _lightIconSelector);
    // The result of With is assigned back to Svgs, which keeps the dark slot and replaces only the
    // light one.
    Svgs = Svgs.With(Appearance.Light, svg);
  }

  private void OnDarkClick(object? sender, EventArgs e)
  {
    var svg = EditSvg(Svgs.Dark as Svg, Appearance.Dark, _darkIconSelector);
    Svgs = Svgs.With(Appearance.Dark, svg);
  }
  private void OnRemoveLight(object? sender, EventArgs e)
  {
    _lightIconSelector.Image = Svg.Empty.ToEtoBitmap(_size);
    // Storing Svg.Empty, not null, keeps Svgs.Light castable to Svg when it is edited later.
    Svgs = Svgs.With(Appearance.Light, Svg.Empty);
  }

  private void OnRemoveDark(object? sender, EventArgs e)
  {
    _darkIconSelector.Image = Svg.Empty.ToEtoBitmap(_size, Appearance.Dark);
    Svgs = Svgs.With(Appearance.Dark, Svg.Empty);
  }

  #endregion
}
