/*
 * Parameterless callback signalling that the watched variable expressions changed.
 */
namespace RhinoCodeEditor.Debugger.Views;

internal delegate void VariableWatchViewExpressionsChanged();
