/*
 * A storage entry for recently opened code, holding a title, a URI and a UTC time stamp. It reads
 * and writes these under the keys title, uri and timestamp.
 */
using System;
using System.ComponentModel;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor
{
	internal class RecentCode
		: StorageEntry
	{
		#region Properties

		public DateTime TimeStamp { get; set; } = DateTime.UtcNow;
		#endregion

		#region Constructors
		public RecentCode()
		{ }

		public RecentCode(string title, Uri uri) : base(uri)
		{
			Title = title;
		}
		#endregion

		#region Methods
		public override void Read(IReader reader)
		{
			this.ReadTitle(reader, "title");
			this.ReadUri(reader, "uri");

			// When the record has no timestamp, TimeStamp keeps its current value, which on a
			// fresh instance is its creation time.
			if (reader.TryReadDateTime("timestamp", out var timeStamp)) { TimeStamp = timeStamp; }

			SetLanguageSpec();
		}

		public override void Write(IWriter writer)
		{
			this.WriteTitle(writer, "title");
			this.WriteUri(writer, "uri");
			writer.WriteDateTime("timestamp", TimeStamp);
		}
		#endregion
	}
}
