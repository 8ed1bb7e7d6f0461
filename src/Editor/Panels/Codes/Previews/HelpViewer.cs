/*
 * Shows help pages in a web view that matches the editor's appearance. Browse picks the URI for
 * the current appearance and hides the view. When the page loads, one script strips page chrome
 * and a second sets zoom and background, and then the view is shown. UpdateTheme reloads the kept
 * UriSet while visible.
 */
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;

using RhinoCodeEditor.Themes;

using System;
using System.Globalization;
using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Panels.Codes.Previews;

internal sealed class HelpViewer : WebView, IThemeable
{
  private Rhino.Runtime.Code.Display.UriSet? _uriSet;

  /// <summary>
  /// Runs only if a PageHeader element exists: it removes the header, navigation, footer and
  /// see-also blocks, drops the topic content's last child and clears its left margin.
  /// </summary>
  private static readonly string s_prepScript = """

    let sandCastlePage = document.getElementById('PageHeader');

    if (sandCastlePage != null)
    {
      document.getElementById('PageHeader')?.remove();
      document.getElementById('leftNav')?.remove();
      document.getElementById('pageFooter')?.remove();
      document.getElementById('seeAlsoSection')?.remove();

      var topic = document.getElementById('TopicContent');
      if (topic != null)
      {
        topic.removeChild(topic.lastChild);
        topic.style.marginLeft = 0;
      }
    }

    """;

  public HelpViewer() => BrowserContextMenuEnabled = false;

  public void Browse(UriSet uriSet)
  {
    if (!TryGetUri(uriSet, out var uri)) return;

    _uriSet = uriSet;
    // Kept hidden until OnDocumentLoaded has run both scripts, so the unprocessed page is not
    // shown.
    Visible = false;

    RhinoCode.Logger.Debug($"Browsing: {uri}");
    Url = uri;
  }

  public void UpdateTheme()
  {
    if (Visible && TryGetUri(_uriSet, out var uri))
    {
      Url = uri;
    }
  }

  protected async override void OnDocumentLoaded(WebViewLoadedEventArgs e)
  {
    base.OnDocumentLoaded(e);
    await ExecuteScriptAsync(s_prepScript);
    await PrepareDocument();
    Visible = true;
  }

  private bool TryGetUri(UriSet? uriSet, out Uri? uri)
  {
    uri = null;
    if (uriSet is null) return false;

    var uriForAppearance = uriSet.GetUri(ThemeRegistry.Appearance);
    Uri? current = Url;

    // When that URI is already loaded, it is skipped unless it has a fragment: "page.htm#sec"
    // splits into two parts and is navigated again.
    if (current is not null && current.Equals(uriForAppearance))
    {
      if (uriForAppearance.ToString().Split('#').Length == 1)
      {
        return false;
      }
    }
    uri = uriForAppearance;
    return true;
  }

  private Task PrepareDocument()
  {
    // Dark pages keep their own background at 0.9 zoom, and light pages also get a white
    // background.
    var dark = ThemeRegistry.Appearance is Appearance.Dark ?
      "true" : "false";

    try
    {
      return ExecuteScriptAsync(string.Format(CultureInfo.InvariantCulture, """

      if ({0})
        document.body.style = "zoom: {1:0.##};";
      else
        document.body.style = "background-color: white; zoom: {2:0.##};";

      """, dark, 0.9f, 0.9f));
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error(
        $"Error running document fixer script in help preview | {ex}");
    }
    return Task.CompletedTask;
  }
}
