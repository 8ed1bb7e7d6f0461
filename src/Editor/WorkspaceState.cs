/*
 * Holds the editor workspace kept between sessions: the language, the project, the open code
 * snapshots with the index of the active one, the chosen browser and console trays, and three
 * folder URIs. Read and Write use named keys. Write leaves out values that are at their defaults,
 * and Read leaves a property unchanged when its key is missing. The & and | operators combine only
 * the code sets, by intersection and by union.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

using RhinoCodeEditor.Editor.Panels;

namespace RhinoCodeEditor.Editor
{
  /// <summary>
  /// Used to persisted a workspace state between sessions for the RCE.
  /// </summary>
  internal class WorkspaceState : IEquatable<WorkspaceState>, ISerializable
  {
    public static WorkspaceState Empty { get; } = new WorkspaceState();

    private LanguageSpec _languageSpec = LanguageSpec.Any;
    public LanguageSpec LanguageSpec
    {
      get => _languageSpec;
      // A null language becomes LanguageSpec.Any, so the getter never returns null.
      set => _languageSpec = value ?? LanguageSpec.Any;
    }

    public Uri Project { get; set; }

    /// <summary>
    /// Kept as a set, so equal snapshots are stored once; the getter returns a new list on each
    /// call, and the setter copies the given sequence into a new set.
    /// </summary>
    private HashSet<Snapshot> _codes = new HashSet<Snapshot>();
    public IEnumerable<Snapshot> Codes
    {
      get => _codes.ToList();
      set => _codes = new HashSet<Snapshot>(value);
    }
    public int? ActiveCodeIndex { get; set; }

    /// <summary>
    /// Explorer is the default, and Write omits the key while the value is still Explorer.
    /// </summary>
    public BrowsersTray BrowserTray { get; set; } = BrowsersTray.Explorer;
    public ConsoleTray ConsoleTray { get; set; }

    public Uri ExplorerFolder { get; set; }
    public Uri TemplatesFolder { get; set; }
    public Uri ExamplesFolder { get; set; }

    public WorkspaceState() { }

    public WorkspaceState(IEnumerable<Snapshot> codes)
      => Codes = codes;

    public static bool operator !=(WorkspaceState left, WorkspaceState right) => !(left == right);
    public static bool operator ==(WorkspaceState left, WorkspaceState right)
    {
      if (left is null) return right is null;
      return left.Equals(right);
    }

    /// <summary>
    /// If one side is null, the other is returned as it is. Otherwise the result holds only
    /// snapshots found in both, e.g. codes {a, b} &amp; {b, c} gives {b}; every other property
    /// keeps its default.
    /// </summary>
    public static WorkspaceState operator &(WorkspaceState left, WorkspaceState right)
    {
      if (left is null || right is null)
        return left ?? right;

      var codeMatches = new HashSet<Snapshot>(left.Codes);
      codeMatches.IntersectWith(right.Codes);

      return
        new WorkspaceState(codeMatches)
        {
        };
    }

    /// <summary>
    /// Like &amp;, but keeps snapshots found in either side: {a, b} | {b, c} gives {a, b, c}.
    /// </summary>
    public static WorkspaceState operator |(WorkspaceState left, WorkspaceState right)
    {
      if (left is null || right is null)
        return left ?? right;

      var codeUnion = new HashSet<Snapshot>(left._codes);
      codeUnion.UnionWith(right.Codes);

      return
        new WorkspaceState(codeUnion)
        {
        };
    }

    /// <summary>
    /// Compares in this order: active index, project URI, the code sets regardless of order, then
    /// the three folders through TryEquals; the first difference returns false.
    /// </summary>
    public bool Equals(WorkspaceState other)
    {
      if (other is null) return false;

      if (ActiveCodeIndex != other.ActiveCodeIndex)
        return false;

      if (Project is null)
      {
        if (other.Project is not null) return false;
      }
      else if (other.Project is null || Project != other.Project)
        return false;

      if (!_codes.SetEquals(other._codes))
        return false;

      if (!ExplorerFolder.TryEquals(other.ExplorerFolder)) return false;
      if (!TemplatesFolder.TryEquals(other.TemplatesFolder)) return false;
      if (!ExamplesFolder.TryEquals(other.ExamplesFolder)) return false;

      return true;
    }
    public override bool Equals(object obj) => Equals(obj as WorkspaceState);

    public override int GetHashCode() => LanguageSpec.GetHashCode();

    public void Read(IReader reader)
    {
      if (reader.TryRead<LanguageSpec>("languageSpec", out var languageSpec))
        LanguageSpec = languageSpec;

      // Each key is optional: a missing key, or a string that ToUri turns into null, leaves the
      // current value.
      if (reader.TryReadString("project", out var project))
      {
        var path = project.ToUri();
        if (path is not null)
          Project = path;
      }

      if (reader.TryReadArray<Snapshot>("codes", out var codes))
      {
        Codes = codes;
        // The active index is read only inside the codes branch, matching Write, which stores it
        // only next to a non-empty code list.
        if (reader.TryReadInt32("active", out var activeIndex))
          ActiveCodeIndex = activeIndex;
      }

      if (reader.TryReadEnum<BrowsersTray>("browserTray", out var browserTray))
        this.BrowserTray = browserTray;

      if (reader.TryReadEnum<ConsoleTray>("consoleTray", out var consoleTray))
        this.ConsoleTray = consoleTray;

      if (reader.TryReadString("explorer", out var explorer))
      {
        var uri = explorer.ToUri();
        if (uri is not null)
          this.ExplorerFolder = uri;
      }

      if (reader.TryReadString("templates", out var templates))
      {
        var uri = templates.ToUri();
        if (uri is not null)
          this.TemplatesFolder = uri;
      }

      if (reader.TryReadString("examples", out var examples))
      {
        var uri = examples.ToUri();
        if (uri is not null)
          this.ExamplesFolder = uri;
      }
    }

    /// <summary>
    /// Only non-default values are written: Any language, the Explorer tray, the default console
    /// tray and null or relative URIs are left out.
    /// </summary>
    public void Write(IWriter writer)
    {
      if (LanguageSpec is not null &&
          LanguageSpec != LanguageSpec.Any)
        writer.Write("languageSpec", LanguageSpec);

      if (Project is not null && Project.IsAbsoluteUri)
        writer.WriteString("project", Project.AbsoluteUri);

      if (Codes.Any())
      {
        writer.WriteArray("codes", Codes);
        if (ActiveCodeIndex is not null)
          writer.WriteInt32("active", ActiveCodeIndex.Value);
      }

      if (BrowserTray != BrowsersTray.Explorer)
        writer.WriteEnum("browserTray", BrowserTray);

      if (ConsoleTray != default(ConsoleTray))
        writer.WriteEnum("consoleTray", ConsoleTray);

      if (ExplorerFolder is not null && ExplorerFolder.IsAbsoluteUri)
        writer.WriteString("explorer", ExplorerFolder.AbsoluteUri);

      if (TemplatesFolder is not null && TemplatesFolder.IsAbsoluteUri)
        writer.WriteString("templates", TemplatesFolder.AbsoluteUri);

      if (ExamplesFolder is not null && ExamplesFolder.IsAbsoluteUri)
        writer.WriteString("examples", ExamplesFolder.AbsoluteUri);
    }
  }
}
