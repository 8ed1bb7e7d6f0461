using Rhino.Runtime.Code.Languages;

using RhinoCodeEditor.Editor;

namespace RhinoCodeEditor
{
    /// <summary>
    /// The configurations that all editors share, kept with the shared options in the editor's
    /// configs file.
    /// </summary>
    public sealed class CodeEditorConfigs
    {
        /// <summary>
        /// The language whose options hold a search path.
        /// </summary>
        public sealed class SearchPathSource
        {
            internal SearchPathSource(LanguageSpec languageSpec) => LanguageSpec = languageSpec;

            public LanguageSpec LanguageSpec { get; }
        }

        /// <summary>
        /// A folder that a language's modules are also looked up in.
        /// </summary>
        public sealed class SearchPath
        {
            internal SearchPath(SearchPathSource source, string path)
            {
                Source = source;
                Path = path;
            }

            public SearchPathSource Source { get; }

            public string Path { get; }
        }

        /// <summary>
        /// The search paths stored for the languages that the spec passes.
        /// </summary>
        public IEnumerable<SearchPath> GetSearchPaths(LanguageSpec languageSpec)
        {
            var options = RCE.SharedOptions.GetLanguageOptions(languageSpec);
            var source = new SearchPathSource(options.LanguageSpec);
            return options.SearchPaths.Select(p => new SearchPath(source, p)).ToArray();
        }

        /// <summary>
        /// Replaces the search paths of that language and stores the configs.
        /// </summary>
        public void SetSearchPaths(LanguageSpec languageSpec, string[] paths)
        {
            var options = RCE.SharedOptions.GetLanguageOptions(languageSpec);
            RCE.SharedOptions.SetLanguageOptions(new LanguageOptions(languageSpec)
            {
                EditorOptions = options.EditorOptions,
                SearchPaths = paths ?? Array.Empty<string>(),
            });
            RCE.OnSharedOptionsChanged();
        }
    }
}
