/*
 * Holds the editor's configuration as layers that merge with operators: each setting left null or
 * empty means "unset", so merging lets a higher layer override only what it sets. LayoutOptions
 * and EmbeddedOptions carry window layout flags, LanguageOptions holds per-language editor options
 * and search paths, and Options adds these to the workspace settings. Every type reads and writes
 * itself through IReader and IWriter, writing only set values, so unset stays unset after a round
 * trip.
 */
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor
{
	/// <summary>
	/// Editor window layout switches. A null value means unset; the operators merge layers as
	/// those of <see cref="WorkspaceOptions"/> do.
	/// </summary>
	internal sealed class LayoutOptions : IEquatable<LayoutOptions>, ISerializable
	{
		/// <summary>
		/// Each flag has three states: null leaves the value to a lower layer, so only set flags
		/// survive merging and writing.
		/// </summary>
		public bool? ShowDashboard { get; set; }
		public bool? CompactDashboard { get; set; }
		public bool? CompactTabs { get; set; }
		public bool? CompactBrowser { get; set; }
		public bool? CompactConsole { get; set; }

		/// <summary>
		/// A single shared instance with every flag null; EmbeddedOptions starts out pointing at it
		/// and compares against it when writing.
		/// </summary>
		public static LayoutOptions Empty { get; } = new LayoutOptions();

		public LayoutOptions()
		{ }

		/// <summary>
		/// Copies the five flags; a null source gives all-null flags, the same as Empty.
		/// </summary>
		public LayoutOptions(LayoutOptions other)
		{
			ShowDashboard = other?.ShowDashboard;
			CompactDashboard = other?.CompactDashboard;
			CompactTabs = other?.CompactTabs;
			CompactBrowser = other?.CompactBrowser;
			CompactConsole = other?.CompactConsole;
		}

		/// <summary>
		/// Intersection: a flag keeps its value only where both sides agree.
		/// </summary>
		public static LayoutOptions operator &(LayoutOptions left, LayoutOptions right)
		{
			// With one side null the other is returned as is, the same instance and not a copy,
			// and both null gives null; | and ^ do the same.
			if (left is null || right is null) return left ?? right;

			// Example: ShowDashboard true and true stays true, true and false becomes null, and
			// null and true also becomes null because the values differ.
			return new LayoutOptions
			{
				ShowDashboard = left.ShowDashboard == right.ShowDashboard ? left.ShowDashboard : null,
				CompactDashboard = left.CompactDashboard == right.CompactDashboard ? left.CompactDashboard : null,
				CompactTabs = left.CompactTabs == right.CompactTabs ? left.CompactTabs : null,
				CompactBrowser = left.CompactBrowser == right.CompactBrowser ? left.CompactBrowser : null,
				CompactConsole = left.CompactConsole == right.CompactConsole ? left.CompactConsole : null,
			};
		}

		/// <summary>
		/// Right's values are applied over left's; ^ does the same.
		/// </summary>
		public static LayoutOptions operator |(LayoutOptions left, LayoutOptions right)
		{
			if (left is null || right is null) return left ?? right;

			// Example: left CompactTabs true with right null keeps true, while right false wins
			// and gives false; left is only the fallback.
			return new LayoutOptions
			{
				ShowDashboard = right.ShowDashboard ?? left.ShowDashboard,
				CompactDashboard = right.CompactDashboard ?? left.CompactDashboard,
				CompactTabs = right.CompactTabs ?? left.CompactTabs,
				CompactBrowser = right.CompactBrowser ?? left.CompactBrowser,
				CompactConsole = right.CompactConsole ?? left.CompactConsole,
			};
		}

		/// <summary>
		/// Gives exactly the | result, so layers combine with ^ as the other option types do.
		/// </summary>
		public static LayoutOptions operator ^(LayoutOptions left, LayoutOptions right) => left | right;

		/// <summary>
		/// Value equality over the five flags, so two distinct instances with the same flags are
		/// equal; EmbeddedOptions.Write relies on this to spot an all-null layout.
		/// </summary>
		public static bool operator ==(LayoutOptions left, LayoutOptions right) => left is null ? right is null : left.Equals(right);
		public static bool operator !=(LayoutOptions left, LayoutOptions right) => !(left == right);

		public bool Equals(LayoutOptions other) => other is not null && ShowDashboard == other.ShowDashboard && CompactDashboard == other.CompactDashboard
			&& CompactTabs == other.CompactTabs && CompactBrowser == other.CompactBrowser && CompactConsole == other.CompactConsole;
		public override bool Equals(object obj) => Equals(obj as LayoutOptions);
		public override int GetHashCode() => HashCode.Combine(ShowDashboard, CompactDashboard, CompactTabs, CompactBrowser, CompactConsole);

		public void Read(IReader reader)
		{
			// Only keys present in the input overwrite a flag; a missing key leaves the current
			// value, so reading into a new instance keeps it null.
			if (reader.TryReadBoolean("showDashboard", out var showDashboard)) ShowDashboard = showDashboard;
			if (reader.TryReadBoolean("compactDashboard", out var compactDashboard)) CompactDashboard = compactDashboard;
			if (reader.TryReadBoolean("compactTabs", out var compactTabs)) CompactTabs = compactTabs;
			if (reader.TryReadBoolean("compactBrowser", out var compactBrowser)) CompactBrowser = compactBrowser;
			if (reader.TryReadBoolean("compactConsole", out var compactConsole)) CompactConsole = compactConsole;
		}

		public void Write(IWriter writer)
		{
			// Unset flags are left out rather than written as false, so reading the output back
			// restores the same null pattern.
			if (ShowDashboard.HasValue) writer.WriteBoolean("showDashboard", ShowDashboard.Value);
			if (CompactDashboard.HasValue) writer.WriteBoolean("compactDashboard", CompactDashboard.Value);
			if (CompactTabs.HasValue) writer.WriteBoolean("compactTabs", CompactTabs.Value);
			if (CompactBrowser.HasValue) writer.WriteBoolean("compactBrowser", CompactBrowser.Value);
			if (CompactConsole.HasValue) writer.WriteBoolean("compactConsole", CompactConsole.Value);
		}
	}

	/// <summary>
	/// Options of an editor embedded in a host window.
	/// </summary>
	internal sealed class EmbeddedOptions : ISerializable
	{
		public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;

		public static EmbeddedOptions operator ^(EmbeddedOptions left, EmbeddedOptions right)
		{
			// A layer without embedded options leaves the other unchanged; otherwise only the
			// layouts are merged, right over left.
			if (left is null || right is null) return left ?? right;
			return new EmbeddedOptions { EditorLayout = left.EditorLayout ^ right.EditorLayout };
		}

		public void Read(IReader reader)
		{
			if (reader.TryRead<LayoutOptions>("editorLayout", out var editorLayout))
				EditorLayout = editorLayout;
		}

		public void Write(IWriter writer)
		{
			// An all-null layout is not written, and reading then keeps Empty, so the round trip
			// is unchanged.
			if (EditorLayout != LayoutOptions.Empty)
				writer.Write("editorLayout", EditorLayout);
		}
	}

	/// <summary>
	/// Editor options of one language family (e.g. Python 3).
	/// </summary>
	internal sealed class LanguageOptions : ISerializable
	{
		public LanguageOptions(LanguageSpec languageSpec) => LanguageSpec = languageSpec;

		/// <summary>
		/// Leaves LanguageSpec null until Read supplies the "language" key.
		/// </summary>
		private LanguageOptions()
		{ }

		public LanguageSpec LanguageSpec { get; private set; }

		public EditorOptions EditorOptions { get; set; } = EditorOptions.Empty;

		/// <summary>
		/// Folders the language's modules are also looked up in.
		/// </summary>
		public string[] SearchPaths { get; set; } = Array.Empty<string>();

		public void Read(IReader reader)
		{
			// Each key is optional: a missing one keeps the current value, such as the default
			// empty EditorOptions or empty SearchPaths.
			if (reader.TryRead<LanguageSpec>("language", out var spec))
				LanguageSpec = spec;
			if (reader.TryRead<EditorOptions>("editorOptions", out var editorOptions))
				EditorOptions = editorOptions;
			if (reader.TryReadArray<string>("searchPaths", out var searchPaths))
				SearchPaths = searchPaths;
		}

		public void Write(IWriter writer)
		{
			// Language and editor options are always written; search paths only when there is at
			// least one, since empty is already the default when reading.
			writer.Write("language", LanguageSpec);
			writer.Write("editorOptions", EditorOptions);
			if (SearchPaths.Length > 0)
				writer.WriteArray("searchPaths", SearchPaths);
		}
	}

	/// <summary>
	/// The editor's configured options: the workspace options plus the embedded layout, the size
	/// of the recent list and the options of each language. The defaults, the options shared by
	/// all editors and a workspace's options are layered with ^.
	/// </summary>
	internal sealed class Options : WorkspaceOptions
	{
		/// <summary>
		/// Stored options per language family, in the order set; GetLanguageOptions returns the
		/// first match, so order decides which entry wins when several specs match.
		/// </summary>
		private readonly List<LanguageOptions> _languages = new();

		/// <summary>
		/// A new instance each time, so that changing one layer never changes the defaults.
		/// </summary>
		public static Options Default => new()
		{
			EditorOptions = new EditorOptions
			{
				Completion = true,
				Diagnostics = true,
				Formatting = true,
				Hover = true,
				IndentationGuides = true,
				LineNumbers = true,
				MiniMap = false,
				WhiteSpaceIndent = true,
				WhiteSpaces = false,
				CompleteOptions = new CompleteOptions { Nested = true, Snippets = true, WordBased = false },
				DiagnoseOptions = new DiagnoseOptions { Infos = true, Warnings = true },
			},
			EditorTheme = new EditorTheme { Font = new Font("Consolas", 10f) },
			EditorLayout = new LayoutOptions
			{
				ShowDashboard = true,
				CompactDashboard = false,
				CompactTabs = false,
				CompactBrowser = false,
				CompactConsole = false,
			},
			EmbeddedOptions = new EmbeddedOptions
			{
				EditorLayout = new LayoutOptions
				{
					ShowDashboard = true,
					CompactDashboard = true,
					CompactTabs = true,
					CompactBrowser = true,
					CompactConsole = true,
				},
			},
		};

		public EmbeddedOptions EmbeddedOptions { get; set; } = new EmbeddedOptions();

		/// <summary>
		/// Null means unset, so ^ keeps the lower layer's value.
		/// </summary>
		public int? MaxRecentFiles { get; set; }

		/// <summary>
		/// The options of the first stored language family that the spec passes, or empty options
		/// for that spec.
		/// </summary>
		public LanguageOptions GetLanguageOptions(LanguageSpec languageSpec)
		{
			// Lookup uses Matches, but the fallback is a new instance that is not stored; edits to
			// it are kept only once it is passed to SetLanguageOptions.
			return _languages.FirstOrDefault(l => l.LanguageSpec.Matches(languageSpec))
				?? new LanguageOptions(languageSpec);
		}

		/// <summary>
		/// Replaces the stored options of that language family.
		/// </summary>
		public void SetLanguageOptions(LanguageOptions options)
		{
			// Removal compares specs with ==, not Matches, so an entry whose spec only matches
			// stays; the new entry always goes to the end of the list.
			_languages.RemoveAll(l => l.LanguageSpec == options.LanguageSpec);
			_languages.Add(options);
		}

		/// <summary>
		/// Right's values are applied over left's. Language options are merged per language
		/// family.
		/// </summary>
		public static Options operator ^(Options left, WorkspaceOptions right)
		{
			// A null left yields right only when right is itself Options; a plain WorkspaceOptions
			// on the right then gives null.
			if (left is null) return right as Options;
			if (right is null) return left;

			// The cast makes this call the WorkspaceOptions operator for the shared workspace
			// settings instead of recursing into this one.
			var workspace = (WorkspaceOptions)left ^ right;
			// BrowserFilters are taken whole from right when it has any, not merged item by item;
			// embedded options and the recent-file count start from left and change only when
			// right is Options.
			var result = new Options
			{
				ShowBrowser = workspace.ShowBrowser,
				ShowConsole = workspace.ShowConsole,
				AutoOpenExternEditors = workspace.AutoOpenExternEditors,
				BrowserFilters = right.BrowserFilters.Any() ? right.BrowserFilters : left.BrowserFilters,
				EditorOptions = workspace.EditorOptions,
				EditorTheme = workspace.EditorTheme,
				EditorLayout = workspace.EditorLayout,
				EmbeddedOptions = left.EmbeddedOptions,
				MaxRecentFiles = left.MaxRecentFiles,
			};
			// The result's list holds left's LanguageOptions objects themselves, not copies;
			// merged entries below replace them with new objects.
			result._languages.AddRange(left._languages);

			if (right is Options other)
			{
				result.EmbeddedOptions = left.EmbeddedOptions ^ other.EmbeddedOptions;
				// Example: left 10 and right null gives 10; right 5 gives 5.
				result.MaxRecentFiles = other.MaxRecentFiles ?? left.MaxRecentFiles;
				foreach (var language in other._languages)
				{
					// The lower layer's options for this family, or empty ones if left has none,
					// so right's entry always lands in the result.
					var below = left.GetLanguageOptions(language.LanguageSpec);
					// EditorOptions are merged with their own ^ operator; search paths replace the
					// lower ones only when non-empty.
					result.SetLanguageOptions(new LanguageOptions(language.LanguageSpec)
					{
						EditorOptions = below.EditorOptions ^ language.EditorOptions,
						SearchPaths = language.SearchPaths.Length > 0 ? language.SearchPaths : below.SearchPaths,
					});
				}
			}

			return result;
		}

		public override void Read(IReader reader)
		{
			// The base reads the workspace keys first; the keys below are this class's additions.
			base.Read(reader);

			if (reader.TryRead<EmbeddedOptions>("embedded", out var embedded))
				EmbeddedOptions = embedded;
			if (reader.TryReadInt32("maxRecentFiles", out var maxRecentFiles))
				MaxRecentFiles = maxRecentFiles;
			if (reader.TryReadArray<LanguageOptions>("languages", out var languages))
			{
				// A languages array replaces the stored list wholesale rather than merging into
				// it; without the key the list is kept.
				_languages.Clear();
				_languages.AddRange(languages);
			}
		}

		public override void Write(IWriter writer)
		{
			base.Write(writer);

			// Embedded options are always written, even when their layout is empty, unlike the
			// optional keys around them.
			writer.Write("embedded", EmbeddedOptions);
			if (MaxRecentFiles.HasValue)
				writer.WriteInt32("maxRecentFiles", MaxRecentFiles.Value);
			if (_languages.Any())
				writer.WriteArray("languages", _languages);
		}
	}
}
