/*
 * Lets data URIs load in the preview. Any other navigation is sent to RCE.OpenUrl and cancelled in
 * the web view.
 */
using Eto.Forms;

using System;

namespace RhinoCodeEditor.Editor.Panels.Codes.Previews;

internal sealed class MarkdownPreview : RhinoCodeEditor.Controls.MarkdownPreview
{
  protected override void OnDocumentLoading(WebViewLoadingEventArgs e)
  {
    if (e.Uri is not Uri u) return;

    if (u.Scheme != "data")
    {
      RCE.OpenUrl(u.AbsoluteUri);
      e.Cancel = true;
    }
    else
    {
      base.OnDocumentLoading(e);
    }
  }
}
