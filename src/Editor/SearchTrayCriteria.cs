using System;
using System.Text.RegularExpressions;

using Eto.Forms;

using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Editor
{
	/// <summary>
	/// Defines the search and search-replace search criteria.
	/// </summary>
	/// <seealso cref="Rhino.Runtime.Code.Text.TextSearchReplaceCriteria" />
	/// <seealso cref="System.IEquatable{RhinoCodeEditor.Editor.SearchTrayCriteria}" />
	internal sealed class SearchTrayCriteria
		: TextSearchReplaceCriteria, IEquatable<SearchTrayCriteria>
	{
		/// <summary>
		/// Wrapped around a term to turn it into a whole-word pattern; a literal term gets its
		/// regex metacharacters escaped first.
		/// </summary>
		private const string REGEX_WORD_BOUNDARY = @"\b";

		#region Fields
		/// <summary>
		/// Initializes a new instance of the <see cref="SearchTrayCriteria" /> class defining no criteria.
		/// </summary>
		private SearchTrayCriteria()
		{ }
		#endregion

		#region Constructors
		/// <summary>
		/// Gets criteria that match any text.
		/// </summary>
		public static SearchTrayCriteria Any { get; } = new SearchTrayCriteria(
			new Regex(string.Empty), string.Empty, false, false, true);

		/// <summary>
		/// Gets criteria defining no criteria.
		/// </summary>
		public static SearchTrayCriteria None { get; } = new SearchTrayCriteria();

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchTrayCriteria" /> class defining criteria with
		/// the specified search and replace terms.
		/// </summary>
		/// <param name="searchTerm">The search term.</param>
		/// <param name="replaceTerm">The replace term.</param>
		/// <param name="isCaseSensitive">If set to <c>true</c> the criteria is case sensitive.</param>
		/// <param name="isWholeWord">If set to <c>true</c> the criteria is whole word.</param>
		/// <param name="isActiveScriptOnly">If set to <c>true</c> the active script only will be searched.</param>
		/// <exception cref="System.ArgumentNullException">searchTerm</exception>
		public SearchTrayCriteria(string searchTerm, string replaceTerm,
			bool isCaseSensitive = false, bool isWholeWord = false, bool isActiveScriptOnly = true)
			: base(searchTerm, replaceTerm, isCaseSensitive)
		{
			// The base constructor sets only the terms and case sensitivity, so the two flags of
			// this class are set here.
			IsWholeWord = isWholeWord;
			IsActiveScriptOnly = isActiveScriptOnly;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SearchTrayCriteria" /> class defining criteria with
		/// the specified regex expression.
		/// </summary>
		/// <param name="regex">The regex match.</param>
		/// <param name="replaceTerm">The replace term.</param>
		/// <param name="isCaseSensitive">If set to <c>true</c> the criteria is case sensitive.</param>
		/// <param name="isWholeWord">If set to <c>true</c> the criteria is whole word.</param>
		/// <param name="isActiveScriptOnly">If set to <c>true</c> the active script only will be searched.</param>
		/// <exception cref="System.ArgumentNullException">regex</exception>
		public SearchTrayCriteria(Regex regex, string replaceTerm,
			bool isCaseSensitive = false, bool isWholeWord = false, bool isActiveScriptOnly = true)
			: base(regex, replaceTerm, isCaseSensitive)
		{
			IsWholeWord = isWholeWord;
			IsActiveScriptOnly = isActiveScriptOnly;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Keeps every flag, including regex mode, but clears both terms. In regex mode the result
		/// depends on whether an empty string converts to a regex.
		/// </summary>
		public bool TryWithNoSearchReplace(out SearchTrayCriteria criteria)
		{
			return TryWithSearchReplace(string.Empty, string.Empty, out criteria);
		}

		/// <summary>
		/// Builds a copy with new terms and the same flags. In regex mode a search term that does
		/// not convert to a regex returns false and a null criteria. Any exception thrown while
		/// building, including from a null term, is also reported as false.
		/// </summary>
		public bool TryWithSearchReplace(string searchTerm, string replaceTerm, out SearchTrayCriteria criteria)
		{
			criteria = null;

			try
			{
				if (IsRegex)
				{
					if (searchTerm.TryToRegex(out var regex))
					{
						criteria = new SearchTrayCriteria(regex, replaceTerm, IsCaseSensitive, IsWholeWord, IsActiveScriptOnly);
					}
					else return false;
				}
				else criteria = new SearchTrayCriteria(searchTerm, replaceTerm, IsCaseSensitive, IsWholeWord, IsActiveScriptOnly);

				return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// Switches between regex and literal mode and keeps the current terms. Turning regex on
		/// fails when the current search term is not a valid pattern.
		/// </summary>
		public bool TryWithRegex(bool isRegex, out SearchTrayCriteria criteria)
		{
			criteria = null;

			try
			{
				if (isRegex)
				{
					if (SearchTerm.TryToRegex(out var regex))
					{
						criteria = new SearchTrayCriteria(regex, ReplaceTerm, IsCaseSensitive, IsWholeWord, IsActiveScriptOnly);
					}
					else return false;
				}
				else criteria = new SearchTrayCriteria(SearchTerm, ReplaceTerm, IsCaseSensitive, IsWholeWord, IsActiveScriptOnly);

				return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// These Try methods rebuild from SearchTerm, so a regex term is parsed again each time.
		/// They return false instead of throwing when the term stops being valid.
		/// </summary>
		public bool TryWithCaseSensitive(bool isCaseSensitive, out SearchTrayCriteria criteria)
		{
			criteria = null;

			try
			{
				if (IsRegex)
				{
					if (SearchTerm.TryToRegex(out var regex))
					{
						criteria = new SearchTrayCriteria(regex, ReplaceTerm, isCaseSensitive, IsWholeWord, IsActiveScriptOnly);
					}
					else return false;
				}
				else criteria = new SearchTrayCriteria(SearchTerm, ReplaceTerm, isCaseSensitive, IsWholeWord, IsActiveScriptOnly);

				return true;
			}
			catch
			{ }

			return false;
		}

		public bool TryWithWholeWord(bool isWholeWord, out SearchTrayCriteria criteria)
		{
			criteria = null;

			try
			{
				if (IsRegex)
				{
					if (SearchTerm.TryToRegex(out var regex))
					{
						criteria = new SearchTrayCriteria(regex, ReplaceTerm, IsCaseSensitive, isWholeWord, IsActiveScriptOnly);
					}
					else return false;
				}
				else criteria = new SearchTrayCriteria(SearchTerm, ReplaceTerm, IsCaseSensitive, isWholeWord, IsActiveScriptOnly);

				return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// Only the scope flag changes; terms, case sensitivity and regex mode carry over.
		/// </summary>
		public bool TryWithActiveScriptOnly(bool isActiveScriptOnly, out SearchTrayCriteria criteria)
		{
			criteria = null;

			try
			{
				if (IsRegex)
				{
					if (SearchTerm.TryToRegex(out var regex))
					{
						criteria = new SearchTrayCriteria(regex, ReplaceTerm, IsCaseSensitive, IsWholeWord, isActiveScriptOnly);
					}
					else return false;
				}
				else criteria = new SearchTrayCriteria(SearchTerm, ReplaceTerm, IsCaseSensitive, IsWholeWord, isActiveScriptOnly);

				return true;
			}
			catch
			{ }

			return false;
		}

		/// <summary>
		/// Determines whether the search only operates on the active script.
		/// </summary>
		public bool IsActiveScriptOnly { get; } = true;

		/// <summary>
		/// Determines whether this instance has a search term.
		/// </summary>
		public bool HasSearchTerm => !string.IsNullOrWhiteSpace(SearchTerm);

		/// <summary>
		/// Determines whether the search only operates on whole words.
		/// </summary>
		public bool IsWholeWord { get; }

		/// <summary>
		/// Converts current to a text search criteria.
		/// </summary>
		/// <returns></returns>
		public TextSearchCriteria ToSearchCriteria()
		{
			// A blank or whitespace-only term returns None rather than a criteria that matches
			// everywhere.
			if (string.IsNullOrWhiteSpace(SearchTerm)) return TextSearchCriteria.None;

			// Whole-word mode turns even a literal term into a regex, so isRegex can come back
			// true when IsRegex is false.
			var searchTerm = GetSearchTerm(out var isRegex);

			// re-create regex so we get word matching options
			if (isRegex && searchTerm.TryToRegex(out var regex))
			{
				return new TextSearchCriteria(regex, IsCaseSensitive);
			}
			else return new TextSearchCriteria(searchTerm, IsCaseSensitive);
		}

		/// <summary>
		/// Converts current to a text search replace criteria.
		/// </summary>
		/// <returns></returns>
		public TextSearchReplaceCriteria ToSearchReplaceCriteria()
		{
			if (string.IsNullOrWhiteSpace(SearchTerm)) return TextSearchReplaceCriteria.None;

			var searchTerm = GetSearchTerm(out var isRegex);

			// re-create regex so we get word matching options
			if (isRegex && searchTerm.TryToRegex(out var regex))
			{
				return new TextSearchReplaceCriteria(regex, ReplaceTerm, IsCaseSensitive);
			}
			else return new TextSearchReplaceCriteria(searchTerm, ReplaceTerm, IsCaseSensitive);
		}

		/// <summary>
		/// For example, a literal a\b with whole word on becomes \ba\\b\b and is treated as a
		/// regex. A regex term is wrapped as it stands.
		/// </summary>
		private string GetSearchTerm(out bool isRegex)
		{
			var searchTerm = SearchTerm;
			isRegex = IsRegex;

			if (IsWholeWord)
			{
				isRegex = true;
				searchTerm = REGEX_WORD_BOUNDARY +
					(IsRegex ? searchTerm : Regex.Escape(searchTerm)) + REGEX_WORD_BOUNDARY;
			}

			return searchTerm;
		}

		public bool Equals(SearchTrayCriteria other)
		{
			if (other is null) return false;

			return
				base.Equals(other) &&
				this.IsWholeWord == other.IsWholeWord &&
				this.IsActiveScriptOnly == other.IsActiveScriptOnly;
		}

		/// <summary>
		/// Overrides base equality so that two SearchTrayCriteria also compare their whole-word and
		/// scope flags; any other kind of criteria gets the base comparison.
		/// </summary>
		public override bool Equals(TextSearchCriteria other)
		{
			if (other is SearchTrayCriteria otherSearch) return this.Equals(otherSearch);
			else return base.Equals(other);
		}
		#endregion
	}
}
