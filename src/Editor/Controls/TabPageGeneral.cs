/*
 * Builds the General options page. It always holds an editor font picker, and when the editor runs
 * embedded it adds a group of tri-state layout selectors. The constructor fills the controls from
 * the default and shared options, UpdateOptions writes their values back into the shared options,
 * and ResetOptions returns the controls to their defaults without writing anything. The font
 * picker and selectors are field initializers, so they exist before the constructor body runs.
 */
#region Usings

using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Extensions;
using static Rhino.UI.Localization;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents a general options page
/// </summary>
sealed class TabPageGeneral : BaseTabPageOptions
{
  public TabPageGeneral(RCE rce)
  {
    // Captured once; every later method branches on this value, so the embedded controls are
    // filled, saved and reset only when the page was built embedded.
    _embedded = rce.LaunchOptions.Embedded;

    Text = LocalizeString("General", 392);
    // RCE.DefaultOptions and RCE.SharedOptions are combined through their ^ operator; only the
    // result's editor theme font is read here.
    var options = RCE.DefaultOptions ^ RCE.SharedOptions;
    // Check for a specific font
    if (options.EditorTheme.Font.HasValue)
    {
      // Has a specific font
      _fontPicker.Value = options.EditorTheme.Font.Value.ToEtoFont();
    }
    else _fontPicker.Enabled = false;

    // Page content
    var content = new TableLayout()
    {
      Style = "dialogs.tableContent",
      Rows =
      {
        // Editor options
        new GroupBox()
        {
          Text = LocalizeString("Editor Options", 495),
          Content = new TableLayout()
          {
            Style = "dialogs.tableContent",
            Rows =
            {
              // Editor font selector
              new StackLayout()
              {
                Style = "dialogs.horizStackLayout",
                Items =
                {
                  new Label()
                  {
                    Text = LocalizeString("Font", 496),
                    VerticalAlignment = VerticalAlignment.Center
                  },
                  _fontPicker
                }
              },
            }
          },
        },
        null
      }
    };

    // Each selector first gets the default as its DefaultValue, so its default entry names that
    // answer, then gets Set with the shared value. A null shared value selects the default entry.
    if (_embedded)
    {
      var defopt = RCE.DefaultOptions.EmbeddedOptions;
      var curopt = RCE.SharedOptions.EmbeddedOptions;

      _showDashboard.DefaultValue = defopt.EditorLayout.ShowDashboard;
      _showDashboard.Set(curopt.EditorLayout.ShowDashboard);

      _compactDashboard.DefaultValue = defopt.EditorLayout.CompactDashboard;
      _compactDashboard.Set(curopt.EditorLayout.CompactDashboard);

      _compactTabs.DefaultValue = defopt.EditorLayout.CompactTabs;
      _compactTabs.Set(curopt.EditorLayout.CompactTabs);

      _compactBrowsers.DefaultValue = defopt.EditorLayout.CompactBrowser;
      _compactBrowsers.Set(curopt.EditorLayout.CompactBrowser);

      _compactConsoles.DefaultValue = defopt.EditorLayout.CompactConsole;
      _compactConsoles.Set(curopt.EditorLayout.CompactConsole);

      // Inserts the group before the trailing null row so that row stays last.
      var insert = content.Rows.Count - 1;
      // Embedded options
      content.Rows.Insert(insert, new GroupBox()
      {
        Text = $"{LocalizeString("Layout Options", 325)} ({rce.LaunchOptions.EditorHost.Name})",
        Content = new TableLayout()
        {
          Style = "dialogs.tableContent",
          Rows =
          {
            // Show dashboard
            _showDashboard,
            // Compact dashboard
            _compactDashboard,
            // Compact verbose tabs
            _compactTabs,
            // Compact browser Tabs
            _compactBrowsers,
            // Compact console tabs
            _compactConsoles
          }
        },
      });
    }

    Content = content;
  }

  /// <summary>
  /// All five selectors were built with tooltips, so each one has a tip dot to restyle.
  /// </summary>
  public override void UpdateStyle(RCE rce)
  {
    _showDashboard.UpdateTheme();
    _compactDashboard.UpdateTheme();
    _compactTabs.UpdateTheme();
    _compactBrowsers.UpdateTheme();
    _compactConsoles.UpdateTheme();
  }

  public override void UpdateOptions()
  {
    var options = new Rhino.Runtime.Code.Editing.EditorOptions(RCE.SharedOptions.EditorOptions);
    var theme = new Rhino.Runtime.Code.Editing.EditorTheme(RCE.SharedOptions.EditorTheme);

    // Requires the default theme to define a font, since Value on a null font throws. A picked
    // font equal to the default is stored as null, so no explicit font is saved.
    var font = RCE.DefaultOptions.EditorTheme.Font!.Value.ToEtoFont();
    if (!_fontPicker.Value.Equals(font)) theme.Font = _fontPicker.Value.ToDisplayFont();
    else theme.Font = null;

    RCE.SharedOptions.EditorOptions = options;
    RCE.SharedOptions.EditorTheme = theme;

    if (_embedded)
    {
      // A Get result of null means the default entry was chosen, and it is stored as null for that
      // layout setting.
      RCE.SharedOptions.EmbeddedOptions.EditorLayout = new(RCE.SharedOptions.EmbeddedOptions.EditorLayout)
      {
        ShowDashboard = _showDashboard.Get(),
        CompactDashboard = _compactDashboard.Get(),
        CompactTabs = _compactTabs.Get(),
        CompactBrowser = _compactBrowsers.Get(),
        CompactConsole = _compactConsoles.Get(),
      };
    }
  }
  public override void ResetOptions()
  {
    // Only the controls change here; nothing reaches the shared options until UpdateOptions runs.
    if (RCE.DefaultOptions.EditorTheme.Font is { } font)
      _fontPicker.Value = font.ToEtoFont();

    if (_embedded)
    {
      // Set(null) selects each selector's default entry.
      _showDashboard.Set(null);
      _compactDashboard.Set(null);
      _compactTabs.Set(null);
      _compactBrowsers.Set(null);
      _compactConsoles.Set(null);
    }
  }

  #region Members

  /// <summary>
  ///     Indicate whether the editor is embedded or not
  /// </summary>
  private readonly bool _embedded;

  // Controls
  private readonly FontPicker _fontPicker = new();
  /// <summary>
  /// The second argument is the tooltip text passed to the row's tip dot.
  /// </summary>
  private readonly OptionSelector _showDashboard = new
  (
    LocalizeString("Show Dashboard", 147),
    LocalizeString("Show or hide the main script editor toolbar", 148)
  );
  private readonly OptionSelector _compactDashboard = new
  (
    LocalizeString("Compact Dashboard", 149),
    LocalizeString("By using smaller icons on main toolbar", 152)
  );
  private readonly OptionSelector _compactTabs = new
  (
    LocalizeString("Compact Script Tabs", 153),
    LocalizeString("By only showing script tabs when there is more than one script open", 262)
  );
  private readonly OptionSelector _compactBrowsers = new
  (
    LocalizeString("Compact Browser", 263),
    LocalizeString("By moving the browser selector tabs to status tray area", 264)
  );
  private readonly OptionSelector _compactConsoles = new
  (
    LocalizeString("Compact Console", 265),
    LocalizeString("By moving the console selector tabs to status tray area", 324)
  );

  #endregion
}
