/*
 * Options panel for a single language family, covering the source editor settings, the language
 * support settings and, for Python, module search paths. The constructor loads current shared
 * options and defaults into the selectors. It disables the selectors that the language's support
 * cannot serve. UpdateOptions builds a fresh options object from the selectors and stores it in
 * the shared options. For Python it also pushes the search paths to the matching languages and to
 * the saved configuration. ResetOptions clears only the selectors and leaves search paths as they
 * are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using RhinoCodeEditor.Editor.Controls;

namespace RhinoCodeEditor.Editor.Dialogs
{
    internal sealed class LanguageOptionsPanel : BaseRCEPanel
    {
        /// <summary>
        /// Shared label that every selector shows once it has been disabled.
        /// </summary>
        private static readonly string s_notSupported = Rhino.UI.Localization.LocalizeString("Not Supported", 329);

        public LanguageSpec LanguageSpec { get; }
        public OptionSelector WhiteSpaces { get; } = new OptionSelector(Rhino.UI.Localization.LocalizeString("Show White Spaces", 328))
            { DisabledText = s_notSupported };

        /// <summary>
        /// This checkbox means "use tabs", the inverse of the stored WhiteSpaceIndent flag.
        /// </summary>
        public OptionSelector WhiteSpaceIndent { get; } = new OptionSelector(
            Rhino.UI.Localization.LocalizeString("Use Tab Indents", 681),
            Rhino.UI.Localization.LocalizeString("New files use tab indentation instead of spaces", 682))
            { DisabledText = s_notSupported };

        public OptionSelector IndentationGuides { get; } = new OptionSelector(Rhino.UI.Localization.LocalizeString("Show Indentation Guides", 686))
            { DisabledText = s_notSupported };

        public OptionSelector Minimap { get; } = new OptionSelector(Rhino.UI.Localization.LocalizeString("Show Minimap", 330))
            { DisabledText = s_notSupported };

        public OptionSelector Diagnostics { get; } = new OptionSelector(Rhino.UI.Localization.LocalizeString("Diagnostics (Linting)", 332))
            { DisabledText = s_notSupported };

        public OptionSelector Completion { get; } = new OptionSelector(Rhino.UI.Localization.LocalizeString("Autocomplete", 334))
            { DisabledText = s_notSupported };

        public OptionSelector WordBasedCompletion { get; } = new OptionSelector(
            Rhino.UI.Localization.LocalizeString("Word-based Autocomplete", 637),
            Rhino.UI.Localization.LocalizeString("Enable or disable autocompletion of words used in the script", 638))
            { DisabledText = s_notSupported };

        public OptionSelector NestedCompletion { get; } = new OptionSelector(
            Rhino.UI.Localization.LocalizeString("Autocomplete in Function Help", 639),
            Rhino.UI.Localization.LocalizeString("Enable or disable autocompletion during function signature completion", 640))
            { DisabledText = s_notSupported };

        public OptionSelector SnippetCompletion { get; } = new OptionSelector(
            Rhino.UI.Localization.LocalizeString("Snippets in Autocomplete", 722),
            Rhino.UI.Localization.LocalizeString("Enable or disable suggesting snippets during autocompletion", 723))
            { DisabledText = s_notSupported };

        /// <summary>
        /// Added to the layout only for Python languages that have environments, although
        /// UpdateStyle styles it in every case.
        /// </summary>
        public ModuleSearchPaths SearchPaths { get; } = new ModuleSearchPaths();

        public LanguageOptionsPanel(ILanguage language)
        {
            // Options are keyed by family and major version, not by the exact language version
            // passed in.
            LanguageSpec = language.Id.LanguageFamilyMajorSpec;
            var options = RCE.SharedOptions.GetLanguageOptions(language.Id).EditorOptions;

            // editor related options
            WhiteSpaces.DefaultValue = RCE.DefaultOptions.EditorOptions.WhiteSpaces;
            WhiteSpaces.Set(options.WhiteSpaces);

            // The stored flag is negated here on load and again in UpdateOptions on save. For
            // example, a stored value of true leaves the box unchecked, and saving writes !false,
            // which is true again. Dropping just one of the two negations would flip the setting
            // on every save.
            WhiteSpaceIndent.DefaultValue = !RCE.DefaultOptions.EditorOptions.WhiteSpaceIndent;
            WhiteSpaceIndent.Set(!options.WhiteSpaceIndent); // new files use tabs instead of spaces

            IndentationGuides.DefaultValue = RCE.DefaultOptions.EditorOptions.IndentationGuides;
            IndentationGuides.Set(options.IndentationGuides);

            Minimap.DefaultValue = RCE.DefaultOptions.EditorOptions.MiniMap;
            Minimap.Set(options.MiniMap);

            // language server related options
            var support = language.Support;
            // The diagnostic and completion selectors are enabled only when the language's support
            // reports the matching capability.
            if (support is not null)
            {
                if (support.Capabilities.CanDiagnose)
                {
                    Diagnostics.DefaultValue = RCE.DefaultOptions.EditorOptions.Diagnostics;
                    Diagnostics.Set(options.Diagnostics);
                }
                else
                {
                    Diagnostics.Disable();
                }

                // C# always gets the completion selectors, even when its support does not report
                // CanComplete.
                if (LanguageSpec.CSharp.Matches(LanguageSpec) || support.Capabilities.CanComplete)
                {
                    Completion.DefaultValue = RCE.DefaultOptions.EditorOptions.Completion;
                    Completion.Set(options.Completion);

                    WordBasedCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.WordBased;
                    WordBasedCompletion.Set(options.CompleteOptions.WordBased);

                    NestedCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.Nested;
                    NestedCompletion.Set(options.CompleteOptions.Nested);

                    SnippetCompletion.DefaultValue = RCE.DefaultOptions.EditorOptions.CompleteOptions.Snippets;
                    SnippetCompletion.Set(options.CompleteOptions.Snippets);
                }
                else
                {
                    Completion.Disable();
                    WordBasedCompletion.Disable();
                    NestedCompletion.Disable();
                    SnippetCompletion.Disable();
                }
            }
            else
            {
                Diagnostics.Disable();
                Completion.Disable();
            }

            // Row order matters for the Python branch below: the two group boxes, then a 5-pixel
            // spacer, then a null row at index 3.
            var mainPanel = new TableLayout
            {
                Style = DialogStyles.TableLayout,
                Rows =
                {
                    new GroupBox
                    {
                        Text = Rhino.UI.Localization.LocalizeString("Source Editor Options", 503),
                        Content = new TableLayout
                        {
                            Style = DialogStyles.TableContent,
                            Rows =
                            {
                                WhiteSpaces,
                                WhiteSpaceIndent,
                                IndentationGuides,
                                Minimap
                            }
                        }
                    },
                    new GroupBox
                    {
                        Text = Rhino.UI.Localization.LocalizeString("Language Support Options", 504),
                        Content = new TableLayout
                        {
                            Style = DialogStyles.TableContent,
                            Rows =
                            {
                                Diagnostics,
                                Completion,
                                WordBasedCompletion,
                                NestedCompletion,
                                SnippetCompletion
                            }
                        }
                    },
                    new Panel { Height = 5 },
                    null
                }
            };

            // For Python with environments, the trailing null row at index 3 is replaced by the
            // search path list. Adding or reordering the rows above would shift this index.
            if (LanguageSpec.Python.Matches(LanguageSpec) && language.Environs != null)
            {
                mainPanel.Rows.RemoveAt(3);
                mainPanel.Rows.Insert(3, SearchPaths);

                var paths = new List<Uri>();

                // Stored entries are kept only when their source language matches this panel's
                // spec, and paths that give no URI are dropped.
                var storedPaths = CodeEditor.Configs.GetSearchPaths(LanguageSpec);
                foreach (var p in storedPaths)
                {
                    if (LanguageSpec.Matches(p.Source.LanguageSpec))
                    {
                        var uri = p.Path.ToUri();
                        if (uri is not null)
                            paths.Add(uri);
                    }
                }

                SearchPaths.SetSearchPaths(paths);
            }

            Content = mainPanel;
        }

        /// <summary>
        /// Besides the base styling, every selector and the search path list are rethemed,
        /// including those that are disabled.
        /// </summary>
        public override void UpdateStyle(RCE rce)
        {
            base.UpdateStyle(rce);
            WhiteSpaces.UpdateTheme();
            WhiteSpaceIndent.UpdateTheme();
            IndentationGuides.UpdateTheme();
            Minimap.UpdateTheme();
            Diagnostics.UpdateTheme();
            Completion.UpdateTheme();
            WordBasedCompletion.UpdateTheme();
            NestedCompletion.UpdateTheme();
            SnippetCompletion.UpdateTheme();
            SearchPaths.UpdateStyle(rce);
        }

        /// <summary>
        /// Each field is read from the selectors into a new options object, so the stored options
        /// for this spec are replaced as a whole rather than merged.
        /// </summary>
        public void UpdateOptions()
        {
            var opts = new LanguageOptions(LanguageSpec);

            opts.EditorOptions = new EditorOptions
            {
                WhiteSpaces = WhiteSpaces.Get(),
                WhiteSpaceIndent = !WhiteSpaceIndent.Get(), // new files use tabs instead of spaces
                IndentationGuides = IndentationGuides.Get(),
                MiniMap = Minimap.Get(),
                Diagnostics = Diagnostics.Get(),
                Completion = Completion.Get(),
                CompleteOptions = new()
                {
                    WordBased = WordBasedCompletion.Get(),
                    Nested = NestedCompletion.Get(),
                    Snippets = SnippetCompletion.Get()
                }
            };
            RCE.SharedOptions.SetLanguageOptions(opts);

            // Search paths are written only for Python, and they go through every editable
            // language that passes this spec and has environments.
            if (LanguageSpec.Python.Matches(LanguageSpec))
            {
                var paths = SearchPaths.GetSearchPaths().Select(u => u.ToPath()).ToArray();
                foreach (var l in RCE.EditableLanguages.WherePasses(LanguageSpec))
                {
                    if (l.Environs is not null)
                    {
                        try
                        {
                            // The saved configuration is written only after the environment
                            // accepts the paths. An exception is logged and the loop moves on to
                            // the next language.
                            l.Environs.SetSearchPaths(paths);
                            CodeEditor.Configs.SetSearchPaths(LanguageSpec, paths);
                        }
                        catch (Exception e)
                        {
                            RhinoCode.Logger.Error($"Error setting search paths on {l} | {e}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes null to each selector; the search paths and the stored options stay unchanged
        /// until UpdateOptions runs.
        /// </summary>
        public void ResetOptions()
        {
            WhiteSpaces.Set(null);
            WhiteSpaceIndent.Set(null);
            IndentationGuides.Set(null);
            Minimap.Set(null);
            Diagnostics.Set(null);
            Completion.Set(null);
            WordBasedCompletion.Set(null);
            NestedCompletion.Set(null);
            SnippetCompletion.Set(null);
        }

        /// <summary>
        /// Path list titled "Module Search Paths" that holds the Python search paths.
        /// </summary>
        public sealed class ModuleSearchPaths : PathListBox
        {
            public ModuleSearchPaths()
                : base(Rhino.UI.Localization.LocalizeString("Module Search Paths", 374))
            { }
        }
    }
}
