namespace RhinoCodeEditor.Dialogs;

/// <summary>
/// Texts shared by the dialogs.
/// </summary>
internal static class Strings
{
    public static string LanguageStatusTitle => "Language Status";

    public static string PromptInputPlaceholder => "Type to search";
}
