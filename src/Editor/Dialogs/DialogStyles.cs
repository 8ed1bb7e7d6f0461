namespace RhinoCodeEditor.Editor.Dialogs;

/// <summary>
/// Names of the styles that BaseDialog registers.
/// </summary>
internal static class DialogStyles
{
    public const string Button = "dialogs.button";
    public const string TableContent = "dialogs.tableContent";
    public const string TableLayout = "dialogs.tableLayout";
    public const string HorizRightStackLayout = "dialogs.horizRightStackLayout";
}
