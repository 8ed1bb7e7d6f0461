/*
 * Prompt for a typed value: CanSelect returns a Result for a candidate value, and Select applies
 * it.
 */
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Dialogs;

internal interface IPromptGetValueSelector
{
    string Prompt { get; }

    Result CanSelect(string value);
    void Select(string value);
}
