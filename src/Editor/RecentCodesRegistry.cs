/*
 * Keeps a set of recent-code entries. Register swaps any entry equal to a code for a new one
 * stamped now. Enumeration yields entries newest first, skipping those whose LanguageSpec is Any
 * or whose storage no longer exists, and stops at MaxFiles. Read keeps only entries with a URI,
 * and Write saves at most the MaxFiles newest entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Editor
{
	internal sealed class RecentCodesRegistry
		: IEnumerable<RecentCode>, ISerializable
	{
		#region Collection

		/// <summary>
		/// The cap applies both when enumerating and when writing, so with 0 nothing is yielded or
		/// written.
		/// </summary>
		public int MaxFiles { get; set; } = 42;

		private HashSet<RecentCode> _recentCodes = new HashSet<RecentCode>();
		#endregion

		#region Constructors

		/// <summary>
		/// Данный конструктор используется для десериализации объекта.
		/// </summary>
		[DataConstructorAttribute]
		public RecentCodesRegistry()
		{ }

		public RecentCodesRegistry(IEnumerable<RecentCode> codes)
		{
			_recentCodes = new HashSet<RecentCode>(codes);
		}
		#endregion

		#region Methods

		public void Register(Code code)
		{
			// Each entry is built from the code's URI, so a code without one cannot be recorded.
			if (!(code.Uri is Uri uri)) return; // сюда код не должен попасть, но перестраховка нам не мешает

			// remove an old record if present
			var item = _recentCodes.FirstOrDefault(rc => rc.Equals(code));
			// Removing first ensures the set ends up holding the new entry with its current time
			// stamp, rather than keeping the old one in place of an equal item.
			if (item != null) _recentCodes.Remove(item);

			_recentCodes.Add(new RecentCode(code.Title, uri));
		}

		public void Clear()
		{
			_recentCodes.Clear();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		public IEnumerator<RecentCode> GetEnumerator()
		{
			int counter = 0;
			// Filtering runs before counting, so hidden entries do not use up the cap. Example:
			// with MaxFiles 2 and three entries whose newest no longer exists, the second and
			// third are yielded.
			foreach (var code in _recentCodes.OrderByDescending(t => t.TimeStamp).Where(t => t.LanguageSpec != LanguageSpec.Any && RhinoCode.StorageSites.Exists(t)))
			{
				if (counter >= MaxFiles) break;
				yield return code;
				counter++;
			}
		}

		public void Read(IReader reader)
		{
			if (reader.TryReadArray<RecentCode>(out var codes))
			{
				_recentCodes = new HashSet<RecentCode>(codes.Where(r => r.HasUri()));
			}
		}

		public void Write(IWriter writer)
		{
			// Write does not filter by language or existence, so entries hidden from enumeration
			// are still saved if they are among the newest MaxFiles.
			writer.WriteArray<RecentCode>(
				_recentCodes
				.OrderByDescending(t => t.TimeStamp).Take(MaxFiles)
			);
		}
		#endregion Methods
	}
}
