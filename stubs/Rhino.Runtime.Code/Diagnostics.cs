// Stand-in for the host's code runtime (Rhino.Runtime.Code.Diagnostics): compiler and linter
// messages of a code.
using Rhino.Runtime.Code.Execution;

namespace Rhino.Runtime.Code.Diagnostics;

public enum DiagnosticSeverity
{
    Hidden,
    Info,
    Warning,
    Error,
}

public class Diagnostic
{
    public Diagnostic(string id, string message, DiagnosticSeverity severity, CodeReference reference = null)
    {
        Id = id;
        Message = message;
        Severity = severity;
        Reference = reference;
    }

    public string Id { get; }
    public string Message { get; }
    public DiagnosticSeverity Severity { get; }
    public bool HasReference => Reference is not null;
    public CodeReference Reference { get; }
}

/// <summary>
/// The current diagnostics of a code.
/// </summary>
public class DiagnosticSet : IEnumerable<Diagnostic>
{
    private readonly Code _code;
    private readonly List<Diagnostic> _items = new();

    internal DiagnosticSet(Code code) => _code = code;

    public event CodeChangedHandler Changed;

    public void Set(IEnumerable<Diagnostic> diagnostics)
    {
        _items.Clear();
        _items.AddRange(diagnostics);
        Changed?.Invoke(_code);
    }

    public IEnumerator<Diagnostic> GetEnumerator() => _items.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
