/*
 * Lists a LanguageStatus item, stacked vertically, for every language that matches the given spec
 * and passes the filter. Refresh rebuilds the list, disposing old items first, and Clear,
 * UpdateTheme and Dispose all reach the items by enumerating a snapshot of the stack layout's
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Forms;
using Eto.Drawing;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Themes;
using System.Collections;
using Eto.Wpf.Forms.Controls;

namespace RhinoCodeEditor.Controls
{
  /// <summary>
  /// Represents a panel UI element with a list of <see cref="LanguageStatus"/> items.
  /// </summary>
  internal sealed class LanguageStatusPanel : BasePanel, IEnumerable<LanguageStatus>
  {
    #region Members

    readonly StackLayout _stackLayout = new StackLayout
    {
      AlignLabels = true,
      HorizontalContentAlignment = HorizontalAlignment.Center,
      VerticalContentAlignment = VerticalAlignment.Center,
      Spacing = 10,
    };

    readonly LanguageSpec _spec;
    readonly LanguageStatusPanelFilter _filter;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes an instance of <see cref="LanguageStatusPanel"/>.
    /// </summary>
    public LanguageStatusPanel(LanguageSpec languageSpec, LanguageStatusPanelFilter filter = LanguageStatusPanelFilter.Any)
    {
      _spec = languageSpec;
      _filter = filter;

      Refresh();

      Content = _stackLayout;
    }

    #endregion

    #region Properties

    #endregion

    #region Methods

    public void Refresh()
    {
      Clear();

      // A language is listed only when it satisfies both the spec and the panel's filter; with
      // NotReady, a language whose initialization errored still appears because only IsReady is
      // checked.
      foreach (var l in RhinoCode.Languages.WherePasses(_spec).Where(l => PassesFilter(l)))
      {
        _stackLayout.Items.Add(new LanguageStatus(l));
      }
    }

    private bool PassesFilter(ILanguage language)
    {
      switch (_filter)
      {
        case LanguageStatusPanelFilter.Any:
          return true;
        case LanguageStatusPanelFilter.NotReady:
          return !language.Status.IsReady;
        case LanguageStatusPanelFilter.Waiting:
          return language.Status.IsWaiting;
      }

      // Any filter value not handled above excludes every language.
      return false;
    }

    public async Task RunQueriesAsync()
    {
      // Awaits the language registry's status completion for the spec; the panel's filter is not
      // applied here.
      await RhinoCode.Languages.WaitStatusCompleteAsync(_spec);
    }

    public void Clear()
    {
      foreach (var l in this)
      {
        l.Dispose();
      }

      _stackLayout.Items.Clear();
    }

    #region BasePanel / IEnumerable

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public IEnumerator<LanguageStatus> GetEnumerator()
    {
      // Copies into a list so callers such as Clear can dispose items and then clear the layout
      // without enumerating a live collection.
      return _stackLayout.Items.Select(x => x.Control).OfType<LanguageStatus>().ToList().GetEnumerator();
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();

      foreach (var l in this)
      {
        l.UpdateTheme();
      }
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        Clear();
      }

      base.Dispose(disposing);
    }

    #endregion
  }
}
