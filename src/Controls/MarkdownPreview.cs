/*
 * Renders Markdown text to HTML with Markdig's advanced extensions and loads it into a web view,
 * inside a page that carries the cached stylesheet. UpdateStyle must run before Render, because
 * Render only reads that cache. Navigations to the editor's open URL are cancelled and turned into
 * an OpenCode event, with a source built from the query's spec, title and text. A right click
 * raises ContextMenu in place of the browser's own menu.
 */
using Eto.Forms;

using Markdig;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace RhinoCodeEditor.Controls;

public class MarkdownPreview : WebView
{
  private const string PAGE = "<head><meta charset=\"utf-8\"><style>{0}</style></head><body>{1}</body>";

  private readonly MarkdownPipeline _pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

  private readonly Uri _markdownOpenUri = new Uri(RhinoCode.Base + "open?");

  private string? _styles;

  public event EditContextHandler<EditorContextMenuEventArgs>? ContextMenu;

  public event EditContextHandler<EditorContextOpenCodeArgs>? OpenCode;

  public MarkdownPreview()
  {
    BrowserContextMenuEnabled = false;
  }

  public void Render(string text)
  {
    var md = Markdig.Markdown.ToHtml(text, _pipeline);
    // If UpdateStyle has not run, the style block is empty, since string.Format writes null as
    // empty text.
    LoadHtml(string.Format(PAGE, _styles, md));
  }

  public void UpdateStyle(Appearance appearance)
  {
    _styles = GetStyleSheet(appearance);
  }

  protected override void OnDocumentLoading(WebViewLoadingEventArgs e)
  {
    base.OnDocumentLoading(e);
    var uri = e.Uri;
    // The check uses Contains, so any URL that embeds the open address matches, not only URLs that
    // start with it.
    if (uri is not null && uri.AbsoluteUri.Contains(_markdownOpenUri.AbsoluteUri))
    {
      e.Cancel = true;
      try
      {
        var parameters = HttpUtility.ParseQueryString(uri.Query);
        var spec = new LanguageSpec(parameters.Get("spec"));
        var title = parameters.Get("title");
        var code = parameters.Get("text");

        var sources = new SourceCode(spec, title, code);

        OpenCode?.Invoke(new EditorContextOpenCodeArgs(sources));
      }
      catch (Exception ex)
      {
        // A bad query is logged, not thrown, and the navigation stays cancelled.
        RhinoCode.Logger.Error($"Error handling open code url: {uri.AbsolutePath} | {ex}");
      }
    }
  }

  protected override void OnMouseDown(MouseEventArgs e)
  {
    if (e.Buttons.HasFlag(MouseButtons.Alternate))
    {
      e.Handled = true;
      ContextMenu?.Invoke(new EditorContextMenuEventArgs(TextRange.Empty, 0, 0));
    }
  }

  private static string GetStyleSheet(Appearance appearance = Appearance.Light)
  {
    // Any appearance other than Light gets the dark stylesheet, which is read from an embedded
    // resource in this assembly.
    var file = appearance == Appearance.Light ? "stylesheet_light.css" : "stylesheet_dark.css";
    var assembly = typeof(MarkdownPreview).Assembly;
    var path = $"{assembly.GetName().Name}.Controls._External.{file}";

    using var reader = assembly.GetManifestResourceStream(path);
    using var sr = new StreamReader(reader!);

    return sr.ReadToEnd();
  }
}
