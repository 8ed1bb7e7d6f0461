// Stand-in for the host's code runtime (Rhino.Runtime.Code): the root namespace's codes,
// templates, results and progress reports.
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Environments;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code;

public enum TargetOS
{
    Unknown,
    Windows,
    Mac,
    Linux,
}

/// <summary>
/// Read-only description of a script that can produce a live <see cref="Code"/>.
/// </summary>
public interface ICode
{
    Guid Id { get; }
    string Title { get; }
    Uri Uri { get; }
    LanguageSpec LanguageSpec { get; }
    string Text { get; }
    IEnumerable<CodeParam> Inputs { get; }
    IEnumerable<CodeParam> Outputs { get; }
    Code CreateCode();
    bool HasUri() => Uri is not null;
}

public delegate void CodeEventHandler<TArgs>(Code code, TArgs args);

public static class CodeExtensions
{
    public static bool EqualsTitle(this ICode code, ICode other) => other is not null && code.Title == other.Title;

    public static bool EqualsText(this ICode code, ICode other) => other is not null && code.Text == other.Text;
}

public delegate void CodeChangedHandler(Code code);

/// <summary>
/// A script parameter (input or output).
/// </summary>
public class CodeParam
{
    public CodeParam(string name) => Name = name;

    public string Name { get; }

    public override string ToString() => Name;
}

/// <summary>
/// Observable list of script parameters.
/// </summary>
public class ParamSet : IEnumerable<CodeParam>
{
    private readonly Code _code;
    private readonly List<CodeParam> _params = new();

    internal ParamSet(Code code) => _code = code;

    public event CodeChangedHandler Changed;

    public void Add(CodeParam param)
    {
        _params.Add(param);
        Changed?.Invoke(_code);
    }

    public void Add(IEnumerable<CodeParam> parameters)
    {
        _params.AddRange(parameters ?? Array.Empty<CodeParam>());
        Changed?.Invoke(_code);
    }

    public void Set(IEnumerable<CodeParam> parameters)
    {
        _params.Clear();
        _params.AddRange(parameters ?? Array.Empty<CodeParam>());
        Changed?.Invoke(_code);
    }

    public IEnumerator<CodeParam> GetEnumerator() => _params.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// The editable text buffer of a <see cref="Code"/>.
/// </summary>
public partial class CodeText
{
    private readonly Code _code;
    private string _text;
    private bool _readOnly;

    internal CodeText(Code code, string text)
    {
        _code = code;
        _text = text ?? string.Empty;
    }

    public event CodeEventHandler<Code.TextChangedArgs> Changed;
    public event CodeEventHandler<Code.TextReadOnlySetEventArgs> ReadOnlySet;

    public bool IsReadOnly
    {
        get => _readOnly;
        set
        {
            if (_readOnly == value)
                return;
            _readOnly = value;
            ReadOnlySet?.Invoke(_code, new Code.TextReadOnlySetEventArgs());
        }
    }

    public void Set(string text)
    {
        text ??= string.Empty;
        if (_text == text)
            return;
        _text = text;
        _code.OnTextChanged();
        Changed?.Invoke(_code, new Code.TextChangedArgs());
    }

    public override string ToString() => _text;

    public static implicit operator string(CodeText text) => text?._text;
}

/// <summary>
/// A live script document: identity, title, language, text and parameters. Its storage, running
/// and editing are in the other parts of this class.
/// </summary>
public partial class Code : ICode
{
    public sealed class TextChangedArgs : EventArgs { }

    public sealed class TextReadOnlySetEventArgs : EventArgs { }

    public static string DefaultTitle => "untitled";

    public Code(ILanguage language, Guid id, string text)
    {
        Language = language;
        Id = id == Guid.Empty ? Guid.NewGuid() : id;
        Title = DefaultTitle;
        Text = new CodeText(this, text);
        Inputs = new ParamSet(this);
        Outputs = new ParamSet(this);
        Diagnostics = new DiagnosticSet(this);
        OnTextChanged();
    }

    public Guid Id { get; }
    public string Title { get; set; }
    public ILanguage Language { get; }
    public CodeText Text { get; }
    public ParamSet Inputs { get; }
    public ParamSet Outputs { get; }
    public DiagnosticSet Diagnostics { get; }
    public LanguageSpec LanguageSpec => Language?.Id;

    string ICode.Text => Text;
    IEnumerable<CodeParam> ICode.Inputs => Inputs;
    IEnumerable<CodeParam> ICode.Outputs => Outputs;
    Code ICode.CreateCode() => this;

    /// <summary>
    /// The language checks the new text, as its language service would while the user types.
    /// </summary>
    internal void OnTextChanged() => (Language as ScriptLanguage)?.DiagnoseText(this);

    public void SetTitle(ICode source)
    {
        if (!string.IsNullOrEmpty(source?.Title))
            Title = source.Title;
    }

    public override string ToString() => Title;
}

/// <summary>
/// Serializable description of a script that knows how to create a <see cref="Code"/>.
/// </summary>
public abstract partial class Template : ICode, ISerializable
{
    protected Template()
    {
    }

