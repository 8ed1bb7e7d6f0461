/*
 * An editor workspace holds an id, an optional title, the editor that last used it, its recent
 * codes, and its options, state and style, all serialized under fixed keys. Two workspaces on the
 * same project count as equal. Otherwise they need the same id, a title that matches ignoring
 * case, and equal options, state and style. The hash comes from State alone. MakeUpTitle builds a
 * display title from the active snapshot, otherwise the explorer folder, otherwise the last
 * editor's local time stamp.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor
{
	/// <summary>
	/// This represents an editor workspace.
	/// </summary>
	internal class Workspace
		: IEquatable<Workspace>, ISerializable
	{
		#region Properties
		public Guid Id { get; set; } = Guid.NewGuid();

		public string Title { get; set; }
		public bool IsTitled => !string.IsNullOrWhiteSpace(Title);

		public WorkspaceEditor LastEditor { get; set; } = new WorkspaceEditor();
		public RecentCodesRegistry RecentCodes { get; set; } = new RecentCodesRegistry();
		public WorkspaceOptions Options { get; set; } = new WorkspaceOptions();
		public WorkspaceState State { get; set; } = new WorkspaceState();
		public WorkspaceStyle Style { get; set; } = new WorkspaceStyle();

		/// <summary>
		/// An empty last-editor id means no editor has claimed the workspace, so any editor counts
		/// as editing it.
		/// </summary>
		public bool IsEditedBy(Guid editorId) =>
			LastEditor.Id == editorId ||
			LastEditor.Id == Guid.Empty;

		public string MakeUpTitle()
		{
			// A null, zero or negative active index falls back to the first code. An index past
			// the end makes ElementAtOrDefault return null, which sends control to the folder or
			// time-stamp branch.
			var codeIndex = State.ActiveCodeIndex is int index && index > 0 ? index : 0;
			var activeCode = State.Codes.ElementAtOrDefault(codeIndex);

			if (activeCode is Snapshot snapshot)
			{
				// Example: three codes give "Title (+ 2 other)", while a single code gives just
				// the title.
				var otherCodes = State.Codes.Count() - 1;
				if (otherCodes < 1) return snapshot.Title;
				else return $"{snapshot.Title} (+ {otherCodes} other)";
			}
			else if (State.ExplorerFolder is Uri folder)
			{
				return folder.ToPath();
			}
			else return LastEditor.TimeStamp.ToLocalTime().ToString("MM/dd/yyyy h:mm tt");
		}
		#endregion

		#region Serialization
		public bool Equals(Workspace other)
		{
			if (other is null) return false;

			// Workspaces on the same project are equal whatever their title, options or style.
			// Otherwise two workspaces of different ids are different ones, or the shared set would
			// drop a new workspace that looks like one it holds. For one id the title is compared
			// ignoring case, then options, state and style.
			if (State.Project is Uri project && other.State.Project is Uri otherProject)
			{
				// Only a match returns early; two different projects fall through to the id
				// comparison.
				if (project == otherProject) return true;
			}
			if (Id != other.Id) return false;

			if (Title is null)
			{
				if (other.Title != null) return false;
			}
			else if (other.Title is null || !Title.Equals(other.Title, StringComparison.OrdinalIgnoreCase)) return false;

			// WorkspaceOptions overloads == as value equality, so this compares option values
			// rather than references.
			if (Options != other.Options) return false;
			if (State != other.State) return false;
			if (Style != other.Style) return false;

			return true;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as Workspace);
		}

		public override int GetHashCode()
		{
			// Only State feeds the hash, so changing the title, options or style leaves it
			// unchanged.
			return State.GetHashCode();
		}

		public void Read(IReader reader)
		{
			// Only the id is read without a Try call. Each other key, when absent, leaves the
			// property's default value in place.
			Id = reader.ReadGuid("id");

			if (reader.TryRead<WorkspaceEditor>("lastEditor", out var lastEditor))
			{
				LastEditor = lastEditor;
			}
			if (reader.TryReadString("title", out var title))
			{
				Title = title;
			}
			if (reader.TryRead<RecentCodesRegistry>("recent", out var recentCodes))
			{
				RecentCodes = recentCodes;
			}
			if (reader.TryRead<WorkspaceOptions>("options", out var options))
			{
				Options = options;
			}
			if (reader.TryRead<WorkspaceState>("state", out var state))
			{
				State = state;
			}
			if (reader.TryRead<WorkspaceStyle>("style", out var style))
			{
				Style = style;
			}
		}

		public void Write(IWriter writer)
		{
			writer.WriteGuid("id", Id);

			// Title, options, state and style are written only when non-empty. RecentCodes.Any()
			// uses the filtered enumeration, so stored entries that are all hidden still cause the
			// recent key to be omitted.
			if (!string.IsNullOrEmpty(Title))
			{
				writer.WriteString("title", Title);
			}

			writer.Write<WorkspaceEditor>("lastEditor", LastEditor);

			if (RecentCodes.Any())
				writer.Write<RecentCodesRegistry>("recent", RecentCodes);

			if (Options != WorkspaceOptions.Empty)
				writer.Write<WorkspaceOptions>("options", Options);

			if (State != WorkspaceState.Empty)
				writer.Write<WorkspaceState>("state", State);

			if (Style != WorkspaceStyle.Empty)
				writer.Write<WorkspaceStyle>("style", Style);
		}
		#endregion
	}
}
