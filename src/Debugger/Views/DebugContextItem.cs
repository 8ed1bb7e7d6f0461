/*
 * Base row for a debug context in a debugger view. It carries the ContextIdentity, shows the
 * context name as its only value and exposes two flags, one for whether a lock is shown and one
 * for whether the context is locked, which notify listeners through PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodeEditor.Debugger.Views
{
  internal abstract class DebugContextItem : DebugTaskItem, INotifyPropertyChanged
  {
    private bool _showLock;
    private bool _locked;

    public ContextIdentity Context { get; }

    public bool IsShowingContextLock
    {
      get => _showLock;
      set
      {
        // PropertyChanged is raised only on a real change, and CallerMemberName supplies the
        // property name.
        if (value != _showLock)
        {
          _showLock = value;
          OnPropertyChanged();
        }
      }
    }

    public bool IsLockedContext
    {
      get => _locked;
      set
      {
        if (value != _locked)
        {
          _locked = value;
          OnPropertyChanged();
        }
      }
    }

    public string Description { get; set; } = string.Empty;

    protected DebugContextItem(ContextIdentity context, DebugTaskState state, bool current) :
      base(state, current)
    {
      Context = context;
      IsCurrent = current;
      Values = new object[] { context.Name };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? memberName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}
