// Stand-in for the host's code runtime (Rhino.Runtime.Code.Diagnostics): compiler and linter
// messages of a code.
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;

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

    /// <summary>
    /// True when the options show this diagnostic: errors always, infos and warnings unless
    /// their flag is set to false.
    /// </summary>
    public bool Matches(DiagnoseOptions options) => Severity switch
    {
        DiagnosticSeverity.Info => options?.Infos ?? true,
        DiagnosticSeverity.Warning => options?.Warnings ?? true,
        DiagnosticSeverity.Hidden => false,
        _ => true,
    };

    public override string ToString() => HasReference ? $"{Reference}: {Message}" : Message;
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
        lock (_items)
        {
            _items.Clear();
            _items.AddRange(diagnostics);
        }
        Changed?.Invoke(_code);
    }

    public IEnumerator<Diagnostic> GetEnumerator()
    {
        lock (_items)
            return _items.ToList().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
