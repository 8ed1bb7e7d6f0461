// Stand-in for the host's UI library (Rhino): the host application's version and the plug-ins'
// persistent settings, kept as strings in a JSON file under the runtime's root folder.
using System.Text.Json;

namespace Rhino;

public static class RhinoApp
{
    /// <summary>
    /// The host's version (a fixed value: there is no host application here).
    /// </summary>
    public static Version Version { get; } = new(8, 0);
}

/// <summary>
/// A plug-in's settings: strings by key, in &lt;default root&gt;/settings/&lt;plug-in id&gt;.json (they stay put when the
/// user moves the root folder).
/// </summary>
public class PersistentSettings
{
    private static readonly object s_lock = new();
    private readonly string _file;

    private PersistentSettings(string file) => _file = file;

    public static PersistentSettings FromPlugInId(Guid pluginId) =>
        new(Path.Combine(Rhino.Runtime.Code.RhinoCode.DefaultDirectory, "settings", pluginId.ToString("D") + ".json"));

    public bool TryGetString(string key, out string value)
    {
        value = null;
        return key is not null && Load().TryGetValue(key, out value);
    }

    /// <summary>
    /// Stores the value under the key; null removes the key.
    /// </summary>
    public void SetString(string key, string value)
    {
        lock (s_lock)
        {
            var values = Load();
            if (value is null)
                values.Remove(key);
            else
                values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
            File.WriteAllText(_file, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    private Dictionary<string, string> Load()
    {
        lock (s_lock)
        {
            if (!File.Exists(_file))
                return new();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_file)) ?? new();
        }
    }
}
