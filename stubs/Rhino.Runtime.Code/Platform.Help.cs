// Stand-in for the host's code runtime (Rhino.Runtime.Code.Platform): the help libraries of the
// stand-in host, built from the public types it really holds, with local help pages.
using System.Net;
using System.Reflection;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Platform;

/// <summary>
/// The host's help libraries: "Rhino.Runtime.Code" (the runtime's public types, one path a
/// namespace, one entry a type) and, as the legacy library, "Rhino" (the host UI library's
/// types). Each card's help page is an HTML file written under the root folder's help folder.
/// </summary>
internal static class HostHelpLibraries
{
    private static readonly Lazy<EditorLibrary[]> s_libraries = new(() => new[]
    {
        Build("Rhino.Runtime.Code", new Version(1, 0), false, ns => ns == "Rhino.Runtime.Code" || ns.StartsWith("Rhino.Runtime.Code.", StringComparison.Ordinal)),
        Build("Rhino", new Version(0, 9), true, ns => ns is "Rhino" or "Rhino.UI" or "Rhino.ApplicationSettings"),
    });

    public static IEnumerable<EditorLibrary> All => s_libraries.Value;

    private static EditorLibrary Build(string name, Version version, bool legacy, Func<string, bool> inLibrary)
    {
        var folder = Path.Combine(RhinoCode.Directory, "help", name);
        Directory.CreateDirectory(folder);
        var library = new EditorLibrary(name, new Uri(folder + Path.DirectorySeparatorChar), LanguageSpec.Any) { Version = version, IsLegacy = legacy };
        var types = typeof(HostHelpLibraries).Assembly.GetExportedTypes()
            .Where(t => t.Namespace is { } ns && inLibrary(ns) && !t.IsNested)
            .GroupBy(t => t.Namespace)
            .OrderBy(g => g.Key, StringComparer.Ordinal);
        foreach (var group in types)
        {
            var path = new EditorLibraryPath(new Uri(group.Key + "/", UriKind.Relative), group.Key,
                new EditorLibraryCard(group.Key, $"Namespace {group.Key}", Page(folder, group.Key, $"Namespace {group.Key}", group.Select(t => t.Name))));
            foreach (var type in group.OrderBy(t => t.Name, StringComparer.Ordinal))
            {
                var description = $"{Kind(type)} {type.FullName}";
                var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                    .Where(m => m is not MethodInfo { IsSpecialName: true }).Select(m => m.Name).Distinct().Order();
                path.Add(new EditorLibraryEntry(library, new EditorLibraryCard(type.Name, description, Page(folder, type.FullName, description, members)), default));
            }
            library.Root.Add(path);
        }
        return library;
    }

    private static string Kind(Type type) =>
        type.IsInterface ? "interface" : type.IsEnum ? "enum" : type.IsValueType ? "struct" : typeof(Delegate).IsAssignableFrom(type) ? "delegate" : "class";

    /// <summary>Writes the help page of one card; both appearances show the same page.</summary>
    internal static UriSet Page(string folder, string name, string description, IEnumerable<string> items)
    {
        var file = Path.Combine(folder, name.Replace('`', '_') + ".html");
        var list = string.Concat(items.Select(i => $"<li>{WebUtility.HtmlEncode(i)}</li>"));
        File.WriteAllText(file, $"<html><head><title>{WebUtility.HtmlEncode(name)}</title></head><body><h1>{WebUtility.HtmlEncode(name)}</h1><p>{WebUtility.HtmlEncode(description)}</p><ul>{list}</ul></body></html>");
        var uri = new Uri(file);
        return new UriSet(uri, uri);
    }
}
