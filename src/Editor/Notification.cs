using Rhino.Runtime.Code.Execution;

using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor;

/// <summary>
/// A message the editor shows in its status bar. Each notification has its own Id, so one that is
/// already shown is not shown again.
/// </summary>
internal class Notification
{
    public Notification(string message, ControlTrayMessageKind kind, bool autoDismiss)
    {
        Message = message;
        NotificationKind = kind;
        AutoDismiss = autoDismiss;
    }

    public Guid Id { get; } = Guid.NewGuid();

    public string Message { get; }

    public ControlTrayMessageKind NotificationKind { get; }

    public bool AutoDismiss { get; }
}

/// <summary>
/// An error of an execution context, with the exception that caused it.
/// </summary>
internal class ErrorNotification : Notification
{
    public ErrorNotification(string message, ContextIdentity context, Exception exception)
        : base(message, ControlTrayMessageKind.Error, false)
    {
        Context = context;
        Exception = exception;
    }

    public ContextIdentity Context { get; }

    public Exception Exception { get; }
}

/// <summary>
/// A compile or run error that points into a code.
/// </summary>
internal sealed class RunErrorNotification : Notification
{
    public RunErrorNotification(string message, ContextIdentity context, CodeReference reference, ControlTrayMessageKind kind, CompileException exception)
        : this(message, context, reference, kind, (Exception)exception)
    {
    }

    public RunErrorNotification(string message, ContextIdentity context, CodeReference reference, ControlTrayMessageKind kind, ExecuteException exception)
        : this(message, context, reference, kind, (Exception)exception)
    {
    }

    private RunErrorNotification(string message, ContextIdentity context, CodeReference reference, ControlTrayMessageKind kind, Exception exception)
        : base(message, kind, false)
    {
        Context = context;
        Reference = reference;
        Exception = exception;
    }

    public ContextIdentity Context { get; }

    public CodeReference Reference { get; }

    public Exception Exception { get; }
}
