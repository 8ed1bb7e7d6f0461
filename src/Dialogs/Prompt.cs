/*
 * Borderless prompt window with three modes, chosen by the constructor: a filterable pick list
 * from an IPromptPickValueSelector, a typed value checked by an IPromptGetValueSelector, or a
 * filterable list of PromptItems grouped by Group. Every mode ends through Process, which hides
 * the window, runs the chosen action, closes the window unless HideOnClose is set, and completes
 * the task that Yield returns. Show creates that task, so callers show first and then await Yield
 * to learn that the prompt has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Dialogs
{
  internal class Prompt : BaseForm
  {
    protected readonly Drawable             m_background;
    protected readonly TableLayout          m_layout;
    protected readonly TextBox              m_inputBox;
    protected readonly ControlList<PromptItem> m_itemList;
    protected readonly Label                m_message;

    /// <summary>
    /// The matching constructor sets only one of the two selectors; the other stays null.
    /// </summary>
    protected readonly IPromptPickValueSelector? m_pickValueSelector;
    protected readonly IPromptGetValueSelector?  m_getValueSelector;

    /// <summary>
    /// Each Show creates this source, and Process completes and clears it; Yield hands out its
    /// task.
    /// </summary>
    private TaskCompletionSource<bool>? _processedSource;
    /// <summary>
    /// Set while Process runs, so a nested call from an event raised during Process returns at
    /// once.
    /// </summary>
    private bool                        _isProcessing;

    /// <summary>
    /// These start as system colors and UpdateTheme replaces them; the error pair is used while
    /// typed input fails validation.
    /// </summary>
    private Color _defaultBackground;
    private Color _defaultMessageColor;
    private Color _errorBackground;
    private Color _errorMessageColor;

    /// <summary>
    /// In both key handlers, Ctrl+A selects all the text in the input box.
    /// </summary>
    private static readonly Keys s_modifier = Keys.Control;

    public IEnumerable<PromptItem> Items => m_itemList.Items;

    public bool HideOnClose { get; set; } = false;

    /// <summary>
    /// Filtering works on lower-cased text: the getter lower-cases what was typed, and setting null
    /// leaves the box empty.
    /// </summary>
    public string SearchTerm
    {
      get => m_inputBox.Text.ToLower();
      set => m_inputBox.Text = value ?? string.Empty;
    }

    public Task<bool> Yield()
    {
      // The null-forgiving access assumes Show has run and Process has not yet cleared the source.
      return _processedSource!.Task;
    }

    private Prompt(Window owner) : base(owner)
    {
      m_background = new Drawable()
      {
        Padding = new Padding(5, 5, 5, 10),
      };

      m_inputBox = new TextBox()
      {
        Size = new Size(-1, 25),
        AutoSelectMode = AutoSelectMode.Always,
        PlaceholderText = Strings.PromptInputPlaceholder,
      };

      m_itemList = new ControlList<PromptItem>()
      {
        Size = new Size(-1, 300),
        BackgroundColor = Colors.Transparent,
      };

      m_message = new Label()
      {
        TextAlignment = TextAlignment.Left,
        VerticalAlignment = VerticalAlignment.Center,
      };

      _defaultBackground = SystemColors.ControlBackground;
      _defaultMessageColor = SystemColors.ControlText;
      _errorBackground = Colors.Red;
      _errorMessageColor = SystemColors.ControlText;

      this.WindowStyle = WindowStyle.None;
      // The first Resize passes a height of -1 so the layout sets it; later calls keep the current
      // height.
      Resize(true);
    }

    public Prompt(Window owner, IPromptPickValueSelector selector) : this(owner)
    {
      m_pickValueSelector = selector;

      m_inputBox.KeyDown += OnPromptInputKeyDown;
      m_inputBox.TextChanged += OnPromptInputTextChanged;

      m_message.Text = m_pickValueSelector.Prompt;
      m_itemList.MouseDown += OnPromptItemListMouseDown;
      m_itemList.Items.AddRange(selector.GetValueItems());

      m_layout = new TableLayout()
      {
        BackgroundColor = Colors.Transparent,
        Spacing = new Size(0, 10),
        Rows =
        {
          new TableRow()
          {
            Cells = { new TableCell() { ScaleWidth = true, Control = m_inputBox } }
          },
          new TableRow()
          {
            Cells = { new TableCell() { ScaleWidth = true, Control = m_message } }
          },
          new TableRow()
          {
            ScaleHeight = true,
            Cells = { new TableCell() { ScaleWidth = true, Control = m_itemList } },
          },
        },
      };

      Padding = new Padding(5, 5, 5, 10);
      Content = m_layout;
    }

    public Prompt(Window owner, IPromptGetValueSelector selector) : this(owner)
    {
      m_getValueSelector = selector;

      m_inputBox.KeyDown += OnPromptValueKeyDown;
      m_inputBox.TextChanged += OnPromptValueTextChanged;

      m_message.Text = m_getValueSelector.Prompt;
      m_layout = new TableLayout()
      {
        BackgroundColor = Colors.Transparent,
        Spacing = new Size(0, 10),
        Rows =
        {
          new TableRow()
          {
            Cells = { new TableCell() { ScaleWidth = true, Control = m_inputBox } }
          },
          new TableRow()
          {
            Cells = { new TableCell() { ScaleWidth = true, Control = m_message } }
          },
        },
      };

      Padding = new Padding(5, 5, 5, 10);
      Content = m_layout;
    }

    public Prompt(Window owner, IEnumerable<PromptItem> items) : this(owner)
    {
      m_inputBox.KeyDown += OnPromptInputKeyDown;
      m_inputBox.TextChanged += OnPromptInputTextChanged;
      m_itemList.MouseDown += OnPromptItemListMouseDown;

      // GroupBy keeps groups in the order they first appear. Items in groups "", "Edit", "" become
      // the blank group (items 1 and 3), then an "Edit" header followed by item 2.
      var groups = items.GroupBy(i => i.Group)
                        .Select(g => (g.Key, g.Select(t => t)));
      foreach (var (header, groupItems) in groups)
      {
        // Blank group names get no header row.
        if (!string.IsNullOrWhiteSpace(header))
        {
          m_itemList.Items.Add(new PromptGroupItem(header));
        }

        m_itemList.Items.AddRange(groupItems);
      }

      m_layout = new TableLayout()
      {
        BackgroundColor = Colors.Transparent,
        Spacing = new Size(0, 10),
        Rows =
        {
          new TableRow()
          {
            Cells = { new TableCell() { ScaleWidth = true, Control = m_inputBox } }
          },
          new TableRow()
          {
            ScaleHeight = true,
            Cells = { new TableCell() { ScaleWidth = true, Control = m_itemList } },
          },
        },
      };

      Padding = new Padding(5, 5, 5, 10);
      Content = m_layout;
    }

    public virtual void Show()
    {
      // A fresh source on each Show lets each showing be awaited on its own, and the reset flag
      // allows a new Process run.
      _processedSource = new TaskCompletionSource<bool>();
      _isProcessing = false;
      Resize();

      SearchTerm = string.Empty;
      base.Show();
    }

    public void Show(string? searchTerm)
    {
      _processedSource = new TaskCompletionSource<bool>();
      Resize();

      SearchTerm = searchTerm?.ToLower() ?? string.Empty;
      base.Show();
    }

    public override void UpdateTheme()
    {
      base.UpdateTheme();
      var theme = ThemeRegistry.ActiveTheme;

      _defaultBackground = theme.PromptFieldColor;
      _defaultMessageColor = theme.ActiveTextColor;
      _errorBackground = theme.MessageErrorColor;
      _errorMessageColor = theme.MessageTextColor;

      m_inputBox.BackgroundColor = theme.PromptInputColor;
      m_message.TextColor = theme.ActiveTextColor;

      foreach (var item in m_itemList.Items)
      {
        item.UpdateTheme();
      }

      // The window background also serves as the validation signal, so it starts at the default
      // color.
      BackgroundColor = _defaultBackground;
    }


    /// <summary>
    /// Losing focus closes the prompt without running the selected item, the same as Escape.
    /// </summary>
    protected override void OnLostFocus(EventArgs e)
    {
      ProcessSelect();
    }

    private void OnPromptInputKeyDown(object? sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        // Enter runs the selected item before closing.
        case Keys.Enter:
          e.Handled = true;
          ProcessSelect(true);
          break;
        case Keys.Escape:
          e.Handled = true;
          ProcessSelect();
          break;
        // Up and Down move the list selection while focus stays in the text box.
        case Keys.Down:
          e.Handled = true;
          m_itemList.SelectNext();
          break;
        case Keys.Up:
          e.Handled = true;
          m_itemList.SelectPrevious();
          break;
        case Keys.A:
          if (e.Modifiers.HasFlag(s_modifier))
          {
            e.Handled = true;
            m_inputBox.SelectAll();
          }
          break;
        default:
          // Other keys go to the form's own key handling.
          base.OnKeyDown(e);
          break;
      }
    }

    private void OnPromptInputTextChanged(object? sender, EventArgs e)
    {
      m_itemList.Filter = SearchTerm;
      // After every edit the selection goes back to index 0.
      m_itemList.SelectedIndex = 0;
    }

    private void OnPromptValueKeyDown(object? sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        case Keys.Enter:
          e.Handled = true;
          ProcessValueSelect(true);
          break;
        case Keys.Escape:
          e.Handled = true;
          ProcessValueSelect(false);
          break;
        case Keys.A:
          if (e.Modifiers.HasFlag(s_modifier))
          {
            e.Handled = true;
            m_inputBox.SelectAll();
          }
          break;
        default:
          base.OnKeyDown(e);
          break;
      }
    }

    private void OnPromptValueTextChanged(object? sender, EventArgs e)
    {
      var result = m_getValueSelector!.CanSelect(m_inputBox.Text ?? string.Empty);
      // Empty input shows the normal prompt even if CanSelect rejects it. For example, typing "x"
      // that CanSelect rejects turns the window to the error colors and shows the selector's
      // message, and deleting it brings back the prompt.
      if (string.IsNullOrWhiteSpace(m_inputBox.Text) || result.Success)
      {
        m_message.Text = m_getValueSelector!.Prompt;
        m_message.TextColor = _defaultMessageColor;
        BackgroundColor = _defaultBackground;
      }
      else
      {
        m_message.Text = result.Message;
        m_message.TextColor = _errorMessageColor;
        BackgroundColor = _errorBackground;
      }

      m_background.Invalidate();
    }

    private void OnPromptItemListMouseDown(object? sender, MouseEventArgs e)
    {
      ProcessSelect();
    }

    private void Resize(bool init = false)
    {
      // Example: an owner 1200 wide at (100, 50) gives a prompt 600 wide at (400, 150), centred
      // across the owner and 100 below its top.
      if (init)
      {
        this.ClientSize = new Size(this.Owner.Width / 2, -1);
      }
      else
      {
        this.ClientSize = new Size(this.Owner.Width / 2, this.ClientSize.Height);
      }

      this.Resizable = false;

      this.Location = new Point(this.Owner.Size.Width / 4 + this.Owner.Location.X,
                                this.Owner.Location.Y + 100);
    }

    private void ProcessValueSelect(bool runSelected = false)
    {
      Process(() =>
      {
        // CanSelect is checked again here, so Enter on an invalid value closes the prompt without
        // selecting anything.
        if (runSelected && m_getValueSelector!.CanSelect(m_inputBox.Text ?? string.Empty).Success)
        {
          m_getValueSelector!.Select(m_inputBox.Text);
        }
      });
    }

    private void ProcessSelect(bool runSelected = false)
    {
      Process(() =>
      {
        if (runSelected)
        {
          var item = m_itemList.SelectedItem;
          // If no item is selected, Enter only closes the prompt.
          if (item is not null)
          {
            item.Select();
          }
        }
      });
    }

    private void Process(Action action)
    {
      if (_isProcessing)
      {
        return;
      }

      _isProcessing = true;

      // The window is hidden before the action runs; the task completes only after the action and
      // any Close.
      Visible = false;
      action();
      if (!HideOnClose)
      {
        Close();
      }

      // The null-conditional call handles a source that is already null when Process runs.
      _processedSource?.SetResult(true);
      _processedSource = null;
      _isProcessing = false;
    }
  }
}
