/*
 * Prompt text plus the PromptItem entries offered for picking.
 */
namespace RhinoCodeEditor.Dialogs;

internal interface IPromptPickValueSelector
{
    string Prompt { get; }

    IEnumerable<PromptItem> GetValueItems();
}
