using System.ComponentModel;

using Eto.Forms;

namespace RhinoCodeEditor.Editor;

/// <summary>
/// A batch or a silent stretch of changes; disposing it ends it.
/// </summary>
internal interface ITransaction : IDisposable
{
}

/// <summary>
/// A set of changes in a scope. Each reset gives the next change a new Id, so a change that was
/// already announced is told apart from a new one.
/// </summary>
internal abstract class PropertyChange<TScope> : IPropertyChange<TScope> where TScope : Enum
{
    public Guid Id { get; protected set; } = Guid.NewGuid();

    public abstract TScope Scope { get; protected set; }

    public bool HasScope(TScope scope) => (Convert.ToUInt64(Scope) & Convert.ToUInt64(scope)) != 0;

    public virtual void Reset()
    {
        Scope = default;
        Id = Guid.NewGuid();
    }
}

/// <summary>
/// An observable model: Trigger announces the current change by raising PropertyChanged for
/// TriggerProperty on the UI thread. Inside BatchChange the triggers are held and announced once
/// at its end; inside Silent they are dropped and the change waits for the next trigger.
/// </summary>
internal abstract class Property<TScope, TChange> : IProperty<TScope, TChange>
    where TScope : Enum
    where TChange : IPropertyChange<TScope>
{
    private int _batches;
    private int _silences;
    private bool _pending;

    public event PropertyChangedEventHandler PropertyChanged;

    public object TriggerProperty => this;

    public abstract TChange CurrentChange { get; }

    public ITransaction BatchChange()
    {
        _batches++;
        return new Transaction(() =>
        {
            if (--_batches == 0 && _pending)
                Trigger();
        });
    }

    public ITransaction Silent()
    {
        _silences++;
        return new Transaction(() => _silences--);
    }

    protected void Trigger()
    {
        if (_silences > 0)
            return;

        if (_batches > 0)
        {
            _pending = true;
            return;
        }

        _pending = false;
        if (Application.Instance is { } app)
            app.Invoke(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TriggerProperty))));
        else
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TriggerProperty)));
    }

    /// <summary>
    /// Makes the changes of <paramref name="change"/> and announces them.
    /// </summary>
    protected void TriggerWith(Action change)
    {
        change();
        Trigger();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
            PropertyChanged = null;
    }

    private sealed class Transaction(Action end) : ITransaction
    {
        private Action _end = end;

        public void Dispose()
        {
            _end?.Invoke();
            _end = null;
        }
    }
}

/// <summary>
/// A model kept in a workspace. Changes of the workspace's own values are announced with
/// TriggerWorkspace, which also stores the workspace.
/// </summary>
internal abstract class WorkspaceProperty<TScope, TChange> : Property<TScope, TChange>, IWorkspaceProperty<TScope, TChange>
    where TScope : Enum
    where TChange : IPropertyChange<TScope>
{
    protected bool m_workspaceClosed;

    protected WorkspaceProperty(Workspace workspace) => Workspace = workspace;

    public Workspace Workspace { get; }

    public virtual void CloseWorkspace()
    {
        m_workspaceClosed = true;
    }

    protected void TriggerWorkspace()
    {
        if (!m_workspaceClosed)
            RCE.RefreshWorkspace(Workspace.Id);
        Trigger();
    }
}
