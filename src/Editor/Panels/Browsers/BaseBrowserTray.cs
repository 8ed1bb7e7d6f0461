using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Editor.Panels.Browsers;
using RhinoCodeEditor.Themes;

using Rhino.Runtime.Code.Storage;

using System;
using System.ComponentModel;

namespace RhinoCodeEditor.Editor.Panels.Browsers;

/// <summary>
/// Defines the base class for all browser tray implementations that provide navigation
/// capabilities and integration with the Rhino Code Editor. This class serves as the base
/// contract for browser panels, ensuring consistent navigation behavior
/// and event handling across different browser types.
/// </summary>
internal abstract class BaseBrowserTray : HeaderedPanel, IStyledControl, INotifyPropertyChanged
{
    public abstract BrowsersTray TrayType { get; }

    #region Variables
    public StyleScope StyleScope { get; protected set; } = StyleScope.Theme;
    public abstract bool HasContent { get; }

    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    public BaseBrowserTray(string header)
    {
        m_header.Height = Theme.HeaderHeight;
        m_header.TopBorderThickness = 0;
        m_header.BottomBorderThickness = 1;
        Title = header;
    }

    #region implementations
    protected abstract void ClearContents();

    /// <summary>
    /// Override this method if you want to add controls to the status bar
    /// </summary>
    public virtual void AddStatusTrayControls(StatusPanel statusTray) { }

    public virtual void UpdateStyle(RCE rce)
    {
        // Only reapplies the theme; rce is there for overrides.
        base.UpdateTheme();
    }
    #endregion

    protected void SetTooltip(Uri uri)
    {
        // File URIs show as a local path; others show the absolute URI with escapes decoded, so
        // %20 reads as a space. A null uri throws here.
        ToolTip = uri.IsFile ? uri.ToPath() : Uri.UnescapeDataString(uri.AbsoluteUri);
    }

    protected void ClearTooltip()
    {
        ToolTip = null;
    }


    protected void ContentUpdated()
    {
        // HasContent is computed and raises nothing itself, so subclasses call this after their
        // content changes for listeners to re-read it.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasContent)));
    }
}
