namespace RhinoCodeEditor;

/// <summary>
/// Processed is 1, Include is 2 and Exclude is 4, single bits that can be tested by mask; Default
/// is zero.
/// </summary>
public enum BrowserFilterAction
{
    Default = 0,
    Processed = 1 << 0,
    Include = 1 << 1,
    Exclude = 1 << 2,
}
