/*
 * Identifies the editor that last worked on a workspace by an id plus a UTC time stamp. Equality
 * and the hash use the id only.
 */
using System;
using System.ComponentModel;

using Rhino.Runtime.Code.Serialization;

namespace RhinoCodeEditor.Editor
{
	internal class WorkspaceEditor
		: IEquatable<WorkspaceEditor>, ISerializable
	{
		#region Serialization

		public Guid Id { get; set; } = Guid.Empty;
		public DateTime TimeStamp { get; set; } = DateTime.UtcNow;

		[DataConstructorAttribute]
		public WorkspaceEditor()
		{ }

		public WorkspaceEditor(Guid editorId)
		{
			Id = editorId;
		}

		public bool Equals(WorkspaceEditor other)
		{
			if (other is null) return false;
			return Id == other.Id;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as WorkspaceEditor);
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}

		public void Read(IReader reader)
		{
			if (reader.TryReadGuid("id", out var id))
				Id = id;

			// Unlike the id, the time stamp is read without a Try call. A missing id leaves Id
			// unchanged, which is Guid.Empty on a fresh instance.
			TimeStamp = reader.ReadDateTime("timestamp");
		}

		public void Write(IWriter writer)
		{
			// An empty id is left out, and reading it back yields Guid.Empty again, so the round
			// trip keeps the value.
			if (Id != Guid.Empty)
				writer.WriteGuid("id", Id);
			writer.WriteDateTime("timestamp", TimeStamp);
		}
		#endregion
	}
}
