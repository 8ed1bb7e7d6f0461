// Stand-in for the host's code runtime (Rhino.Runtime.Code.Projects.ProjectCode): a code of a
// project, linked to its script file (or holding its text when it has none), and the dialog
// context that edits it.
using Eto.Forms;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Projects;

/// <summary>
/// A code of a project, in one of its folders. In memory its URI is absolute; the project file
/// stores it relative to the project's folder when it lies below it.
/// </summary>
public class ProjectCode : Template
{
    [DataConstructor]
    private ProjectCode()
    {
    }

    internal ProjectCode(Guid id, string title, LanguageSpec languageSpec, Uri uri, string text, Uri folder)
    {
        Id = id;
        Title = title;
        LanguageSpec = languageSpec ?? LanguageSpec.Any;
        Uri = uri;
        Text = uri is null ? text ?? string.Empty : null;
        Folder = folder ?? StorageExtensions.EmptyUri;
    }

    internal IProject Project { get; set; }

    /// <summary>
    /// The URI of the project folder (<see cref="ProjectPath"/>) the code is in.
    /// </summary>
    internal Uri Folder { get; private set; } = StorageExtensions.EmptyUri;

    public bool IsReadOnly => Project?.Storage?.IsReadOnly == true;

    /// <summary>
    /// A loaded language that runs it (markdown documents do not run).
    /// </summary>
    public bool CanExecute => TryGetLanguage(out var language) && !LanguageSpec.Markdown.Matches(language.Id);

    public ProjectCodeExposure Exposure { get; internal set; } = ProjectCodeExposure.Hidden;

    public bool CanEdit<TParent>() => typeof(Control).IsAssignableFrom(typeof(TParent)) && !IsReadOnly;

    public ITemplateEditContext Edit<TParent>(IProject project, EditorTheme theme) => new ProjectCodeEditContext(this, project);

    /// <summary>
    /// Problems of the code: a missing script file or an unknown language.
    /// </summary>
    public bool TryDiagnose(out string diagnosis)
    {
        var problems = new List<string>();
        if (Uri is { IsAbsoluteUri: true } && !RhinoCode.StorageSites.Exists(Uri))
            problems.Add($"Script file is missing: {Uri.ToPath()}");
        if (!TryGetLanguage(out _))
            problems.Add($"No language for \"{LanguageSpec}\"");
        diagnosis = string.Join(Environment.NewLine, problems);
        return problems.Count > 0;
    }

    public override Code CreateCode()
    {
        var language = GetLanguage();
        if (Uri is { IsAbsoluteUri: true } && RhinoCode.StorageSites.CreateStorage(Uri) is { } storage)
        {
            if (!RhinoCode.StorageSites.Exists(Uri))
                throw new StorageException($"Script file is missing: {Uri.ToPath()}");
            return language.CreateCode(Id, storage);
        }
        var code = language.CreateCode(Id, Text ?? string.Empty);
        code.SetTitle(this);
        return code;
    }

    internal void Rename(string title) => Title = title;

    internal void Resolve(Uri projectBase)
    {
        if (Uri is { IsAbsoluteUri: false } relative && projectBase is not null)
            Uri = new Uri(projectBase, relative);
    }

    public override void Read(IReader reader)
    {
        base.Read(reader);
        if (reader.TryReadUri("folder", out var folder))
            Folder = folder;
        if (reader.TryReadEnum("exposure", out ProjectCodeExposure exposure))
            Exposure = exposure;
    }

    public override void Write(IWriter writer)
    {
        WriteId(writer, "id");
        WriteLanguageSpec(writer, "language");
        WriteTitle(writer, "title");
        if (Uri is null)
            WriteText(writer, "text");
        else
            writer.WriteUri("uri", Project?.Base.GetRelativeUri(Uri) is { } relative && relative != StorageExtensions.EmptyUri ? relative : Uri);
        writer.WriteUri("folder", Folder);
        writer.WriteEnum("exposure", Exposure);
    }

    public override string ToString() => Title;
}

/// <summary>
/// Edits the title of a project code in a dialog; <see cref="ApplyEdits"/> writes it back.
/// </summary>
internal sealed class ProjectCodeEditContext : ITemplateEditContext
{
    private readonly ProjectCode _code;
    private readonly IProject _project;
    private readonly TextBox _title;
    private readonly Control _widget;

    public ProjectCodeEditContext(ProjectCode code, IProject project)
    {
        _code = code;
        _project = project;
        _title = new TextBox { Text = code.Title };
        _title.TextChanged += (_, _) => Edited?.Invoke(this);
        _widget = new TableLayout(new TableRow(new Label { Text = "Title" }, new TableCell(_title, true)), null) { Spacing = new Eto.Drawing.Size(5, 5) };
    }

    public string Title => $"Edit {_code.Title}";
    public Template Template => _code;

    public Result Result => string.IsNullOrWhiteSpace(_title.Text) ? Result.Fail("A script needs a title") : Result.Ok;

    public event ValidatedContextHandler Edited;

    public void SetTheme(EditorTheme theme)
    {
    }

    public TWidget GetWidget<TWidget>() => _widget is TWidget widget ? widget : default;

    public void ApplyEdits()
    {
        if (Result.Failure || _title.Text.Trim() == _code.Title)
            return;
        _code.Rename(_title.Text.Trim());
        (_project as Local.LocalProject)?.OnEdited();
    }

    public void Dispose() => _widget.Dispose();
}