    public Guid Id { get; protected set; }
    public string Title { get; protected set; }
    public Uri Uri { get; protected set; }
    public LanguageSpec LanguageSpec { get; protected set; } = LanguageSpec.Any;
    public string Text { get; protected set; }
    public string EnvironId { get; protected set; }
    public IEnumerable<CodeParam> Inputs { get; protected set; } = Array.Empty<CodeParam>();
    public IEnumerable<CodeParam> Outputs { get; protected set; } = Array.Empty<CodeParam>();

    public abstract Code CreateCode();

    public virtual bool Equals(ICode other) => other is not null && other.Id == Id;

    public bool HasUri() => Uri is not null;
    public bool HasText() => !string.IsNullOrEmpty(Text);
    public bool HasTitle() => !string.IsNullOrEmpty(Title);

    public ILanguage GetLanguage()
    {
        if (TryGetLanguage(out var language))
            return language;
        throw new CodeException($"No language for \"{LanguageSpec}\"");
    }

    public bool TryGetLanguage(out ILanguage language)
    {
        language = RhinoCode.Languages.QueryLatest(this);
        return language is not null;
    }

    protected void ReadId(IReader reader, string key) { if (reader.TryReadGuid(key, out var v)) Id = v; }
    protected void ReadLanguageSpec(IReader reader, string key) { if (reader.TryRead(key, out LanguageSpec v)) LanguageSpec = v; }
    protected void ReadTitle(IReader reader, string key) { if (reader.TryReadString(key, out var v)) Title = v; }
    protected void ReadText(IReader reader, string key) { if (reader.TryReadString(key, out var v)) Text = v; }
    protected void ReadUri(IReader reader, string key) { if (reader.TryReadUri(key, out var v)) Uri = v; }
    protected void ReadEnvironId(IReader reader, string key) { if (reader.TryReadString(key, out var v)) EnvironId = v; }

    protected void WriteId(IWriter writer, string key) => writer.WriteGuid(key, Id);
    protected void WriteLanguageSpec(IWriter writer, string key) => writer.Write(key, LanguageSpec);
    protected void WriteTitle(IWriter writer, string key) { if (Title is not null) writer.WriteString(key, Title); }
    protected void WriteText(IWriter writer, string key) { if (Text is not null) writer.WriteString(key, Text); }
    protected void WriteUri(IWriter writer, string key) { if (Uri is not null) writer.WriteUri(key, Uri); }
    protected void WriteEnvironId(IWriter writer, string key) { if (!string.IsNullOrEmpty(EnvironId)) writer.WriteString(key, EnvironId); }

    public virtual void Read(IReader reader)
    {
        ReadId(reader, "id");
        ReadLanguageSpec(reader, "language");
        ReadTitle(reader, "title");
        ReadText(reader, "text");
        ReadUri(reader, "uri");
    }

    public virtual void Write(IWriter writer)
    {
        WriteId(writer, "id");
        WriteLanguageSpec(writer, "language");
        WriteTitle(writer, "title");
        WriteText(writer, "text");
        WriteUri(writer, "uri");
    }
}

public class CodeException : Exception
{
    public CodeException(string message) : base(message)
    {
    }
}

/// <summary>
/// Success or failure with a message.
/// </summary>
public sealed class Result
{
    private Result(bool success, string message, Exception exception)
    {
        Success = success;
        Message = message ?? string.Empty;
        Exception = exception;
    }

    public static Result Ok { get; } = new(true, string.Empty, null);

    public static Result Fail(string message) => new(false, message, null);

    public static Result Fail(string message, Exception exception) => new(false, message, exception);

    public bool Success { get; }
    public bool Failure => !Success;
    public string Message { get; }
    public Exception Exception { get; }

    public override string ToString() => Success ? "Ok" : Message;
}

/// <summary>
/// One progress message: text, fraction 0..1 and completion.
/// </summary>
public sealed class ProgressReport
{
    public ProgressReport(string message, float value, bool isComplete = false)
    {
        Message = message ?? string.Empty;
        Value = value;
        IsComplete = isComplete;
    }

    public static ProgressReport Complete { get; } = new(string.Empty, 1f, true);

    public string Message { get; }
    public float Value { get; }
    public bool IsComplete { get; }
}

public class ProgressChangedEventArgs : EventArgs
{
    public ProgressChangedEventArgs(ProgressReport report) => Report = report;

    public ProgressReport Report { get; }
}

/// <summary>
/// Follows language loading (see LanguageRegistry.WaitStatusCompleteAsync).
/// </summary>
public abstract class ProgressStatusResponder
{
    public virtual void LoadProgressChanged(LanguageLoadProgressReport report)
    {
    }

    public virtual void StatusChanged(ILanguage language, ProgressChangedEventArgs args)
    {
    }
}

/// <summary>
/// Base of progress reporters handed to package restore and installation. A silent reporter
/// skips the reports in between and keeps only the one that completes.
/// </summary>
public abstract class ContextProgressReporter : IProgress<ProgressReport>
{
    private readonly bool _silent;

    protected ContextProgressReporter(bool silent) => _silent = silent;

    public abstract void Report(ProgressReport report);

    protected bool IsSilent(ProgressReport report) => _silent && !report.IsComplete;
}
