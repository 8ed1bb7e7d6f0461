/*
 * Console panel tabs. Terminal is 0 and the rest count up from it in declaration order.
 */
namespace RhinoCodeEditor.Editor.Panels;

internal enum ConsoleTray
{
    Terminal = 0,
    Diagnostics,

    Breakpoints,

    Variables,
    Watch,
    CallStack,

    HelpCard,
}
