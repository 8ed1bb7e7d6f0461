/*
 * Supplies the item list for a tri-state drop-down. When enabled, the list holds three items keyed
 * default, yes and no; when disabled, it holds one item keyed disabled. The text properties edit
 * the matching item in place and raise a collection Reset so that a bound list reloads. The
 * default item's text also shows which answer the default stands for.
 */
#region Usings

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Eto.Forms;
using Rhino;
using RhinoCodeEditor.Extensions;
using static Rhino.UI.Localization;

#endregion

namespace RhinoCodeEditor.Editor.Controls;

/// <summary>
///     Represents a view model for option view
/// </summary>
sealed class OptionViewModel : ObservableCollection<IListItem>
{
  #region Constructor

  /// <summary>
  /// The field initializers for the yes, no and disabled texts run before this call, so the first
  /// list is built with them.
  /// </summary>
  public OptionViewModel() => Enable();

  #endregion

  #region Properties

  private bool _enabled = true;
  public bool Enabled
  {
    get => _enabled;
    set
    {
      _enabled = value;
      // Every assignment rebuilds the list, even when the value does not change.
      if (_enabled) Enable();
      else Disable();
    }
  }

  private bool? _defaultValue;
  public bool? DefaultValue
  {
    get => _defaultValue;
    set
    {
      _defaultValue = value;
      // Enable fixes the item positions: 0 is default, 1 is yes and 2 is no. The disabled list has
      // only position 0, so these setters check Enabled before indexing.
      if (Enabled)
        if (Items.ElementAt(0) is { } item)
        {
          item.Text = GetDefaultText();
          OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }
    }
  }

  private string _yesText = LocalizeString("Yes", 144);
  public string YesText
  {
    get => _yesText;
    set
    {
      if (value is null) return;
      _yesText = value;
      if (Enabled)
        if (Items.ElementAt(1) is { } item)
        {
          item.Text = _yesText;
          OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }
    }
  }

  private string _noText = LocalizeString("No", 326);
  public string NoText
  {
    get => _noText;
    set
    {
      if (value is null) return;
      _noText = value;
      if (Enabled)
        if (Items.ElementAt(2) is { } item)
        {
          item.Text = _noText;
          OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
        }
    }
  }

  private string _disabledText = string.Empty;
  public string DisabledText
  {
    get => _disabledText;
    set
    {
      if (value is null) return;
      _disabledText = value;
      if (!Enabled)
        if (Items.ElementAt(0) is { } item) item.Text = _disabledText;
    }
  }

  #endregion

  #region Methods

  private void Enable()
  {
    Clear();
    Add(new ListItem { Text = GetDefaultText(), Key = "default" });
    Add(new ListItem { Text = YesText, Key = "yes" });
    Add(new ListItem { Text = NoText, Key = "no" });
    OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
  }
  private void Disable()
  {
    Clear();
    Add(new ListItem { Text = DisabledText, Key = "disabled" });
    OnCollectionChanged(new(NotifyCollectionChangedAction.Reset));
  }

  private string GetDefaultText()
  {
    var state = LocalizeString("Default", 327);
    if (_defaultValue.HasValue)
    {
      var defval = _defaultValue.Value ? YesText : NoText;
      // For example, DefaultValue true with YesText "Yes" gives "Default (Yes)". A null
      // DefaultValue leaves just the localized "Default".
      state += $" ({defval})";
    }
    return state;
  }

  #endregion
}
