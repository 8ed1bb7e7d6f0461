/*
 * Shows a resizable log window around a LogsTerminal. The window either listens for live logs or
 * shows a fixed text passed to Open. Save, Copy and Clear are commands owned by each window. Their
 * Executed handlers are attached once, so the menu bar items and the context menu items for a
 * command run the same handler. Listening starts in OnShown and stops in OnClosing. The window
 * disposes itself after it closes.
 */
using System;
using System.IO;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Logger
{
  class RCL : BaseForm
  {
    private class LogConsoleCommand : BaseCommand { }

    private readonly LogsTerminal _logsTerminal = new();
    private readonly ContextMenu _contextMenu = new();
    /// <summary>
    /// Set only by the contents constructor. When true, OnShown and OnClosing leave Listening
    /// untouched, so the given text is never mixed with live logs.
    /// </summary>
    private readonly bool _fixedContents;

    readonly ButtonMenuItem _copyContentsMenuItem;
    readonly ButtonMenuItem _saveContentsMenuItem;
    readonly ButtonMenuItem _clearContentsMenuItem;

    #region Public properties

    /// <summary>
    /// These are instance properties, so each window gets its own command objects, and the handlers
    /// attached in the constructor belong to this window alone.
    /// </summary>
    public Command CopyContentsCommand { get; } = new LogConsoleCommand() { ID = "logConsole.copyContents", MenuText = "Copy Contents", ToolTip = "Copy log viewer contents" };
    public Command SaveContentsCommand { get; } = new LogConsoleCommand() { ID = "logConsole.saveContents", MenuText = "Save Contents", ToolTip = "Save log viewer contents into a log file" };
    public Command ClearContentsCommand { get; } = new LogConsoleCommand() { ID = "logConsole.clearContents", MenuText = "Clear Logs", ToolTip = "Clear log viewer contents" };
    /// <summary>
    /// Each call builds and shows a new window. No earlier window is reused.
    /// </summary>
    public static void Open(Window owner) => new RCL(owner).Show();
    public static void Open(Window owner, string contents) => new RCL(owner,contents).Show();
    #endregion

    #region Constructor

    private RCL(Window owner) : base(owner)
    {
      Size = new Size(800, 500);
      Resizable = true;
      Title = "RhinoCode Logs";
      Content = _logsTerminal;
      CompactTitleBar = true;

      // Initiate command behavior
      SaveContentsCommand.Executed += SaveContentsClicked;
      CopyContentsCommand.Executed += CopyContentsClicked;
      ClearContentsCommand.Executed += ClearContentsClicked;

      // These items belong only to the context menu. The menu bar below calls CreateMenuItem again
      // for its own items, and both sets raise the same command's Executed.
      _saveContentsMenuItem = SaveContentsCommand.CreateMenuItem() as ButtonMenuItem;
      _copyContentsMenuItem = CopyContentsCommand.CreateMenuItem() as ButtonMenuItem;
      _clearContentsMenuItem = ClearContentsCommand.CreateMenuItem() as ButtonMenuItem;

      _contextMenu.Items.Add(_saveContentsMenuItem);
      _contextMenu.Items.Add(new SeparatorMenuItem());
      _contextMenu.Items.Add(_copyContentsMenuItem);
      _contextMenu.Items.Add(_clearContentsMenuItem);

      // Build menu bar
      Menu = new MenuBar()
      {
        Items = {
          new ButtonMenuItem
          {
            Text = "Logs",
            Items = {
              SaveContentsCommand.CreateMenuItem(),
              new SeparatorMenuItem(),
              CopyContentsCommand.CreateMenuItem(),
              ClearContentsCommand.CreateMenuItem()
            },
          },
        },
      };

      _logsTerminal.ContextMenu += OnLogsTerminalContextMenu;
      UpdateTheme();
    }

    /// <summary>
    /// The chained constructor runs first, so the terminal and menus already exist when the text is
    /// written. The flag only matters later, when the window is shown or closed.
    /// </summary>
    private RCL(Window owner, string contents) : this(owner)
    {
      _logsTerminal.Write(contents);
      _fixedContents = true;
    }

    #endregion

    #region Private methods

    private void CopyContentsClicked(object sender, EventArgs e) {
      _logsTerminal.CopyLogs();
    }

    private void SaveContentsClicked(object sender, EventArgs e) {
      // When there is no local storage site, clicking Save does nothing.
      if (RhinoCode.StorageSites.LocalSite<Form>() is { } site)
      {
        // The using declaration disposes the context when the method returns, which is after the
        // store has finished.
        using var context = site.Open(this, ThemeRegistry.StorageSiteTheme);

        var filter = new StorageExtensionFilter("Log File (*.log)", "log");
        var storage = context.Store(filter, "Save Logs", "ScriptEditor");
        // When Store returns null, nothing is written.
        if (storage != null)
        {
          // Saves the terminal text as it is at the moment of the click.
          storage.Store(new StorageCharData(_logsTerminal.Text));
        }
      }
    }

    private void ClearContentsClicked(object sender, EventArgs e) {
      _logsTerminal.ClearLogs();
    }

    /// <summary>
    /// Opens the shared context menu whenever the terminal raises its ContextMenu event.
    /// </summary>
    private void OnLogsTerminalContextMenu(object sender, MouseEventArgs e) {
      _contextMenu.Show();
    }

    #endregion

    #region Public methods

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      _logsTerminal.UpdateTheme();
    }

    #endregion

    #region Protected methods

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      // Only a live window listens, and only from the moment it is shown.
      if (_fixedContents) return;

      _logsTerminal.Listening = true;
    }
    /// <summary>
    /// Each Open makes a new window, so a closed one is not kept: listening stops when it closes
    /// and it is disposed once closed.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      base.OnClosing(e);

      if (_fixedContents) return;
      _logsTerminal.Listening = false;
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      // OnClosed disposes the window, which also detaches the terminal handler in Dispose below.
      Dispose();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _logsTerminal.ContextMenu -= OnLogsTerminalContextMenu;
      }
      base.Dispose(disposing);
    }
    #endregion

  }
}
