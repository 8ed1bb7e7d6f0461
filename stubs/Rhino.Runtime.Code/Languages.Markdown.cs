// Stand-in for the host's code runtime (Rhino.Runtime.Code.Languages): Markdown, a document
// language that does not run.
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Languages;

internal sealed class MarkdownLanguage : ScriptLanguage
{
    private readonly DocumentRuntime _runtime = new();

    public MarkdownLanguage()
        : base(new LanguageIdentity("markdown", "Markdown", new Version(1, 0)),
               new LanguageCapabilities { EditorKind = EditorKind.Textual },
               "<!--",
               null,
               new StorageExtensionFilter("Markdown Documents", "md"))
    {
    }

    public override LanguageRuntime Runtime => _runtime;

    protected override string DefaultText => "# Title\n\nText of the document.\n";

    internal override Task ExecuteAsync(Code code, RunContext context) =>
        throw new LanguageFeatureNotSupportedException($"{Id.Name} documents do not run");

    /// <summary>
    /// A document language has no engine: nothing to reset or reload.
    /// </summary>
    private sealed class DocumentRuntime : LanguageRuntime
    {
        public override IEnumerable<System.Reflection.Assembly> GetGeneratedAssemblies() => Array.Empty<System.Reflection.Assembly>();
        public override void Reset() { }
        public override void Reload() { }
    }
}
