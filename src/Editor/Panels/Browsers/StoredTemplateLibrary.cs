/*
 * Wraps the library the storage site returns for a template directory and forwards its members,
 * events and paths unchanged, except that every listed code comes out as a StoredTemplate bound to
 * this library's base. Traverse wraps each sub-library the same way, so codes at any depth are
 * templates too. Optional abilities are found by type tests: without fast-library support every
 * path counts as expanded and Expand and Reduce do nothing, and without mutable-library support
 * IsReadOnly is true.
 */
namespace RhinoCodeEditor.Editor.Panels.Browsers
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Rhino.Runtime.Code;
  using Rhino.Runtime.Code.Languages;
  using Rhino.Runtime.Code.Storage;

  /// <summary>
  /// A folder of templates on a storage site. Its scripts are listed as stored templates, so
  /// opening one gives an untitled copy and leaves the template file as it is; adding, moving and
  /// removing change the folder.
  /// </summary>
  sealed class StoredTemplateLibrary : IStorageSiteMutableLibrary, IFastLibrary
  {
    private readonly ILibrary _folder;

    public StoredTemplateLibrary(IStorageSite site, Uri directory, LanguageSpec languageSpec)
      : this(site.QueryFast(directory, languageSpec))
    {
    }

    private StoredTemplateLibrary(ILibrary folder) => _folder = folder;

    public Uri Base => _folder.Base;

    public LanguageSpec LanguageSpec => _folder.LanguageSpec;

    public bool IsReadOnly => (_folder as IStorageSiteMutableLibrary)?.IsReadOnly ?? true;

    public bool Events
    {
      get => _folder.Events;
      set => _folder.Events = value;
    }

    public event LibraryChangedHandler Changed
    {
      add => _folder.Changed += value;
      remove => _folder.Changed -= value;
    }

    public IEnumerable<ILibraryPath> GetPaths() => _folder.GetPaths();

    public IEnumerable<ICode> GetCodes() => _folder.GetCodes().Select(c => (ICode)new StoredTemplate(c, Base));

    public ILibrary Traverse(ILibraryPath path) => new StoredTemplateLibrary(_folder.Traverse(path));

    public bool IsExpanded(ILibraryPath path) => (_folder as IFastLibrary)?.IsExpanded(path) ?? true;

    public void Expand(ILibraryPath path, ILibraryFilter filter) => (_folder as IFastLibrary)?.Expand(path, filter);

    public void Reduce(ILibraryPath path) => (_folder as IFastLibrary)?.Reduce(path);

    public void Add(ICode code) => Mutable.Add(code);

    public bool Move(Uri source, Uri target) => Mutable.Move(source, target);

    public bool Remove(Uri uri) => Mutable.Remove(uri);

    /// <summary>
    /// Add, Move and Remove all go through this, so on a folder that is not mutable they throw
    /// InvalidOperationException instead of returning false or doing nothing.
    /// </summary>
    private IStorageSiteMutableLibrary Mutable =>
      _folder as IStorageSiteMutableLibrary ?? throw new InvalidOperationException("Templates folder is read-only");
  }
}
