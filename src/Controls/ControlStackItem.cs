/*
 * Forms the base for panels hosted in a ControlStack. Header clicks and the two command handlers
 * only raise Changed with a ToggleCollapse or ToggleFocus request; the owning stack decides the
 * outcome and then sets Collapsed and Focused. Each setter calls a virtual hook: by default,
 * collapsing hides the body container, and the focus hook does nothing.
 */
using Eto.Forms;
using System;

namespace RhinoCodeEditor.Controls
{
  internal delegate void ControlStackItemEvent(ControlStackItem sender, ControlStackItemChange change);

  public enum ControlStackItemChange
  {
    ToggleCollapse,
    ToggleFocus,
  }

  internal abstract class ControlStackItem : HeaderedPanel
  {
    private bool _collapsed;
    private bool _focused;

    public event ControlStackItemEvent Changed;

    public bool Collapsed
    {
      get => _collapsed;
      set
      {
        // The hook runs on every assignment, even when the value does not change.
        _collapsed = value;
        OnCollapseChanged();
      }
    }

    public bool Focused
    {
      get => _focused;
      set
      {
        _focused = value;
        OnFocusedChanged();
      }
    }

    public ControlStackItem()
    {
      m_header.DisplayPointerCursor = true;
    }

    /// <summary>
    /// If no stack has subscribed, this does nothing, so the item's state stays unchanged.
    /// </summary>
    protected void ToggleCollapse()
    {
      Changed?.Invoke(this, ControlStackItemChange.ToggleCollapse);
    }

    protected void ToggleFocus()
    {
      Changed?.Invoke(this, ControlStackItemChange.ToggleFocus);
    }

    protected override void OnHeaderClicked(object sender, MouseEventArgs e)
    {
      ToggleCollapse();
    }

    protected void OnToggleTrayCommand(object sender, EventArgs e)
    {
      ToggleCollapse();
    }

    protected void OnFocusTrayCommand(object sender, EventArgs e)
    {
      ToggleFocus();
    }

    protected virtual void OnCollapseChanged()
    {
      m_container.Visible = !Collapsed;
    }

    protected virtual void OnFocusedChanged()
    { }
  }
}
