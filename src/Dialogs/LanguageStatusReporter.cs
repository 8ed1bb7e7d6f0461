/*
 * Modal dialog that shows the status of each language matching a LanguageSpec and closes itself
 * once all of them report ready. PromptStatus creates, shows and disposes it in one call. The
 * constructor subscribes to each language's StatusChanged, OnShown starts the panel's queries, and
 * every status change checks whether all languages are ready. Both the ready path and Dispose
 * detach the handlers.
 */
using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Dialogs
{
  internal sealed class LanguageStatusReporter : BaseDialog
  {
    private readonly LanguageSpec       _spec;
    private readonly LanguageStatusPanel _statusPanel;
    private readonly ILanguage[]        _languages;

    public static void PromptStatus(Window window, LanguageSpec languageSpec)
    {
      var dialog = new LanguageStatusReporter(window, languageSpec);
      dialog.ShowModal();
      dialog.Dispose();
    }

    private LanguageStatusReporter(Window window, LanguageSpec languageSpec) : base(window)
    {
      Title = Strings.LanguageStatusTitle;
      SetSize(new Size(400, -1), new Size(300, 50));

      _spec = languageSpec;
      _statusPanel = new LanguageStatusPanel(_spec, LanguageStatusPanelFilter.Any);

      // This array fixes which languages are watched; if none match, no handler is attached and
      // the dialog does not close by itself.
      _languages = RhinoCode.Languages.WherePasses(_spec).ToArray();

      Content = new Panel()
      {
        Padding = new Padding(10, 10),
        Content = _statusPanel,
      };

      foreach (var language in _languages)
      {
        language.Status.StatusChanged += OnLanguageStatusChanged;
      }

      UpdateTheme();
    }

    public override void UpdateTheme()
    {
      _statusPanel.UpdateTheme();
    }

    protected override async void OnShown(EventArgs e)
    {
      base.OnShown(e);
      await _statusPanel.RunQueriesAsync();
    }

    private void OnLanguageStatusChanged(ILanguage language, ProgressChangedEventArgs args)
    {
      bool closeView = _languages.All(l => l.Status.IsReady);
      if (closeView)
      {
        foreach (var l in _languages)
        {
          l.Status.StatusChanged -= OnLanguageStatusChanged;
        }
        // Close goes through Application.Instance.Invoke so it runs on the UI thread, whichever
        // thread raised the status change.
        Application.Instance.Invoke(Close);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        foreach (var language in _languages)
        {
          // If the ready path has already removed these handlers, removing them again does nothing
          // for C# events.
          language.Status.StatusChanged -= OnLanguageStatusChanged;
        }

        _statusPanel.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
