/*
 * Holds a workspace's optional view flags, browser filters, and nested editor option, theme and
 * layout sets. A null flag or an Empty nested set means not specified. The &, | and ^ operators
 * combine two option sets field by field into a new instance. Write emits only specified values.
 * Equality compares every field, but the hash leaves out the browser filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;

using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor
{
	internal class WorkspaceOptions
		: IEquatable<WorkspaceOptions>, ISerializable
	{
		#region Options

		/// <summary>
		/// Null means unset: the combining operators and Write treat it as the absence of a value.
		/// </summary>
		public bool? ShowBrowser { get; set; }
		public bool? ShowConsole { get; set; }
		public bool? AutoOpenExternEditors { get; set; }

		public IEnumerable<BrowserFilter> BrowserFilters { get; set; }
			= Enumerable.Empty<BrowserFilter>();

		public EditorOptions EditorOptions { get; set; } = EditorOptions.Empty;
		public EditorTheme EditorTheme { get; set; } = EditorTheme.Empty;
		public LayoutOptions EditorLayout { get; set; } = LayoutOptions.Empty;

		public bool HasEditorOptions => EditorOptions != EditorOptions.Empty;
		public bool HasEditorTheme => EditorTheme != EditorTheme.Empty;
		public bool HasEditorLayout => EditorLayout != LayoutOptions.Empty;
		#endregion

		#region Serialization
		
		/// <summary>
		/// A shared default instance that Workspace compares against to decide whether to write
		/// options; mutating it would change what counts as empty.
		/// </summary>
		public static WorkspaceOptions Empty { get; } = new WorkspaceOptions();

		public static bool operator !=(WorkspaceOptions left, WorkspaceOptions right)
		{
			return !(left == right);
		}

		public static bool operator ==(WorkspaceOptions left, WorkspaceOptions right)
		{
			if (left is null)
			{
				if (right is null) return true;
				else return false;
			}
			else return left.Equals(right);
		}

		public static WorkspaceOptions operator &(WorkspaceOptions left, WorkspaceOptions right)
		{
			// If either side is null, the other side is returned as the same instance; if both are
			// null, the result is null.
			if (left is null || right is null) return left ?? right;

			var result = new WorkspaceOptions();

			// The & operator keeps a flag only where both sides agree and otherwise leaves it
			// null. Example: true & true gives true, true & false gives null, and null & true
			// gives null. Nested sets use their own & operator.
			result.ShowBrowser = right.ShowBrowser == left.ShowBrowser ? left.ShowBrowser : result.ShowBrowser;
			result.ShowConsole = right.ShowConsole == left.ShowConsole ? left.ShowConsole : result.ShowConsole;
			result.AutoOpenExternEditors = right.AutoOpenExternEditors == left.AutoOpenExternEditors ? left.AutoOpenExternEditors : result.AutoOpenExternEditors;

			result.EditorOptions = left.EditorOptions & right.EditorOptions;
			result.EditorTheme = left.EditorTheme & right.EditorTheme;
			result.EditorLayout = left.EditorLayout & right.EditorLayout;

			return result;
		}

		/// <summary>
		/// This operator applies values in right to left and returns the result.
		/// </summary>
		public static WorkspaceOptions operator |(WorkspaceOptions left, WorkspaceOptions right)
		{
			if (left is null || right is null) return left ?? right;

			var result = new WorkspaceOptions();

			// A value set on the right overrides the left. Example: left true with right null
			// gives true, and left true with right false gives false.
			result.ShowBrowser = right.ShowBrowser ?? left.ShowBrowser;
			result.ShowConsole = right.ShowConsole ?? left.ShowConsole;
			result.AutoOpenExternEditors = right.AutoOpenExternEditors ?? left.AutoOpenExternEditors;

			result.EditorOptions = left.EditorOptions | right.EditorOptions;
			result.EditorTheme = left.EditorTheme | right.EditorTheme;
			result.EditorLayout = left.EditorLayout | right.EditorLayout;

			return result;
		}

		public static WorkspaceOptions operator ^(WorkspaceOptions left, WorkspaceOptions right)
		{
			if (left is null || right is null) return left ?? right;

			var result = new WorkspaceOptions();

			// For the three flags, ^ behaves like |: the right value wins whenever it has one. The
			// nested sets use their own ^ operator.
			result.ShowBrowser = right.ShowBrowser.HasValue ? right.ShowBrowser : left.ShowBrowser;
			result.ShowConsole = right.ShowConsole.HasValue ? right.ShowConsole : left.ShowConsole;
			result.AutoOpenExternEditors = right.AutoOpenExternEditors.HasValue ? right.AutoOpenExternEditors : left.AutoOpenExternEditors;

			result.EditorOptions = left.EditorOptions ^ right.EditorOptions;
			result.EditorTheme = left.EditorTheme ^ right.EditorTheme;
			result.EditorLayout = left.EditorLayout ^ right.EditorLayout;

			return result;
		}

		/// <summary>
		/// Equality compares the three flags, the nested option sets, the browser filters and combined
		/// hashes. BrowserFilters is not part of the hash.
		/// </summary>
		public bool Equals(WorkspaceOptions other)
		{
			if (other is null) return false;
			// BrowserFilters are compared in order with SequenceEqual, so the same filters in a
			// different order are not equal.
			return ShowBrowser == other.ShowBrowser
				&& ShowConsole == other.ShowConsole
				&& AutoOpenExternEditors == other.AutoOpenExternEditors
				&& EditorOptions == other.EditorOptions && EditorTheme == other.EditorTheme && EditorLayout == other.EditorLayout
				&& BrowserFilters.SequenceEqual(other.BrowserFilters)
				&& GetHashCode() == other.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as WorkspaceOptions);
		}

		public override int GetHashCode()
		{
			// A null nullable hashes to 0, and so does false, so null and false contribute the
			// same term. Example: all three flags null or false differ in the hash only through
			// the nested sets.
			return
				(((((17 * 23 + ShowBrowser.GetHashCode()) * 23 + ShowConsole.GetHashCode()) * 23 +
				AutoOpenExternEditors.GetHashCode()) * 23 + EditorOptions.GetHashCode()) * 23 +
				EditorTheme.GetHashCode()) * 23 + EditorLayout.GetHashCode();
		}

		public virtual void Read(IReader reader)
		{
			if (reader.TryReadBoolean("browser", out var showBrowser))
				ShowBrowser = showBrowser;

			// The terminal key is tried first and console is the fallback, while Write only ever
			// emits console.
			if (reader.TryReadBoolean("terminal", out var showConsole) || reader.TryReadBoolean("console", out showConsole))
				ShowConsole = showConsole;

			if (reader.TryReadBoolean("autoOpenExtEditors", out var extEditor))
				AutoOpenExternEditors = extEditor;

			if (reader.TryRead<EditorOptions>("editorOptions", out var editorOptions))
				EditorOptions = editorOptions;

			if (reader.TryRead<EditorTheme>("editorTheme", out var editorTheme))
				EditorTheme = editorTheme;

			if (reader.TryRead<LayoutOptions>("editorLayout", out var editorLayout))
				EditorLayout = editorLayout;

			if (reader.TryReadArray<BrowserFilter>("browserFilters", out var browserFilters))
			{
				// Loading into a HashSet drops duplicate filters.
				BrowserFilters = new HashSet<BrowserFilter>(browserFilters);
			}
		}

		public virtual void Write(IWriter writer)
		{
			// Only set flags and non-Empty nested sets and filters are written, so Empty writes
			// nothing at all.
			if (ShowBrowser.HasValue)
				writer.WriteBoolean("browser", ShowBrowser.Value);

			if (ShowConsole.HasValue)
				writer.WriteBoolean("console", ShowConsole.Value);

			if (AutoOpenExternEditors.HasValue)
				writer.WriteBoolean("autoOpenExtEditors", AutoOpenExternEditors.Value);

			if (HasEditorOptions)
				writer.Write("editorOptions", EditorOptions);

			if (HasEditorTheme)
				writer.Write("editorTheme", EditorTheme);

			if (HasEditorLayout)
				writer.Write("editorLayout", EditorLayout);

			if (BrowserFilters.Any())
				writer.WriteArray("browserFilters", BrowserFilters);
		}
		#endregion
	}
}
