/*
 * Pairs a display name with a parsed URI as an immutable value; equality needs both to match,
 * while the hash uses only the URI.
 */
using System;

namespace RhinoCodeEditor.Editor.Utils
{
  internal readonly struct NamedUri : IEquatable<NamedUri>
  {
    public static NamedUri Empty { get; }

    public readonly string Name { get; }
    public readonly Uri    Uri  { get; }

    /// <summary>
    /// Both arguments must be non-empty, and the Uri constructor throws for a string that is not an
    /// absolute URI.
    /// </summary>
    public NamedUri(string title, string uri)
    {
      if (string.IsNullOrEmpty(title))
        throw new ArgumentNullException(nameof(title));
      if (string.IsNullOrEmpty(uri))
        throw new ArgumentNullException(nameof(uri));

      Name = title;
      Uri  = new Uri(uri);
    }

    public bool Equals(NamedUri other) => Name == other.Name && object.Equals(Uri, other.Uri);

    public override bool Equals(object obj) { return obj is NamedUri other && Equals(other); }

    public override int GetHashCode() => Uri?.GetHashCode() ?? 0;
  }
}
